using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using Serilog;

namespace CalleNix.Infra.Native.PortManager
{
    public partial class PortManagerNative
    {
        private const string PortManagerLibName = "ncPortManager.dll";

        [LibraryImport(PortManagerLibName, EntryPoint = "AddPrinterPort")]
        [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static partial bool AddPrinterPortImport(
            [MarshalUsing(typeof(AnsiStringMarshaller))] string portName,
            [MarshalUsing(typeof(AnsiStringMarshaller))] string portAddr);

        [LibraryImport(PortManagerLibName, EntryPoint = "DeletePrinterPort")]
        [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static partial bool DeletePrinterPortImport([MarshalUsing(typeof(AnsiStringMarshaller))] string portName);

        private static bool NativeAddPrinterPort(string portName, string portAddr)
        {
            try
            {
                return AddPrinterPortImport(portName, portAddr);
            }
            catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
            {
                Log.Error(e, "Port manager library {0} could not be loaded", PortManagerLibName);
            }

            return false;
        }

        private static bool NativeDeletePrinterPort(string portName)
        {
            try
            {
                return DeletePrinterPortImport(portName);
            }
            catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
            {
                Log.Error(e, "Port manager library {0} could not be loaded", PortManagerLibName);
            }

            return false;
        }
    }
}
