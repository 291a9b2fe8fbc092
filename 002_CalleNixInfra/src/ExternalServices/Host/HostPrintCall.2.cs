/*
 * Sends print authorization and job cost requests to the host through IHostHttpClient, each
 * argument a JSON-serialized view of the same PrintJob. PrintCall treats a null or unsuccessful
 * reply as a failure and throws JobProcessException, while GetJobCost returns null in those cases.
 */
using System.Text.Json;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;

namespace CalleNix.Infra.ExternalServices.Host;

public class HostPrintCall(IHostHttpClient hostHttpClient, IStrongNameCreator strongNameCreator) : IHostPrintCall
{
    public async Task<HostPrintResult?> PrintCall(PrintJob job, CancellationToken cToken)
    {
        var methodParameters = GetLocalPrintParameters(job);

        var remotePrintResult =
            await hostHttpClient.Print(methodParameters, cToken);

        if (remotePrintResult is null || remotePrintResult.Result != HostRequestResult.Success)
        {
            // With a null reply the message ends without an error description.
            throw new JobProcessException("Error during print authorization. " + remotePrintResult?.ErrorDescription);
        }

        return remotePrintResult;
    }

    private string[] GetLocalPrintParameters(PrintJob job)
    {
        // Only the print call carries the strong name; the cost call below sends the user and job
        // parts alone.
        return new[]
        {
            strongNameCreator.Create(), // Service
            JsonSerializer.Serialize(HostAccessUserCredential.CreateFromJob(job)), // AccessUserCredential
            JsonSerializer.Serialize(HostAccessPrinterInfo.CreateFromJob(job)), // AccessPrinterInfo
            JsonSerializer.Serialize(HostAccessJobInfo.CreateFromJob(job)) // AccessPrintJobInfo
        };
    }

    public async Task<HostJobCostInfo?> GetJobCost(PrintJob job, CancellationToken cToken)
    {
        var methodParameters = new[]
        {
            JsonSerializer.Serialize(HostAccessUserCredential.CreateFromJob(job)),
            JsonSerializer.Serialize(HostAccessJobInfo.CreateFromJob(job))
        };
        var remoteGetJobCostResult =
            await hostHttpClient.GetJobCost(methodParameters, cToken);

        // An empty authorization list is also treated as no cost; otherwise only the first entry
        // is returned and any others are ignored.
        if (remoteGetJobCostResult is null || remoteGetJobCostResult.Result != HostRequestResult.Success ||
            remoteGetJobCostResult.JobAuthorizationList.Count == 0)
        {
            return null;
        }

        return remoteGetJobCostResult.JobAuthorizationList[0];
    }
}
