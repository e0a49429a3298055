// Stand-in for XNA's Xbox services (Microsoft.Xna.Framework.Storage): a container is a folder, and its
// files are plain files in it.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageContainer : IDisposable
    {
        private readonly string mFolder;

        internal StorageContainer(string folder)
        {
            mFolder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(mFolder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(mFolder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(mFolder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(mFolder, file), mode);
        }

        public void Dispose()
        {
        }
    }
}
