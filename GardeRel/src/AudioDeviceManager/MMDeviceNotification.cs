/*
 * Relays Windows Core Audio endpoint notifications to one WindowsVolumeSlider so it can rebind. A
 * default-device change reloads the slider only when it follows the default device. A state change
 * reloads it only when the reported ID is its current device. Additions, removals and property
 * changes are ignored.
 */
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace AudioDeviceManager
{
    public class MMDeviceNotification : IMMNotificationClient
    {
        // Allows you to know if a changement concerning the audio device is taking in account or not
        private WindowsVolumeSlider windowsVolumeSlider;

        public MMDeviceNotification(WindowsVolumeSlider windowsVolumeSlider)
        {
            this.windowsVolumeSlider = windowsVolumeSlider;
        }
        /// <summary>
        /// The flow and role are not checked, so a default change for any flow or role reloads a
        /// linked slider.
        /// </summary>
        public void OnDefaultDeviceChanged(NAudio.CoreAudioApi.DataFlow flow, NAudio.CoreAudioApi.Role role, string defaultDeviceId)
        {
            if(windowsVolumeSlider.IsLinkedToDefaultDevice())
            {
                windowsVolumeSlider.UpdateAudioDevice();
            }
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            if (windowsVolumeSlider.IsCurrentDevice(deviceId))
            {
                windowsVolumeSlider.UpdateAudioDevice();
            }
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }
}
