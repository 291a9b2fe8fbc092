/*
 * Assembles a print log from billed print jobs and known printers, validates it, and hands it to
 * IPrintLogWriter for writing to disk. Create builds it in a fixed order. Users come first,
 * because their renumbered ids go into each billing line. Billing lines come next and may append
 * printers found only on jobs, and the printer list comes last, so it includes those additions.
 * CreatePrintLog turns any exception, an empty non-daily run or a failed validation into false
 * instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation.Results;
using Microsoft.Extensions.Options;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using CalleNix.Domain.Models.Settings;
using Serilog;

namespace CalleNix.Domain.Features.NPL;

public class PrintLogFactory(IOptionsMonitor<AgentSettings> settings, IPrintLogWriter printLogWriter) : IPrintLogFactory
{
    /// <summary>
    /// Creates the PrintLog on the disk, from the billing informations and printers informations
    /// </summary>
    /// <param name="billings">Informations about the billings that will be generated.</param>
    /// <param name="printers">Informations about the printers that will be generated.</param>
    /// <param name="metadata">Informations about the computer that the PrintLog will be saved.</param>
    /// <param name="agentVersion">The current agent's version.</param>
    /// <param name="dailyNpl">Indicates if this is a daily NPL</param>
    /// <returns>true if the print log was created and wrote, else and error ocurred and false will be returned</returns>
    /// <remarks>
    /// Between creating and writting the PrintLog to disk, a validation is performed. 
    /// If the PrintLog is invalid, an error message will be logged and a false value is returned, to indicate the error.
    /// </remarks>
    public bool CreatePrintLog(List<PrintJob> billings, List<PrinterInfo> printers, ComputerMetaDataLog metadata,
        string agentVersion, bool dailyNpl)
    {
        try
        {
            var printLog = Create(billings, printers, metadata, agentVersion, dailyNpl);

            // Null means there were no jobs and no daily log is due, so nothing is written.
            if (printLog == null)
                return false;

            // An invalid log is only logged at Debug level and never written.
            var validation = printLog.Validate();
            if (validation.IsValid)
            {
                printLogWriter.Write(printLog);
                return true;
            }
            else
            {
                Log.Debug("Created PrintLog is invalid: {0}", validation.ToString());
            }
        }
        catch (Exception e)
        {
            // Exceptions from building, validating or writing, such as a non-numeric printer id in
            // FillPrintersInfo, are logged and end in false.
            Log.Error(e, "Failed to create PrintLog");
        }

        return false;
    }

    internal PrintLogRoot Create(List<PrintJob> billings,
        List<PrinterInfo> printers,
        ComputerMetaDataLog metadata,
        string agentVersion,
        bool dailyNpl)
    {
        // A daily log is built even with zero jobs, so it still carries the printer list and
        // machine metadata.
        if (billings.Count == 0 && !dailyNpl)
        {
            return null;
        }

        Log.Debug("There is a total of {0} billings. Creating the NPL for the strong name {1}", billings.Count, metadata.StrongName);

        var printLog = new PrintLogRoot
        {
            PrintLog = new PrintLog
            {
                CreatedDate = DateTime.Now,
                ProductName = ServiceDefaults.ProductName,
                ProductVersion = agentVersion,
                IsEmbedded = 0,
                CreateQueues = true,
            },
        };
        // Daily logs keep the default QueuesSync. Otherwise it is computed from the printers
        // passed in, before FillBillingInfo appends printers taken from jobs.
        if (!dailyNpl)
        {
            printLog.PrintLog.QueuesSync = ShouldSyncQueuesInPortal(printers);
        }
        // Must run before FillBillingInfo, because it rewrites UserInfo.Id and each billing line
        // embeds that id.
        FillUsersInfo(billings, printLog);
        FillBillingInfo(billings, printers, printLog);
        // Runs after FillBillingInfo so that printers added from jobs are listed too.
        FillPrintersInfo(printers, printLog);

        printLog.PrintLog.ComputerMetaData = metadata;
        return printLog;
    }

    /// <summary>
    /// Adds one or more Data lines per job. Jobs without printer info, or whose printer info fails
    /// IsValid, are left out of the log. When a job's printer id is not yet in printers, its
    /// printer is appended, which changes the caller's list.
    /// </summary>
    private void FillBillingInfo(List<PrintJob> billings, List<PrinterInfo> printers, PrintLogRoot printLog)
    {
        foreach (var billing in billings)
        {
            if (billing.PrinterInfo == null)
            {
                Log.Error("Print job {0} does not have an printer info", billing.JobId);
                continue;
            }

            if (!billing.PrinterInfo.IsValid())
            {
                continue;
            }

            if (!printers.Exists(p => p.Id == billing.PrinterInfo.Id))
            {
                printers.Add(billing.PrinterInfo);
            }

            var dataEx = GetDataEx(billing);
            if (settings.CurrentValue.EnableCopyInfo)
            {
                // With EnableCopyInfo on, a job is split into one line per copy, and Copies is set
                // to 1 on the job itself so that each line counts the pages once. Example: 3
                // copies of 2 mono pages give three lines of 2 mono pages instead of one line of
                // 6; with Copies 0 no line is added.
                var copies = billing.Copies;
                billing.Copies = 1;
                for (int i = 0; i < copies; i++)
                {
                    printLog.PrintLog.PrintJobs.Add(new PrintJobLog
                    {
                        Data = BillingLine.GetBillingLine(billing),
                        DataEx = dataEx
                    });
                }
            }
            else
            {
                printLog.PrintLog.PrintJobs.Add(new PrintJobLog
                {
                    Data = BillingLine.GetBillingLine(billing),
                    DataEx = dataEx
                });
            }
        }
    }

    /// <summary>
    /// Builds optional name/value extras for a job; each pair is added only when its condition
    /// holds, so a plain job gets an empty list.
    /// </summary>
    private static List<PrintLogDataEx> GetDataEx(PrintJob job)
    {
        var returnValue = new List<PrintLogDataEx>();

        if (job.Chargeback.AccountId > 0 &&
            job.Chargeback.BillingTarget == BillingTarget.Corporate)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "CostAccountID",
                Value = job.Chargeback.AccountId.ToString()
            });
        }

        // Any target above zero adds this pair: Private maps to "0" and every other such target
        // maps to "1".
        if (job.Chargeback.BillingTarget > 0)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "TargetBilling",
                Value = job.Chargeback.BillingTarget == BillingTarget.Private ? "0" : "1"
            });
        }

        // Stamp type 1 sends the stamp text; any other type sends the stamp id.
        if (job.Policies.ApplySecurityTag)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "StampLogonID",
                Value = job.StampLogon.StampLogonType == 1 ? job.StampLogon.StampLogonText : job.StampLogon.Id.ToString()
            });
        }

        if (job.OfflineMode)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "OfflineMode",
                Value = "1"
            });
        }

        // A zero percentage is skipped even when the toner-saving rule is on.
        if (job.Policies.SaveTonerRuleEnabled && job.Policies.SavingPercentage != 0)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "SavingPercentage",
                Value = job.Policies.SavingPercentage.ToString()
            });
        }
        
        if (job.SecurePrint.IsReleasedByReleaser)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "IsReleaserOrigin",
                Value = "1"
            });
        }

        if (job.Policies.IsAudited)
        {
            returnValue.Add(new PrintLogDataEx
            {
                Name = "AuditedJob",
                Value = "1"
            });
        }

        return returnValue;
    }

    /// <summary>
    /// Converts printers to log entries, skipping null entries and releaser groups.
    /// </summary>
    private static void FillPrintersInfo(List<PrinterInfo> printers, PrintLogRoot printLog)
    {
        foreach (var printer in printers)
        {
            if(printer == null)
                continue;

            if (printer.IsReleaserGroup)
                continue;

            // int.Parse throws on a non-numeric id, which aborts the whole log through
            // CreatePrintLog's catch. Only the first port is reported, and a printer with no ports
            // gets "DefaultPort".
            var printerInfo = new PrinterLog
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
                QueueName = printer.PrinterName ?? string.Empty,
                QueuePort = printer.Ports.Count > 0 ? printer.Ports.First() : "DefaultPort",
                QueueShareName = printer.ShareName ?? string.Empty,
                AddressName = null,
                AddressPort = null,
            };

            // Address fields stay null unless this is a network printer with a network port; the
            // port is then the configured default TCP/IP port, not one read from the printer.
            if (printer.Type == PrinterType.Network && printer.HasNetworkPort)
            {
                printerInfo.AddressName = printer.NetworkAddress;
                printerInfo.AddressPort = ServiceDefaults.PrintersDefaultTcpIpPort.ToString();
            }

            printLog.PrintLog.Printers.Add(printerInfo);
        }
    }

    /// <summary>
    /// Gives each distinct Domain/Name pair a sequential id from 1 in order of first appearance and
    /// writes one user entry per pair. Example: jobs by A/x, B/y and A/x get ids 1, 2 and 1. The
    /// second loop copies the id of the first-seen User to every job, because jobs may hold
    /// separate User objects for the same person.
    /// </summary>
    private static void FillUsersInfo(List<PrintJob> billings, PrintLogRoot printLog)
    {
        var nameUserDict = new Dictionary<string, User>();
        var newId = 1;
        foreach (var user in billings.Select(b => b.UserInfo))
        {
            // The default dictionary comparer is case-sensitive, so 'A/x' and 'a/x' count as
            // different users.
            var nameAndDomain = user.Domain + "/" + user.Name;
            if (!nameUserDict.ContainsKey(nameAndDomain))
            {
                nameUserDict[nameAndDomain] = user;
                user.Id = newId;
                newId++;
                printLog.PrintLog.Users.Add(new UserLog
                {
                    Domain = user.Domain,
                    FullName = user.Name,
                    Id = user.Id,
                    DomainType = (int)user.DomainType,
                    Logon = user.Name
                });
            }
        }

        foreach (var billing in billings)
        {
            var nameAndDomain = billing.UserInfo.Domain + "/" + billing.UserInfo.Name;
            billing.UserInfo.Id = nameUserDict[nameAndDomain].Id;
        }
    }

    /// <summary>
    /// True unless some network printer lacks a MAC address or a serial number; an empty list gives
    /// true.
    /// </summary>
    public static bool ShouldSyncQueuesInPortal(List<PrinterInfo> printers)
    {
        return !printers.Exists(p => p.Type == PrinterType.Network &&
                                     (string.IsNullOrEmpty(p.MacAddress) || string.IsNullOrEmpty(p.SerialNumber)));
    }
}
