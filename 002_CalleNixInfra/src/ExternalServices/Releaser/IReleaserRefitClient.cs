/*
 * Declares the Refit calls to the releaser service. Each call sends its parameters as repeated
 * query keys and returns an IApiResponse whose status must be checked before its deserialized
 * content is used.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalleNix.Domain.Models.ReleaserModels;
using Refit;

namespace CalleNix.Infra.ExternalServices.Releaser
{
    /// <summary>
    /// API REST que esta em execução no server
    /// </summary>
    public interface IReleaserRefitClient
    {
        [Get("/add-documents_v2")]
        Task<IApiResponse<LocalSecurePrintOutput>> AddDocuments_v2(
            [Query(CollectionFormat.Multi)]
            IEnumerable<string> parameters,
            CancellationToken cToken);

        [Get("/delete-document")]
        Task<IApiResponse<LocalSecurePrintGenericResult>> DeleteDocument(
            [Query(CollectionFormat.Multi)]
            IEnumerable<string> parameters,
            CancellationToken cToken);
    }
}
