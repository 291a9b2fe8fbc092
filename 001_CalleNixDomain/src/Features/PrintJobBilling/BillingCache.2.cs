/*
 * Holds print jobs awaiting confirmation in a dictionary keyed by job id, and takes one lock for
 * every read, write and removal. DoCleanup expires entries whose processing time is an hour or
 * more old: it returns their quotas with zero printed pages through the reversal service, then
 * drops them.
 */
using CalleNix.Domain.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using CalleNix.Domain.Features.Quotas;
using Serilog;

namespace CalleNix.Domain.Features.PrintJobBilling;

public class BillingCache(IReversalQuotas reversalQuotas) : IBillingCache
{
	private readonly IReversalQuotas reversalQuotas = reversalQuotas;
	private readonly object mutex = new();
	/// <summary>
	/// Saving a job whose id is already present replaces the earlier entry.
	/// </summary>
	private readonly Dictionary<string, PrintJob> cache = [];

	public PrintJob GetCache(string jobId)
	{
		lock (mutex)
			return cache.GetValueOrDefault(jobId);
	}

	public void Save(PrintJob billing)
	{
		lock (mutex)
			cache[billing.JobId] = billing;
	}

	public void Remove(string jobId)
	{
		lock (mutex)
			cache.Remove(jobId);
	}

	public void DoCleanup()
	{
		lock (mutex)
		{
			Log.Debug("There is a total of {0} entities in the Billing cache", cache.Count);

			var olderCache = cache.Where(c => c.Value is not null && DateTime.Now.Subtract(c.Value.TimeAtProcessing).TotalMinutes >= 60);

			// The query is materialised before the loop because removing from a Dictionary while
			// enumerating it would throw.
			var enumerable = olderCache.ToList();
			if (enumerable is null) return;
			foreach (var pair in enumerable)
			{
				Log.Information("Printjob {0} has not been printed and has expired. Returning quotas", pair.Key);
				if (pair.Value is not null)
					reversalQuotas.ReturnQuotas(0, pair.Value, default);
				cache.Remove(pair.Key);
			}

			Log.Debug("A total of {0} entries have been removed from the Billing cache. Items remaining: {1}", enumerable.Count, cache.Count);
		}
	}
}
