/*
 * Turns a legacy "result" or "conversion" request, whose fields all arrive as strings, into an
 * alert popup input, shows it to one user through IPopUpUser, and maps the answer back into a
 * legacy response. Malformed numbers fall back to defaults instead of throwing. The job allowance
 * code sets the block state and icon, and that block state then decides whether the quota balance
 * shown adds back the job's own usage. A UserCanceledException from the popup becomes UserAction
 * "0"; any other exception reaches the caller.
 */
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Legacy.PopUps.ClientSide
{
    public class LegacyClientAlertPopUp : ILegacyClientPopUp
    {
        private readonly IPopUpUser popUpUser;

        public LegacyClientAlertPopUp(IPopUpUser popUpUser)
        {
            this.popUpUser = popUpUser;
        }

        /// <summary>
        /// Returns an AlertLegacyPopUpResponse when the popup completes and a plain
        /// LiteCommunicationResponse on user cancel, which is why the result type is object.
        /// </summary>
        public async Task<object> Show(LiteCommunicationRequest liteCommunicationRequest, CancellationToken cancellationToken)
        {
            if (liteCommunicationRequest.Function != "result" && liteCommunicationRequest.Function != "conversion")
            {
                throw new NotSupportedException("Unsupported function: " + liteCommunicationRequest.Function);
            }

            // Each TryParse below replaces a missing or malformed value with a default; the int
            // parses use the current culture.
            if (!int.TryParse(liteCommunicationRequest.DecimalPlaces, out var decimalPlaces))
            {
                decimalPlaces = 5;
            }

            if (!int.TryParse(liteCommunicationRequest.PopupExpiration, out var popupExpiration))
            {
                // Expiration arrives in milliseconds and is divided by 1000 with integer division
                // when the input is built, so the default 60000 becomes 60 seconds, 1500 becomes
                // 1, and anything under 1000 becomes 0.
                popupExpiration = 60 * 1000;
            }

            if (!int.TryParse(liteCommunicationRequest.PagesColor, out var pagesColor))
            {
                pagesColor = 0;
            }

            if (!int.TryParse(liteCommunicationRequest.PagesMono, out var pagesMono))
            {
                // The default of one mono page and zero colour pages also feeds the quota add-back
                // further down.
                pagesMono = 1;
            }

            if (!int.TryParse(liteCommunicationRequest.JobQuality, out var jobQuality))
            {
                jobQuality = 150;
            }

            if (!int.TryParse(liteCommunicationRequest.TotalMessages, out var totalMessages))
            {
                totalMessages = 0;
            }

            // Quotas are shown only when QuotasType parses as a QuotaValueType (this overload is
            // case-sensitive and also accepts numeric strings) and Quotas is "true" in any case;
            // otherwise None skips the quota block below.
            if (!Enum.TryParse(liteCommunicationRequest.QuotasType, out QuotaValueType quotaType) ||
                !liteCommunicationRequest.Quotas.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                quotaType = QuotaValueType.None;
            }

            // Cost and discounts are parsed with the invariant culture, so "1.25" means 1.25 on
            // any machine locale; a failed parse gives 0.
            if (!double.TryParse(liteCommunicationRequest.CostPrint, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var costPrint))
            {
                costPrint = 0;
            }

            if (!double.TryParse(liteCommunicationRequest.MonoDiscount, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var monoDiscount))
            {
                monoDiscount = 0;
            }

            if (!double.TryParse(liteCommunicationRequest.DuplexDiscount, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var duplexDiscount))
            {
                duplexDiscount = 0;
            }

            if (!double.TryParse(liteCommunicationRequest.DuplexMonoDiscount, NumberStyles.Float, CultureInfo.InvariantCulture,
                out var duplexMonoDiscount))
            {
                duplexMonoDiscount = 0;
            }

            // The title falls back to OriginalDocName when DocName is null, empty or whitespace,
            // and each flag is true only for the exact string "1". Both conversion options start
            // as null and are filled in only further down.
            var popUpInput = new AlertPopUpInput
            {
                PopUpExpiration = popupExpiration / 1000,
                JobTitle = !string.IsNullOrWhiteSpace(liteCommunicationRequest.DocName)
                    ? liteCommunicationRequest.DocName : liteCommunicationRequest.OriginalDocName,
                PrinterName = liteCommunicationRequest.PrinterName,
                ColorPages = pagesColor,
                MonoPages = pagesMono,
                PaperName = liteCommunicationRequest.Paper,
                Quality = jobQuality,
                AllowJobTitleChange = liteCommunicationRequest.AllowChangeJobTitle == "1",
                Duplex = liteCommunicationRequest.Duplex == "1",
                DecimalPlaces = decimalPlaces,
                ShowJobCost = liteCommunicationRequest.ShowMFDCosts == "1",
                QuotaType = quotaType,
                JobCost = costPrint,
                MonoDiscount = monoDiscount,
                DuplexDiscount = duplexDiscount,
                DuplexMonoDiscount = duplexMonoDiscount,
                Conversion = new PopUpConversion
                {
                    Duplex = null,
                    Mono = null
                }
            };

            // Allowance 2 gives a warning and 3 a policy block with title edits turned off. 4
            // gives a notice. Any other or unparseable value leaves BlockType and AlertIcon at the
            // input's own defaults.
            if (int.TryParse(liteCommunicationRequest.JobAllowance, out var jobAllowance))
            {
                switch (jobAllowance)
                {
                    case 2:
                        popUpInput.BlockType = BlockType.NotBlocked;
                        popUpInput.AlertIcon = AlertMessageIcon.Warning;
                        break;
                    case 3:
                        popUpInput.BlockType = BlockType.BlockedByPolicy;
                        popUpInput.AlertIcon = AlertMessageIcon.Block;
                        // Turning this off here also stops a NewJobTitle from being copied into
                        // the response later.
                        popUpInput.AllowJobTitleChange = false;
                        break;
                    case 4:
                        popUpInput.BlockType = BlockType.NotBlocked;
                        popUpInput.AlertIcon = AlertMessageIcon.Notify;
                        break;
                    default:
                        break;
                }
            }

            // TotalMessages says how many of the five fixed message fields are read, in order: 0
            // or a negative count adds none, and counts above 5 stop at Message5. Each message
            // keeps only the text after its last "¬", so "code¬Quota low" gives "Quota low", and
            // text without "¬" is kept whole.
            if (totalMessages >= 1)
            {
                popUpInput.AlertMessages.Add(liteCommunicationRequest.Message1.Split("¬").Last());
            }

            if (totalMessages >= 2)
            {
                popUpInput.AlertMessages.Add(liteCommunicationRequest.Message2.Split("¬").Last());
            }

            if (totalMessages >= 3)
            {
                popUpInput.AlertMessages.Add(liteCommunicationRequest.Message3.Split("¬").Last());
            }

            if (totalMessages >= 4)
            {
                popUpInput.AlertMessages.Add(liteCommunicationRequest.Message4.Split("¬").Last());
            }

            if (totalMessages >= 5)
            {
                popUpInput.AlertMessages.Add(liteCommunicationRequest.Message5.Split("¬").Last());
            }

            // The balance is parsed according to the chosen quota type, and a parse failure turns
            // QuotaType back to None. When the job is NotBlocked, its own usage is added back; for
            // example, a page balance of 10 with 3 mono and 2 colour pages shows 15.
            if (!string.IsNullOrWhiteSpace(liteCommunicationRequest.QuotasBalance))
            {
                switch (popUpInput.QuotaType)
                {
                    case QuotaValueType.Page:
                        if (int.TryParse(liteCommunicationRequest.QuotasBalance, out var quotasBalance))
                        {
                            popUpInput.Quotas = new PopUpQuotasInfo
                            {
                                Pages = popUpInput.BlockType == BlockType.NotBlocked
                                    ? quotasBalance + pagesMono + pagesColor : quotasBalance
                            };
                        }
                        else
                        {
                            popUpInput.QuotaType = QuotaValueType.None;
                        }
                        break;
                    case QuotaValueType.PagesMonoColor:
                        // Expects exactly two parts such as "40/12" (mono, then colour); unlike
                        // the cost values, these doubles use the current culture.
                        var values = liteCommunicationRequest.QuotasBalance.Split("/");
                        if (values.Length == 2 && double.TryParse(values[0], out var balanceMono) && double.TryParse(values[1], out var balanceColor))
                        {
                            popUpInput.Quotas = new PopUpQuotasInfo
                            {
                                Mono = popUpInput.BlockType == BlockType.NotBlocked ? balanceMono + pagesMono : balanceMono,
                                Color = popUpInput.BlockType == BlockType.NotBlocked ? balanceColor + pagesColor : balanceColor
                            };
                        }
                        else
                        {
                            popUpInput.QuotaType = QuotaValueType.None;
                        }
                        break;
                    case QuotaValueType.Cost:
                        // With a balance of 5.00 and a costPrint of 0.75, an unblocked job shows
                        // 5.75.
                        if (double.TryParse(liteCommunicationRequest.QuotasBalance, NumberStyles.Float, CultureInfo.InvariantCulture, out var balance))
                        {
                            popUpInput.Quotas = new PopUpQuotasInfo
                            {
                                Money = popUpInput.BlockType == BlockType.NotBlocked ? balance + costPrint : balance
                            };
                        }
                        else
                        {
                            popUpInput.QuotaType = QuotaValueType.None;
                        }
                        break;
                    default:
                        break;
                }
            }

            // "suggest" makes conversion optional and "required" makes it mandatory; any other
            // value leaves the option null. Duplex below follows the same rule.
            if (liteCommunicationRequest.ConvertMonoBehavior == "suggest")
            {
                popUpInput.Conversion.Mono = new PopUpConversionInfo
                {
                    Optional = true,
                };
            }
            else if (liteCommunicationRequest.ConvertMonoBehavior == "required")
            {
                popUpInput.Conversion.Mono = new PopUpConversionInfo
                {
                    Optional = false,
                };
            }

            if (liteCommunicationRequest.ConvertDuplexBehavior == "suggest")
            {
                popUpInput.Conversion.Duplex = new PopUpConversionInfo
                {
                    Optional = true,
                };
            }
            else if (liteCommunicationRequest.ConvertDuplexBehavior == "required")
            {
                popUpInput.Conversion.Duplex = new PopUpConversionInfo
                {
                    Optional = false,
                };
            }

            try
            {
                var result = await popUpUser.CallPopUp(
                    popUpInput,
                    TimeSpan.FromSeconds(popUpInput.PopUpExpiration),
                    true,
                    cancellationToken);

                // Any completed popup answers with UserAction "1", and each conversion choice is
                // sent as "1" or "0".
                var response = new AlertLegacyPopUpResponse
                {
                    UserAction = "1",
                    ConvertMono = result.ConvertToMono ? "1" : "0",
                    ConvertDuplex = result.ConvertToDuplex ? "1" : "0"
                };

                // A new title is passed on only if title editing is still allowed after the
                // allowance handling and the popup returned one.
                if (popUpInput.AllowJobTitleChange && result.NewJobTitle is not null)
                {
                    response.NewJobTitle = result.NewJobTitle;
                }

                return response;
            }
            catch (UserCanceledException)
            {
                // Abort operation when user cancel printing
                return new LiteCommunicationResponse
                {
                    UserAction = "0"
                };
            }
        }
    }
}
