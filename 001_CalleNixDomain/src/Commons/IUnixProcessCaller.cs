/*
 * Runs a named process with an argument string and returns a string.
 */
namespace CalleNix.Domain.Commons
{
    public interface IUnixProcessCaller
    {
        string CallProcess(string process, string args);
    }
}
