/*
 * Builds one print log per user station for virtual-queue jobs. Jobs are grouped by station id,
 * and each station with a connected pop-up client that has no jobs gets an empty group. Each group
 * then becomes a print log through the factory, using station data loaded in a fresh DI scope. A
 * failure for one station is logged and the loop moves on. The station's last NPL date is saved
 * only when the factory reports success.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleNix.Domain.Commons.Database.Repositories;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Features.PopUps;
using CalleNix.Domain.Features.PopUps.Hubs;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class VirtualQueuesPrintLogsFeature : IVirtualQueuesPrintLogsFeature
{
    private readonly IDailyNplFeature dailyNplFeature;
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly IPublicPopUpsClients publicPopUpsClients;
    private readonly IPrintLogFactory printLogFactory;

    public VirtualQueuesPrintLogsFeature(
        IDailyNplFeature dailyNplFeature,
        IServiceScopeFactory serviceScopeFactory,
        IPublicPopUpsClients publicPopUpsClients,
        IPrintLogFactory printLogFactory
        )
    {
        this.dailyNplFeature = dailyNplFeature;
        this.serviceScopeFactory = serviceScopeFactory;
        this.publicPopUpsClients = publicPopUpsClients;
        this.printLogFactory = printLogFactory;
    }

    public async Task CreateVirtualQueuesPrintLogs(List<PrintJob> billings, CancellationToken cToken)
    {
        try
        {
            // Keyed by the station id as text; a job group and a connected client share an entry
            // only if their strings match exactly.
            Dictionary<string, List<PrintJob>> organizedBillings = [];
            OrganizeUserStationBillings(billings, organizedBillings);

            // The repository comes from a scope created here and disposed once every station has
            // been processed.
            using var scope = serviceScopeFactory.CreateScope();
            var userStationRepo = scope.ServiceProvider.GetRequiredService<IUserStationEntityRepository>();

            foreach (var stationData in organizedBillings)
            {
                try
                {
                    await CreateUserStationPrintLog(userStationRepo, stationData, cToken);
                }
                catch (Exception eIn)
                {
                    Log.Error(eIn, "Failed to create print log for the station with id \"{0}\"", stationData.Key);
                }
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to create virtual queues PrintLogs");
        }
    }

    internal void OrganizeUserStationBillings(List<PrintJob> billings, Dictionary<string, List<PrintJob>> organizedBillings)
    {
        foreach (var b in billings.Where(b => b.IsVirtualQueueJob))
        {
            var k = b.UserStationId.ToString();
            // A missing or null list is replaced by a new list stored under the key, so later jobs
            // for the same station are appended to it.
            if (!organizedBillings.TryGetValue(k, out var orgBillings) || orgBillings is null)
            {
                orgBillings = [];
                organizedBillings[k] = orgBillings;
            }
            orgBillings.Add(b);
        }
        // Connected stations with no virtual-queue job get an empty list, so a print log is still
        // attempted for them; existing groups are left unchanged.
        foreach (var k in publicPopUpsClients.GetAll().Cast<IPopUpUser>()
          .Where(userStation => !organizedBillings.TryGetValue(userStation.ConnectionId, out var orgBillings) || orgBillings is null)
          .Select(userStation => userStation.ConnectionId))
        {
            organizedBillings[k] = [];
        }
    }

    private async Task CreateUserStationPrintLog(IUserStationEntityRepository userStationRepo, KeyValuePair<string, List<PrintJob>> stationData, CancellationToken cToken)
    {
        // Keys that do not parse as a Guid are skipped with a warning rather than counted as
        // failures.
        if (!Guid.TryParse(stationData.Key, out var userStationId))
        {
            Log.Warning("Invalid user station ID: {0}", stationData.Key);
            return;
        }
        var userStation = await userStationRepo.GetById(userStationId, cToken);
        if (userStation is null)
        {
            Log.Error("User station {0} has been removed. The NPL for this station will not be created", userStationId);
            return;
        }
        var metaData = new ComputerMetaDataLog
        {
            ComputerName = userStation.HostName,
            NetworkAddresses =
            [
                new()
                {
                    IP = userStation.IpAddress,
                    MacAddress = userStation.MacAddress,
                    Mask = "255.255.255.255"
                }
            ],
            OperationalSystem = userStation.OperationalSystem,
            StrongName = userStation.Id.ToString().Replace("-", "")
        };
        // An empty collection is passed as the second argument. The last argument asks the daily
        // NPL feature whether this station is due a daily NPL.
        if (printLogFactory.CreatePrintLog(
          stationData.Value,
          [],
          metaData,
          userStation.AgentVersion,
          dailyNplFeature.ShouldGenerateDailyNpl(userStation)
        ))
        {
            await dailyNplFeature.SaveLastNplDate(userStation, userStationRepo, cToken);
        }

    }
}
