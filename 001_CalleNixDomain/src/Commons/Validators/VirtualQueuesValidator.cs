/*
 * Validates virtual-queue input: an uploaded print file is checked by throwing, while the
 * queue-name check reports through a FluentResults result read via the repository of the
 * public-server unit of work.
 */
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using Serilog;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace CalleNix.Domain.Commons.Validators
{
    public class VirtualQueuesValidator : IVirtualQueuesValidator
    {
        private readonly IPublicServerUnitOfWork unitOfWork;

        public VirtualQueuesValidator(IPublicServerUnitOfWork unitOfWork)
        {
            this.unitOfWork = unitOfWork;
        }

        public void ValidatePrintFile(IFormFile file)
        {
            if (file == null || file.Length == 0)
            {
                throw new VirtualQueuesUploadException(
                    "No file uploaded or file is empty.");
            }

            // Compared lowercased, so "Doc.PDF" passes; a name with no extension gives "" and is
            // rejected.
            var extension = Path.GetExtension(file.FileName).ToLower();

            if (extension != ".pdf" && extension != ".spl")
            {
                throw new VirtualQueuesUploadException(
                    "Invalid file extension. Only '.spl' and '.pdf' files are supported.");
            }
        }

        /// <summary>
        /// Fails with VirtualQueueAlreadyExists when the name is taken, so Ok means the name is
        /// free; the error's message is empty, so callers read the code through GetError.
        /// </summary>
        public async Task<FluentResults.Result> ValidateVirtualQueueExistence(string virtualQueueName, CancellationToken cToken)
        {
            var exists = await unitOfWork.VirtualQueueRepository.ExistsAsNoTracking(virtualQueueName, cToken);

            if (exists)
            {
                return FluentResults.Result.Fail(new FluentResults.Error(string.Empty)
                                    .WithMetadata("ErrorCode", ErrorCodes.VirtualQueueAlreadyExists));
            }

            return FluentResults.Result.Ok();
        }
    }
}
