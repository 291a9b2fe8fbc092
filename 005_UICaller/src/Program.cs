/*
 * Starts a generic host configured by StartUp, unless another process with this name already runs
 * in the same session.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Hosting;
using CalleNix.UICaller.HostBuilders;

internal static class Program
{
    static void Main(string[] args)
    {
        if (IsProcessOpen()) return;

        IHost host = Host.CreateDefaultBuilder(args)
            .ConfigureServices(StartUp.ConfigureServices)
            .Build();

        host.Run();
    }

    static bool IsProcessOpen()
    {
        var thisProcess = Process.GetCurrentProcess();
        // The count includes this process, so a single other match is enough to stop.
        return Process.GetProcesses()
            .Count(p => p.ProcessName == thisProcess.ProcessName && p.SessionId == thisProcess.SessionId) >= 2;
    }
}
