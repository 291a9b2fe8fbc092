/*
 * Declares a single parameterless method that restarts the service.
 */
namespace CalleNix.Infra.Commons;

public interface IWinProcessHelper
{
    void RestartService();
}
