/*
 * Returns all settings as JSON and changes or deletes one setting by key; each change returns a
 * Result holding a string.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using System.Threading;
using System.Threading.Tasks;

public interface IAgentSettingsService
{
    Task<string> GetLatestAsJson(CancellationToken cToken);

    Task<Result<string>> ChangeSetting(string key, string value, CancellationToken cToken);

    Task<Result<string>> DeleteSetting(string key, CancellationToken cToken);
}
