/*
 * Returns a lasting identifier for this machine: the text already stored at the configured path,
 * or, if that file is missing, a new random one that is written there first.
 */
namespace CalleNix.Domain.Commons.Computer;

using CalleNix.Domain.Defaults;
using Serilog;

public interface IStrongNameCreator
{
    string Create();
}

public class StrongNameCreator : IStrongNameCreator
{
    private readonly IFileSystem fileSystem;
    private readonly IFile file;

    public StrongNameCreator(IFileSystem fileSystem, IFile file)
    {
        this.fileSystem = fileSystem;
        this.file = file;
    }

    public string Create()
    {
        if (fileSystem.FileExists(ServiceDefaults.StrongNamePath))
        {
            return file.ReadAllText(ServiceDefaults.StrongNamePath);
        }

        // A GUID's default text form has 36 characters, so removing its four hyphens leaves 32 hex
        // digits.
        var strongName = Guid.NewGuid().ToString().Replace("-", "");

        file.WriteAllText(ServiceDefaults.StrongNamePath, strongName);

        Log.Debug("Saving new Strong Name {0} to {1}", strongName, ServiceDefaults.StrongNamePath);

        return strongName;
    }
}
