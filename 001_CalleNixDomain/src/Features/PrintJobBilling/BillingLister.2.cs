/*
 * Loads billing records from the top level of a folder: each "*.billing" file is decrypted with
 * the keyring and deserialized from JSON into a PrintJob.
 */
using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CalleNix.Domain.Features.PrintJobBilling;

public class BillingLister(IKeyring keyring, IFileSystem fs, IFile file) : IBillingLister
{
	private readonly IKeyring keyring = keyring;
	private readonly IFileSystem fs = fs;
	private readonly IFile file = file;

	public List<PrintJob> GetBillings(string billingFolder, out List<string> fileNames)
	{
		List<PrintJob> billings = [];

		// fileNames lists every matching file, including those that fail to load, so its entries
		// need not line up with the returned billings.
		fileNames = [.. fs.GetFiles(billingFolder, "*.billing", System.IO.SearchOption.TopDirectoryOnly)];
		foreach (string fileName in fileNames)
		{
			try
			{
				PrintJob billing = ReadBillingFromFile(fileName);
				if (billing is not null)
				{
					billings.Add(billing);
				}
			}
			catch (Exception e)
			{
				// A failed file is logged and skipped, so the remaining files still load.
				Log.Error(e, "Failed to load billing {0}", fileName);
			}
		}

		return billings;
	}

	public PrintJob ReadBillingFromFile(string fileName)
	{
		if (!fs.FileExists(fileName))
			return null;


		return JsonSerializer.Deserialize<PrintJob>(keyring.Decrypt(file.ReadAllBytes(fileName)));
	}
}
