/*
 * Sends popup input text and asynchronously returns a string reply, with cancellation support.
 */
namespace CalleNix.Infra.Native.QtPopUp;

public interface IQtPopUpCaller
{
    Task<string> Call(string popupInput, CancellationToken cToken);
}
