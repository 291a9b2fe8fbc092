using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using CalleNix.Domain.Models;
using CalleNix.UICaller.HostBuilders;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace CalleNix.Tests.Service;

[Collection(nameof(RunningService))]
public class PopUpRoundTripTests(RunningService service)
{
    [Fact]
    public async Task PopUpSentThroughPopUpUserReturnsTheAnswerGivenAtTheDialog()
    {
        // What the person at the dialog answers, read by the CalleNixPopup stand-in.
        var answers = Path.Combine(Path.GetTempPath(), $"popup-answers-{Guid.NewGuid():N}.json");
        File.WriteAllText(answers, """{"Alert": {"UserAction": "Retain", "NewJobTitle": "renamed"}}""");
        Environment.SetEnvironmentVariable("CALLENIXPOPUP_ANSWERS", answers);

        using var uiCaller = Host.CreateDefaultBuilder()
            .ConfigureServices((context, services) => StartUp.ConfigureServices(context, services))
            .Build();
        await uiCaller.StartAsync();
        try
        {
            var clients = service.Host.Services.GetRequiredService<CalleNix.Domain.Features.PopUps.Hubs.IPopUpClients>();
            IPopUpUser? user = null;
            for (var i = 0; i < 60 && user is null; i++)
            {
                user = clients.GetUser(Environment.UserName, Environment.MachineName);
                if (user is null) await Task.Delay(500);
            }
            Assert.NotNull(user);

            var input = new AlertPopUpInput { PrinterName = "office", JobTitle = "report.pdf", AlertIcon = AlertMessageIcon.Notify };
            var result = await user!.CallPopUp(input, TimeSpan.FromSeconds(30), false, CancellationToken.None);

            Assert.Equal(UserAction.Retain, result.UserAction);
            Assert.Equal("renamed", result.NewJobTitle);
            Assert.Contains("report.pdf", File.ReadAllText(Path.Combine(Path.GetDirectoryName(answers)!, "callenix-popup.log")));
        }
        finally
        {
            await uiCaller.StopAsync();
        }
    }
}
