/*
 * This popup control offers audio endpoints the user can enable and make the default device. When
 * loaded, it picks playback or recording from Tab, lists active and disabled endpoints that App
 * accepts as compatible, and listens for Core Audio endpoint notifications so that added or
 * removed devices refresh the list. OK enables the selected device if it is disabled, sets it as
 * default for that flow and closes the popup. Close, OK and the popup button all toggle ShowPopUp,
 * which the UI observes through PropertyChanged. Notifications stop when the control is unloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Resources;
using System.Windows.Threading;

using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

using AudioDeviceManagerLib;


namespace GardeRel
{
    /// <summary>
    /// Interaction logic for DisabledPopUp.xaml
    /// </summary>
    public partial class DisabledPopUp : UserControl, INotifyPropertyChanged, IMMNotificationClient
    {
        #region NOTIFY
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
        	if (PropertyChanged != null)
        	{
        		PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        	}
        }
        #endregion

        #region variables

        /// <summary>
        /// Chosen once in the Loaded handler. It decides both which endpoints are listed and which
        /// default gets set on OK.
        /// </summary>
        private DataFlow _dataFlow;
        private bool _showpopup;
        private List<AudioDeviceManager.AudioDevice> _mDevices = new List<AudioDeviceManager.AudioDevice>();
        private MMDeviceEnumerator _mmEnumerator;
        private MMDeviceCollection _mmDeviceCollection;
        private AudioDeviceManagerCOM audioDeviceManager;

        #endregion

        #region properties

        public static readonly DependencyProperty TabProperty =
    DependencyProperty.Register("Tab", typeof(TabEnum), typeof(DisabledPopUp));
        public TabEnum Tab
        {
            get { return (TabEnum)GetValue(TabProperty); }
            set { SetValue(TabProperty, value); }
        }

        /// <summary>
        /// The setter is private, so visibility changes only through the button handlers here, and
        /// each of them flips the current value.
        /// </summary>
        public bool ShowPopUp
        {
            get
            {
                return _showpopup;
            }
            private set
            {
                _showpopup = value;
                NotifyPropertyChanged("ShowPopUp");
            }
        }

        /// <summary>
        /// HasDevices is computed from this list, so the setter raises a change for it as well.
        /// </summary>
        public List<AudioDeviceManager.AudioDevice> Devices
        {
            get { return _mDevices; }

            set
            {
                _mDevices = value;
                NotifyPropertyChanged("Devices");
                NotifyPropertyChanged("HasDevices");
            }
        }

        public bool HasDevices
        {
            get { return (Devices != null) && (Devices.Count > 0); }
        }

        #endregion

        #region Constructors

        public DisabledPopUp()
        {
            InitializeComponent();
        }

        #endregion

        #region methods

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPopUp = !_showpopup;
        }

        private void DisabledPopUp_Loaded(object sender, RoutedEventArgs e)
        {
            // Tab is read only at load. For example, Multimedia or SoundTracker lists playback
            // devices, and any other tab lists recording devices.
            if ((Tab == TabEnum.Multimedia) || (Tab == TabEnum.SoundTracker))
            {
                _dataFlow = DataFlow.Render;
            }
            else
            {
                _dataFlow = DataFlow.Capture;
            }


            _mmEnumerator = new MMDeviceEnumerator();
            // This registration is undone in the Unloaded handler. After that, _mmEnumerator is
            // null and queued refreshes do nothing.
            _mmEnumerator.RegisterEndpointNotificationCallback(this);

            audioDeviceManager = new AudioDeviceManagerCOMClass();
            UpdateDevicesList();
        }

        private void DisabledPopUp_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_mmEnumerator != null)
            {
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmEnumerator = null;
            }
        }
        #endregion

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no device is selected.
            if (DevicesList.SelectedItem != null)
            {
                AudioDeviceManager.AudioDevice selectedDevice = (AudioDeviceManager.AudioDevice)DevicesList.SelectedItem;
                // Only Render maps to eRender. Every other flow maps to eCapture.
                AudioDeviceManagerLib.EDataFlow flow = _dataFlow == DataFlow.Render ? AudioDeviceManagerLib.EDataFlow.eRender : AudioDeviceManagerLib.EDataFlow.eCapture;

                // A disabled device is enabled first, before it is made the default.
                if (!selectedDevice.IsActive)
                {
                    audioDeviceManager.SetDeviceState(selectedDevice.ID, true);
                }

                audioDeviceManager.SetAsDefaultDevice(flow, selectedDevice.ID);
                ShowPopUp = !_showpopup;
            }
        }

        private void PopUpButton_Click(object sender, RoutedEventArgs e)
        {
           ShowPopUp = !_showpopup;
        }

        private void UpdateDevicesList()
        {
            if (_mmEnumerator != null)
            {
                // Disabled endpoints are included so the user can turn one back on from this list.
                _mmDeviceCollection = _mmEnumerator.EnumerateAudioEndPoints(_dataFlow, DeviceState.Active | DeviceState.Disabled);

                List<AudioDeviceManager.AudioDevice> newDeviceList = new List<AudioDeviceManager.AudioDevice>();
                foreach (MMDevice device in _mmDeviceCollection)
                {
                    AudioDeviceManager.AudioDevice tmpDevice = new AudioDeviceManager.AudioDevice(device);

                    if (((App)App.Current).IsCompatible(tmpDevice))
                    {
                        newDeviceList.Add(tmpDevice);
                    }
                }
                // A new list is assigned instead of changing the old one, so the setter raises
                // change notifications and bindings refresh.
                this.Devices = newDeviceList;

                // select first item
                if (DevicesList.Items.Count > 0)
                {
                    // Preselects the first entry so that OK works without the user choosing a
                    // device.
                    DevicesList.SelectedIndex = 0;
                }
            }
        }

        #region NotificationClients

        /// <summary>
        /// The default device changing does not refresh the list.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // nothing 
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            // Core Audio calls this off the UI thread, so the refresh is posted to the dispatcher
            // before it touches the list and the controls.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateDevicesList();
            }));
        }

        public void OnDeviceRemoved(string deviceId)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateDevicesList();
            }));
        }

        /// <summary>
        /// State changes such as a device being disabled are not tracked, so the list changes only
        /// on add, remove or reload.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // nothing
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // nothing
        }
        #endregion
    }
}
