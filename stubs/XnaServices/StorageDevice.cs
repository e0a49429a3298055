// Stand-in for XNA's Xbox services (Microsoft.Xna.Framework.Storage): a storage device whose containers
// are folders under a root folder. XNA_STORAGE_ROOT names the root; the default is a per-user folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public const string RootVariable = "XNA_STORAGE_ROOT";

        private readonly string mRoot;

        private StorageDevice(string root)
        {
            mRoot = root;
        }

#pragma warning disable 67 // No device is ever removed or added here.
        public static event EventHandler<EventArgs> DeviceChanged;
#pragma warning restore 67

        /// <summary>
        /// Always true in this stub, whereas XNA reports whether the device is still attached.
        /// </summary>
        public bool IsConnected { get { return true; } }

        /// <summary>Completes at once with the one device, as on Windows.</summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            string root = Environment.GetEnvironmentVariable(RootVariable);
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolderOption.Create), "XnaStorage");
            }
            StandInAsyncResult result = new StandInAsyncResult(callback, state);
            result.Complete(new StorageDevice(root), true);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((StandInAsyncResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            StandInAsyncResult result = new StandInAsyncResult(callback, state);
            result.Complete(new StorageContainer(Path.Combine(mRoot, displayName)), true);
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((StandInAsyncResult)result).Result;
        }
    }
}
