/*
 * Declares a factory that returns a typed instance built from either agent settings or HTTP client
 * settings, with an optional token.
 */
using System.Text.Json;

namespace CalleNix.Domain.Web;

public interface IHttpClientFactory
{
    T GetInstance<T>(CalleNix.Domain.Models.Settings.AgentSettings settings, string token = "");
    T GetInstance<T>(CalleNix.Domain.Models.Settings.HttpClientSettings settings, string token = "");
}
