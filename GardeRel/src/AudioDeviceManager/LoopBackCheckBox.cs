/*
 * A WPF check box that shows and switches the capture loopback state of one capture device through
 * a static COM device manager shared by all instances. Ticking or clearing the box turns loopback
 * on or off. UpdateState and UpdateUILoopbackState copy the device's state into IsChecked, and
 * while they do, IsUpdating is set so the Checked and Unchecked handlers do not write it back. A
 * change to either dependency property runs UpdateState. The device last switched on is kept in a
 * static field so that ReleaseOnExit can switch it off, and the endpoint notification callback
 * lives from Loaded to Unloaded.
 */
using AudioDeviceManagerLib;
using NAudio.CoreAudioApi;
using System;
using System.Windows;
using System.Windows.Controls;

namespace AudioDeviceManager
{
    public class LoopBackCheckBox : CheckBox
    {
        private static readonly AudioDeviceManagerCOM _sDevManager = new AudioDeviceManagerCOMClass();
        /// <summary>
        /// One id for every instance: each Checked call that switches loopback on overwrites it,
        /// and Unchecked clears it only when it names the same device.
        /// </summary>
        private static string DeviceId;

        public static readonly DependencyProperty MMCaptureDeviceIdProperty = DependencyProperty.Register("MMCaptureDeviceId", typeof(string), typeof(LoopBackCheckBox), new PropertyMetadata(OnMMCaptureDeviceIdChanged));
        public static readonly DependencyProperty MMRenderDeviceTypeProperty = DependencyProperty.Register("MMRenderDeviceType", typeof(string), typeof(LoopBackCheckBox), new PropertyMetadata(OnMMRenderDeviceTypeChanged));        

        /// <summary>
        /// Set from MMCaptureDeviceId each time that property changes.
        /// </summary>
        public string CurrentCaptureDeviceId;
        private MMDeviceEnumerator m_deviceEnum;
        private MMDeviceLoopBackNotification m_deviceLoopBackNotification;
        /// <summary>
        /// While true, IsChecked changes come from reading the device, and the Checked and
        /// Unchecked handlers return at once instead of writing the state back.
        /// </summary>
        private bool IsUpdating;

        public static void ReleaseOnExit()
        {
            // Any exception from the COM call is swallowed, and nothing is done when no device has
            // been switched on or the id was cleared.
            try
            {
                //Unset Selected capture device state if any
                if (_sDevManager != null &&
                    !(string.IsNullOrEmpty(DeviceId)))
                {
                    _sDevManager.SetCaptureLoopbackState(DeviceId, false);
                }
            }
            catch(Exception) { }
        }

        public string MMCaptureDeviceId
        {
            get
            {
                return (string)GetValue(MMCaptureDeviceIdProperty);
            }
            set
            {
                SetValue(MMCaptureDeviceIdProperty, value);
            }
        }

        public string MMRenderDeviceType
        {
            get
            {
                return (string)GetValue(MMRenderDeviceTypeProperty);
            }
            set
            {
                SetValue(MMRenderDeviceTypeProperty, value);
            }
        }

        private static void OnMMCaptureDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loopBackCheckBox = (LoopBackCheckBox)d;
            loopBackCheckBox.CurrentCaptureDeviceId = loopBackCheckBox.MMCaptureDeviceId;
            // The property has already changed here, so UpdateState reads the new id.
            loopBackCheckBox.UpdateState();
        }

