/*
 * Every minute, starts the UI caller process for all users while PopUpWithoutReboot is enabled and
 * the token is not cancelled.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.ExternalServices.UiCaller;
using Serilog;

namespace CalleNix.Application.Features
{
    public class UiCallerProcessFeature : TorrelioBackgroundService
    {
        private readonly IUiCallerStarter starter;
        private readonly IOptionsMonitor<AgentSettings> settings;

        public UiCallerProcessFeature(IUiCallerStarter starter, IOptionsMonitor<AgentSettings> settings)
        {
            this.starter = starter;
            this.settings = settings;
        }

        [Obsolete("Esse serviço tem uma vulnerabilidade do tipo https://en.wikipedia.org/wiki/Time-of-check_to_time-of-use")]
        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            // The setting is read on each iteration; once it is false the loop ends, and this
            // method does not restart it if the setting later turns true.
            while (settings.CurrentValue.PopUpWithoutReboot && !cToken.IsCancellationRequested)
            {
                try
                {
                    await starter.StartUiCallerOnAllUsers(cToken);
                }
                catch (Exception e)
                {
                    // Failures are logged and the loop waits a minute before trying again.
                    Log.Error(e, "Error while starting popup process");
                }

                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
        }
    }
}
