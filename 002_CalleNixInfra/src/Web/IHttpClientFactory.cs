/*
 * Declares creating an instance of type T from the given HttpClientSettings.
 */
using CalleNix.Domain.Models.Settings;

namespace CalleNix.Infra.Web;

public interface IHttpClientFactory
{
    T GetInstance<T>(HttpClientSettings settings);
}
