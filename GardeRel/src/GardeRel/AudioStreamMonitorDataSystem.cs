/*
 * Lazily opens a named data system once, caches its main store and its "Control" child store in
 * static fields, and exposes two unsigned 32-bit counters from the control store as static
 * read/write properties. Both store getters run their first-time setup under one lock. Each
 * property access looks up its value item again before reading or writing it.
 */
using System;
using DataSystem;

namespace GardeRel
{
    class AudioStreamMonitorDataSystem
    {
        /// <summary>
        /// Guards the lazy setup of the three cached fields below. GetControlStore holds it while
        /// calling GetMainStore, which takes it again on the same thread; C# locks are re-entrant,
        /// so this nesting does not deadlock.
        /// </summary>
        private static object _mutex = new object();
        static DataSystemEnumerator _dataSystemEnum;
        static IStore _dataSystem;
        static IStore _storeItem;

        static public IStore GetMainStore()
        {
            lock (_mutex)
            {
                if (_dataSystemEnum == null)
                    _dataSystemEnum = new DataSystemEnumeratorClass();
                if (_dataSystem == null)
                    _dataSystemEnum.OpenDataSystem("AudioStreamMonitorDataSystem", out _dataSystem);
                // Reached when OpenDataSystem leaves the out parameter null. The enumerator stays
                // cached, and the null check above makes the next call try opening again.
                if (_dataSystem == null)
                    throw new InvalidOperationException("Invalid parameter");
                return (_dataSystem);
            }
        }
        static public IStore GetControlStore()
        {
            lock (_mutex)
            {
                if (_storeItem == null)
                {
                    IItem item = null;
                    GetMainStore().GetStoreItem("Control", out item);
                    // The cast fails with an exception if the returned item does not support
                    // IStore. A null result stays uncached, so the next call asks the main store
                    // again.
                    _storeItem = (IStore)item;
                }

                if (_storeItem == null)
                    throw new InvalidOperationException("Invalid parameter");
                return (_storeItem);
            }
        }

        public static uint TotalStreamsCount
        {
            get
            {
                IItem item = null;
                GetControlStore().GetValueItem("uStreamsCount", out item);
                IValueU32 valueitem = (IValueU32)item;
                // Starts at 0 before Get fills it through the out parameter.
                uint ustreamscount = 0;
                valueitem.Get(out ustreamscount);
                return ustreamscount;
            }
            set
            {
                IItem item = null;
                GetControlStore().GetValueItem("uStreamsCount", out item);
                IValueU32 valueitem = (IValueU32)item;
                valueitem.Set(value);
            }
        }

        public static uint EncodedStreamsCount
        {
            get
            {
                IItem item = null;
                GetControlStore().GetValueItem("uEncodedStreamsCount", out item);
                IValueU32 valueitem = (IValueU32)item;
                uint uencodedstreamscount = 0;
                valueitem.Get(out uencodedstreamscount);
                return uencodedstreamscount;
            }
            set
            {
                IItem item = null;
                GetControlStore().GetValueItem("uEncodedStreamsCount", out item);
                IValueU32 valueitem = (IValueU32)item;
                valueitem.Set(value);
            }
        }
    }
}
