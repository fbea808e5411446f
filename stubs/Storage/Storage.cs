// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have: a small working
// replacement over a folder on disk. The device is the folder StorageDevice.RootDirectory (a
// setting; by default "Storage" beside the program), each container a folder under it named after
// the container, and the selector picks the device at once.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string RootDirectory = Path.Combine(AppContext.BaseDirectory, "Storage");

        private readonly string folder;

        private StorageDevice(string folder)
        {
            this.folder = folder;
        }

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// Picks the device at once and calls back before returning.
        /// </summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            var result = new SelectorResult(new StorageDevice(RootDirectory), state);
            callback?.Invoke(result);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return ((SelectorResult)result).Device;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            var result = new SelectorResult(this, displayName);
            callback?.Invoke(result);
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            string path = Path.Combine(folder, (string)result.AsyncState);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }

        /// <summary>
        /// A selection or an open that has already finished.
        /// </summary>
        private sealed class SelectorResult : IAsyncResult
        {
            public SelectorResult(StorageDevice device, object state)
            {
                Device = device;
                AsyncState = state;
            }

            public StorageDevice Device { get; }
            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }
    }

    /// <summary>
    /// One container's folder; file paths are relative to it.
    /// </summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        /// <summary>
        /// Every file is closed by its caller, so there is nothing left to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
