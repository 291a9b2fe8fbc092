/*
 * Holds per-job CUPS data: the job UUID, the originating host and two timestamps.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalleNix.Domain.Models;

#nullable disable

[ExcludeFromCodeCoverage]
public class CupsJobOptions
{
    public string   JobUuid {get;set;} = string.Empty;
    public string   OriginatingHost {get;set;} = string.Empty;
    /// <summary>
    /// Both timestamps default to the local time at the moment the object is constructed.
    /// </summary>
    public DateTime TimeAtProcessing {get;set;} = DateTime.Now;
    public DateTime TimeAtCreation {get;set;} = DateTime.Now;
    
}
