/*
 * Applies a security tag on Windows through the native security library. It passes the job's spool
 * file name, the stamp settings and the job's layout and insertion settings. Any result other than
 * true from the library sets the security-tag error through the conversion helper and returns
 * false. This includes running on another platform and any exception, which is also logged.
 */
using System;
using System.Runtime.InteropServices;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Policies.Conversion
{
    public class WinSecurityTag : ISecurityTag
    {
        private readonly ISecurityLib securityLib;
        private readonly IRuntimeHelper runtimeHelper;
        private readonly IConversionHelper conversionHelper;

        public WinSecurityTag(ISecurityLib securityLib, IRuntimeHelper runtimeHelper, IConversionHelper conversionHelper)
        {
            this.securityLib = securityLib;
            this.runtimeHelper = runtimeHelper;
            this.conversionHelper = conversionHelper;
        }

        public bool ApplySecurityTag(PrintJob job)
        {
            // Starts as false, so an exception anywhere before the library call still leads to the
            // error message below.
            bool result = false;

            try
            {
                if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
                {
                    throw new NotSupportedException("WinSecurityTag is not supported on Linux");
                }

                JobContext.Logger.Information("Applying security tag for job {0}", job.JobId);

                StampLogon stampLogon = SecurityTagHelper.ConfigureSecurityTag(job);
                JobContext.Logger.Debug("SecurityTag text: {0}", stampLogon.StampLogonText);

                result = securityLib.InsertSecurity(job.GetSPLFileName(), stampLogon.StampLogonText, stampLogon.Border, stampLogon.FontSize, stampLogon.EditInPlace, job.MultiUp, job.Duplex, job.Language, job.Settings.RemoveWhitespaceEnabled, job.Settings.TagBorderOffset, job.Settings.XLSInsertionMode, job.Settings.InsertOnBlankPage);
            }
            catch (Exception ex)
            {
                JobContext.Logger.Error("Error while applying security tag: {0}", ex);
            }

            // A false return from the library is not logged here; only the error message is set.
            if (!result)
            {
                conversionHelper.SetupSecurityTagErrorMsg(job);
            }

            return result;
        }
    }
}
