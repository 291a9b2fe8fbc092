/*
 * Builds Refit REST clients for an interface type, aimed at a base address, with the configured
 * timeout and an optional bearer token. The AgentSettings overload copies the host, certificate
 * and proxy flags into HttpClientSettings and delegates to the main overload. The main overload
 * creates an HttpClientHandler when the certificate or proxy options need one. It attaches a
 * WebProxy built from the current proxy settings and keyring credentials, then hands the client to
 * RestService.For.
 */
using CalleNix.Domain.Commons.Crypto;
using CalleNix.Domain.Commons.Exceptions;
using CalleNix.Domain.Models.Settings;
using CalleNix.Domain.Web;
using Microsoft.Extensions.Options;
using Refit;
using Serilog;
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;

namespace CalleNix.Infra.Web;

public class HttpClientFactory : Domain.Web.IHttpClientFactory
{
    private readonly IOptionsMonitor<ProxySettings> proxySettings;
    private readonly IProxyKeyring proxyKeyring;
    private readonly IOptionsMonitor<AgentSettings> agentSettings;

    public HttpClientFactory(
        IOptionsMonitor<AgentSettings> agentSettings,
        IOptionsMonitor<ProxySettings> proxySettings,
        IProxyKeyring proxyKeyring)
    {
        this.proxySettings = proxySettings;
        this.proxyKeyring = proxyKeyring;
        this.agentSettings = agentSettings;
    }

    public T GetInstance<T>(AgentSettings settings, string token = "")
    {
        // HostAddress is turned into a string here, and the main overload parses it back into a
        // Uri.
        var httpClientSettings = new HttpClientSettings
        {
            Address = settings.HostAddress.ToString(),
            DisableCertificateValidation = settings.DisableCertificateValidation,
            EnableProxy = settings.EnableProxy
        };

        return GetInstance<T>(httpClientSettings, token);
    }

    public T GetInstance<T>(HttpClientSettings settings, string token = "")
    {
        try
        {
            var uri = new Uri(settings.Address);
            HttpClientHandler? HttpMessageHandlerFactory = null;
            HttpClient httpClient;
            // When both flags are set, this branch creates the handler and the later proxy step
            // reuses it, so one handler carries both options.
            if (settings.DisableCertificateValidation)
            {
                HttpMessageHandlerFactory ??= new HttpClientHandler();
                DisableCertificateValidation(ref HttpMessageHandlerFactory);
                httpClient = new HttpClient(HttpMessageHandlerFactory);
            }
            else if (settings.EnableProxy)
            {
                HttpMessageHandlerFactory = new HttpClientHandler();
                httpClient = new HttpClient(HttpMessageHandlerFactory);
            }
            else
            {
                httpClient = new HttpClient();
            }

            httpClient.BaseAddress = uri;
            // The timeout comes from the live agent settings in seconds, not from the settings
            // passed in; an HttpTimeout of 30 gives 30 seconds.
            httpClient.Timeout = TimeSpan.FromSeconds(agentSettings.CurrentValue.HttpTimeout);

            // A blank token leaves the client without an Authorization header.
            if (!string.IsNullOrWhiteSpace(token))
                httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

            if (settings.EnableProxy)
            {
                HttpMessageHandlerFactory ??= new HttpClientHandler();
                // The proxy is set on the handler after the HttpClient was built on it. No request
                // has been sent yet, so the handler still accepts the change.
                SetProxy<T>(settings.Address, ref HttpMessageHandlerFactory, proxySettings.CurrentValue, proxyKeyring);
            }

            // Refit also receives the handler through its settings whenever one was created.
            if (HttpMessageHandlerFactory != null)
                return RestService.For<T>(httpClient, new RefitSettings {HttpMessageHandlerFactory = () => HttpMessageHandlerFactory});

            return RestService.For<T>(httpClient);
        }
        catch (UriFormatException exception)
        {
            Log.Error(exception, "Failed to create rest client for {0}, Address: {1}. Invalid URI", typeof(T).Name,
                settings.Address);
            throw;
        }
    }

    /// <summary>
    /// An empty proxy address is logged and raised as InfraException. Credentials are attached only
    /// when the keyring returns a username. Local addresses bypass the proxy, and default
    /// credentials are turned off.
    /// </summary>
    private static void SetProxy<T>(string clientAddress, ref HttpClientHandler handler, ProxySettings proxySettings,
        IProxyKeyring proxyKeyring)
    {
        if (string.IsNullOrEmpty(proxySettings.ProxyAddress))
        {
            Log.Error("Failed to create rest client for {0}, Address: {1}. Proxy address is empty", typeof(T).Name, clientAddress);
            throw new InfraException("Proxy address is empty");
        }

        NetworkCredential? networkCredential = null;
        var proxyUsername = proxyKeyring.GetUsername();
        if (!string.IsNullOrEmpty(proxyUsername))
        {
            var proxyPassword = proxyKeyring.GetPassword();
            networkCredential = new NetworkCredential(proxyUsername, proxyPassword);
        }

        IWebProxy proxy = new WebProxy
        {
            Address = new Uri(proxySettings.ProxyAddress),
            BypassProxyOnLocal = true,
            UseDefaultCredentials = false,
            Credentials = networkCredential
        };

        handler.Proxy = proxy;
    }

    private static void DisableCertificateValidation(ref HttpClientHandler handler)
    {
        var manualOption = ClientCertificateOption.Manual;
        handler.ClientCertificateOptions = manualOption;
        handler.ServerCertificateCustomValidationCallback = CustomCertCallback;
    }

    public static bool CustomCertCallback(HttpRequestMessage msg, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors ssl)
    {
        return true;
    }
}
