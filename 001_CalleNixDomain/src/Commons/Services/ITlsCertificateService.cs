/*
 * Configures a TLS certificate from settings or resets those settings, each returning a Result.
 */
namespace CalleNix.Domain.Commons.Services;

using FluentResults;
using CalleNix.Domain.Models.Settings;

public interface ITlsCertificateService
{
    Result ConfigureCertificate(CertificateSettings certSettings);
    Result ResetSettings();
}
