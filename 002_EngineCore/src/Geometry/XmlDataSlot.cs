/*
 * XmlDataSlot holds one object of T that is read from or written to a stream with XmlSerializer.
 * Each finished attempt, whether it succeeds or fails, is marked through a flag and a manual-reset
 * event, and both stay set until Reset. StorageHelper puts storage work behind a static gate. It
 * also keeps one open storage container that all instances share, and reopens it only when a
 * different name is requested.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Threading;

namespace Geometry
{
    public class XmlDataSlot<T> where T : class
    {
        public T Data;
        ManualResetEvent doneEvent = new ManualResetEvent(false);
        bool completed;

        public XmlDataSlot()
        {
            
        }

        public void Reset()
        {
            completed = false;
            doneEvent.Reset();
        }

        public EventWaitHandle LoadedEvent
        {
            get { return doneEvent; }
        }

        public bool IsLoaded
        {
            get { return completed; }
        }

        public bool Load(Stream str)
        {
            // A null stream clears Data and still counts as loaded. A failed parse returns false
            // and leaves Data as it was.
            bool loaded = true;
            try
            {
                if (str != null)
                {
                    XmlSerializer xmlr = new XmlSerializer(typeof(T));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are rejected, which ends in the catch and a false result, and no
                    // external resources are resolved.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(str, settings))
                    {
                        Data = xmlr.Deserialize(reader) as T;
                    }
                }
                else
                {
                    Data = null;
                }
            }
            catch (Exception exc) { loaded = false; }
            // Completion is signaled even after a failure, so waiters on LoadedEvent wake either
            // way.
            completed = true;
            doneEvent.Set();
            return loaded;
        }

        public bool Save(Stream str)
        {
            bool saved = false;
            if (str != null)
            {
                try
                {
                    XmlSerializer xmlw = new XmlSerializer(typeof(T));
                    xmlw.Serialize(str, Data);
                    saved = true;
                }
                catch (Exception exc) { }
            }
            completed = true;

            doneEvent.Set();
            return saved;
        }
    }
    
    public sealed class StorageHelper
    {
        /// <summary>
        /// The gate starts signaled, so the first WaitForGuide passes. Each Set lets in only one
        /// caller, so every WaitForGuide needs a matching ReleaseGate or later callers block for
        /// good.
        /// </summary>
        static AutoResetEvent gate = new AutoResetEvent(true);
        internal static void WaitForGuide()
        {
            gate.WaitOne();
            // After taking the gate, polls every millisecond until the Guide closes.
            while (Guide.IsVisible)
            {
                Thread.Sleep(1);
            }
        }

        internal static void ReleaseGate()
        {
            gate.Set();
        }

        internal Microsoft.Xna.Framework.Storage.StorageDevice device;
        /// <summary>
        /// This field is static, so the cached container is shared by every instance even though
        /// device belongs to each instance.
        /// </summary>
        static StorageContainer container;
        static String containerPath;
        internal bool isBusy;

        internal StorageContainer GetContainer(String c)
        {
            if (container != null)
            {
                if (containerPath.CompareTo(c) == 0)
                    return container;
                container.Dispose();
                container = null;
            }
            containerPath = c;
            // Blocks the calling thread until the device finishes opening the container.
            IAsyncResult result = device.BeginOpenContainer(c, null, null);
            result.AsyncWaitHandle.WaitOne();
            container = device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();
            return container;
        }
    }
}
