/*
 * Listens to Windows Core Audio device notifications through NAudio and reacts only to property
 * changes on the capture device the checkbox currently tracks. When the changed property is the
 * loopback-state key, the checkbox refreshes its UI on the WPF dispatcher. The other notification
 * callbacks are left empty.
 */
using System;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using System.Windows.Threading;

namespace AudioDeviceManager
{
    public class MMDeviceLoopBackNotification : IMMNotificationClient
    {
        private AudioDeviceManager.LoopBackCheckBox loopBackCheckBox;

        public MMDeviceLoopBackNotification(AudioDeviceManager.LoopBackCheckBox loopBackCheckBox)
        {
            this.loopBackCheckBox = loopBackCheckBox;
        }
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Notifications arrive for every endpoint, so any other device id is dropped before
            // the dispatcher is involved.
            if(pwstrDeviceId != this.loopBackCheckBox.CurrentCaptureDeviceId)
            {
                return;
            }

            var AppCurrent = System.Windows.Application.Current;

            // Without a WPF application there is no dispatcher to post to, so the notification is
            // ignored.
            if (AppCurrent == null)
            {
                return;
            }

            // BeginInvoke queues the work on the application's UI thread without blocking the
            // notifying thread; the key is checked there as well.
            AppCurrent.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if(key.Equals(PropertyKeys.PKEY_LoopbackStateProperty))
                    loopBackCheckBox.UpdateUILoopbackState();
            }));
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {            
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
        }
    }
}
