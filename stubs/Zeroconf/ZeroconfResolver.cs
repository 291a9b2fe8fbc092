// Stand-in for the Zeroconf package (not served by NuGet): only the members this project calls, resolving DNS-SD services over mDNS with Makaretu.Dns.Multicast.
using System.Net.Sockets;
using Makaretu.Dns;

namespace Zeroconf;

/// <summary>A DNS-SD service instance found on the local network.</summary>
public interface IZeroconfHost
{
    /// <summary>Instance label, e.g. "HP LaserJet [A1B2C3]".</summary>
    string DisplayName { get; }

    /// <summary>Full instance name, e.g. "HP LaserJet [A1B2C3]._ipp._tcp.local".</summary>
    string Id { get; }

    /// <summary>Address of the instance's host (IPv4 preferred), or null if none was learned.</summary>
    string IPAddress { get; }
}

internal sealed class ZeroconfHost : IZeroconfHost
{
    public string DisplayName { get; init; } = "";
    public string Id { get; init; } = "";
    public string IPAddress { get; init; }
    public override string ToString() => $"{DisplayName} ({IPAddress})";
}

public static class ZeroconfResolver
{
    /// <summary>
    /// Browses <paramref name="protocol"/> (e.g. "_ipp._tcp.local.") over mDNS for <paramref name="scanTime"/>
    /// (2 s when default): a PTR query, re-sent up to <paramref name="retries"/> more times every
    /// <paramref name="retryDelayMilliseconds"/> ms, then SRV and A/AAAA queries for each instance found.
    /// <paramref name="callback"/> is called once per host as soon as it has an address.
    /// Cancellation or network errors end the scan early; the hosts found so far are returned.
    /// </summary>
    public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(
        string protocol,
        TimeSpan scanTime = default,
        int retries = 2,
        int retryDelayMilliseconds = 2000,
        Action<IZeroconfHost> callback = null,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(protocol)) throw new ArgumentException("protocol is required", nameof(protocol));
        if (scanTime <= TimeSpan.Zero) scanTime = TimeSpan.FromSeconds(2);

        var browse = new Browse(new DomainName(protocol.Trim().TrimEnd('.')), callback);
        MulticastService mdns = null;
        try
        {
            mdns = new MulticastService();
            mdns.AnswerReceived += (_, e) => browse.OnMessage(mdns, e);
            mdns.Start();

            var end = DateTime.UtcNow + scanTime;
            for (var attempt = 0; ; attempt++)
            {
                mdns.SendQuery(browse.ServiceName, DnsClass.IN, DnsType.PTR);
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) break;
                var wait = attempt < retries ? TimeSpan.FromMilliseconds(Math.Max(100, retryDelayMilliseconds)) : left;
                await Task.Delay(wait < left ? wait : left, cancellationToken).ConfigureAwait(false);
                if (DateTime.UtcNow >= end) break;
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception) { } // no multicast interface, socket errors, ...: return what was found
        finally
        {
            try { mdns?.Stop(); } catch { }
            try { mdns?.Dispose(); } catch { }
        }
        return browse.Finish();
    }

    /// <summary>Record cache and state of one browse; fed from the receive threads.</summary>
    private sealed class Browse(DomainName serviceName, Action<IZeroconfHost> callback)
    {
        private sealed class Instance
        {
            public DomainName Target;
            public System.Net.IPAddress Sender;
            public bool Reported;
        }

        public DomainName ServiceName { get; } = serviceName;
        private readonly object _gate = new();
        private readonly Dictionary<DomainName, Instance> _instances = new();
        private readonly Dictionary<DomainName, List<System.Net.IPAddress>> _addresses = new();
        private readonly List<IZeroconfHost> _found = new();
        private bool _finished;

        public void OnMessage(MulticastService mdns, MessageEventArgs e)
        {
            var queries = new List<(DomainName, DnsType)>();
            var ready = new List<IZeroconfHost>();
            lock (_gate)
            {
                if (_finished) return;
                var records = e.Message.Answers.Concat(e.Message.AdditionalRecords).ToList();

                // Addresses first, so SRV targets in the same packet resolve at once.
                foreach (var a in records.OfType<AddressRecord>())
                {
                    if (!_addresses.TryGetValue(a.Name, out var list)) _addresses[a.Name] = list = new();
                    if (!list.Contains(a.Address)) list.Add(a.Address);
                }
                foreach (var ptr in records.OfType<PTRRecord>().Where(p => p.Name == ServiceName))
                {
                    if (_instances.ContainsKey(ptr.DomainName)) continue;
                    _instances[ptr.DomainName] = new Instance();
                    if (!records.OfType<SRVRecord>().Any(s => s.Name == ptr.DomainName))
                        queries.Add((ptr.DomainName, DnsType.SRV));
                }
                foreach (var srv in records.OfType<SRVRecord>())
                {
                    if (!_instances.TryGetValue(srv.Name, out var inst) || inst.Target != null) continue;
                    inst.Target = srv.Target;
                    inst.Sender = e.RemoteEndPoint?.Address;
                    if (!_addresses.ContainsKey(srv.Target))
                    {
                        queries.Add((srv.Target, DnsType.A));
                        queries.Add((srv.Target, DnsType.AAAA));
                    }
                }
                foreach (var (name, inst) in _instances)
                {
                    if (inst.Reported || inst.Target == null || !_addresses.TryGetValue(inst.Target, out var addrs)) continue;
                    ready.Add(Report(name, inst, addrs));
                }
            }

            foreach (var (name, type) in queries)
            {
                try { mdns.SendQuery(name, DnsClass.IN, type); } catch { }
            }
            foreach (var host in ready)
            {
                try { callback?.Invoke(host); } catch { } // a faulty callback must not kill the receive loop
            }
        }

        /// <summary>Stops taking records; instances whose host name never resolved fall back to the responder's address.</summary>
        public IReadOnlyList<IZeroconfHost> Finish()
        {
            var late = new List<IZeroconfHost>();
            lock (_gate)
            {
                _finished = true;
                foreach (var (name, inst) in _instances)
                {
                    if (inst.Reported || inst.Target == null || inst.Sender == null) continue;
                    late.Add(Report(name, inst, new List<System.Net.IPAddress> { inst.Sender }));
                }
            }
            foreach (var host in late)
            {
                try { callback?.Invoke(host); } catch { }
            }
            lock (_gate) return _found.ToList();
        }

        private IZeroconfHost Report(DomainName name, Instance inst, List<System.Net.IPAddress> addrs)
        {
            inst.Reported = true;
            var ip = addrs.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? addrs.FirstOrDefault();
            if (ip is { IsIPv4MappedToIPv6: true }) ip = ip.MapToIPv4();
            var host = new ZeroconfHost
            {
                DisplayName = name.Labels.Count > 0 ? name.Labels[0] : name.ToString(),
                Id = string.Join(".", name.Labels),
                IPAddress = ip?.ToString(),
            };
            _found.Add(host);
            return host;
        }
    }
}
