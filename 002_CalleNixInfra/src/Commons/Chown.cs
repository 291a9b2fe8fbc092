using System.Diagnostics;
using System.Runtime.InteropServices;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Defaults;

namespace CalleNix.Infra.Commons;

/// <summary>
/// Provides a class that can be used to change the owner of a path
/// </summary>
public class Chown : IChown
{
	/// <summary>
	///     Change the owner of <paramref name="file" />
	/// </summary>
	/// <param name="owner">Username of the new owner</param>
	/// <param name="group">Group name of the new owner</param>
	/// <param name="file">Path to file or folder</param>
	public void ChangeOwner(string owner, string group, string file)
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) // do not run on windows
			return;
		var linuxChownInfo = new ProcessStartInfo
		{
			FileName = ServiceDefaults.Chown
		};
		// chown takes "owner:group" as one argument; ArgumentList keeps names with spaces intact.
		linuxChownInfo.ArgumentList.Add($"{owner}:{group}");
		linuxChownInfo.ArgumentList.Add(file);
		var process = new Process
		{
			StartInfo = linuxChownInfo
		};
		process.Start();
		// Blocks until chown finishes; its exit code is never read, so a failed chown passes
		// silently.
		process.WaitForExit();
	}
}
