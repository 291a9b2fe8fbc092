namespace CalleNix.Domain.Models;

#nullable disable

/// <summary>
/// A printer device as the host's printer queries return it.
/// </summary>
public class HostFoundPrinters
{
}
