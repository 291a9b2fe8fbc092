/*
 * Turns a PrintJob into the positional string arrays the host expects and reads the host's answer.
 * PrintCall requires a Success result and otherwise raises JobProcessException, while GetJobCost
 * reports a refused answer as null and returns only the first authorization entry.
 */
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.ExternalServices.Host;
using CalleNix.Domain.Models;
using System.Text.Json;

namespace CalleNix.Infra.ExternalServices.Host
{
    public class HostPrintCall : IHostPrintCall
    {
        private readonly IHostHttpClient hostHttpClient;
        private readonly IStrongNameCreator strongNameCreator;

        public HostPrintCall(IHostHttpClient hostHttpClient, IStrongNameCreator strongNameCreator)
        {
            this.hostHttpClient = hostHttpClient;
            this.strongNameCreator = strongNameCreator;
        }

        public async Task<HostPrintResult> PrintCall(PrintJob job, CancellationToken cToken)
        {
            var parameters = GetLocalPrintParameters(job);

            // HTTP failures already throw inside Print; this check covers a response that arrived
            // but was refused.
            var printResult = await hostHttpClient.Print(parameters, cToken);
            if (printResult == null || printResult.Result != HostRequestResult.Success)
            {
                // With a null result the appended description is empty, so the message ends after
                // the fixed text.
                throw new JobProcessException("Error during print authorization. " + printResult?.ErrorDescription);
            }

            return printResult;
        }

        private string[] GetLocalPrintParameters(PrintJob job)
        {
            // Position matters: the strong name comes first, then user credential, printer info
            // and job info, each serialized with System.Text.Json.
            var localPrintParameters = new string[]
            {
                strongNameCreator.Create(),
                JsonSerializer.Serialize(HostAccessUserCredential.CreateFromJob(job)),
                JsonSerializer.Serialize(HostAccessPrinterInfo.CreateFromJob(job)),
                JsonSerializer.Serialize(HostAccessJobInfo.CreateFromJob(job))
            };
            return localPrintParameters;
        }

        public async Task<HostJobCostInfo?> GetJobCost(PrintJob job, CancellationToken cToken)
        {
            var parameters = new string[]
            {
                JsonSerializer.Serialize(HostAccessUserCredential.CreateFromJob(job)),
                JsonSerializer.Serialize(HostAccessJobInfo.CreateFromJob(job))
            };

            var jobCostResult = await hostHttpClient.GetJobCost(parameters, cToken);
            // A null result, a non-Success result or an empty authorization list yields null,
            // while HTTP failures still surface as exceptions from the client.
            if (jobCostResult == null || jobCostResult.Result != HostRequestResult.Success || jobCostResult.JobAuthorizationList.Count == 0)
            {
                return null;
            }

            return jobCostResult.JobAuthorizationList[0];
        }
    }
}
