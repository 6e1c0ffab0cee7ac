using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi;
using NAudio.Dmo;
using NAudio.Wave;

namespace AudioDeviceManager
{
    /// <summary>
    /// Receives each new audio session of an AudioSessionManager it is registered with.
    /// </summary>
    public interface IAudioSessionNotificationNew
    {
        int OnSessionCreated(AudioSessionControl session);
    }

    /// <summary>
    /// What the code asks of NAudio's MMDevice and AudioSessionManager beyond their public members.
    /// </summary>
    public static class CoreAudioExtensions
    {
        const uint CLSCTX_ALL = 0x17;

        class SessionNotification
        {
            public AudioSessionManager SessionManager;
            public IAudioSessionNotificationNew Client;
            public AudioSessionManager.SessionCreatedDelegate Handler;
        }

        static readonly List<SessionNotification> s_sessionNotifications = new List<SessionNotification>();

        /// <summary>
        /// The endpoint's IDeviceTopology, activated on the endpoint found by its ID. Throws when
        /// the endpoint or its topology cannot be had.
        /// </summary>
        public static IDeviceTopology GetDeviceTopology(this MMDevice mmDevice)
        {
            IMMDeviceEnumerator enumerator = (IMMDeviceEnumerator)new MMDeviceEnumeratorComObject();
            IMMDevice device;
            enumerator.GetDevice(mmDevice.ID, out device);

            Guid iid = typeof(IDeviceTopology).GUID;
            object topology;
            device.Activate(ref iid, CLSCTX_ALL, IntPtr.Zero, out topology);
            return (IDeviceTopology)topology;
        }

        /// <summary>
        /// The client gets every session the manager reports as created, on the thread that
        /// reports it.
        /// </summary>
        public static void RegisterSessionNotification(this AudioSessionManager sessionManager, IAudioSessionNotificationNew client)
        {
            var notification = new SessionNotification
            {
                SessionManager = sessionManager,
                Client = client,
                Handler = (sender, newSession) => client.OnSessionCreated(new AudioSessionControl(newSession))
            };
            lock (s_sessionNotifications)
            {
                s_sessionNotifications.Add(notification);
            }
            sessionManager.OnSessionCreated += notification.Handler;
        }

        public static void UnregisterSessionNotification(this AudioSessionManager sessionManager, IAudioSessionNotificationNew client)
        {
            SessionNotification notification;
            lock (s_sessionNotifications)
            {
                notification = s_sessionNotifications.Find(n => ReferenceEquals(n.SessionManager, sessionManager) && ReferenceEquals(n.Client, client));
                if (notification == null)
                {
                    return;
                }
                s_sessionNotifications.Remove(notification);
            }
            sessionManager.OnSessionCreated -= notification.Handler;
        }
    }

    /// <summary>
    /// WAVEFORMATEXTENSIBLE as a WaveFormat, with the valid bits and channel mask given apart from
    /// the container size and channel count. NAudio's own WaveFormatExtensible takes neither.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatExtensible : WaveFormat
    {
        short wValidBitsPerSample;
        int dwChannelMask;
        Guid subFormat;

        /// <summary>
        /// For Marshal.PtrToStructure, which fills every field.
        /// </summary>
        WaveFormatExtensible()
        {
        }

        /// <summary>
        /// A PCM format.
        /// </summary>
        public WaveFormatExtensible(int rate, int bits, int validBits, int channels, int channelMask)
            : this(rate, bits, validBits, channels, channelMask, AudioMediaSubtypes.MEDIASUBTYPE_PCM)
        {
        }

        public WaveFormatExtensible(int rate, int bits, int validBits, int channels, int channelMask, Guid subFormat)
            : base(rate, bits, channels)
        {
            waveFormatTag = WaveFormatEncoding.Extensible;
            // The byte count of the fields that follow WAVEFORMATEX.
            extraSize = 22;
            wValidBitsPerSample = (short)validBits;
            dwChannelMask = channelMask;
            this.subFormat = subFormat;
        }

        public int ValidBitsPerSample
        {
            get
            {
                return wValidBitsPerSample;
            }
        }

        public int ChannelMask
        {
            get
            {
                return dwChannelMask;
            }
        }

        public Guid SubFormat
        {
            get
            {
                return subFormat;
            }
        }
    }
}
