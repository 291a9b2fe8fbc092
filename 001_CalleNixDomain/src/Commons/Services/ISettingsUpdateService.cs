/*
 * Applies either tool settings or database settings through two Update overloads, each returning a
 * Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using CalleNix.Domain.Models.Settings;
using System.Threading;
using System.Threading.Tasks;

public interface ISettingsUpdateService
{
    Task<Result> Update(ToolSettings settings, CancellationToken cToken);
    Task<Result> Update(DatabaseSettingsApiInput settings, CancellationToken cToken);
}
