/*
 * Carries a backend job action, the job it applies to, and a device URI that defaults to empty.
 */
using CalleNix.Domain.Models;

namespace CalleNix.Domain.Models;

#nullable disable

public class BackendAction
{
    public BackendJobActions Action {get;set;}
    public PrintJob         JobInfo {get;set;}
    public string           NewDeviceUri {get;set;} = string.Empty;
}
