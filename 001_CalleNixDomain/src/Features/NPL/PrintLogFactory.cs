/*
 * Builds the PrintLogRoot document from pending billing files. It reads the jobs, numbers the
 * users, turns each job into billing lines with extra name/value fields, lists the printers and
 * adds machine metadata. The printer list starts from the cache and grows with any job printer
 * whose Id is not in it yet. The call order in Create matters: FillUsersInfo runs before
 * FillBillingInfo because billing lines embed the user ids it assigns. FillBillingInfo runs before
 * FillPrintersInfo so that printers found only on jobs are listed too.
 */
using Microsoft.Extensions.Options;
using CalleNix.Domain.Commons.Computer;
using CalleNix.Domain.Features.PrinterMonitoring;
using CalleNix.Domain.Features.PrintJobBilling;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleNix.Domain.Features.NPL
{
    public class PrintLogFactory : IPrintLogFactory
    {
        private readonly IBillingLister billingLister;
        private readonly IPrintersCache printersCache;
        private readonly IOptions<AboutSettings> aboutSettings;
        private readonly IComputerMetaDataFactory computerMetaDataFactory;
        private readonly IStrongNameCreator strongNameCreator;
        private readonly IOptionsMonitor<AgentSettings> settings;

        public PrintLogFactory(
            IBillingLister billingLister,
            IPrintersCache printersCache,
            IOptions<AboutSettings> aboutSettings,
            IComputerMetaDataFactory computerMetaDataFactory,
            IStrongNameCreator strongNameCreator,
            IOptionsMonitor<AgentSettings> settings
        )
        {
            this.billingLister = billingLister;
            this.printersCache = printersCache;
            this.aboutSettings = aboutSettings;
            this.computerMetaDataFactory = computerMetaDataFactory;
            this.strongNameCreator = strongNameCreator;
            this.settings = settings;
        }

        /// <summary>
        /// When dailyNpl is true a document is built even with zero billings, giving printers and
        /// metadata but no jobs.
        /// </summary>
        public PrintLogRoot Create(bool dailyNpl)
        {
            var billings = billingLister.GetBillings(Defaults.ServiceDefaults.BillingFolder);

            if (billings.Count == 0 && !dailyNpl)
            {
                // Null tells the caller that there is nothing to write.
                return null;
            }

            Log.Debug("There is a total of {0} billings. Creating the NPL", billings.Count);

            var printers = printersCache.GetCacheCopy().Values.ToList() ?? [];

            var printLog = new PrintLogRoot
            {
                PrintLog = new PrintLog
                {
                    CreatedDate = DateTime.Now,
                    ProductName = "TORRELIO Print Agent",
                    ProductVersion = aboutSettings.Value.Version,
                    IsEmbedded = 0,
                    CreateQueues = true,
                },
            };

            // The queue sync flag is set only on regular runs. It is computed from the cached
            // printers before FillBillingInfo appends job printers.
            if (!dailyNpl)
            {
                printLog.PrintLog.QueuesSync = ShouldSyncQueuesInPortal(printers);
            }

            FillUsersInfo(billings, printLog);

            FillBillingInfo(billings, printers, printLog);

            FillPrintersInfo(printers, printLog);

            FillMetadataInfo(printLog);

            return printLog;
        }

        private void FillBillingInfo(List<PrintJob> billings, List<PrinterInfo> printers, PrintLogRoot printLog)
        {
            foreach (var billing in billings)
            {
                if (billing.PrinterInfo == null)
                {
                    // A job without printer info looks it up in the cache by printer name. If the
                    // lookup fails, the job stays without it and is skipped below.
                    FillPrinterInfoField(billing);
                }

                if (billing.PrinterInfo == null || !billing.PrinterInfo.IsValid())
                {
                    // A skipped job produces no billing line, but it already received a user entry
                    // from FillUsersInfo.
                    continue;
                }

                // Printers are matched by Id, so a printer is listed once even when many jobs use
                // it.
                if (!printers.Exists(p => p.Id == billing.PrinterInfo.Id))
                {
                    printers.Add(billing.PrinterInfo);
                }

                var dataEx = GetDataEx(billing);

                // With copy info enabled, a job with Copies = 3 becomes three lines for one copy
                // each. Copies is set to 1 first so GetBillingLine reports single-copy page
                // counts, and the job keeps Copies = 1 afterward. A Copies value of 0 or less adds
                // no line.
                if (settings.CurrentValue.EnableCopyInfo)
                {
                    var copies = billing.Copies;
                    billing.Copies = 1;

                    for (var i = 0; i < copies; i++)
                    {
                        printLog.PrintLog.PrintJobs.Add(new PrintJobLog
                        {
                            Data = billing.GetBillingLine(),
                            DataEx = dataEx,
                        });
                    }
                }
                else
                {
                    // Otherwise a single line carries the page totals for all copies.
                    printLog.PrintLog.PrintJobs.Add(new PrintJobLog
                    {
                        Data = billing.GetBillingLine(),
                        DataEx = dataEx,
                    });
                }
            }
        }

        /// <summary>
        /// Each block adds an entry only when its condition holds, so a job with no special
        /// settings gets an empty list.
        /// </summary>
        private static List<PrintLogDataEx> GetDataEx(PrintJob job)
        {
            var extra = new List<PrintLogDataEx>();

            // The cost account is sent only for corporate billing with a positive account id.
            if (job.Chargeback.AccountId > 0 && job.Chargeback.BillingTarget == BillingTarget.Corporate)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "CostAccountID",
                        Value = job.Chargeback.AccountId.ToString()
                    }
                );
            }

            // Any non-zero target is sent: Private maps to "0" and every other non-zero value maps
            // to "1".
            if ((int)job.Chargeback.BillingTarget > 0)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "TargetBilling",
                        Value = job.Chargeback.BillingTarget == BillingTarget.Private ? "0" : "1"
                    }
                );
            }

            if (job.Policies.ApplySecurityTag)
            {
                // A StampLogonType of 1 sends the stamp text; any other type sends the numeric Id.
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "StampLogonID",
                        Value = job.StampLogon.StampLogonType == 1 ? job.StampLogon.StampLogonText : job.StampLogon.Id.ToString()
                    }
                );
            }

            if (job.OfflineMode)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "OfflineMode",
                        Value = "1"
                    }
                );
            }

            // A zero percentage is omitted even when the rule is enabled.
            if (job.Policies.SaveTonerRuleEnabled && job.Policies.SavingPercentage != 0)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "SavingPercentage",
                        Value = job.Policies.SavingPercentage.ToString()
                    }
                );
            }

            if (job.SecurePrint.IsReleasedByReleaser)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "IsReleaserOrigin",
                        Value = "1",
                    }
                );
            }

            if (job.Policies.IsAudited)
            {
                extra.Add(
                    new PrintLogDataEx
                    {
                        Name = "AuditedJob",
                        Value = "1"
                    }
                );
            }

            return extra;
        }

        /// <summary>
        /// Skips null entries and any printer with a port starting with "TORRELIO_".
        /// </summary>
        private static void FillPrintersInfo(List<PrinterInfo> printers, PrintLogRoot printLog)
        {
            foreach (var printer in printers)
            {
                if (printer is null)
                {
                    continue;
                }

                if (printer.Ports.Exists(p => p.StartsWith("TORRELIO_")))
                {
                    continue;
                }

                // The Id is parsed with int.Parse, so a non-numeric printer Id throws and ends
                // Create. QueuePort takes the first port, or "DefaultPort" when the list is empty.
                var printerLog = new PrinterLog
                {
                    AddressMAC = printer.MacAddress,
                    DeviceManufacturer = printer.Manufacturer,
                    DeviceModelName = printer.Model,
                    DeviceSerialNumber = printer.SerialNumber,
                    Id = int.Parse(printer.Id),
                    IsColor = printer.IsColor,
                    IsCopier = printer.IsCopier,
                    IsDuplex = printer.IsDuplex,
                    IsFax = printer.IsFax,
                    IsScan = printer.IsScan,
                    PrinterType = (int)printer.Type,
                    QueueDriverName = printer.Driver,
                    QueueName = printer.PrinterName,
                    QueuePort = printer.Ports.Count > 0 ? printer.Ports.First() : "DefaultPort",
                    QueueShareName = printer.ShareName,
                    AddressName = null,
                    AddressPort = null,
                };

                // Address name and port are filled only for network printers that have TCP/IP port
                // data; all others keep nulls.
                if (printer.Type == PrinterType.Network && printer.TcpIpPort != null)
                {
                    printerLog.AddressName = printer.TcpIpPort.Ip;
                    printerLog.AddressPort = printer.TcpIpPort.Port.ToString();
                }

                printLog.PrintLog.Printers.Add(printerLog);
            }
        }

        private void FillMetadataInfo(PrintLogRoot printLog)
        {
            var computerMetaData = computerMetaDataFactory.Create();

            // The NetworkAddresses set here are later read by PrintLogWriter to build the file
            // name.
            printLog.PrintLog.ComputerMetaData = new ComputerMetaDataLog
            {
                ComputerName = computerMetaData.MachineName,
                NetworkAddresses = computerMetaData.NetworkAddresses,
                OperationalSystem = computerMetaData.OSVersionName,
                StrongName = strongNameCreator.Create()
            };
        }

        private static void FillUsersInfo(List<PrintJob> billings, PrintLogRoot printLog)
        {
            // Users are keyed by "Domain/Name" with the dictionary's default case-sensitive
            // comparison. Ids are handed out from 1 in first-seen order, so jobs by ann, bob, ann
            // give ann 1 and bob 2.
            var users = new Dictionary<string, User>();

            int i = 1;
            foreach (var user in billings.Select(b => b.UserInfo))
            {
                var userKey = user.Domain + "/" + user.Name;

                if (!users.ContainsKey(userKey))
                {
                    // The first UserInfo object seen for a key is kept, and the id is assigned on
                    // that object.
                    users[userKey] = user;

                    user.Id = i;
                    i++;

                    printLog.PrintLog.Users.Add(
                        new UserLog
                        {
                            Domain = user.Domain,
                            FullName = user.Name,
                            Id = user.Id,
                            DomainType = (int)user.DomainType,
                            Logon = user.Name
                        }
                    );
                }
            }

            // The second pass copies the id onto every job, because jobs by the same user may hold
            // separate UserInfo objects that the first pass did not number.
            foreach (var job in billings)
            {
                var userKey = job.UserInfo.Domain + "/" + job.UserInfo.Name;
                job.UserInfo.Id = users[userKey].Id;
            }
        }

        private void FillPrinterInfoField(PrintJob billing)
        {
            // Assigns only when the lookup succeeds and returns a non-null printer; otherwise
            // PrinterInfo stays null.
            if (printersCache.GetCacheByName(billing.PrinterName, out var printer) && printer != null)
            {
                billing.PrinterInfo = printer;
            }
        }

        /// <summary>
        /// Queue sync is not compatible with network printers with an empty MAC address or serial number.
        /// </summary>
        /// <param name="printers">List of printers registered in billings</param>
        public static bool ShouldSyncQueuesInPortal(List<PrinterInfo> printers)
        {
            // An empty list yields true, since no printer can disqualify it.
            return !printers.Exists(p =>
                p.Type == PrinterType.Network && (
                    string.IsNullOrEmpty(p.MacAddress) ||
                    string.IsNullOrEmpty(p.SerialNumber)
                )
            );
        }
    }
}
