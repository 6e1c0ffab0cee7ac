/*
 * Lists the audio devices of one direction that the application reports as compatible, and lets
 * the user enable one and make it the default. On Loaded, Tab picks render or capture, a Core
 * Audio enumerator is created and registered for endpoint notifications, and the list is built.
 * Unloaded unregisters and disposes that enumerator and clears the field. Device add and remove
 * callbacks queue a rebuild onto the dispatcher, and opening the pop-up through ShowPopUp also
 * rebuilds, so the list bound to Devices is current when shown. The OK, close and pop-up buttons
 * each flip ShowPopUp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using AudioDeviceManagerLib;
using AudioDeviceManager;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.CoreAudioApi;
using Common;

namespace GardeRel
{
    /// <summary>
    /// Pop-up listing the compatible devices, letting the user enable one and set it as default.
    /// </summary>
    public partial class DisabledPopUp : UserControl, INotifyPropertyChanged, IMMNotificationClient
    {
        /// <summary>
        /// Starts as an empty list, so HasDevices is false until the first rebuild replaces it.
        /// </summary>
        private List<AudioDevice> _mDevices = new List<AudioDevice>();

        /// <summary>
        /// Set in Loaded from Tab; it picks both the device service read in UpdateDevicesList and
        /// the role passed to SetAsDefaultDevice.
        /// </summary>
        private DataFlow _dataFlow;
        private bool _showpopup;
        /// <summary>
        /// Non-null only between Loaded and Unloaded; UpdateDevicesList treats null as the sign
        /// that the control is unloaded.
        /// </summary>
        private MMDeviceEnumerator _mmEnumerator = null;
        private MMDeviceCollection _mmDeviceCollection = null;
        private AudioDeviceManagerCOM audioDeviceManager;
        public event PropertyChangedEventHandler PropertyChanged;
        static public readonly System.Windows.DependencyProperty TabProperty = System.Windows.DependencyProperty.Register(
        "Tab",
        typeof(TabEnum),
        typeof(DisabledPopUp)
        );

        /// <summary>
        /// Read only in Loaded, so changing Tab after the control has loaded does not change the
        /// device direction.
        /// </summary>
        public TabEnum Tab
        {
            get { return (TabEnum)GetValue(TabProperty); }
            set { SetValue(TabProperty, value); }
        }

        public bool ShowPopUp
        {
            get { return _showpopup; }
            // Private, so only the button handlers change it. The list is rebuilt before the
            // change notification so the bound pop-up opens on current data; closing skips the
            // rebuild.
            private set
            {
                _showpopup = value;
                if (_showpopup)
                {
                    UpdateDevicesList();
                }
                NotifyPropertyChanged("ShowPopUp");
            }
        }

        public List<AudioDevice> Devices
        {
            get { return _mDevices; }
            set
            {
                _mDevices = value;
                NotifyPropertyChanged("Devices");
                // HasDevices is derived from Devices, so its bindings are told to re-read as well.
                NotifyPropertyChanged("HasDevices");

            }
        }

        public bool HasDevices
        {
            get
            {
                // A null list counts as no devices rather than throwing.
                if (Devices == null)
                    return false;
                return Devices.Count > 0;
            }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DisabledPopUp()
        {
            InitializeComponent();
        }



        private void DisabledPopUp_Loaded(object sender, RoutedEventArgs e)
        {
            // Playback and SoundTracker use render endpoints; every other tab uses capture
            // endpoints.
            if (Tab == TabEnum.Playback || Tab == TabEnum.SoundTracker)
                _dataFlow = DataFlow.Render;
            else
                _dataFlow = DataFlow.Capture;

            _mmEnumerator = new MMDeviceEnumerator();
            // Notifications arrive through this control's IMMNotificationClient methods, which is
            // why Unloaded unregisters before disposing.
            _mmEnumerator.RegisterEndpointNotificationCallback(this);
            audioDeviceManager = new AudioDeviceManagerCOMClass();
            
            UpdateDevicesList();
        }

        private void DisabledPopUp_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this._mmEnumerator != null)
            {
                // Unregistering, disposing and nulling the field together stop further callbacks
                // and make any rebuild still queued return early.
                this._mmEnumerator.UnregisterEndpointNotificationCallback(this);
                // Loaded creates a new enumerator.
                this._mmEnumerator.Dispose();
                _mmEnumerator = null;
            }
        }


        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK does nothing and the pop-up stays open.
            if (DevicesList.SelectedItem != null)
            {
                AudioDevice audioDevice = (AudioDevice)DevicesList.SelectedItem;
                // Maps the NAudio direction to the COM enum: Render becomes eRender, anything else
                // eCapture.
                EDataFlow dataFlow = (_dataFlow == DataFlow.Render) ? EDataFlow.eRender : EDataFlow.eCapture;
                // A device that is not active is turned on first, before being made the default
                // for this direction.
                if (!audioDevice.IsActive)
                {
                    this.audioDeviceManager.SetDeviceState(audioDevice.ID, true);
                }
                this.audioDeviceManager.SetAsDefaultDevice(dataFlow, audioDevice.ID);
                // Flips the flag; with the pop-up open this closes it, and closing does not
                // rebuild the list.
                ShowPopUp = !_showpopup;
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPopUp = !_showpopup;
        }


        private void PopUpButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPopUp = !_showpopup;
        }

        private void UpdateDevicesList()
        {
            // A rebuild queued by a device callback can run after Unloaded; Loaded rebuilds the
            // list anyway.
            if (_mmEnumerator == null)
            {
                return;
            }

            // Asks Core Audio for active and disabled endpoints of the current direction and
            // stores the collection in a field.
            _mmDeviceCollection = _mmEnumerator.EnumerateAudioEndPoints(_dataFlow, NAudio.CoreAudioApi.DeviceState.Active | NAudio.CoreAudioApi.DeviceState.Disabled);

            List<AudioDevice> compatibleDevices = new List<AudioDevice>();
            CObservableSortedSet<AudioDevice> allDevices;

            // Capture reads the capture device service; render reads the render one.
            if (_dataFlow == DataFlow.Capture)
                allDevices = App.AudioCaptureDevicesService.AudioDevices;
            else
                allDevices = App.AudioRenderDevicesService.AudioDevices;

            //update compatible devices
            foreach (var audioDevice in allDevices)
            {
                // Keeps a device only if the application's IsCompatible check accepts it, in the
                // order the service's set enumerates.
                if (((App)System.Windows.Application.Current).IsCompatible(audioDevice))
                {
                    compatibleDevices.Add(audioDevice);
                }
            }
            // Replacing the list rather than mutating it is what raises the Devices and HasDevices
            // notifications.
            Devices = compatibleDevices;
            // Selects the first entry so OK has a target without a click; an empty list leaves the
            // selection untouched.
            if (DevicesList.Items.Count > 0)
            {
                DevicesList.SelectedIndex = 0;
            }
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId)
        {
        }


        #region NAudio.CoreAudio.MMNotification

        /// <SUMMARY>
        /// Called when an audio endpoint device is added.
        /// </SUMMARY>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
            // Core Audio can call this off the UI thread, so the rebuild is queued on the
            // dispatcher at DataBind priority and this callback returns before it runs.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(
                    delegate()
                    {
                        UpdateDevicesList();
                    }));
        }


        /// <SUMMARY>
        /// Called when an audio endpoint device is removed.
        /// </SUMMARY>
        public void OnDeviceRemoved(string deviceId)
        {
            // Same dispatcher hand-off as OnDeviceAdded, so removals also rebuild on the UI
            // thread.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(
                    delegate()
                    {
                        UpdateDevicesList();
                    }));
        }

        /// <SUMMARY>
        /// Called when an audio endpoint device state changes.
        /// </SUMMARY>
        public void OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, NAudio.CoreAudioApi.PropertyKey key)
        {
        }

        #endregion
  
    }
}
