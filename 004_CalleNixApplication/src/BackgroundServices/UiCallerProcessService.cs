/*
 * While PopUpWithoutReboot is enabled, asks the UI caller starter once a minute to start the popup
 * process for all users, logging any failure and trying again on the next pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Models.Settings;
using CalleNix.Infra.ExternalServices.UiCaller;
using Serilog;

namespace CalleNix.Application.BackgroundServices
{
    public class UiCallerProcessService : TorrelioBackgroundService
    {
        private readonly IUiCallerStarter starter;
        private readonly IOptionsMonitor<AgentSettings> settings;

        public UiCallerProcessService(IUiCallerStarter starter, IOptionsMonitor<AgentSettings> settings)
        {
            this.starter = starter;
            this.settings = settings;
        }

        [Obsolete("Esse serviço tem uma vulnerabilidade do tipo https://en.wikipedia.org/wiki/Time-of-check_to_time-of-use")]
        protected override async Task ExecuteInternalAsync(CancellationToken cToken)
        {
            // The setting is checked before each pass: if it is false at start nothing runs, and
            // once it turns false the method returns, so enabling it again does not restart this
            // loop.
            while (settings.CurrentValue.PopUpWithoutReboot && !cToken.IsCancellationRequested)
            {
                try
                {
                    await starter.StartUiCallerOnAllUsers(cToken);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while starting popup process");
                }
                await Task.Delay(TimeSpan.FromMinutes(1), cToken);
            }
            Log.Debug("UiCallerProcessService stopped");
        }
    }
}
