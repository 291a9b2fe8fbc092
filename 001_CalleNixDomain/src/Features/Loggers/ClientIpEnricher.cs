using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Serilog.Core;
using Serilog.Events;

namespace CalleNix.Domain.Features.Loggers;

/// <summary>
/// Serilog enricher that adds client IP address to log events from API requests
/// </summary>
public class ClientIpEnricher(HttpContext ctx) : ILogEventEnricher
{
    private const string IpAddressPropertyName = "ClientIp";
    private const string RequestIdPropertyName = "RequestId";

    private readonly HttpContext ctx = ctx;

    /// <summary>
    /// Only adds properties the event does not already carry, so values set earlier win.
    /// </summary>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        if (ctx is null) return;

        // Get the remote IP address of the connection
        var ipAddress = ctx.Connection.RemoteIpAddress?.ToString() ?? "unknown";

        // Add IP address as a log property
        var ipProperty = new LogEventProperty(IpAddressPropertyName, new ScalarValue(ipAddress));
        logEvent.AddPropertyIfAbsent(ipProperty);

        // Generate and add a random request ID for correlation
        var requestId = RandomNumberGenerator.GetHexString(10);
        var requestIdProperty = new LogEventProperty(RequestIdPropertyName, new ScalarValue(requestId));
        logEvent.AddPropertyIfAbsent(requestIdProperty);
    }
}
