/*
 * Records which jobs are in progress, keyed by user name, job id and job title, together with the
 * UTC time of registration. TryRegister returns false when the same key is already held, and
 * ClearOlderThan drops registrations older than the given span.
 */
using CalleNix.Domain.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace CalleNix.Domain.Features.PrintJobCache;

public class JobExecutionTracker : IJobExecutionTracker
{
	private readonly ConcurrentDictionary<string, DateTime> jobs = [];

	public bool TryRegister(PrintJob job)
	{
		string key = $"{job.UserName}_{job.JobId}_{job.JobTitle}";

		return jobs.TryAdd(key, DateTime.UtcNow);
	}

	public void Remove(PrintJob job)
	{
		string key = $"{job.UserName}_{job.JobId}_{job.JobTitle}";

		jobs.TryRemove(key, out _);
	}

	public void ClearOlderThan(TimeSpan timeSpan)
	{
		DateTime threshold = DateTime.UtcNow - timeSpan;

		foreach (var job in jobs.Where(job => job.Value < threshold))
			jobs.TryRemove(job.Key, out _);
	}
}
