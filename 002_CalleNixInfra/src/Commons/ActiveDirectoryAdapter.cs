using System;
using System.Runtime.InteropServices;

using CalleNix.Domain.Commons;

using Serilog;

namespace CalleNix.Infra.Commons;

/// <summary>
/// Classe de utilidades para obtenção de informações do Active Directory.
/// </summary>
public class ActiveDirectoryAdapter : IActiveDirectoryAdapter
{

	public string GetComputerDomain()
	{
		if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			return string.Empty;
		try
		{
			var v = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
			// Strips ".local" anywhere in the name, ignoring case; "corp.local" becomes "corp".
			return v.Name.Replace(".local", "", StringComparison.InvariantCultureIgnoreCase);
		}
		catch (Exception)
		{
			// Any failure, including no domain membership, yields an empty string rather than an
			// exception.
			Log.Debug("This machine is not part of a AD");
		} // ignore because this machine is not part of a AD
		return string.Empty;
	}
}
