// Stand-in for the audio driver's policy-config library (SafePolicyConfig, which reads and writes an
// endpoint's property store or its FX property store through Windows' policy config; not rebuilt
// here). Plain in-memory: one property store per device ID and FX flag, shared by every instance,
// holding the VT_UI4 and VT_LPWSTR values written to it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;

namespace BriberoProtocol
{
    /// <summary>
    /// The PROPVARIANT the policy config reads and writes; only the members the callers use.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PropVariant
    {
        public const ushort VT_EMPTY = 0;
        public const ushort VT_UI4 = 0x13;
        public const ushort VT_LPWSTR = 0x1f;

        [FieldOffset(0)] public ushort varType;
        [FieldOffset(8)] public int intVal;
        [FieldOffset(8)] public uint uintVal;
        [FieldOffset(8)] public IntPtr pwszVal;

        public void Init(uint value)
        {
            Clear();
            varType = VT_UI4;
            uintVal = value;
        }

        /// <summary>
        /// The string is copied to task memory, which Clear frees.
        /// </summary>
        public void Init(string value)
        {
            Clear();
            varType = VT_LPWSTR;
            pwszVal = Marshal.StringToCoTaskMemUni(value);
        }

        public void Clear()
        {
            if (varType == VT_LPWSTR && pwszVal != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pwszVal);
            }
            varType = VT_EMPTY;
            pwszVal = IntPtr.Zero;
        }
    }

    public class SafePolicyConfig
    {
        const int S_OK = 0;
        const int E_INVALIDARG = unchecked((int)0x80070057);

        static readonly Dictionary<string, Dictionary<PropertyKey, object>> s_stores = new Dictionary<string, Dictionary<PropertyKey, object>>();

        static Dictionary<PropertyKey, object> GetStore(string deviceId, bool bFxStore)
        {
            string storeId = (bFxStore ? "fx:" : "device:") + deviceId;
            Dictionary<PropertyKey, object> store;
            if (!s_stores.TryGetValue(storeId, out store))
            {
                store = new Dictionary<PropertyKey, object>();
                s_stores[storeId] = store;
            }
            return store;
        }

        /// <summary>
        /// A key never written reads as VT_EMPTY. A string value comes back in new task memory
        /// that the caller frees with Clear.
        /// </summary>
        public int GetPropertyValue(string deviceId, bool bFxStore, ref PropertyKey key, out PropVariant value)
        {
            value = new PropVariant();
            if (deviceId == null)
            {
                return E_INVALIDARG;
            }
            lock (s_stores)
            {
                object stored;
                if (GetStore(deviceId, bFxStore).TryGetValue(key, out stored))
                {
                    if (stored is string)
                    {
                        value.Init((string)stored);
                    }
                    else
                    {
                        value.Init((uint)stored);
                    }
                }
            }
            return S_OK;
        }

        /// <summary>
        /// Writing VT_EMPTY removes the value; types other than VT_UI4 and VT_LPWSTR are refused.
        /// </summary>
        public int SetPropertyValue(string deviceId, bool bFxStore, ref PropertyKey key, ref PropVariant value)
        {
            if (deviceId == null)
            {
                return E_INVALIDARG;
            }
            lock (s_stores)
            {
                Dictionary<PropertyKey, object> store = GetStore(deviceId, bFxStore);
                switch (value.varType)
                {
                    case PropVariant.VT_EMPTY:
                        store.Remove(key);
                        break;
                    case PropVariant.VT_UI4:
                        store[key] = value.uintVal;
                        break;
                    case PropVariant.VT_LPWSTR:
                        store[key] = Marshal.PtrToStringUni(value.pwszVal);
                        break;
                    default:
                        return E_INVALIDARG;
                }
            }
            return S_OK;
        }
    }
}
