/*
 * Reports the host's network identity and the account running the process. GetAllNetworkAddr lists
 * the machine name followed by the unicast addresses of active interfaces. GetUsername and
 * GetDomainName split the same account name on a backslash, taking the right or left part
 * respectively, and handle Windows separately from other platforms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Serilog;

namespace CalleNix.Infra.Commons;

/// <summary>
/// <inheritdoc cref="ISystemUtils"/>
/// </summary>
public class SystemUtils : ISystemUtils
{
	/// <inheritdoc/>
	public List<string> GetAllNetworkAddr()
	{
		try
		{
			var ipAddressesList = new List<string>
			{
				Environment.MachineName,
			};
			// Only interfaces that are up and not loopback are kept; the list is not deduplicated,
			// so an address bound to several interfaces appears more than once.
			var networkInterface = NetworkInterface.GetAllNetworkInterfaces().Where(net =>
					net.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Where(net => net.OperationalStatus == OperationalStatus.Up)
				.Where(net => net.Supports(NetworkInterfaceComponent.IPv4) ||
							  net.Supports(NetworkInterfaceComponent.IPv6));

			foreach (var address in networkInterface.SelectMany(i => i.GetIPProperties().UnicastAddresses)
						 .Select(u => u.Address))
			{
				if (address.AddressFamily == AddressFamily.InterNetworkV6)
				{
					// Drops the IPv6 zone index, so fe80::1%3 becomes fe80::1.
					var parts = address.ToString().Split("%");
					ipAddressesList.Add(parts[0]);
				}
				else if (address.AddressFamily == AddressFamily.InterNetwork)
				{
					ipAddressesList.Add(address.ToString());
				}
			}

			return ipAddressesList;
		}
		catch (Exception ex)
		{
			Log.Error("Failed to get local network interfaces: {0}", ex);
			throw;
		}
	}

	/// <summary>
	/// Obtém o username do usuário que está rodando o processo do serviço
	/// </summary>
	public string GetUsername()
	{
		if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			var user = Environment.UserName;
			var userSplitForward = user.Split('\\');
			if (userSplitForward.Length >= 2) user = userSplitForward[1];
			return user;
		}

		var username = WindowsIdentity.GetCurrent().Name;
		if (!string.IsNullOrWhiteSpace(username))
		{
			Log.Debug("WindowsIdentity.GetCurrent(): {0}", username);
			var parts = username.Split('\\');
			if (parts.Length == 2 && !string.IsNullOrWhiteSpace(parts[1]))
			{
				return parts[1];
			}
		}


		return Environment.UserName;
	}

	public string GetDomainName()
	{
		if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			var userSplitForward = Environment.UserName.Split('\\');
			// If the user name has no backslash, the machine name stands in for the domain.
			return userSplitForward.Length >= 2 ? userSplitForward[0] : Environment.MachineName;
		}

		var username = WindowsIdentity.GetCurrent().Name;
		if (!string.IsNullOrWhiteSpace(username))
		{
			Log.Debug("WindowsIdentity.GetCurrent(): {0}", username);
			var parts = username.Split('\\');
			if (parts.Length == 2 && !string.IsNullOrWhiteSpace(parts[0]))
			{
				return parts[0];
			}
		}


		return Environment.MachineName;
	}
}
