/*
 * Stamps a security text onto every page of a job's PDF. The constructor registers the Unix fonts
 * folder with the font repository so that Courier can be found. ApplySecurityTag fills in the
 * stamp text through SecurityTagHelper, builds one text stamp, adds it to each page and flags the
 * job for a new print job. Any failure is logged, recorded through the conversion helper and
 * reported as false.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.ParserModels;
using CalleNix.Domain.Models.Settings.Host;
using Serilog;

namespace CalleNix.Domain.Features.Policies.Conversion
{
    public class CupsSecurityTag : ISecurityTag
    {
        private readonly IConversionHelper conversionHelper;

        public CupsSecurityTag(IConversionHelper conversionHelper)
        {
            this.conversionHelper = conversionHelper;
            // Fonts are loaded, the folder source is added, and the repository is reloaded, so
            // fonts in that folder are visible to the FindFont call in GetTextStamp.
            FontRepository.LoadFonts();
            var unixFontFolder = new FolderFontSource(ServiceDefaults.UnixFontsPath);
            FontRepository.Sources.Add(unixFontFolder);
            FontRepository.ReloadFonts();
        }

        public bool ApplySecurityTag(PrintJob job)
        {
            try
            {
                if (job.PdfDocument == null)
                {
                    throw new JobProcessException("PdfDocument is null");
                }

                JobContext.Logger.Information("Applying security tag for job {0}", job.JobId);

                StampLogon stampLogon = SecurityTagHelper.ConfigureSecurityTag(job);
                JobContext.Logger.Debug("SecurityTag text: {0}", stampLogon.StampLogonText);

                TextStamp textStamp = GetTextStamp(job, stampLogon);

                // The same stamp instance is added to every page.
                foreach (Page page in job.PdfDocument.Pages)
                {
                    page.AddStamp(textStamp);
                }

                job.RequestNewCupsJob = true;
                return true;
            }
            catch (Exception ex)
            {
                conversionHelper.SetupSecurityTagErrorMsg(job);
                JobContext.Logger.Error("Error while applying security tag: {0}", ex);
            }

            return false;
        }

        /// <summary>
        /// Positions the stamp by border and offset. Invalid, Left and Right borders rotate the
        /// text along a side; the other borders run it along the top or bottom. An offset below 500
        /// is measured from the left or top. An offset of 500 or more is measured from the right or
        /// bottom as offset minus 500, so 120 gives a margin of 120 and 520 gives a margin of 20.
        /// </summary>
        private TextStamp GetTextStamp(PrintJob job, StampLogon stampLogon)
        {
            var textStamp = new TextStamp(stampLogon.StampLogonText);
            textStamp.TextState.Font = FontRepository.FindFont("Courier");
            // The text is drawn 6 larger than the configured size, so a size of 8 prints at 14.
            textStamp.TextState.FontSize = stampLogon.FontSize + 6;
            textStamp.TextState.ForegroundColor = Color.Black;
            var securityLocation = stampLogon.Border;

            if (securityLocation == SecPosition.Invalid || securityLocation == SecPosition.Left || securityLocation == SecPosition.Right)
            {
                if (job.Settings.TagBorderOffset < 500)
                {
                    textStamp.HorizontalAlignment = HorizontalAlignment.Left;
                    textStamp.VerticalAlignment = VerticalAlignment.Center;
                    textStamp.RotateAngle = 90;
                    textStamp.LeftMargin = job.Settings.TagBorderOffset;
                }
                else
                {
                    textStamp.HorizontalAlignment = HorizontalAlignment.Right;
                    textStamp.VerticalAlignment = VerticalAlignment.Center;
                    textStamp.RotateAngle = -90;
                    textStamp.RightMargin = -500 + job.Settings.TagBorderOffset;
                }
            }
            else
            {
                if (job.Settings.TagBorderOffset < 500)
                {
                    textStamp.VerticalAlignment = VerticalAlignment.Top;
                    textStamp.HorizontalAlignment = HorizontalAlignment.Center;
                    textStamp.RotateAngle = 0;
                    textStamp.TopMargin = job.Settings.TagBorderOffset;
                }
                else
                {
                    textStamp.VerticalAlignment = VerticalAlignment.Bottom;
                    textStamp.HorizontalAlignment = HorizontalAlignment.Center;
                    textStamp.RotateAngle = 0;
                    textStamp.BottomMargin = -500 + job.Settings.TagBorderOffset;
                }
            }

            return textStamp;
        }
    }
}