        private static void OnMMRenderDeviceTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var loopBackCheckBox = (LoopBackCheckBox)d;
            loopBackCheckBox.UpdateState();
        }

        public LoopBackCheckBox()
        {
            this.Loaded += LoopBackCheckBox_Loaded;
            this.Unloaded += LoopBackCheckBox_Unloaded;
            this.Checked += new RoutedEventHandler(LoopBackCheckBox_Checked);
            this.Unchecked += new RoutedEventHandler(this.LoopBackCheckBox_Unchecked);
        }

        private void LoopBackCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            if (MMCaptureDeviceId == null)
            {
                return;
            }

            // Reading the state first means loopback is only written when it is actually on.
            bool PrevState;
            _sDevManager.GetCaptureLoopbackState(MMCaptureDeviceId, out PrevState);
            if (PrevState)
            {
                // Cleared when it names this device, so that ReleaseOnExit does not switch off a
                // device that is already off, yet still switches off another one left on.
                if (DeviceId == MMCaptureDeviceId) { DeviceId = string.Empty; }
                _sDevManager.SetCaptureLoopbackState(MMCaptureDeviceId, false);
            }           
        }

        private void LoopBackCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (IsUpdating)
            {
                return;
            }

            if (MMCaptureDeviceId == null)
            {
                return;
            }

            bool PrevState;
            _sDevManager.GetCaptureLoopbackState(MMCaptureDeviceId, out PrevState);
            // DeviceId is recorded before loopback is switched on, so ReleaseOnExit knows which
            // device to switch off.
            if (!PrevState)
            {
                DeviceId = MMCaptureDeviceId;
                _sDevManager.SetCaptureLoopbackState(MMCaptureDeviceId, true);
            }
        }

        private void LoopBackCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            // With no id, no notification is registered, and Unloaded's null check then skips the
            // cleanup.
            if (MMCaptureDeviceId == null)
            {
                return;
            }

            //Update 'IsChecked' state.
            UpdateState();

            m_deviceEnum = new MMDeviceEnumerator();

            //trap device state notifications
            m_deviceLoopBackNotification = new MMDeviceLoopBackNotification(this);
            // The callback object holds this check box, so it stays registered until Unloaded
            // removes it.
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceLoopBackNotification);
        }

        private void LoopBackCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (m_deviceEnum != null &&
                m_deviceLoopBackNotification != null)
            {
                // The callback is unregistered before the enumerator is disposed, and both fields
                // are nulled so a later Loaded can register again.
                m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceLoopBackNotification);
                m_deviceLoopBackNotification = null;
                m_deviceEnum.Dispose();
                m_deviceEnum = null;
            }
        }

        private void UpdateState()
        {
            bool loopbackState;

            //If device is not avilable, then reset the 'IsChecked' state of checkbox. Don't set any loopback state of non-available renderdevice.
            if (MMCaptureDeviceId == null)
            {
                // The device itself is left alone, since there is no id to pass to the manager.
                this.IsChecked = false;
            }
            else if (MMRenderDeviceType != "Headphones" && MMRenderDeviceType != "HiFiHeadphones")
            {
                // For a type such as "Speakers", loopback that is on is switched off. Because
                // IsUpdating is not set, setting IsChecked to false may raise Unchecked, but that
                // handler then reads false and writes nothing. If loopback is already off,
                // IsChecked is not changed.
                _sDevManager.GetCaptureLoopbackState(MMCaptureDeviceId, out loopbackState);
                if (loopbackState)
                {
                    _sDevManager.SetCaptureLoopbackState(MMCaptureDeviceId, false);
                    this.IsChecked = false;
                }
            }
            else
            {
                // For "Headphones" or "HiFiHeadphones" the box only mirrors the device: for
                // example, loopback on gives IsChecked true without Checked calling the manager
                // again.
                IsUpdating = true;

                //Update the 'IsChecked' state of checkbox, Don't set any 'IsChecked' state.
                _sDevManager.GetCaptureLoopbackState(MMCaptureDeviceId, out loopbackState);

                this.IsChecked = loopbackState;
                IsUpdating = false;
            }
        }

        /// <summary>
        /// Like the headphone branch of UpdateState, but with no render type check, so it mirrors
        /// the device for any type and never switches loopback off.
        /// </summary>
        public void UpdateUILoopbackState()
        {
            if (MMCaptureDeviceId == null)
            {
                return;
            }

            IsUpdating = true;
            
            bool loopbackState;
            //Update the 'IsChecked' state of checkbox, Don't set any 'IsChecked' state.
            _sDevManager.GetCaptureLoopbackState(MMCaptureDeviceId, out loopbackState);
            
            this.IsChecked = loopbackState;
            IsUpdating = false;
        }
    }
}
