using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using AudioDeviceManager;
using Common;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace GardeRel.Tools
{
    /// <summary>
    /// Holds the active and disabled endpoints of one data flow as AudioDevices and keeps that set
    /// current as endpoints are added, removed or change state.
    /// </summary>
    public class AudioDevicesService : IMMNotificationClient, IDisposable
    {
        const DeviceState ListedStates = DeviceState.Active | DeviceState.Disabled;

        DataFlow _dataFlow;
        MMDeviceEnumerator _mmEnumerator;
        CObservableSortedSet<AudioDevice> _audioDevices = new CObservableSortedSet<AudioDevice>();
        bool _isDisposed;

        public AudioDevicesService(DataFlow dataFlow)
        {
            _dataFlow = dataFlow;
            _mmEnumerator = new MMDeviceEnumerator();

            foreach (MMDevice mmDevice in _mmEnumerator.EnumerateAudioEndPoints(dataFlow, ListedStates))
            {
                AddDevice(mmDevice);
            }

            _mmEnumerator.RegisterEndpointNotificationCallback(this);
        }

        public CObservableSortedSet<AudioDevice> AudioDevices
        {
            get
            {
                return _audioDevices;
            }
        }

        /// <summary>
        /// The held device that is the default multimedia endpoint of the flow, or null when the
        /// flow has no default endpoint.
        /// </summary>
        public AudioDevice DefaultDevice
        {
            get
            {
                if (!_mmEnumerator.HasDefaultAudioEndpoint(_dataFlow, Role.Multimedia))
                {
                    return null;
                }
                string defaultDeviceId = _mmEnumerator.GetDefaultAudioEndpoint(_dataFlow, Role.Multimedia).ID;
                return _audioDevices.FirstOrDefault(device => device.ID == defaultDeviceId);
            }
        }

        /// <summary>
        /// An endpoint whose wrapper cannot be built is left out rather than stopping the start of
        /// the program, which creates this service.
        /// </summary>
        void AddDevice(MMDevice mmDevice)
        {
            AudioDevice device;
            try
            {
                device = new AudioDevice(mmDevice);
            }
            catch
            {
                return;
            }

            if (!_audioDevices.Add(device))
            {
                device.Dispose();
            }
        }

        /// <summary>
        /// Reads the endpoint again: it is held when it belongs to this flow and is active or
        /// disabled, and dropped and disposed otherwise. Runs on the UI dispatcher when there is
        /// one, since the set is bound to the UI.
        /// </summary>
        void UpdateDevice(string deviceId)
        {
            Action update = () =>
            {
                if (_isDisposed)
                {
                    return;
                }

                MMDevice mmDevice = null;
                try
                {
                    mmDevice = _mmEnumerator.GetDevice(deviceId);
                }
                catch
                {
                }

                bool isListed = mmDevice != null && mmDevice.DataFlow == _dataFlow && (mmDevice.State & ListedStates) != 0;
                AudioDevice device = _audioDevices.FirstOrDefault(d => d.ID == deviceId);

                if (isListed && device == null)
                {
                    AddDevice(mmDevice);
                }
                else if (!isListed && device != null)
                {
                    _audioDevices.Remove(device);
                    device.Dispose();
                }
            };

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, update);
            }
            else
            {
                update();
            }
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            UpdateDevice(deviceId);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            UpdateDevice(pwstrDeviceId);
        }

        public void OnDeviceRemoved(string deviceId)
        {
            UpdateDevice(deviceId);
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            _mmEnumerator.UnregisterEndpointNotificationCallback(this);
            foreach (AudioDevice device in _audioDevices.ToList())
            {
                device.Dispose();
            }
            _audioDevices.Clear();
        }
    }
}
