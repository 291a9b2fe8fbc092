/*
 * Immutable virtual queue id, token id and public address, all required at construction.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models.VirtualQueues;

public class VirtualQueueClaims
{
    public required Guid VirtualQueueId { get; init; }
    public required Guid TokenId { get; init; }
    public required string PublicAddress { get; init; }
}
