/*
 * Provides save and load plumbing for an engine. StorageRequest queues a save, load or title read
 * on a JobScheduler and runs it through a shared StorageHelper that picks a storage device once,
 * with Save(null) or Load(null) as the fallback when no file can be used. ObjectWriter and
 * ObjectReader share one record format: a kind byte, a 16-byte Guid, a VarInt payload length, a
 * compression byte, then the payload. The reader picks a provider for each record by its Guid.
 * UniqueId2 hands out per-type counter ids, and the comparers and Layer order items by depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

#region Utils

namespace Geometry
{
    /// <summary>
    /// An async save/load request for a file in a storage container
    /// </summary>
    public sealed class StorageRequest<T> :
        XmlDataSlot<T>
        where T : class
    {
        #region Data

        /// <summary>
        /// Set by each Begin call before the job is queued and read later by the job, so it always
        /// names the file of the request in flight.
        /// </summary>
        private string c_File;
        /// <summary>
        /// Container name passed to StorageHelper.GetContainer by device saves and loads; title
        /// reads do not use it.
        /// </summary>
        private string c_Container;

        /// <summary>
        /// Shared helper whose device and isBusy fields are read and written by every request built
        /// on it, so one failed device selection affects all of them.
        /// </summary>
        private readonly StorageHelper c_Game;

        /// <summary>
        /// True from a Begin call until its background job finishes, on success and on every
        /// fallback path alike.
        /// </summary>
        private bool c_SaveLoadPending;

        #endregion

        #region Constructors

        /// <summary>
        /// The file name is not fixed here; each Begin call supplies it.
        /// </summary>
        public StorageRequest(
            StorageHelper game,
            string container)
        {
            c_Game = game;
            c_Container = container;
        }

        #endregion

        /// <summary>
        /// Reports only this request's pending job, not the shared helper's isBusy flag.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return c_SaveLoadPending;
            }
        }

        /// <summary>
        /// Declared with new, so it hides rather than overrides the base Reset: a call through an
        /// XmlDataSlot&lt;T&gt; reference runs only the base version and leaves the pending flag as
        /// it is.
        /// </summary>
        public new void Reset()
        {
            c_SaveLoadPending = false;
            base.Reset();
        }

        #region Save / load

        /// <summary>
        /// Request an async save of a device file
        /// </summary>
        public void BeginSave(JobScheduler storage, T data, string file)
        {
            // Once device selection has failed, isBusy stays set and saves are dropped here
            // without queuing a job or touching the pending flag.
            if (c_Game.isBusy)
            {
                return;
            }

            Guard.ErrorChecking(c_SaveLoadPending);
            c_SaveLoadPending = true;
            c_File = file;

            // Stored before the job is queued so that DoSave, running later on the scheduler,
            // saves this data through the base Save.
            Data = data;
            // Queued with no dependency and a zero key; DoSave receives the key and args but does
            // not use them.
            storage.Enqueue(
                JobScheduler.EmptyHandle,
                new JobCompletedHandler(DoSave),
                0u,
                null);
        }

        public void BeginLoad(JobScheduler storage, string file)
        {
            if (c_Game.isBusy)
            {
                return;
            }

            // Same order as BeginSave: check and set the pending flag, record the file, then queue
            // DoLoad, whose result goes to the base Load.
            Guard.ErrorChecking(c_SaveLoadPending);
            c_SaveLoadPending = true;
            c_File = file;
            storage.Enqueue(
                JobScheduler.EmptyHandle,
                new JobCompletedHandler(DoLoad),
                0u,
                null);
        }

        #region Helper

        /// <summary>
        /// Call the action, showing the storage device selector first if needed
        /// </summary>
        private void DoInBackground(Action action)
        {
            // Every path that runs the action ends with StorageHelper.ReleaseGate right after it,
            // either here or in ShowSelectorCompleted.
            StorageHelper.WaitForGuide();
            // isBusy is part of the test so that after a failed or cancelled selection the
            // selector is not shown again, and the action runs at once and takes its fallback
            // branch.
            if (c_Game.device != null || c_Game.isBusy)
            {
                action();
                StorageHelper.ReleaseGate();
                return;
            }

            // The action travels as the async state and is run by ShowSelectorCompleted once the
            // user has chosen or cancelled.
            StorageDevice.BeginShowSelector(ShowSelectorCompleted, action);
        }

        /// <summary>
        /// Called when a storage device is selected or on operation cancel
        /// </summary>
        private void ShowSelectorCompleted(IAsyncResult result)
        {
            try
            {
                // EndShowSelector can throw, for example on cancel; that case is treated like no
                // device being chosen.
                c_Game.device = StorageDevice.EndShowSelector(result);
            }
            catch (Exception)
            {
                c_Game.device = null;
            }

            // If we cannot select a storage don't try to save
            if (c_Game.device == null)
            {
                // Marks the shared helper so that later BeginSave and BeginLoad calls return
                // early.
                c_Game.isBusy = true;
            }

            // Keep on saving
            Action action = (Action)result.AsyncState;
            // The action runs even with no device, so its own null check sends it to the
            // Save(null) or Load(null) fallback and the pending flag is still cleared.
            action();
            StorageHelper.ReleaseGate();
        }

        #endregion

        #region Actual load / save

        private void DoSave(
            uint key_hash,
            CallbackArgs args)
        {
            #region Target device
            DoInBackground(() =>
            {
                if (c_Game.device != null)
                {
                    // Any exception from opening the container or file, or from Save itself, falls
                    // through to the Save(null) fallback below.
                    try
                    {
                        // Open a storage container.
                        StorageContainer container = c_Game.GetContainer(c_Container);

                        // Writing game file
                        using (FileStream fileStream = (FileStream)container.OpenFile(c_File, FileMode.Create))
                        {
                            Save(fileStream);

                            fileStream.Close();

                            // Cleared before return, so the fallback after the try block only runs
                            // when this point was not reached.
                            c_SaveLoadPending = false;
                        }

                        return;
                    }
                    catch (Exception)
                    {
                        // Ignore errors
                    }
                }

                // In case we couldn't save.
                Save(null);
                // Cleared after the fallback, so IsBusy stays true until Save(null) has returned.
                c_SaveLoadPending = false;
            });
            #endregion
        }

        private void DoLoad(
            uint key_hash,
            CallbackArgs args)
        {
            #region Target device
            DoInBackground(() =>
            {
                if (c_Game.device != null)
                {
                    try
                    {
                        // Open a storage container.
                        StorageContainer container = c_Game.GetContainer(c_Container);
                        // A missing file is not an error here; it falls through to Load(null), as
                        // an exception or a missing device does.
                        if (container.FileExists(c_File))
                        {
                            // Reading game file
                            using (FileStream fileStream = (FileStream)container.OpenFile(c_File, FileMode.Open))
                            {
                                Load(fileStream);

                                fileStream.Close();

                                c_SaveLoadPending = false;
                            }

                            return;
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore errors
                    }
                }

                // In case we couldn't load.
                Load(null);
                c_SaveLoadPending = false;
            });
            #endregion
        }

        /// <summary>
        /// Unlike BeginSave and BeginLoad, this does not check the shared isBusy flag, because it
        /// reads from TitleContainer and needs no storage device.
        /// </summary>
        public void BeginReadTitle(JobScheduler storage, string file)
        {
            Guard.ErrorChecking(c_SaveLoadPending);
            c_SaveLoadPending = true;
            c_File = file;
            storage.Enqueue(
                JobScheduler.EmptyHandle,
                new JobCompletedHandler(DoReadTitle),
                0u,
                null);
        }

        private void DoReadTitle(
            uint key_hash,
            CallbackArgs args)
        {
            // Any exception is swallowed and Load is not called, unlike DoLoad, which calls
            // Load(null) on failure.
            try
            {
                using (Stream titleStream = TitleContainer.OpenStream(c_File))
                {
                    Load(titleStream);
                }
            }
            catch (Exception)
            {
            }
            // Cleared after the try block, so the flag resets on success and on failure alike.
            c_SaveLoadPending = false;
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// A unique identifier, taken from a counter kept per type.
    /// </summary>
    /// <typeparam name="T">The type for which the identifier is to be used.</typeparam>
    [StructLayout(LayoutKind.Sequential)]
    public struct UniqueId2<
        T>
        :
        IComparable<UniqueId2<T>>,
        IEquatable<UniqueId2<T>>
        where T : class
    {
        /// <summary>
        /// The zero value marks an id with no value; Next never hands it out because the counter
        /// starts from Increment.
        /// </summary>
        private enum
            IdState
        {
            None = 0,
        }

        /// <summary>
        /// A default-constructed struct has Value 0, so it equals Empty and HasValue is false.
        /// </summary>
        public readonly int Value;

        private UniqueId2(
            int i)
        {
            Value = i;
        }

        private UniqueId2(
            bool valid)
        {
            // The argument is ignored; this constructor always builds the no-value id used for
            // Empty.
            Value = (int)IdState.None;
        }

        public static readonly UniqueId2<T> Empty = new UniqueId2<T>(true);

        /// <summary>
        /// Static in a generic struct, so each T has its own counter; UniqueId2&lt;A&gt; and
        /// UniqueId2&lt;B&gt; both start at 1.
        /// </summary>
        static int sCounter;
        static readonly object sLocker = new object();

        public static UniqueId2<T> Next()
        {
            // Interlocked.Increment makes each concurrent caller get a distinct value: the first
            // call returns 1, the second 2, and so on.
            int copy = Interlocked.Increment(ref sCounter);
            // Reaching int.MaxValue throws, so the largest id handed out is int.MaxValue - 1.
            if (copy >= int.MaxValue)
            {
                throw new Exception("Id limit reached for Id<" + typeof(T) + ">");
            }
            UniqueId2<T> id = new UniqueId2<T>(copy);
            return id;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        #region IComparable<UniqueId2<T>> Members

        /// <summary>
        /// Ids order by their numeric value, so earlier ids from Next sort first and Empty sorts
        /// before all of them.
        /// </summary>
        public int CompareTo(
            UniqueId2<T> other)
        {
            int other_value = other.Value;
            if (Value < other_value)
            {
                return -1;
            }

            if (Value > other_value)
            {
                return 1;
            }

            return 0;
        }

        #endregion

        #region IEquatable<UniqueId2<T>> Members

        public bool Equals(
            UniqueId2<T> other)
        {
            return Value == other.Value;
        }

        #endregion

        #region Exceptions

        public bool HasValue
        {
            get
            {
                return Value != (int)IdState.None;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException for Empty or a default-constructed id.
        /// </summary>
        public void ErrorChecking()
        {
            if (!HasValue)
            {
                throw
                    new InvalidOperationException();
            }
        }

        #endregion

        #region Operator overloads

        /// <summary>
        /// Compares only Value, matching Equals and GetHashCode.
        /// </summary>
        public static bool operator ==(
            UniqueId2<T> a,
            UniqueId2<T> b)
        {
            return a.Value == b.Value;
        }

        public static bool operator !=(
            UniqueId2<T> a,
            UniqueId2<T> b)
        {
            return a.Value != b.Value;
        }

        #endregion
    }

    /// <summary>
    /// The main serialization object.
    /// </summary>
    public class StreamSerializer
    {
        /// <summary>
        /// KindEmpty is written first in each record; KindDirect and KindCompressed go in the
        /// compression byte after the length and tell the reader how to treat the payload.
        /// </summary>
        protected const byte KindEmpty = 0;
        protected const byte KindDirect = 1;
        protected const byte KindCompressed = 2;

        protected Stream stream;

        public StreamSerializer(
            Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Calls are compiled only when DEBUG is defined; the text is cut into pieces at line
        /// breaks or once a piece grows past 80 characters, with a 10 ms pause after each.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void DebugLog(
            string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s)
            {
                sb.Append(c);
                if (c == '\n' || c == '\r' || sb.Length > 80)
                {
                    sb = new StringBuilder();
                    Thread.Sleep(10);
                }
            }
            Thread.Sleep(10);
        }

        [System.Diagnostics.Conditional("DEBUG_SERIALIZATION")]
        protected void DebugTrace(
            string s)
        {
        }
    }

    /// <summary>
    /// The main multistream saving object
    /// </summary>
    public sealed class ObjectWriter :
        StreamSerializer
    {
        public ObjectWriter(
            Stream stream)
            :
            base(stream)
        {
        }

        /// <summary>
        /// The packet writes itself into a memory stream first, so its length is known before the
        /// record header is written.
        /// </summary>
        public void WriteObject(
            IResource packet,
            bool is_compressed)
        {
            using (MemoryStream packet_stream = new MemoryStream())
            {
                packet.Load(packet_stream);
                // GetBuffer returns the whole backing array, which can be longer than the data, so
                // packet_stream.Position is used as the true length below.
                byte[] uncompressed_packet_data = packet_stream.GetBuffer();
                stream.WriteByte(KindEmpty);
                byte[] guid_bytes = packet.Id.ToByteArray();
                stream.Write(guid_bytes, 0, guid_bytes.Length);

                #region Compression
                if (is_compressed)
                {
                    using (MemoryStream compressed = new MemoryStream())
                    {
                        // leaveOpen is true so that disposing the compressor flushes the last
                        // deflate block without closing the memory stream read just after.
                        using (DeflateStream compressor = new DeflateStream(
                            compressed,
                            CompressionMode.Compress,
                            true))
                        {
                            compressor.Write(uncompressed_packet_data, 0, (int)packet_stream.Position);
                            compressor.Flush();
                        }
                        byte[] buffer = compressed.GetBuffer();
                        compressed.Seek(0, SeekOrigin.Begin);
                        // The length recorded is the compressed size: a 1000-byte packet that
                        // deflates to 300 bytes writes 300 here, then 300 payload bytes.
                        int data_length = (int)compressed.Length;
                        VarInt.Write(stream, data_length);
                        stream.WriteByte(KindCompressed);
                        stream.Write(buffer, 0, data_length);
                    }
                }
                #endregion
                #region No compression
                else
                {
                    // Uncompressed records store the packet length and copy the bytes as written.
                    VarInt.Write(stream, (int)packet_stream.Position);
                    stream.WriteByte(KindDirect);

                    // Replicate raw memory stream data here.
                    stream.Write(
                        uncompressed_packet_data,
                        0,
                        (int)packet_stream.Position);
                }
                #endregion
            }
        }
    }

    /// <summary>
    /// The main multistream loading object
    /// </summary>
    public sealed class ObjectReader :
        StreamSerializer,
        IDisposable
    {
        bool c_IsInitialized = false;

        Dictionary<Guid, IResourceProvider> c_CompatibilityTable;

        /// <summary>
        /// Set once by DoBootstrap; because it is auto-reset, each Set releases a single WaitOne
        /// call.
        /// </summary>
        AutoResetEvent bootstrap_initialization_signal = new AutoResetEvent(false);

        /// <summary>
        /// Reused for every compressed record to move decompressed data in chunks of up to 8 KB.
        /// </summary>
        byte[] intermediary_buffer = new byte[0x2000]; // 8k intermediary

        // Completed object loads
        List<IResource> c_LoadedObjects =
            new List<IResource>();

        public ObjectReader(
            Stream stream,
            Dictionary<Guid, IResourceProvider> compatibility_table)
            :
            base(stream)
        {
            c_CompatibilityTable = compatibility_table;
            // Reading happens here, during construction, so IsReady is already true once the
            // constructor returns.
            DoBootstrap();
        }

        public IEnumerable<IResource> Objects
        {
            get
            {
                return c_LoadedObjects;
            }
        }

        #region Dispose

        public void Dispose()
        {
        }

        #endregion

        #region Bootstrap

        public bool IsReady
        {
            get
            {
                return c_IsInitialized;
            }
        }

        /// <summary>
        /// Releases the first caller at once because the constructor has already set the event; a
        /// second call waits for another Set.
        /// </summary>
        public void WaitUntilReady()
        {
            // Just wait until the initialization finished
            bool result = bootstrap_initialization_signal.WaitOne();
        }

        /// <summary>
        /// Removes from the front one at a time and calls Unload outside the lock, so the list is
        /// not locked during Unload.
        /// </summary>
        public void DrainPending()
        {
            int count;
            lock (c_LoadedObjects)
            {
                count = c_LoadedObjects.Count;
            }
            while (count > 0)
            {
                IResource next;
                lock (c_LoadedObjects)
                {
                    next = c_LoadedObjects[0];
                    c_LoadedObjects.RemoveAt(0);
                }
                next.Unload();
                lock (c_LoadedObjects)
                {
                    count = c_LoadedObjects.Count;
                }
            }
        }

        private void DoBootstrap()
        {
            // The load is all or nothing: one bad record discards every object read before it.
            if (!ReadObjects())
            {
                c_LoadedObjects.Clear();
            }

            // Tell the bootstrap initialization that we're done.
            bool initialized = bootstrap_initialization_signal.Set();
            c_IsInitialized = true;
        }

        /// <summary>
        /// Returns false at the first record that is truncated, has no provider, has an unknown
        /// compression kind, produces no object or does not consume exactly its stated length.
        /// </summary>
        private bool ReadObjects()
        {
            int packet_length = 0;
            while (stream.Position < stream.Length)
            {
                // Field order mirrors ObjectWriter: kind byte, 16 Guid bytes, VarInt length,
                // compression byte.
                int type = stream.ReadByte();
                byte[] guid_bytes = new byte[16];
                int bytes_read = stream.Read(guid_bytes, 0, 16);
                Guid serialization_guid = new Guid(guid_bytes);
                VarInt.Read(stream, ref packet_length);
                int compression = stream.ReadByte();
                IResource new_object = null;

                long existing = stream.Position;

                // A length longer than the bytes left means a truncated record, so reading stops
                // before any provider sees it.
                if (packet_length > stream.Length - existing)
                {
                    return false;
                }


                // A zero-length record leaves new_object null and so fails the check below.
                if (packet_length > 0)
                {
                    switch (compression)
                    {
                        case KindCompressed:
                            {
                                #region Compressed
                                IResourceProvider provider;
                                if (!c_CompatibilityTable.TryGetValue(serialization_guid, out provider))
                                {
                                    return false;
                                }

                                // Capacity equals packet_length, so GetBuffer returns the stream's
                                // own backing array, and SetLength keeps that array while making
                                // the stream's length match the packet.
                                using (MemoryStream compressed = new MemoryStream(packet_length))
                                {
                                    byte[] compressed_buffer = compressed.GetBuffer();
                                    compressed.SetLength(packet_length);

                                    int r = stream.Read(compressed_buffer, 0, packet_length);

                                    long zr = compressed.Seek(0, SeekOrigin.Begin);

                                    using (DeflateStream decompressor = new DeflateStream(
                                        compressed,
                                        CompressionMode.Decompress))
                                    using (MemoryStream memory = new MemoryStream())
                                    {
                                        // Decompresses until Read returns 0; a payload of 20 KB
                                        // goes through as 8 KB, 8 KB, then 4 KB.
                                        int read = decompressor.Read(intermediary_buffer, 0, 0x2000);
                                        while (read > 0)
                                        {
                                            memory.Write(intermediary_buffer, 0, read);

                                            read = decompressor.Read(intermediary_buffer, 0, 0x2000);
                                        }

                                        // Rewound so the provider reads the decompressed bytes
                                        // from the start.
                                        long zr2 = memory.Seek(0, SeekOrigin.Begin);
                                        new_object = provider.Open(memory);
                                    }
                                }
                                #endregion
                            }
                            break;

                        case KindDirect:
                            {
                                #region Direct
                                IResourceProvider compatibility;
                                if (c_CompatibilityTable.TryGetValue(serialization_guid, out compatibility))
                                {
                                    // The provider reads straight from the source stream, so it
                                    // must consume exactly packet_length bytes or the position
                                    // check below fails.
                                    new_object = c_CompatibilityTable[serialization_guid].Open(stream);
                                }
                                else
                                {
                                    return false;
                                }
                                #endregion
                            }
                            break;
                    }
                }

                // Also reached when the compression byte is neither KindCompressed nor KindDirect,
                // since the switch then sets nothing.
                if (new_object == null)
                {
                    return false;
                }

                // For compressed records this only checks that packet_length bytes were taken from
                // the source; for direct ones it checks how much the provider read.
                if (stream.Position != existing + packet_length)
                {
                    return false;
                }

                c_LoadedObjects.Add(new_object);
            }

            return true;
        }

        #endregion
    }

    /// <summary>
    /// A static view into the currently active render thread.
    /// </summary>
    public sealed class RenderThreadState
    {
        /// <summary>
        /// One static reference shared by every instance; it is null until RenderThread is set.
        /// </summary>
        static Thread render_thread_;

        public RenderThreadState()
        {
        }

        public static Thread RenderThread
        {
            get
            {
                return render_thread_;
            }
            set
            {
                render_thread_ = value;
            }
        }
    }

    /// <summary>
    /// Sorts items by depth; items of equal depth compare as greater.
    /// </summary>
    public sealed class DepthComparer : IComparer<DepthItem>
    {
        #region IComparer<DepthItem> Members

        public int Compare(
            DepthItem i1,
            DepthItem i2)
        {
            // The sign of the layer difference decides the order: layers 0.2 and 0.5 give -0.3 and
            // return -1, so the first item sorts first.
            float a = i1.NodeLayer() - i2.NodeLayer();

            if (a == 0.0f)
            {
                return 1;
            }

            // A NaN difference fails both tests and returns 1.
            if (a < 0.0f)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        #endregion
    }

    /// <summary>
    /// Orders like DepthComparer but returns -1 for equal depths, so equal items compare as less
    /// instead of greater.
    /// </summary>
    internal sealed class AlternateDepthComparer :
        IComparer<DepthItem>
    {
        #region IComparer<DepthItem> Members

        public int Compare(
            DepthItem i1,
            DepthItem i2)
        {
            float a = i1.NodeLayer() - i2.NodeLayer();

            if (a == 0.0f)
            {
                return -1;
            }

            if (a < 0.0f)
            {
                return -1;
            }
            else
            {
                return 1;
            }
        }

        #endregion
    }

    /// <summary>
    /// Depth is the only member subclasses supply; FixedLayer returns a stored value.
    /// </summary>
    public abstract class Layer
    {
        public sealed class FixedLayer : Layer
        {
            float c_Layer;

            public FixedLayer(
                float layer)
            {
                c_Layer = layer;
            }

            public float StoredDepth
            {
                get
                {
                    return c_Layer;
                }
                // Changing the stored value changes Depth as well, since both read the same field.
                set
                {
                    c_Layer = value;
                }
            }

            public override float Depth
            {
                get
                {
                    return c_Layer;
                }
            }
        }

        #region Member: Depth

        public abstract float Depth { get; }

        #endregion
    }
}

#endregion
