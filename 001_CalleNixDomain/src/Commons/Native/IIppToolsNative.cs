namespace CalleNix.Domain.Commons.Native
{
    /// <summary>
    /// Registers the Torrelio notifier through the native IPP tooling.
    /// </summary>
    public interface IIppToolsNative
    {
        void RegisterTorrelioNotifier();
    }
}
