// Stand-in for the host ERP's API (Soneta.Tools): the database's file store, a folder on disk.
// Written from the add-on's callers; not the host's code.
using System.IO;

namespace Soneta.Tools
{
    public interface IStorageProvider
    {
        Stream GetStreamReader(string path);
    }

    public class FolderStorageProvider : IStorageProvider
    {
        public FolderStorageProvider(string folder) { Folder = folder; }

        public string Folder { get; }

        /// <summary>Opens a file of the store; a missing file throws.</summary>
        public Stream GetStreamReader(string path) => File.OpenRead(Path.Combine(Folder, path.Replace('\\', '/')));
    }
}
