/*
 * Turns accounting and secure printing on or off for a printer id. Accounting takes a nullable
 * flag, while secure printing takes a plain bool.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using System.Threading;
using System.Threading.Tasks;

public interface IPrintQueueSettingsService
{
    Task<Result> EnableAccounting(string printerId, bool? enable, CancellationToken cToken);
    Task<Result> EnableSecurePrint(string printerId, bool enable, CancellationToken cToken);
}
