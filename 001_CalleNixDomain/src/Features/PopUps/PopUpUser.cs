/*
 * Represents one connected popup client and sends requests to it over SignalR. CallPopUp
 * serialises the input to JSON and invokes "GetUserAction" on the client. It waits at most the
 * popup's expiration plus one second, or less if the caller cancels. It returns the parsed reply
 * only for Ok or Retain and throws in every other case. KillPopUps sends a close request without
 * waiting for it.
 */
namespace CalleNix.Domain.Features.PopUps
{
    using System.Text.Json;
    using Microsoft.AspNetCore.SignalR;
    using CalleNix.Domain.Commons.Contexts;
    using CalleNix.Domain.Commons.Exceptions;

    public class PopUpUser : IPopUpUser
    {
        public ISingleClientProxy Client { get; }
        public string ConnectionId { get; }
        public string UserName { get; }
        public string DomainName { get; }
        public string MachineName { get; }
        public string Address { get; }

        public PopUpUser(string connectionId, string userName, string domainName, string machineName, string address, ISingleClientProxy client)
        {
            ConnectionId = connectionId;
            UserName= userName;
            DomainName = domainName;
            MachineName = machineName;
            Address = address;
            Client = client;
        }

        public async Task<PopUpResult> CallPopUp<T>(T input, TimeSpan popUpExpiration, bool sensitiveData, CancellationToken cToken)
        {
            using CancellationTokenSource popupcToken = new();

            // Links the caller's token to the local source, so either the caller or the timeout
            // can stop the wait.
            var cTokenReg = cToken.Register(() =>
            {
                popupcToken.Cancel();
            });

            try
            {
                // if the popup client does not answer within the maximum wait time we interpret this as not being available anymore 
                popupcToken.CancelAfter(GetMaximumWaitTime(popUpExpiration));

                string str = JsonSerializer.Serialize(input);
                JobContext.Logger.Debug($"Requesting PopUp for user: {DomainName}\\{UserName}, address: {Address}\nInput: {input}");

                string? value = await Client.InvokeAsync<string>("GetUserAction", str, popupcToken.Token);
                // An empty or blank reply is treated as the user canceling.
                if (string.IsNullOrWhiteSpace(value))
                    throw new UserCanceledException($"Job canceled. User action: {value}");
                // When sensitiveData is set the reply is kept out of the log, but the input is
                // still logged above.
                if (!sensitiveData)
                    JobContext.Logger.Debug("PopUp result: " + value);
                PopUpResult popUpResult = JsonSerializer.Deserialize<PopUpResult>(value) ?? throw new JobProcessException("Auth PopUp result is null");

                switch (popUpResult.UserAction)
                {
                    case UserAction.Retain:
                    case UserAction.Ok:
                        break;
                    default:
                        throw new UserCanceledException($"Job canceled. User action: {popUpResult.UserAction}");
                }

                return popUpResult;
            }
            finally
            {
                // The registration is disposed before the using declaration disposes the token
                // source, so a late caller cancel cannot call Cancel on a disposed source.
                await cTokenReg.DisposeAsync();
            }
        }

        public void KillPopUps()
        {
            // The send is not awaited, so a failed send is not reported to the caller.
            _ = Client.SendAsync("KillPopUps");
        }

        private static TimeSpan GetMaximumWaitTime(TimeSpan baseExpirationTime)
        {
            return baseExpirationTime + TimeSpan.FromSeconds(1);
        }
    }
}
