/*
 * Issues and removes JWT access tokens for virtual queues. GetOrCreateVirtualQueueToken needs a
 * configured public address and an existing queue. It returns the first stored token that parses
 * as a JWT and has not expired. Two flags decide whether a queue with only expired tokens, or with
 * no tokens at all, gets a fresh token or an empty string. CreateNewToken builds the claims, signs
 * the token through the JWT factory with an expiry taken from tool settings, and stores it under
 * the same id as its TokenId claim. DeleteVirtualQueueToken removes every token of a queue once
 * the queue is confirmed to exist.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Authorization;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.Settings;
using System.Security.Claims;

namespace CalleNix.Application.Services.ServerSide;

public class VirtualQueuesTokenService : IVirtualQueuesTokenService
{
    private readonly IOptionsMonitor<AgentSettings> agentSettings;
    private readonly IOptionsMonitor<ToolSettings> toolSettings;
    private readonly IPublicServerUnitOfWork unitOfWork;
    private readonly IJwtTokenFactory jwtTokenFactory;

    public VirtualQueuesTokenService(
        IOptionsMonitor<AgentSettings> agentSettings,
        IOptionsMonitor<ToolSettings> toolSettings,
        IPublicServerUnitOfWork unitOfWork,
        IJwtTokenFactory jwtTokenFactory)
    {
        this.agentSettings = agentSettings;
        this.toolSettings = toolSettings;
        this.unitOfWork = unitOfWork;
        this.jwtTokenFactory = jwtTokenFactory;
    }

    public async Task<FluentResults.Result> DeleteVirtualQueueToken(Guid virtualQueueId, CancellationToken cToken)
    {
        var virtualQueue = await unitOfWork.VirtualQueueRepository.GetById(virtualQueueId, cToken);
        if (virtualQueue == null)
        {
            // An unknown queue is reported as a failed result, not thrown.
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.VirtualQueueNotFound));
        }

        // Deletes all tokens of the queue, whether they are valid or expired.
        await unitOfWork.VirtualQueueTokenEntityRepository.DeleteByVirtualQueueId(virtualQueueId, cToken);
        return FluentResults.Result.Ok();
    }

    public async Task<FluentResults.Result<string>> GetOrCreateVirtualQueueToken(Guid virtualQueueId, bool createNewIfExpired, bool createNewIfDeleted, CancellationToken cToken)
    {
        // Without a public address, tokens are neither created nor returned, even ones already
        // stored.
        if (agentSettings.CurrentValue.PublicAddress == null)
        {
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.FeatureIsNotEnabled));
        }

        var virtualQueue = await unitOfWork.VirtualQueueRepository.GetById(virtualQueueId, cToken);
        if (virtualQueue == null)
        {
            return FluentResults.Result.Fail(new FluentResults.Error("").WithMetadata("ErrorCode", ErrorCodes.VirtualQueueNotFound));
        }

        var tokens = await unitOfWork.VirtualQueueTokenEntityRepository.GetAllByVirtualQueue(virtualQueueId, cToken);
        // Tokens that do not parse count as invalid. Expiry is compared against UTC, and the first
        // match in list order wins.
        var validToken = tokens.Find(static t => t.Value.TryParseJwt(out var jwt) && jwt.ValidTo > DateTime.UtcNow);

        // Stored tokens exist but all have expired, and renewal is off. For example, two expired
        // tokens with createNewIfExpired false give "". The empty string is a success, not a
        // failure.
        if (!createNewIfExpired && tokens.Count > 0 && validToken == null)
        {
            return string.Empty;
        }

        if (validToken != null)
        {
            return validToken.Value;
        }

        // The queue has no tokens, and creation for that case is off, so the result is "". When
        // createNewIfExpired is true and only expired tokens exist, the code reaches this point
        // with a non-zero count and creates a new token, leaving the old ones stored.
        if (!createNewIfDeleted && tokens.Count == 0)
        {
            return string.Empty;
        }
        return await CreateNewToken(virtualQueue, cToken);
    }

    private async Task<string> CreateNewToken(VirtualQueueEntity virtualQueue, CancellationToken cToken)
    {
        var tokenId = Guid.NewGuid();
        var claims = new List<Claim>(4)
        {
            new("VirtualQueueId", virtualQueue.Id.ToString()),
            new("TokenId", tokenId.ToString()),
            new("PublicAddress", agentSettings.CurrentValue.PublicAddress.ToString()),
            new("http://schemas.microsoft.com/ws/2008/06/identity/claims/role", "VirtualQueue")
        };

        // A setting of 0 gives an expiry 999 years ahead, in effect never. Any other value counts
        // days, so 30 means now plus 30 days.
        var date = toolSettings.CurrentValue.TokenExpirationTime == 0 ? DateTime.Now.AddYears(999) : DateTime.Now.AddDays(toolSettings.CurrentValue.TokenExpirationTime);
        var jwt = jwtTokenFactory.CreateBase64JwtToken(claims, "agent-api", date);

        // The row id matches the TokenId claim, which ties the stored row to the token's content.
        var entity = new VirtualQueueTokenEntity()
        {
            Id = tokenId,
            Value = jwt,
            VirtualQueueId = virtualQueue.Id
        };

        await unitOfWork.VirtualQueueTokenEntityRepository.Add(entity, cToken);

        return entity.Value;
    }
}
