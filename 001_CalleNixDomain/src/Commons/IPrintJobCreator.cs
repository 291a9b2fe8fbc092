/*
 * Creates a print job from a file and its settings, returning success and the new job id through
 * an out parameter.
 */
namespace CalleNix.Domain.Commons;

public interface IPrintJobCreator
{
    bool CreateNewJob(string printFilePath, string jobTitle, string originatingHost, string userName, string redirectPrinter, int copies, bool duplex, out string jobId, string overrideJobTag = "", string overrideJobIdTag = "");
}
