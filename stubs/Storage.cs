// Stands in for XNA 4's Microsoft.Xna.Framework.Storage (save-game storage devices and containers), which
// MonoGame 3.8.3 lacks; only the members the project calls, doing real file work:
// - StorageDevice.BeginShowSelector (with or without a player) selects the one device there is, always connected.
//   As XNA's selector did, it completes and calls its callback on another (pool) thread, which may run before
//   or after Begin returns.
// - BeginOpenContainer gives a StorageContainer: the folder named after the container under
//   StorageDevice.RootFolder, created if missing. It completes at once (its wait handle is set before Begin returns).
// - The root: StorageDevice.RootFolder, by default the user's data folder
//   Environment.SpecialFolder.LocalApplicationData + "/Moonlander" (on Linux ~/.local/share/Moonlander).
//   A test sets StorageDevice.RootFolder to its own temporary folder; containers opened afterwards use it.
// - StorageContainer.OpenFile(name, FileMode) gives a FileStream on the file in that folder; a disposed
//   container refuses further use.
using System;
using System.IO;
using Stubs;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>The folder that holds every container.</summary>
        public static string RootFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Moonlander");

        private StorageDevice()
        {
        }

        public bool IsConnected => true;

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return AsyncOperation.Start(new StorageDevice(), callback, state, true);
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowSelector(callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)AsyncOperation.End(result);
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(RootFolder, displayName);
            Directory.CreateDirectory(folder);
            return AsyncOperation.Start(new StorageContainer(folder), callback, state, false);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)AsyncOperation.End(result);
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;
        private bool disposed;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(PathOf(file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return new FileStream(PathOf(file), mode);
        }

        public void Dispose()
        {
            disposed = true;
        }

        private string PathOf(string file)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            return Path.Combine(folder, file);
        }
    }
}
