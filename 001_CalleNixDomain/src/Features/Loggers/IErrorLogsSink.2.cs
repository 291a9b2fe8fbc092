/*
 * Declares a read with no parameters that returns a list of error strings.
 */
namespace CalleNix.Domain.Features.Loggers;

public interface IErrorLogsSink
{
    List<string> GetErrors();
}
