/*
 * Immutable queue summary whose properties must all be set at construction. EnableAccounting is
 * nullable, unlike the secure-print and default-accounting flags.
 */
using CalleNix.Domain.Abstractions;

namespace CalleNix.Domain.Models;

public class PrintQueuesGetResult
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required bool? EnableAccounting { get; init; }
    public required bool EnableSecurePrint { get; init; }
    public required bool DefaultEnableAccounting { get; init; }
}
