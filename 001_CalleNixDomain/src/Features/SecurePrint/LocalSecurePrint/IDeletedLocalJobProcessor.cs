/*
 * Declares a cancellable asynchronous processor that consumes a DeleteJobApiInput within the local
 * secure print feature.
 */
using CalleNix.Domain.Models.ReleaserModels;
using System.Threading;
using System.Threading.Tasks;

namespace CalleNix.Domain.Features.SecurePrint.LocalSecurePrint;

public interface IDeletedLocalJobProcessor
{
    Task Process(DeleteJobApiInput input, CancellationToken cToken);
}
