/*
 * Listens for Core Audio device notifications through NAudio and refreshes a loopback checkbox's
 * UI when the loopback-state property changes on the device that checkbox currently tracks.
 * Changes for other devices return at once. Matching ones are queued to the WPF dispatcher at
 * DataBind priority, where the key is checked and the checkbox is updated. The other device events
 * are accepted and ignored.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using System.Windows;

namespace AudioDeviceManager
{
    public class MMDeviceLoopBackNotification : IMMNotificationClient
    {
        private LoopBackCheckBox loopBackCheckBox;
        public MMDeviceLoopBackNotification(LoopBackCheckBox loopBackCheckBox)
        {
            this.loopBackCheckBox = loopBackCheckBox;
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            if (pwstrDeviceId != this.loopBackCheckBox.CurrentCaptureDeviceId)
                return;
            Application mainApp = Application.Current;
            // With no running Application there is no dispatcher to queue onto, so the event is
            // dropped.
            if(mainApp==null)
                return;
            mainApp.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate
            {
                if (key.Equals(PropertyKeys.PKEY_LoopbackStateProperty))
                {
                    this.loopBackCheckBox.UpdateUILoopbackState();
                }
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
