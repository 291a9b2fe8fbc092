/*
 * Checks whether a networked printer accepts a TCP connection on the default printer port within
 * the given timeout, and logs a warning when it does not.
 */
using CalleNix.Domain.Commons.Contexts;
using CalleNix.Domain.Commons.Sockets;
using CalleNix.Domain.Defaults;
using CalleNix.Domain.Models;
using System;
using System.Net;
using System.Net.Sockets;

namespace CalleNix.Infra.Sockets
{
    public class ConnectionTest : IConnectionTest
    {
        /// <summary>
        /// Provides a Socket to verify if a printer is online
        /// </summary>
        /// <param name="timeout">Time to wait for communication</param>
        public bool TestPrinterConnection(PrinterInfo printer, TimeSpan timeout, CancellationToken cToken)
        {
            if (!printer.HasNetworkPort)
                return false;

            JobContext.Logger.Warning("Testing connection with the printer");

            bool connected = false;
            try
            {
                // IPAddress.Parse throws for a host name or malformed address, and the catch turns
                // that into a false result.
                IPAddress ipAddr = IPAddress.Parse(printer.NetworkAddress);
                // The endpoint only supplies the socket's address family; the connection below
                // uses the default printer port, not 11000.
                IPEndPoint serverEndpoint = new(ipAddr, 11000);

                using Socket clientSocket = new(
                    serverEndpoint.AddressFamily,
                    SocketType.Stream,
                    ProtocolType.Tcp
                );

                // WaitOne returns once the timeout passes even if the attempt is still pending, so
                // Connected stays false for a slow or unreachable printer.
                clientSocket.BeginConnect(ipAddr, ServiceDefaults.PrintersDefaultTcpIpPort, null, null).AsyncWaitHandle.WaitOne(timeout);
                connected = clientSocket.Connected;
                clientSocket.Close();
            }
            catch (Exception ex)
            {
                JobContext.Logger.Warning(ex, "Connection test failed. {0}:{1}", printer.NetworkAddress, ServiceDefaults.PrintersDefaultTcpIpPort);
            }


            if (!connected)
                JobContext.Logger.Warning("Printer is offline");

            return connected;
        }
    }
}
