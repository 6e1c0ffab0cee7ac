// Stand-in for the audio driver's device-manager COM library (AudioDeviceManagerCOM: listen-back,
// default device, device enable and device format of Windows audio endpoints; not rebuilt here).
// Plain in-memory: it keeps, for the whole process, what was set per endpoint ID and the default
// endpoint ID per data flow. It changes nothing in Windows.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AudioDeviceManagerLib
{
    public enum EDataFlow
    {
        eRender,
        eCapture,
        eAll,
        EDataFlow_enum_count
    }

    /// <summary>
    /// WAVEFORMATEXTENSIBLE with the WAVEFORMATEX header and the Samples union laid out flat.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct WAVEFORMATEXTENSIBLE
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
        public ushort wValidBitsPerSample;
        public uint dwChannelMask;
        public Guid SubFormat;
    }

    public interface IAudioDeviceManagerCOM
    {
        void GetCaptureLoopbackState(string deviceId, out bool state);
        void SetCaptureLoopbackState(string deviceId, bool state);
        void SetAsDefaultDevice(EDataFlow dataFlow, string deviceId);
        void SetDeviceState(string deviceId, bool enable);
        void SetAudioFormat(string deviceId, ref WAVEFORMATEXTENSIBLE format);
    }

    public interface AudioDeviceManagerCOM : IAudioDeviceManagerCOM { }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
        static readonly Dictionary<string, bool> s_loopbackStates = new Dictionary<string, bool>();
        static readonly Dictionary<string, bool> s_deviceStates = new Dictionary<string, bool>();
        static readonly Dictionary<string, WAVEFORMATEXTENSIBLE> s_formats = new Dictionary<string, WAVEFORMATEXTENSIBLE>();
        static readonly Dictionary<EDataFlow, string> s_defaultDevices = new Dictionary<EDataFlow, string>();

        /// <summary>
        /// An endpoint never set reads as off.
        /// </summary>
        public void GetCaptureLoopbackState(string deviceId, out bool state)
        {
            lock (s_loopbackStates)
            {
                s_loopbackStates.TryGetValue(deviceId, out state);
            }
        }

        public void SetCaptureLoopbackState(string deviceId, bool state)
        {
            lock (s_loopbackStates)
            {
                s_loopbackStates[deviceId] = state;
            }
        }

        /// <summary>
        /// eAll makes the endpoint the default of both flows.
        /// </summary>
        public void SetAsDefaultDevice(EDataFlow dataFlow, string deviceId)
        {
            lock (s_defaultDevices)
            {
                if (dataFlow == EDataFlow.eAll)
                {
                    s_defaultDevices[EDataFlow.eRender] = deviceId;
                    s_defaultDevices[EDataFlow.eCapture] = deviceId;
                }
                else
                {
                    s_defaultDevices[dataFlow] = deviceId;
                }
            }
        }

        public void SetDeviceState(string deviceId, bool enable)
        {
            lock (s_deviceStates)
            {
                s_deviceStates[deviceId] = enable;
            }
        }

        public void SetAudioFormat(string deviceId, ref WAVEFORMATEXTENSIBLE format)
        {
            lock (s_formats)
            {
                s_formats[deviceId] = format;
            }
        }
    }
}
