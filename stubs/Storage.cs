// Stands in for the storage device (Microsoft.Xna.Framework.Storage, XNA 3.1 form, which MonoGame lacks):
// one device, a folder of this machine (STORAGE_DEVICE_FOLDER, or the user's local application data folder).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            string folder = Environment.GetEnvironmentVariable("STORAGE_DEVICE_FOLDER")
                ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StorageDevice");
            return new StorageContainer { Path = System.IO.Path.Combine(folder, titleName) };
        }
    }

    public class StorageContainer : IDisposable
    {
        public static string TitleLocation { get { return AppContext.BaseDirectory; } }
        public string Path { get; internal set; }
        public void Dispose() { }
    }
}
