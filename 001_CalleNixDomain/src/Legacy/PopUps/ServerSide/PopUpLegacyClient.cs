/*
 * Shows popups on a legacy agent at the print job's originating host. CallPopUp builds a
 * LiteCommunicationRequest from the job and bounds the exchange with a timeout token linked to the
 * caller's token, then hands off to ProcessPopUp. ProcessPopUp picks a branch by the generic type
 * argument, fills request fields as strings, posts them through IPopUpLegacyHttpClient and maps
 * the string reply to a PopUpResult. A reply whose UserAction is not "1" becomes a
 * UserCanceledException, and cancellation of either token surfaces the same way from CallPopUp.
 * The identity properties read from the wrapped job, and the queue-related members have empty
 * bodies.
 */
using Microsoft.AspNetCore.SignalR;
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Legacy.ExternalServices;
using CalleNix.Domain.Legacy.LegacyGlobalization;
using CalleNix.Domain.Legacy.Models;
using CalleNix.Domain.Models;
using System.Text;

namespace CalleNix.Domain.Legacy.PopUps.ServerSide
{
    /// <summary>
    /// Wraps a single print job; its host, user info and settings feed every request this instance
    /// sends.
    /// </summary>
    public class PopUpLegacyClient : IPopUpUser
    {
        /// <summary>
        /// Source of the request base, the target host and the identity values; it is only read
        /// here.
        /// </summary>
        readonly PrintJob legacyJob;
        readonly IPopUpLegacyHttpClient popUpLegacyHttpClient;
        readonly ILegacyGlobalization legacyGlobalization;

        public ISingleClientProxy Client { get; }

        public string ConnectionId => string.Empty;


        public string UserName => legacyJob.UserInfo.Name;

        public string DomainName => legacyJob.UserInfo.Domain;

        /// <summary>
        /// MachineName and Address both return the originating host, which is also where every
        /// popup request is sent.
        /// </summary>
        public string MachineName => legacyJob.OriginatingHost;

        public string Address => legacyJob.OriginatingHost;

        public bool Legacy => true;

        public PopUpLegacyClient(PrintJob legacyJob, IPopUpLegacyHttpClient popUpLegacyHttpClient, ILegacyGlobalization legacyGlobalization)
        {
            this.legacyJob = legacyJob;
            this.popUpLegacyHttpClient = popUpLegacyHttpClient;
            this.legacyGlobalization = legacyGlobalization;
        }

