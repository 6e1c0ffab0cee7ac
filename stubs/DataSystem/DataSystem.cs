// Stand-in for the audio driver's data store (a COM library of the driver, not rebuilt here).
// Plain in-memory, shared by the whole process: each data system is a tree of stores and values,
// made on first request and starting at zero. The root's path is the data system's name without its
// "DataSystem" suffix, a child's is "<parent>.<name>". One value reads and writes as bool, float or
// uint alike. A change of value calls OnValueChanged(path) on the monitors of its store and of the
// stores above it.
using System.Collections.Generic;

namespace DataSystem
{
    public interface IItem
    {
        void GetPath(out string path);
    }

    public interface IStoreMonitorCom
    {
        void OnValueChanged(string path);
    }

    public interface IStore : IItem
    {
        void GetStoreItem(string name, out IItem item);
        void GetValueItem(string name, out IItem item);
        void RegisterMonitor(ref IStoreMonitorCom monitor);
        void UnregisterMonitor(ref IStoreMonitorCom monitor);
    }

    public interface IValueBool : IItem
    {
        void Get(out bool value);
        void Set(bool value);
    }

    public interface IValueFloat : IItem
    {
        void Get(out float value);
        void Set(float value);
    }

    public interface IValueU32 : IItem
    {
        void Get(out uint value);
        void Set(uint value);
    }

    public interface IDataSystemEnumerator
    {
        void OpenDataSystem(string name, out IStore store);
    }

    public interface DataSystemEnumerator : IDataSystemEnumerator { }

    public class DataSystemEnumeratorClass : DataSystemEnumerator
    {
        static readonly object s_lock = new object();
        static readonly Dictionary<string, Store> s_dataSystems = new Dictionary<string, Store>();

        public void OpenDataSystem(string name, out IStore store)
        {
            lock (s_lock)
            {
                Store root;
                if (!s_dataSystems.TryGetValue(name, out root))
                {
                    string path = name.EndsWith("DataSystem") ? name.Substring(0, name.Length - "DataSystem".Length) : name;
                    root = new Store(null, path);
                    s_dataSystems.Add(name, root);
                }
                store = root;
            }
        }

        class Store : IStore
        {
            readonly Store _parent;
            readonly string _path;
            readonly Dictionary<string, Store> _stores = new Dictionary<string, Store>();
            readonly Dictionary<string, Value> _values = new Dictionary<string, Value>();
            readonly List<IStoreMonitorCom> _monitors = new List<IStoreMonitorCom>();

            internal Store(Store parent, string path)
            {
                _parent = parent;
                _path = path;
            }

            public void GetPath(out string path) { path = _path; }

            public void GetStoreItem(string name, out IItem item)
            {
                lock (s_lock)
                {
                    Store store;
                    if (!_stores.TryGetValue(name, out store))
                    {
                        store = new Store(this, _path + "." + name);
                        _stores.Add(name, store);
                    }
                    item = store;
                }
            }

            public void GetValueItem(string name, out IItem item)
            {
                lock (s_lock)
                {
                    Value value;
                    if (!_values.TryGetValue(name, out value))
                    {
                        value = new Value(this, _path + "." + name);
                        _values.Add(name, value);
                    }
                    item = value;
                }
            }

            public void RegisterMonitor(ref IStoreMonitorCom monitor)
            {
                lock (s_lock)
                {
                    if (!_monitors.Contains(monitor))
                    {
                        _monitors.Add(monitor);
                    }
                }
            }

            public void UnregisterMonitor(ref IStoreMonitorCom monitor)
            {
                lock (s_lock)
                {
                    _monitors.Remove(monitor);
                }
            }

            internal void Changed(string path)
            {
                List<IStoreMonitorCom> monitors = new List<IStoreMonitorCom>();
                lock (s_lock)
                {
                    for (Store store = this; store != null; store = store._parent)
                    {
                        monitors.AddRange(store._monitors);
                    }
                }
                foreach (IStoreMonitorCom monitor in monitors)
                {
                    monitor.OnValueChanged(path);
                }
            }
        }

        class Value : IValueBool, IValueFloat, IValueU32
        {
            readonly Store _store;
            readonly string _path;
            double _value;

            internal Value(Store store, string path)
            {
                _store = store;
                _path = path;
            }

            public void GetPath(out string path) { path = _path; }
            public void Get(out bool value) { value = _value != 0; }
            public void Get(out float value) { value = (float)_value; }
            public void Get(out uint value) { value = (uint)_value; }
            public void Set(bool value) { Set(value ? 1.0 : 0.0); }
            public void Set(float value) { Set((double)value); }
            public void Set(uint value) { Set((double)value); }

            void Set(double value)
            {
                lock (s_lock)
                {
                    if (_value == value)
                    {
                        return;
                    }
                    _value = value;
                }
                _store.Changed(_path);
            }
        }
    }
}
