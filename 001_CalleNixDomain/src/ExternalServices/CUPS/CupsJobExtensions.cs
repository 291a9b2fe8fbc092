using System;
using CalleNix.Domain.Models;

namespace CalleNix.Domain.ExternalServices.CUPS;

public static class CupsJobExtensions
{
    public static void LoadCupsJobInfo(this PrintJob printJob, CupsJobOptions jobOptions)
    {
        printJob.JobUuid = jobOptions.JobUuid;
        printJob.OriginatingHost = jobOptions.OriginatingHost;
        printJob.TimeAtProcessing = jobOptions.TimeAtProcessing;
        printJob.TimeAtCreation = jobOptions.TimeAtCreation;

        var splittedUserName = printJob.UserName.Split(@"\", 2);
        if (splittedUserName.Length == 1)
        {
            printJob.UserInfo = new User
            {
                Domain = jobOptions.OriginatingHost,
                Name = printJob.UserName,
                DomainType = DomainType.Local
            };
        }
        else
        {
            printJob.UserInfo = new User
            {
                Domain = splittedUserName[0],
                Name = splittedUserName[1],
                DomainType = DomainType.Network
            };
            printJob.UserName = splittedUserName[1];
        }

        // Runs after both branches, so a local user whose originating host was "localhost" also
        // gets the machine name. The comparison is exact and case-sensitive.
        if (printJob.UserInfo.Domain == "localhost")
        {
            printJob.UserInfo.Domain = Environment.MachineName;
        }

        if (printJob.OriginatingHost == "localhost")
        {
            printJob.OriginatingHost = Environment.MachineName;
        }
    }
}
