/*
 * A single call that registers a notifier through native code.
 */
namespace CalleNix.Domain.Commons.Native;

public interface IIppToolsNative
{
    void RegisterTorrelioNotifier();
}
