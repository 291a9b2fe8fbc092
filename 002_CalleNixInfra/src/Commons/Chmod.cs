using System.IO;
using System.Runtime.InteropServices;

using CalleNix.Domain.Commons;
using CalleNix.Domain.Commons.Exceptions;

namespace CalleNix.Infra.Commons;

public class Chmod(IRuntimeHelper runtimeHelper) : IChmod
{
	/// <summary>
	/// Managed wrapper for the chmod C function
	/// </summary>
	[DllImport(@"libc", SetLastError = true)]
	private static extern int chmod(string pathname, int mode);

	public void Set(string fileName, IChmod.ChmodPermissions flags)
	{
		// Windows has no POSIX modes, so the call is a no-op there.
		if (runtimeHelper.IsOSPlatform(OSPlatform.Windows)) // do not run on windows
			return;
		// The flags are passed straight through as the mode bits; libc returns non-zero on
		// failure, with errno set.
		var exitCode = chmod(Path.GetFullPath(fileName), (int)flags);
		if (exitCode != 0)
			throw new InfraException("Could not set permissions for file " + fileName);
	}
}
