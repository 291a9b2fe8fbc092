/*
 * Applies a security tag on Windows by handing the job's SPL file, the tag text and the layout
 * settings to the security library. The tag text comes from SecurityTagHelper as in the PDF
 * variant. The result is the library's return value, and any false result, whether from the
 * library or from an exception, sets the security tag error message on the job.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Models;
using System;
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Features.Policies.Conversion;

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
        var ret = false;
        try
        {
            // On other platforms this throws, and the exception is caught below, so the method
            // returns false with the error message set.
            if (!runtimeHelper.IsOSPlatform(OSPlatform.Windows))
            {
                throw new NotSupportedException("WinSecurityTag is not supported on Linux");
            }

            JobContext.Logger.Information("Applying security tag for job {0}", job.JobId);
            var stampLogon = SecurityTagHelper.ConfigureSecurityTag(job);
            JobContext.Logger.Debug("SecurityTag text: {0}", stampLogon.StampLogonText);

            // Unlike the PDF variant, this does not set RequestNewCupsJob, and the job's file is
            // handed over by name.
            ret = securityLib.InsertSecurity(job.GetSPLFileName(),
                                        stampLogon.StampLogonText,
                                        stampLogon.Border,
                                        stampLogon.FontSize,
                                        stampLogon.EditInPlace,
                                        job.MultiUp,
                                        job.Duplex,
                                        job.Language,
                                        job.Settings.RemoveWhitespaceEnabled,
                                        job.Settings.TagBorderOffset,
                                        job.Settings.XLSInsertionMode,
                                        job.Settings.InsertOnBlankPage);
        }
        catch (Exception ex)
        {
            JobContext.Logger.Error("Error while applying security tag: {0}", ex);
        }

        // This single check covers both a false result from the library and a caught exception,
        // since ret stays false in the second case.
        if (!ret)
        {
            conversionHelper.SetupSecurityTagErrorMsg(job);
        }

        return ret;
    }
}
