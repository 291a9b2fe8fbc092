/*
 * Prepares the job's StampLogon in place, either as a random tag or as a template with its
 * placeholders filled, and returns the same object.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System;

namespace CalleNix.Domain.Features.Policies.Conversion;

public static class SecurityTagHelper
{
    public static StampLogon ConfigureSecurityTag(PrintJob job)
    {
        var stampLogon = job.StampLogon;
        if (stampLogon is null)
        {
            throw new JobProcessException("Error applying security tag. StampLogon is null");
        }

        // Type 1 gets a fresh GUID without dashes, 32 hex characters, on every call, and any
        // existing text is replaced.
        if (stampLogon.StampLogonType == 1)
        {
            var stampLogonText = Guid.NewGuid().ToString().Replace("-", "");
            stampLogon.StampLogonText = stampLogonText;
        }
        else
        {
            // The template is overwritten, so a second call finds no placeholders left. In a
            // custom format, "/" and ":" take the current culture's separators, and a null
            // replacement value removes the placeholder.
            stampLogon.StampLogonText = stampLogon.StampLogonText
                .Replace("[LOGON]", job.UserInfo.Name)
                .Replace("[DOMAIN]", job.UserInfo.Domain)
                .Replace("[DATE]", DateTime.Now.ToString("dd/MM/yyyy"))
                .Replace("[HOUR]", DateTime.Now.ToString("HH:mm:ss"))
                .Replace("[MACHINE]", job.OriginatingHost)
                .Replace("[PRINTER]", job.PrinterName);
        }

        return stampLogon;
    }
}
