/*
 * Maps virtual queues from token files placed in the VirtualQueuesTokensQueue directory.
 * LoadFromSilentInstallFile gets one admin token and handles each file in turn. ProcessTokenFile
 * reads and trims the token, passes it to MapQueue, and deletes the file on success or on certain
 * error codes. MapQueue checks that the text is a JWT and asks the local admin endpoint to add a
 * mapped queue; when the queue name is already in use, it retries through
 * MapQueueUsingExistentQueue. Files that fail with any other code or an exception stay in the
 * directory for the next call.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using FluentResults;
using Serilog;
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Commons.Services;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.ExternalServices.Agent;
using CalleNix.Domain.Models.VirtualQueues;

namespace CalleNix.Domain.Features.VirtualQueues
{
    public class VirtualQueuesSilentInstall : IVirtualQueuesSilentInstall
    {
        private readonly IFileSystem fs;
        private readonly IFile file;
        private readonly IAgentHttpClient agentHttpClient;
        private readonly IAdminTokenService adminTokenService;

        public VirtualQueuesSilentInstall(IFileSystem fs, IFile file, IAgentHttpClient agentHttpClient, IAdminTokenService adminTokenService)
        {
            this.fs = fs;
            this.file = file;
            this.agentHttpClient = agentHttpClient;
            this.adminTokenService = adminTokenService;
        }

        public async Task LoadFromSilentInstallFile(CancellationToken cToken)
        {
            try
            {
                // A missing directory means there is nothing to map, so the method returns before
                // fetching a token.
                if (!fs.DirectoryExists(ServiceDefaults.VirtualQueuesTokensQueue))
                {
                    return;
                }

                var adminToken = adminTokenService.GetAdminToken();
                // Only top-level files are read, with any name or extension.
                var tokenFiles = fs.GetFiles(ServiceDefaults.VirtualQueuesTokensQueue, "*.*", System.IO.SearchOption.TopDirectoryOnly);
                foreach (var tokenFile in tokenFiles)
                {
                    // Files are awaited one after another, and each has its own try, so one bad
                    // file does not stop the rest. Errors outside that, such as a failed directory
                    // listing, end the whole pass in the outer catch.
                    await ProcessTokenFile(tokenFile, adminToken, cToken);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error mapping virtual queues from silent install json");
            }
        }

        private async Task ProcessTokenFile(string tokenFile, string adminToken, CancellationToken cToken)
        {
            try
            {
                var queueTokenStr = file.ReadAllText(tokenFile);
                var lastResult = await MapQueue(queueTokenStr.Trim(), adminToken, cToken);
                var lastError = lastResult.GetError();
                // The file is deleted only for these codes. Any other code, such as
                // PrintQueueNameAlreadyInUse, leaves it to be tried again on the next call.
                switch (lastError)
                {
                    case ErrorCodes.Success:
                    case ErrorCodes.VirtualQueueNotFound:
                    case ErrorCodes.VirtualQueueAccessDenied:
                    case ErrorCodes.VirtualQueueExpiredToken:
                    case ErrorCodes.InvalidToken:
                    case ErrorCodes.VirtualQueueAlreadyMapped:
                    case ErrorCodes.PrintQueueAlreadyInUseByOtherMappedQueue:
                    case ErrorCodes.VirtualQueueAlreadyAssociatedWithThisPrintQueue:
                        {
                            fs.DeleteFile(tokenFile);
                            break;
                        }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Failed to process token file: {0}", tokenFile);
            }
        }

        public async Task<Result> MapQueue(string tokenStr, string adminToken, CancellationToken cToken)
        {
            // Text that does not parse as a JWT fails with InvalidToken without calling the agent,
            // and ProcessTokenFile then deletes its file.
            if (!tokenStr.TryParseJwt(out JwtSecurityToken? token) || token == null)
            {
                Log.Error("CloudReleaseQueue has a invalid JWT");
                return Result.Fail(new Error(string.Empty).WithMetadata("ErrorCode", ErrorCodes.InvalidToken));
            }

            var addNewQueueMsg = new AddMappedQueueInput()
            {
                QueueName = string.Empty,
                UseExistentQueue = false,
                VirtualQueueToken = tokenStr
            };

            // The first request sends no queue name and UseExistentQueue false to the admin HTTPS
            // port on 127.0.0.1. Exceptions from this call are not caught here; they reach
            // ProcessTokenFile's catch, which keeps the file.
            var result = await agentHttpClient.AddMappedQueue(addNewQueueMsg, true, $"https://127.0.0.1:{ServiceDefaults.CalleNixAdminPortHttps}", adminToken, cToken);

            if (result.GetError() == ErrorCodes.PrintQueueNameAlreadyInUse)
            {
                return await MapQueueUsingExistentQueue(result, tokenStr, adminToken, cToken);
            }

            return result;
        }

        public async Task<Result> MapQueueUsingExistentQueue(Result lastResult, string tokenStr, string adminToken, CancellationToken cToken)
        {
            Result result;
            try
            {
                var addExistingQueueMsg = new AddMappedQueueInput()
                {
                    QueueName = lastResult.GetErrorMessage(),
                    UseExistentQueue = true,
                    VirtualQueueToken = tokenStr
                };

                result = await agentHttpClient.AddMappedQueue(addExistingQueueMsg, true, $"https://127.0.0.1:{ServiceDefaults.CalleNixAdminPortHttps}", adminToken, cToken);
            }
            catch (System.Exception ex)
            {
                // An exception becomes a PrintQueueNameAlreadyInUse failure. ProcessTokenFile does
                // not delete on that code, so the file is retried on the next call.
                Log.Error(ex, "Unable to map virtual queue: Print queue name already in use");
                result = Result.Fail(new Error(string.Empty).WithMetadata("ErrorCode", ErrorCodes.PrintQueueNameAlreadyInUse));
            }

            return result;
        }
    }
}
