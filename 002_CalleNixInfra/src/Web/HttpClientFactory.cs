/*
 * Builds Refit clients for an address taken from per-call settings. The timeout, proxy settings
 * and proxy credentials are read at build time from monitored options and a keyring. GetInstance
 * creates a single HttpClientHandler only when certificate checks are off or a proxy is on,
 * configures it, and gives that same handler to both the HttpClient and Refit's handler factory.
 * Without either flag a plain HttpClient is used. An invalid address is logged and rethrown, and
 * an empty proxy address raises InfraException.
 */
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Models.Settings;
using System.Net;
using Refit;
using CalleNix.Domain.Commons.Exceptions;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;

namespace CalleNix.Infra.Web;

public class HttpClientFactory : IHttpClientFactory
{
    private readonly IOptionsMonitor<ProxySettings> proxySettings;
    private readonly IProxyKeyring proxyKeyring;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;

    public HttpClientFactory(IOptionsMonitor<CalleNix.Domain.Models.Settings.AgentSettings> agentSettings, IOptionsMonitor<ProxySettings> proxySettings, IProxyKeyring proxyKeyring)
    {
        this.proxySettings = proxySettings;
        this.proxyKeyring = proxyKeyring;
        this.agentSettings = agentSettings;
    }

    /// <summary>
    /// Creates a Refit client for the given settings.
    /// If <see cref="HttpClientSettings.DisableCertificateValidation"/> is true the server certificate is not validated.
    /// If <see cref="HttpClientSettings.EnableProxy"/> is true the configured proxy is set on the handler.
    /// </summary>
    public T? GetInstance<T>(HttpClientSettings settings)
    {
        try
        {
            // The address is parsed first, so a malformed one throws UriFormatException before any
            // client or handler is created.
            var baseAddress = new Uri(settings.Address);

            HttpClientHandler? HttpMessageHandlerFactory = null;

            HttpClient httpClient;
            if (settings.DisableCertificateValidation)
            {
                HttpMessageHandlerFactory ??= new HttpClientHandler();
                DisableCertificateValidation(ref HttpMessageHandlerFactory);
                httpClient = new HttpClient(HttpMessageHandlerFactory);
            }
            else
            {
                // With a proxy the handler is created here, so SetProxy below configures the same
                // instance the client already uses.
                httpClient = settings.EnableProxy ? new HttpClient(HttpMessageHandlerFactory = new HttpClientHandler()) : new HttpClient();
            }

            httpClient.BaseAddress = baseAddress;
            // HttpTimeout is in seconds, so a value of 30 gives a 30-second timeout. It is read
            // from the current options on every call.
            httpClient.Timeout = TimeSpan.FromSeconds(agentSettings.CurrentValue.HttpTimeout);
            if (settings.EnableProxy)
            {
                // A handler always exists at this point, since both earlier branches create one
                // when a proxy is enabled, so this line just reuses it.
                HttpMessageHandlerFactory ??= new HttpClientHandler();
                SetProxy<T>(settings.Address, ref HttpMessageHandlerFactory, proxySettings.CurrentValue, proxyKeyring);
            }

            if (HttpMessageHandlerFactory != null)
            {
                // Refit receives the same configured handler through its factory, keeping the
                // proxy and certificate settings in effect.
                return RestService.For<T>(httpClient, new RefitSettings()
                {
                    HttpMessageHandlerFactory = () => HttpMessageHandlerFactory
                });
            }

            return RestService.For<T>(httpClient);
        }
        catch (UriFormatException)
        {
            Serilog.Log.Error("Failed to create rest client for {0}, Address: {1}. Invalid URI", typeof(T).Name, settings.Address);
            throw;
        }
    }

    private static void SetProxy<T>(string clientAddress, ref HttpClientHandler handler, ProxySettings proxySettings, IProxyKeyring proxyKeyring)
    {
        if (string.IsNullOrEmpty(proxySettings.ProxyAddress))
        {
            Serilog.Log.Error("Failed to create rest client for {0}, Address: {1}. Proxy address is empty", typeof(T).Name, clientAddress);
            throw new InfraException("Proxy address is empty");
        }

        NetworkCredential? credentials = null;
        // Credentials are attached only when the keyring returns a non-empty username; otherwise
        // Credentials is null and default credentials are not used.
        var keyringUser = proxyKeyring.GetUsername();
        if (!string.IsNullOrEmpty(keyringUser))
        {
            var keyringPass = proxyKeyring.GetPassword();
            credentials = new NetworkCredential(keyringUser, keyringPass);
        }

        var proxy = new WebProxy
        {
            Address = new Uri(proxySettings.ProxyAddress),
            BypassProxyOnLocal = true,
            UseDefaultCredentials = false,
            Credentials = credentials
        };

        handler.Proxy = proxy;
    }

    static void DisableCertificateValidation(ref HttpClientHandler handler)
    {
        var clientCertificateOption = ClientCertificateOption.Manual;

        handler.ClientCertificateOptions = clientCertificateOption;
        handler.ServerCertificateCustomValidationCallback = CustomCertCallback;
    }

    /// <summary>
    /// Returns true for every server certificate regardless of policy errors, and it is attached
    /// only when DisableCertificateValidation is set.
    /// </summary>
    public static bool CustomCertCallback(HttpRequestMessage msg, X509Certificate? cert, X509Chain? chain, SslPolicyErrors ssl)
    {
        return true;
    }
}
