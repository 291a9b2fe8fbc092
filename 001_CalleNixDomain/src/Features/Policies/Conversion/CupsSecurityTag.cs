/*
 * Stamps a security tag as a text stamp onto every page of a job's PDF document using Aspose.Pdf.
 * SecurityTagHelper supplies the tag text and layout, GetTextStamp turns them into a stamp, and
 * success marks the job as needing a new CUPS job. Fonts are registered in the constructor so that
 * the Courier lookup can see the folder given by ServiceDefaults.UnixFontsPath.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings.Host;
using System;

namespace CalleNix.Domain.Features.Policies.Conversion;

public class CupsSecurityTag : ISecurityTag
{
    private readonly IConversionHelper conversionHelper;

    public CupsSecurityTag(IConversionHelper conversionHelper)
    {
        this.conversionHelper = conversionHelper;

        // The folder source is added between the load and the reload so that the reload includes
        // it. Each new instance adds the folder again.
        FontRepository.LoadFonts();
        var fontSource = new FolderFontSource(ServiceDefaults.UnixFontsPath);
        FontRepository.Sources.Add(fontSource);
        FontRepository.ReloadFonts();
    }

    public bool ApplySecurityTag(PrintJob job)
    {
        try
        {
            if (job.PdfDocument is null)
            {
                throw new JobProcessException("PdfDocument is null");
            }

            JobContext.Logger.Information("Applying security tag for job {0}", job.JobId);

            var stampLogon = SecurityTagHelper.ConfigureSecurityTag(job);
            JobContext.Logger.Debug("SecurityTag text: {0}", stampLogon.StampLogonText);

            var stamp = GetTextStamp(job, stampLogon);

            // The same stamp instance is added to each page, so every page gets identical text and
            // placement.
            foreach (var pdfPage in job.PdfDocument.Pages)
            {
                pdfPage.AddStamp(stamp);
            }

            // This is set only on success. Any failure, including a null document, sets the
            // security tag error message and returns false instead.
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
        /// The stamp uses black Courier at the configured size plus 6. Left and Right borders
        /// produce a stamp rotated 90 degrees and centered vertically, placed left when
        /// TagBorderOffset is zero or negative and right otherwise. Every other border is centered
        /// horizontally, at the top when the offset is zero or negative and at the bottom
        /// otherwise.
        /// </summary>
        private TextStamp GetTextStamp(PrintJob job, StampLogon stampLogon)
        {
            var textStamp = new TextStamp(stampLogon.StampLogonText);
            textStamp.TextState.Font = FontRepository.FindFont("Courier");
            textStamp.TextState.FontSize = stampLogon.FontSize + 6;
            textStamp.TextState.ForegroundColor = Aspose.Pdf.Color.Black;

            switch (stampLogon.Border)
            {
                case Models.ParserModels.SecPosition.Left:
                case Models.ParserModels.SecPosition.Right:
                    if (job.Settings.TagBorderOffset <= 0)
                        textStamp.HorizontalAlignment = HorizontalAlignment.Left;
                    else
                        textStamp.HorizontalAlignment = HorizontalAlignment.Right;

                    textStamp.VerticalAlignment = VerticalAlignment.Center;
                    textStamp.RotateAngle = 90;
                    break;

                default:
                    if (job.Settings.TagBorderOffset <= 0)
                        textStamp.VerticalAlignment = VerticalAlignment.Top;
                    else
                        textStamp.VerticalAlignment = VerticalAlignment.Bottom;

                    textStamp.HorizontalAlignment = HorizontalAlignment.Center;
                    textStamp.RotateAngle = 0;
                    break;
            }

            return textStamp;
        }
    }
