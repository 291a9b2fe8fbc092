/*
 * Returns a persistent identifier for this machine. The first call generates a GUID without
 * hyphens and writes it to ServiceDefaults.StrongNamePath. Later calls return whatever that file
 * holds.
 */
using CalleNix.Domain.Defaults;
using Serilog;

namespace CalleNix.Domain.Commons.Computer
{
    public class StrongNameCreator : IStrongNameCreator
    {
        private readonly IFileSystem fileSystem;
        private readonly IFile file;

        public StrongNameCreator(IFileSystem fileSystem, IFile file)
        {
            this.fileSystem = fileSystem;
            this.file = file;
        }

        /// <summary>
        /// The stored text is returned as read, with no trimming or format check.
        /// </summary>
        public string Create()
        {
            // Name already exist
            if(fileSystem.FileExists(ServiceDefaults.StrongNamePath))
                return file.ReadAllText(ServiceDefaults.StrongNamePath);

            // Create and save new Name
            var strongName = Guid.NewGuid().ToString().Replace("-", "");
            file.WriteAllText(ServiceDefaults.StrongNamePath, strongName);
            Log.Debug("Saving new Strong Name {0} to {1}", strongName, ServiceDefaults.StrongNamePath);

            return strongName;
        }
    }
}
