/*
 * Contract for checking database connectivity from given settings, returning a Result.
 */
using FluentResults;
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Infra.Commons;

public interface IDatabaseConnectionTest
{
    Task<Result> TestConnection(DatabaseSettingsApiInput input, CancellationToken cToken);
}
