/*
 * Forwards printer port add and delete requests to their native counterparts and returns each
 * call's boolean result unchanged; coverage is excluded because the native calls cannot be
 * exercised in tests.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace CalleNix.Infra.Native.PortManager
{
    [ExcludeFromCodeCoverage(Justification = "Não é possível testar métodos nativos")]
    public partial class PortManagerNative : IPortManagerNative
    {
        public bool AddPrinterPort([MarshalAs(UnmanagedType.LPStr)] string portName, string portAddr)
        {
            return NativeAddPrinterPort(portName, portAddr);
        }

        public bool DeletePrinterPort([MarshalAs(UnmanagedType.LPStr)] string portName)
        {
            return NativeDeletePrinterPort(portName);
        }
    }
}
