// Stand-in for the Xbox 360's storage (Microsoft.Xna.Framework.Storage), which MonoGame does not
// have. The one device is the folder "saves" in the working directory, and every container opens on
// it. Game1 takes the first 6 characters of a listed file's path as the drive root, and "saves" with
// its separator is those 6.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected => true;

        public StorageContainer OpenContainer(string titleName)
        {
            StorageContainer container = new StorageContainer();
            Directory.CreateDirectory(container.Path);
            return container;
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path => "saves";

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
