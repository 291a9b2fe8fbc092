/*
 * Takes a print upload from a user station and turns it into a job redirected to the virtual
 * queue's real printer. Print requires the queue, the station and at least one token pairing them.
 * It then saves the station's current details, validates the real queue and driver, writes the
 * upload to a uniquely named file and hands that file to the print job creator. The file is
 * deleted afterwards, and a created job is registered with the job manager under the ID the
 * creator returned. Lookup and validation failures come back as error-coded Results, while
 * exceptions from saving the file or creating the job are not caught here.
 */
using FluentResults;
using Microsoft.AspNetCore.Http;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Database;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Commons.Validators;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Features.Loggers;
using CalleNix.Domain.Features.VirtualQueues;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Entities.PublicServer;
using CalleNix.Domain.Models.VirtualQueues;
using System;
using System.IO;
using System.Text.Json;

namespace CalleNix.Application.Services.ServerSide
{
    public class VirtualQueuesJobService : IVirtualQueuesJobService
    {
        /// <summary>
        /// Indented output is used only for the debug dump of a new job.
        /// </summary>
        private readonly JsonSerializerOptions jsonOpts = new JsonSerializerOptions { WriteIndented = true };
        private readonly IPublicServerUnitOfWork unitOfWork;
        private readonly IVirtualQueuesJobManager virtualQueuesJobManager;
        private readonly IVirtualQueuesValidator virtualQueuesValidator;
        private readonly IVirtualQueuesDriverService virtualQueuesDriverService;
        private readonly IPrintJobCreator printJobCreator;
        private readonly IPrintQueueValidator printQueueValidator;
        private readonly Infra.Commons.IFileStream fileStream;
        private readonly IFileSystem fs;

        public VirtualQueuesJobService(
            IPublicServerUnitOfWork unitOfWork,
            IVirtualQueuesJobManager virtualQueuesJobManager, 
            IVirtualQueuesValidator virtualQueuesValidator, 
            IVirtualQueuesDriverService virtualQueuesDriverService, 
            IPrintJobCreator printJobCreator, 
            IPrintQueueValidator printQueueValidator,
            Infra.Commons.IFileStream fileStream,
            IFileSystem fs)
        {
            this.unitOfWork = unitOfWork;
            this.virtualQueuesJobManager = virtualQueuesJobManager;
            this.virtualQueuesValidator = virtualQueuesValidator;
            this.virtualQueuesDriverService = virtualQueuesDriverService;
            this.printJobCreator = printJobCreator;
            this.printQueueValidator = printQueueValidator;
            this.fileStream = fileStream;
            this.fs = fs;
        }