        /// <summary>
        /// Runs one popup and returns its result or throws. The expiration travels as whole
        /// milliseconds, so 90 seconds becomes "90000" and any fraction of a millisecond is
        /// truncated. Caller cancellation or expiry becomes UserCanceledException; other exceptions
        /// propagate unchanged.
        /// </summary>
        public async Task<PopUpResult?> CallPopUp<T>(T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken)
        {
            LiteCommunicationRequest request = LiteCommunicationRequest.CreateFromPrintJob(legacyJob);
            request.PopupExpiration = ((long)popUpExpiration.TotalMilliseconds).ToString();

            using CancellationTokenSource popupcToken = new CancellationTokenSource();
            // Either the caller's token or the local timer now cancels the work. Using
            // declarations unwind in reverse order, so this registration is disposed before the
            // source and a late caller cancel cannot reach a disposed source.
            await using var reg = cToken.Register(popupcToken.Cancel);

            // The timer starts only after linking, so the expiration covers the whole round trip
            // to the host, including the user's response time.
            popupcToken.CancelAfter(popUpExpiration);
            try
            {
                PopUpResult? result = await ProcessPopUp(request, input, popUpExpiration, sensitiveData, popupcToken.Token);
                return result;
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // Timeout and caller cancellation both land here, so the message cannot tell which
                // of the two fired.
                throw new UserCanceledException($"Job processing canceled. Probably due to timeout: {ex.Message}");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Dispatches on the exact type T, not on the runtime type of input, so a subclass passed
        /// as T matches no branch. The alert, auth and chargeback branches await the host's reply;
        /// the error branch does not.
        /// </summary>
        private async Task<PopUpResult?> ProcessPopUp<T>(LiteCommunicationRequest request, T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken)
        {
            if (typeof(T) == typeof(AlertPopUpInput))
            {
                AlertPopUpInput? inputM = input as AlertPopUpInput;
                // Since T was just checked, the cast can only give null when input itself is null.
                if (inputM == null)
                {
                    throw new InvalidOperationException("Input is not of expected type AuthPopUpInput");
                }

                // Choosing "conversion" needs only one offered conversion; for example, a
                // Conversion with just Duplex set still selects it. Without either, the function
                // is "result".
                if (inputM.Conversion?.Mono != null || inputM.Conversion?.Duplex != null)
                {
                    request.Function = "conversion";
                }
                else
                {
                    request.Function = "result";
                }

                request.AllowChangeJobTitle = inputM.AllowJobTitleChange ? "1" : "0";
                request.DecimalPlaces = inputM.DecimalPlaces.ToString();
                // Capped at 5 because the request has only five message slots; messages beyond the
                // fifth are dropped.
                request.TotalMessages = Math.Min(inputM.AlertMessages.Count, 5).ToString();
                // With no quota type, QuotasType is still sent as "1", while Quotas is "false".
                request.QuotasType = inputM.QuotaType != QuotaValueType.None ? ((int)inputM.QuotaType).ToString() : "1";
                request.Quotas = inputM.QuotaType != QuotaValueType.None ? "true" : "false";
                // Invariant culture keeps a dot as the decimal separator whatever the server
                // locale, so 1.5 is sent as "1.5" and never "1,5".
                request.CostPrint = inputM.JobCost.ToString(System.Globalization.CultureInfo.InvariantCulture);
                request.MonoDiscount = inputM.MonoDiscount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                request.DuplexDiscount = inputM.DuplexDiscount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                request.DuplexMonoDiscount = inputM.DuplexMonoDiscount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                request.ShowMFDCosts = inputM.ShowJobCost ? "1" : "0";
                // Cleared here and set again below only when the matching conversion exists.
                request.ConvertDuplexBehavior = "";
                request.ConvertMonoBehavior = "";

                // A block type takes precedence over the icon, so a blocked job with a
                // Confirmation icon still gets JobAllowance "3" and prefix "3". When there is no
                // block and the icon is neither Warning nor Confirmation, JobAllowance is left
                // unchanged and the prefix stays "2".
                string alertMessageStart = "2";
                if (inputM.BlockType == BlockType.InsufficientQuotas || inputM.BlockType == BlockType.BlockedByPolicy)
                {
                    request.JobAllowance = "3";
                    alertMessageStart = "3";

                }
                else if (inputM.AlertIcon == AlertMessageIcon.Warning)
                {
                    request.JobAllowance = "4";
                    alertMessageStart = "2";
                }
                else if (inputM.AlertIcon == AlertMessageIcon.Confirmation)
                {
                    request.JobAllowance = "2";
                    alertMessageStart = "4";
                }

                // Each message is the prefix, a "¬" separator and the globalized text; for
                // example, a Warning alert's first message becomes "2¬" followed by its text.
                if (inputM.AlertMessages.Count >= 1)
                {
                    request.Message1 = alertMessageStart + "¬" + legacyGlobalization.Globalize(inputM.AlertMessages[0]);
                }

                if (inputM.AlertMessages.Count >= 2)
                {
                    request.Message2 = alertMessageStart + "¬" + legacyGlobalization.Globalize(inputM.AlertMessages[1]);
                }

                if (inputM.AlertMessages.Count >= 3)
                {
                    request.Message3 = alertMessageStart + "¬" + legacyGlobalization.Globalize(inputM.AlertMessages[2]);
                }

                if (inputM.AlertMessages.Count >= 4)
                {
                    request.Message4 = alertMessageStart + "¬" + legacyGlobalization.Globalize(inputM.AlertMessages[3]);
                }

                if (inputM.AlertMessages.Count >= 5)
                {
                    request.Message5 = alertMessageStart + "¬" + legacyGlobalization.Globalize(inputM.AlertMessages[4]);
                }

                // A blocked job shows the current balance; otherwise the balance after this job is
                // shown. For Page, 100 pages minus 10 mono and 5 color gives "85". For
                // PagesMonoColor, mono 50 and color 20 minus the same pages gives "40/15". Other
                // quota types leave QuotasBalance unchanged.
                switch (inputM.QuotaType)
                {
                    case QuotaValueType.Page:
                        if (inputM.BlockType != BlockType.None)
                        {
                            request.QuotasBalance = inputM.Quotas.Pages.ToString();
                        }
                        else
                        {
                            request.QuotasBalance = (inputM.Quotas.Pages - inputM.MonoPages - inputM.ColorPages).ToString();
                        }
                        break;
                    case QuotaValueType.PagesMonoColor:
                        if (inputM.BlockType != BlockType.None)
                        {
                            request.QuotasBalance = $"{inputM.Quotas.Mono}/{inputM.Quotas.Color}";
                        }
                        else
                        {
                            request.QuotasBalance = $"{inputM.Quotas.Mono - inputM.MonoPages}/{inputM.Quotas.Color - inputM.ColorPages}";
                        }
                        break;
                    case QuotaValueType.Cost:
                        if (inputM.BlockType != BlockType.None)
                        {
                            request.QuotasBalance = inputM.Quotas.Money.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            request.QuotasBalance = (inputM.Quotas.Money - inputM.JobCost).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        break;
                }

                // An optional conversion is sent as "suggest"; otherwise it is sent as "required".
                if (inputM.Conversion?.Mono != null)
                {
                    request.ConvertMonoBehavior = inputM.Conversion?.Mono.Optional ?? false ? "suggest" : "required";
                }

                if (inputM.Conversion?.Duplex != null)
                {
                    request.ConvertDuplexBehavior = inputM.Conversion?.Duplex.Optional ?? false ? "suggest" : "required"; ;
                }

                // Awaited under the linked token, so the timeout aborts a host that never answers.
                AlertLegacyPopUpResponse output = await popUpLegacyHttpClient.LiteCommunication<AlertLegacyPopUpResponse>(legacyJob.OriginatingHost, request, cToken);

                // Only "1" counts as acceptance; any other value, including null, cancels the job
                // by exception instead of returning a result.
                if (output.UserAction != "1")
                {
                    throw new UserCanceledException("Job canceled. User action");
                }

                // Each "1" flag from the host becomes true; any other value means no conversion.
                return new PopUpResult
                {
                    UserAction = UserAction.Ok,
                    ConvertToMono = output.ConvertMono == "1",
                    ConvertToDuplex = output.ConvertDuplex == "1",
                    NewJobTitle = output.NewJobTitle
                };

            }
            else if (typeof(T) == typeof(AuthPopUpInput))
            {
                AuthPopUpInput? inputM = input as AuthPopUpInput;
                if (inputM == null)
                {
                    throw new InvalidOperationException("Input is not of expected type AuthPopUpInput");
                }

                // The job's PinAuthentication setting picks the function; the input has no say in
                // it.
                request.Function = legacyJob.Settings.PinAuthentication ? "pinAuthentication" : "authentication";
                // Domains are joined with "¬", so ["A","B"] becomes "A¬B", and an empty list gives
                // an empty string.
                request.DomainList = string.Join("¬", inputM.Domains);
                request.LoginError = legacyGlobalization.Globalize(inputM.Error);


                AuthenticationLegacyPopUpResponse output = await popUpLegacyHttpClient.LiteCommunication<AuthenticationLegacyPopUpResponse>(legacyJob.OriginatingHost, request, cToken);

                if (output.UserAction != "1")
                {
                    throw new UserCanceledException("Job canceled. User action");
                }

                // The host reply has one Password field, and it fills both Password and Pin.
                return new PopUpResult
                {
                    UserAction = UserAction.Ok,
                    User = output.UserName,
                    Password = output.Password,
                    Domain = output.DomainName,
                    Pin = output.Password
                };
            }
            else if (typeof(T) == typeof(ChargebackPopUpInput))
            {
                ChargebackPopUpInput? inputM = input as ChargebackPopUpInput;
                if (inputM == null)
                {
                    throw new InvalidOperationException("Input is not of expected type AuthPopUpInput");
                }

                request.Function = "finality";
                request.AllowChangeJobTitle = inputM.AllowJobTitleChange ? "1" : "0";
                request.AllowedEmptyAccount = inputM.Chargeback.AllowEmptyAccount ? "1" : "0";
                request.BillingPrivateEnable = inputM.Chargeback.PrivateAccountsEnabled ? "1" : "0";
                request.BillingTargetDisplay = legacyGlobalization.Globalize(inputM.Chargeback.Aliases.Finality);
                request.CorporateDisplay = legacyGlobalization.Globalize(inputM.Chargeback.Aliases.Corporate);
                request.AccountDisplay = legacyGlobalization.Globalize(inputM.Chargeback.Aliases.Account);
                // The accounts flag is "1" only when at least one account is offered.
                request.BillingAccountEnable = inputM.Chargeback.Accounts.Count > 0 ? "1" : "0";

                // Each account is one record of AccountID, Code and Name separated by "¬" and
                // ended by a carriage return; id 7, code "P1", name "Lab" gives 7¬P1¬Lab followed
                // by the carriage return.
                StringBuilder projectList = new StringBuilder();
                foreach (var account in inputM.Chargeback.Accounts)
                {
                    projectList.Append(account.AccountID).Append("¬").Append(account.Code).Append("¬").Append(account.Name).Append("\r");
                }

                request.ProjectList = projectList.ToString();

                ChargebackLegacyPopUpResponse output = await popUpLegacyHttpClient.LiteCommunication<ChargebackLegacyPopUpResponse>(legacyJob.OriginatingHost, request, cToken);

                if (output.UserAction != "1")
                {
                    throw new UserCanceledException("Job canceled. User action");
                }

                // Finality "2" marks a corporate account and "1" a private one; any other value
                // sets neither. Code is always empty.
                return new PopUpResult
                {
                    UserAction = UserAction.Ok,
                    Code = string.Empty,
                    AccountId = output.ProjectID,
                    CorporateAccount = output.Finality == 2.ToString(),
                    PrivateAccount = output.Finality == 1.ToString(),
                    NewJobTitle = output.NewJobTitle
                };
            }
            else if (typeof(T) == typeof(ErrorPopupInput))
            {
                ErrorPopupInput? inputM = input as ErrorPopupInput;
                if (inputM == null)
                {
                    throw new InvalidOperationException("Input is not of expected type AuthPopUpInput");
                }

                request.Function = "error";
                request.ErrorMessage = legacyGlobalization.Globalize(inputM.ErrorMessage);

                // user legacy just wants to show an information message
                popUpLegacyHttpClient.LiteCommunication<AuthenticationLegacyPopUpResponse>(legacyJob.OriginatingHost, request, cToken)
                    .ContinueWith(_ => { });

                // The send is started without awaiting, and its continuation discards the outcome,
                // so Ok is returned without waiting for or checking the host's reply.
                return new PopUpResult
                {
                    UserAction = UserAction.Ok
                };
            }

            // Reached by any other T, including subclasses of the handled input types.
            throw new NotImplementedException("This legacy popup is not supported");
        }

        /// <summary>
        /// Does nothing
        /// Only implemented for compatibility with new popups
        /// </summary>
        /// <param name="virtualQueueId"></param>
        public void DeleteVirtualQueue(Guid virtualQueueId)
        {
        }

        /// <summary>
        /// NOT IMPLEMENTED
        /// </summary>
        public void KillPopUps()
        {
        }

        public void AddQueueToContingencyCache(string printerName, string networkAddress)
        {
            //sem nada legacy
        }
    }
}
