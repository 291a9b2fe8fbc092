namespace CalleNix.Infra.ExternalServices.CUPS;

/// <summary>
/// One resolved service from "avahi-browse -p": its name, host, address and port, as text.
/// </summary>
public class AvahiEntry
{
    public string Name { get; set; } = string.Empty;
    public string HostName { get; set; } = string.Empty;
    public string Ip { get; set; } = string.Empty;
    public string Port { get; set; } = string.Empty;
}