        public async Task<Result> Print(VirtualQueuesPrintInput input, IFormFile formFile, string remoteIpAddress, CancellationToken cToken)
        {
            ServerLog.Information("User station is printing. File size: {0}. JobTitle: \"{1}\"", formFile.Length, input.JobTitle);

            var virtualQueue = await unitOfWork.VirtualQueueRepository.GetById(input.VirtualQueueId, cToken);
            if (virtualQueue == null)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.VirtualQueueNotFound));
            }
            var userStation = await this.unitOfWork.UserStationRepository.GetById(input.UserStationId, cToken);
            if (userStation == null)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.StationNotFound));
            }

            // The station ID is passed first and the queue ID second. An empty list means no token
            // pairs this station with this queue, and the print is refused.
            var availableTokens = await unitOfWork.UserStationTokenEntityRepository.GetAllByVirtualQueueIdAndUserStationId(input.UserStationId, input.VirtualQueueId, cToken);
            if (availableTokens.Count == 0)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.VirtualQueueAccessDenied));
            }

            // Station details are saved before validation, so they are refreshed even when the
            // request is then rejected. A failed save is only logged and printing continues.
            await this.UpdateStationInfo(userStation, input, remoteIpAddress, cToken);

            // validate the virtual queue
            var validation = await this.Validate(input, virtualQueue, cToken);
            if (validation.IsFailed)
            {
                return Result.Fail(validation.Errors);
            }

            // save a copy of the file in the destination so the service can use it anytime
            string jobFilePath = await this.SaveUploadedPrintFile(formFile);
            try
            {
                return this.CreateNewJob(jobFilePath, userStation, input, virtualQueue, cToken);
            }
            finally
            {
                // The file is removed whether the job was created, refused or threw, so the print
                // job creator has to be done reading it by the time CreateNewJob returns.
                fs.DeleteFile(jobFilePath);
            }
        }

        /// <summary>
        /// The file is validated before anything is written. It is stored in the uploaded spool
        /// folder under a fresh GUID plus the upload's extension, so an upload named report.spl
        /// becomes &lt;guid&gt;.spl. A name without an extension gives just the GUID.
        /// </summary>
        internal async Task<string> SaveUploadedPrintFile(IFormFile formFile)
        {
            this.virtualQueuesValidator.ValidatePrintFile(formFile);

            Guid guid = Guid.NewGuid();

            string extension = Path.GetExtension(formFile.FileName);
            string filePath = Path.Combine(ServiceDefaults.UploadedSplsFolder, $"{guid}{extension}");
            await fileStream.CopyFormFileDataToAsync(formFile, filePath);

            return filePath;
        }

        /// <summary>
        /// The real print queue is checked first, and its errors are passed through unchanged.
        /// </summary>
        internal async Task<Result> Validate(VirtualQueuesPrintInput input, VirtualQueueEntity virtualQueue, CancellationToken cToken)
        {
            var validThroughPrintQueueValidator = this.printQueueValidator.ValidatePrintQueue(virtualQueue.RealQueueName);
            if (validThroughPrintQueueValidator.IsFailed)
            {
                return Result.Fail(validThroughPrintQueueValidator.Errors);
            }

            // A client that declares the Driverless value skips the driver comparison entirely.
            if (input.DriverName == ServiceDefaults.Driverless)
            {
                return Result.Ok();
            }

            var driver = await virtualQueuesDriverService.GetVirtualQueueDriver(virtualQueue, cToken);
            if (driver.IsFailed)
            {
                return Result.Fail(driver.Errors);
            }
            // The string comparison is exact and case-sensitive. A mismatch puts the expected
            // driver name in the ErrorMessage metadata.
            if (driver.Value != input.DriverName)
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.WrongDriver).WithMetadata("ErrorMessage", driver.Value));
            }

            return Result.Ok();
        }

        /// <summary>
        /// The creator receives the station ID as the originating host, while the stored PrintJob
        /// records the station's host name instead.
        /// </summary>
        internal Result CreateNewJob(string jobFilePath, UserStationEntity userStation, VirtualQueuesPrintInput input, VirtualQueueEntity virtualQueue, CancellationToken cToken)
        {
            long fileSize = fs.GetFileSize(jobFilePath);

            // here we create a print job and we register it
            if (!printJobCreator.CreateNewJob(
                printFilePath: jobFilePath,
                jobTitle: input.JobTitle,
                originatingHost: input.UserStationId.ToString(),
                userName: input.UserName,
                redirectPrinter: virtualQueue.RealQueueName,
                copies: input.Copies,
                duplex: input.Duplex,
                jobId: out string jobId))
            {
                return Result.Fail(new Error("").WithMetadata(Metadatas.ErrorCode, ErrorCodes.FailedToPrintVirtualQueueJob));
            }

            // TimeAtCreation uses local time, and Size is the file length cast to uint. A request
            // already cancelled at this point is still registered, but marked ignored through
            // IsIgnored.
            var newJob = new PrintJob()
            {
                JobId = jobId.ToString(),
                PrinterName = virtualQueue.RealQueueName,
                UserName = input.UserName,
                UserInfo = new User()
                {
                    Domain = input.DomainName,
                    Name = input.UserName,
                },
                JobTitle = input.JobTitle,
                TimeAtCreation = DateTime.Now,
                OriginatingHost = userStation.HostName,
                Size = (uint)fileSize,
                IsVirtualQueueJob = true,
                UserStationId = userStation.Id,
                IsIgnored = cToken.IsCancellationRequested
            };

            // The guard keeps the JSON serialisation from running when Debug logging is off.
            if (ServerLog.IsEnabled(Serilog.Events.LogEventLevel.Debug))
            {
                ServerLog.Debug("Virtual queue job has been redirected to printer \"{0}\": {1}", virtualQueue.RealQueueName, JsonSerializer.Serialize(newJob, jsonOpts));
            }

            // validation passed, so we add the job to the queue
            virtualQueuesJobManager.AddJob(jobId, newJob);

            return Result.Ok();
        }

        /// <summary>
        /// Overwrites the MAC address, agent version, operating system and host name with the
        /// values in the request, replacing the values GetOrUpdate set at registration. The IP
        /// address comes from the remoteIpAddress Print received rather than from the request body.
        /// Any exception is logged and swallowed, so a failed update does not stop the print.
        /// </summary>
        internal async Task UpdateStationInfo(UserStationEntity userStation, VirtualQueuesPrintInput input, string ipAddress, CancellationToken cToken)
        {
            try
            {
                userStation.IpAddress = ipAddress;
                userStation.MacAddress = input.MacAddress;
                userStation.AgentVersion = input.AgentVersion;
                userStation.OperationalSystem = input.OperationalSystem;
                userStation.HostName = input.HostName;
                await this.unitOfWork.UserStationRepository.Update(userStation, cToken);
            }
            catch (Exception e)
            {
                ServerLog.Error(e, "Failed to update user station info");
            }
        }
    }
}
