/*
 * Exposes OS version, platform and Windows Server checks through IRuntimeHelper, wrapping
 * Environment, RuntimeInformation and Vanara's Kernel32.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using CalleNix.Domain.Commons;

using Vanara.PInvoke;

namespace CalleNix.Infra.Commons;

[ExcludeFromCodeCoverage]
public class RuntimeHelper : IRuntimeHelper
{
	public string GetOSVersionString()
	{
		return Environment.OSVersion.VersionString;
	}
	
	public Version GetWindowsVersion()
	{
		return Environment.OSVersion.Version;
	}

	/// <summary>
	/// This is an explicit implementation, so it can be called only through an IRuntimeHelper
	/// reference and not on a RuntimeHelper variable.
	/// </summary>
	bool IRuntimeHelper.IsOSPlatform(OSPlatform osPlatform)
	{
		return RuntimeInformation.IsOSPlatform(osPlatform);
	}

	public bool IsWindowsServer()
	{
		return Kernel32.IsWindowsServer();
	}
}
