/*
 * Fills in the stamp text of a job's stamp settings. Type 1 gets a new random GUID written as 32
 * hex characters with no hyphens. Any other type has its placeholders replaced with the job's user
 * name, domain, current date and time, originating host and printer name.
 */
using System;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;

namespace CalleNix.Domain.Features.Policies.Conversion
{
    public static class SecurityTagHelper
    {
        public static StampLogon ConfigureSecurityTag(PrintJob job)
        {
            // The job's own StampLogon object is modified and returned, so after the first call
            // its placeholders are already replaced.
            StampLogon? stampLogon = job.StampLogon;
            if (stampLogon == null)
            {
                throw new JobProcessException("Error applying security tag. StampLogon is null");
            }

            if (stampLogon.StampLogonType == 1)
            {
                string guidString = Guid.NewGuid().ToString().Replace("-", "");
                stampLogon.StampLogonText = guidString;
            }
            else
            {
                // The '/' in the date format is replaced by the current culture's date separator,
                // so the output may not contain slashes.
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
}
