/*
 * Declares a Secret string that can only be set during initialization.
 */
namespace CalleNix.Infra.VirtualQueues;

public interface IJwtSecretManager
{
    string Secret { get; init; }
}
