/*
 * Holds the unmanaged buffers and spooler handles used for printer change notification and
 * releases them all on dispose. The three pointers are freed with FreeHGlobal, so they must come
 * from AllocHGlobal or stay zero, and freeing zero does nothing. The handles start as zero-valued
 * safe handles that own their value. The flag turns a second dispose into a no-op.
 */
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using Winspool = Vanara.PInvoke.WinSpool;

namespace CalleNix.Infra.ExternalServices.WinSpool
{
    public sealed class UnmanagedNotificationInfo : IDisposable
    {
        public IntPtr PFields { get; set; } = IntPtr.Zero;

        public IntPtr PNotifyTypes { get; set; } = IntPtr.Zero;

        public IntPtr PNotifyOptions { get; set; } = IntPtr.Zero;

        public Winspool.SafeHPRINTER HPrinter { get; set; } = new Winspool.SafeHPRINTER(IntPtr.Zero, true);

        public Winspool.SafeHPRINTERCHANGENOTIFICATION HChanges { get; set; } = new Winspool.SafeHPRINTERCHANGENOTIFICATION(IntPtr.Zero, true);

        private bool disposedValue;

        ~UnmanagedNotificationInfo()
            => Dispose(false);

        public void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                Marshal.FreeHGlobal(this.PFields);
                Marshal.FreeHGlobal(this.PNotifyTypes);
                Marshal.FreeHGlobal(this.PNotifyOptions);
                this.HPrinter?.Dispose();
                this.HChanges?.Dispose();
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: false);
            GC.SuppressFinalize(this);
        }
    }
}
