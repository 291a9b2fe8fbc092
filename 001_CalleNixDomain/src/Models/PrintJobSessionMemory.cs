/*
 * Holds session-memory settings for a job. Behavior and Cache are left out of JSON, so
 * PrintJob.Clone resets them: Cache becomes a new empty object and Behavior takes its default
 * value.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalleNix.Domain.Models;

public class PrintJobSessionMemory
{
    public bool Enabled { get; set; }
    public bool EnabledForThisJob { get; set; }

    [JsonIgnore]
    public MemorySessionTypes Behavior { get; set; }

    public List<string> Expressions { get; set; } = new();
	public TimeSpan TimerApp { get; set; } = TimeSpan.FromSeconds(0);

	[JsonIgnore]
    public SessionMemoryCachedValue Cache { get; set; } = new();
}
