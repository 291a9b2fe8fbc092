/*
 * Declares an async call that sends popup input and returns a string.
 */
namespace CalleNix.Infra.Native.QtPopUp;
public interface IQtPopUpCaller
{
    Task<string> Call(string popupInput, CancellationToken cToken);
}
