/*
 * Shows and sets the Windows mute state of one audio endpoint through a check box in the control's
 * template. The endpoint is an explicit device ID or, when no ID is given and UseDefaultDevice is
 * set, the default endpoint for DataFlow. Loaded opens it and subscribes to volume notifications,
 * Unloaded undoes that, and UpdateAudioDevice reopens it when the ID changes or the notification
 * client reports a relevant change. Clicks write Mute to the device and device notifications write
 * back to the box, with two flags keeping those paths from feeding each other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Threading;
using System.Windows.Media.Animation;
using AudioDeviceManagerLib;
using AudioDeviceManager;

namespace AudioDeviceManager
{
    [TemplatePart(Name = "PART_WMuteCheckBox", Type = typeof(CheckBox))]
    public partial class WindowsMuteCheckbox : UserControl
    {
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty DataFlowProperty = DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsMuteCheckbox));
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsMuteCheckbox), new PropertyMetadata(OnMMDeviceIdPropertyChanged));
        public static readonly DependencyProperty UseDefaultDeviceProperty = DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsMuteCheckbox), new UIPropertyMetadata(false,OnUseDefaultDeviceChanged));

        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_MMDevice;
        private MMDeviceMuteNotification m_deviceNotification;
        private NAudio.CoreAudioApi.AudioEndpointVolume m_MMDeviceVolume;
        private DataFlow m_dataFlow;
        private string m_MMDeviceID;
        private bool m_UseDefaultDevice;

        /// <summary>
        /// Set while either path is writing, so the Checked/Unchecked handler ignores changes made
        /// by code. It starts true so nothing reaches the device before Loaded has read the current
        /// state.
        /// </summary>
        bool IsUpdating = true;
        /// <summary>
        /// Suppresses device notifications from mouse-down until about 300 ms after mouse-up, so
        /// the echo of the user's own click cannot flip the box while the click is in progress.
        /// </summary>
        bool IsBlind = true;
        /// <summary>
        /// Pairs Loaded with Unloaded so a repeated Loaded does not create a second enumerator or
        /// subscription.
        /// </summary>
        bool _loaded = false;

        public WindowsMuteCheckbox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies the new ID into the field that LoadMMDevice reads, then queues a reload.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsMuteCheckbox muteCheckbox = (WindowsMuteCheckbox)d;
            muteCheckbox.m_MMDeviceID = muteCheckbox.MMDeviceID;
            muteCheckbox.UpdateAudioDevice();
        }

        /// <summary>
        /// Only records the flag, which the notification client checks; the device is not reloaded
        /// here.
        /// </summary>
        private static void OnUseDefaultDeviceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WindowsMuteCheckbox muteCheckbox = (WindowsMuteCheckbox)d;
             muteCheckbox.m_UseDefaultDevice = (bool)e.NewValue;
        }

        private void WindowsMuteCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            if (_loaded) { return; }

            m_MMDeviceID = MMDeviceID;
            m_dataFlow = DataFlow;
            m_deviceEnum = new MMDeviceEnumerator();
            m_UseDefaultDevice = UseDefaultDevice;

            LoadMMDevice();

            // The control stays disabled when no device was found or the device is not active, and
            // no volume subscription is made in that case.
            IsEnabled = (m_MMDevice != null) && (m_MMDevice.State == DeviceState.Active);
            if (IsEnabled)
            {
                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;
                State = m_MMDeviceVolume.Mute;
                PART_WMuteCheckBox.IsChecked = State; 
                m_MMDeviceVolume.OnVolumeNotification += Update;
            }

            IsUpdating = false;
            IsBlind = false;

            // The endpoint callback is registered even without a device, so a later state or
            // default-device change can still enable the control.
            m_deviceNotification = new MMDeviceMuteNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);

            _loaded = true;
        }

        /// <summary>
        /// Releases in order: the volume subscription, the device, the endpoint callback, and then
        /// the enumerator it was registered on.
        /// </summary>
        private void WindowsMuteCheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_loaded == false) { return; }

            if (m_MMDeviceVolume != null)
            {
                m_MMDeviceVolume.OnVolumeNotification -= Update;
                m_MMDeviceVolume.Dispose();
                m_MMDeviceVolume = null;
            }

            m_MMDevice = null;

            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            // Loaded creates a new enumerator.
            m_deviceEnum.Dispose();
            m_deviceEnum = null;

            _loaded = false;
        }

        /// <summary>
        /// An explicit ID always wins over UseDefaultDevice. Any failed lookup leaves m_MMDevice
        /// null instead of throwing; with no ID and no default link the device is cleared.
        /// </summary>
        private void LoadMMDevice()
        {
            if (m_MMDeviceID == null)
            {
                if (UseDefaultDevice == true)
                {
                    try
                    {
                        m_MMDevice = m_deviceEnum.GetDefaultAudioEndpoint(m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        m_MMDevice = null;
                    }
                }
                else
                {
                    m_MMDevice = null;
                    return;
                }
            }
            else
            {
                try
                {
                    m_MMDevice = m_deviceEnum.GetDevice(m_MMDeviceID);
                }
                catch
                {
                    m_MMDevice = null;
                }
            }
        }

        public void UpdateAudioDevice()
        {

            // Queued on the control's dispatcher at DataBind priority because the endpoint
            // callbacks that call this arrive off the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() =>
            {
                LoadMMDevice();

                if (m_MMDevice != null)
                {
                    // The old subscription is dropped before a new one is made, so Update is never
                    // attached twice.
                    if (m_MMDeviceVolume != null)
                    {
                        m_MMDeviceVolume.OnVolumeNotification -= Update;
                        m_MMDeviceVolume.Dispose();
                        m_MMDeviceVolume = null;
                    }

                    // Allows at most two attempts: tryCount goes from 2 to 1, a failure while
                    // reading volume or mute loops once more, and a second failure leaves the
                    // control disabled.
                    int tryCount = 2;
                    do
                    {
                        --tryCount;
                        IsEnabled = (m_MMDevice != null) && (m_MMDevice.State == DeviceState.Active);
                        if (IsEnabled)
                        {
                            try
                            {
                                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;
                                State = m_MMDeviceVolume.Mute;
                                PART_WMuteCheckBox.IsChecked = State;
                                m_MMDeviceVolume.OnVolumeNotification += Update;
                                PART_WMuteCheckBox.IsEnabled = IsEnabled;
                            }
                            catch
                            {
                                IsEnabled = false;
                            }
                        }
                    } while ((tryCount > 0) && !IsEnabled);
                }
                else
                {
                    // Without a device the old one's notifications stop and the control is
                    // disabled, since a click could not reach any device.
                    if (m_MMDeviceVolume != null)
                    {
                        m_MMDeviceVolume.OnVolumeNotification -= Update;
                        m_MMDeviceVolume.Dispose();
                        m_MMDeviceVolume = null;
                    }
                    IsEnabled = false;
                }
            }));
        }

        public bool IsCurrentDevice(string deviceId)
        {
            // Ordinal comparison with the stored ID, which is the property value copied at Loaded
            // or on change.
            return deviceId.Equals(m_MMDeviceID);
        }

        public bool IsLinkedToDefaultDevice()
        {
            return m_UseDefaultDevice;
        }

        public bool UseDefaultDevice
        {
            get { return (bool)GetValue(UseDefaultDeviceProperty); }
            set { SetValue(UseDefaultDeviceProperty,value); }
        }

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public DataFlow DataFlow
        {
            get { return (DataFlow)GetValue(DataFlowProperty); }
            set { SetValue(DataFlowProperty, value); }
        }

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        /// <summary>
        /// Runs for both Checked and Unchecked and returns early when code set IsChecked, so only
        /// user changes reach the device.
        /// </summary>
        private void WMuteCheckBox_Update(object sender, RoutedEventArgs e)
        {
            if (IsUpdating) { return; }
            IsUpdating = true;

            CheckBox box = sender as CheckBox;
            if (m_MMDevice != null && m_MMDevice.AudioEndpointVolume!=null)
            {
                m_MMDevice.AudioEndpointVolume.Mute = box.IsChecked.Value;
            }

            IsUpdating = false;

            return;
        }

        private void WindowsVolumeBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            return;
        }

        private void WMuteCheckBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsBlind = true;
        }

        private void WMuteCheckBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The 300 ms wait runs on its own thread so the UI is not blocked; clearing IsBlind
            // goes back through the dispatcher.
            Thread updateThread = new Thread(() =>
            {
                if (this != null)
                {
                    Thread.Sleep(300);
                    Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                    {
                        IsBlind = false;
                    }));
                }
            });
            updateThread.Start();
        }
    
        /// <summary>
        /// Called by the endpoint on its notification thread; the update is handed to the
        /// dispatcher synchronously. While IsUpdating or IsBlind is set, the notification is
        /// dropped, not deferred.
        /// </summary>
        public void Update(AudioVolumeNotificationData data)
        {
            Thread newThread = new Thread(delegate ()
            {
                if (this != null)
                {
                    Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() =>
                    {
                        if (IsUpdating) { return; }
                        if (IsBlind) { return; }

                        IsUpdating = true;

                        State = data.Muted;
                        PART_WMuteCheckBox.IsChecked = State;

                        IsUpdating = false;
                    }));
                }
            });
            newThread.DisableComObjectEagerCleanup();
            newThread.Start();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no check box with this name, no handlers are attached and clicks
            // never reach the device.
            var PART = GetTemplateChild("PART_WMuteCheckBox") as CheckBox;
            if (PART != null)
            {
                PART_WMuteCheckBox = PART;
                PART.Checked += WMuteCheckBox_Update;
                PART.Unchecked += WMuteCheckBox_Update;
                PART.PreviewMouseUp += WMuteCheckBox_MouseUp;
                PART.PreviewMouseDown += WMuteCheckBox_MouseDown;
            }
            PART = null;

        }
    }



    #region IMMNotification


    /// <summary>
    /// Holds the control it was created for and calls back into it; the events with empty bodies
    /// are ignored.
    /// </summary>
    public class MMDeviceMuteNotification : IMMNotificationClient
    {
        private WindowsMuteCheckbox windowsMuteCheckbox;
        public MMDeviceMuteNotification(WindowsMuteCheckbox windowsMuteCheckbox)
        {
            this.windowsMuteCheckbox = windowsMuteCheckbox;
        }

        /// <summary>
        /// Fires for every flow and role, but only reloads a control linked to the default device;
        /// the reload itself looks up the Multimedia default for the control's own flow.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            if (windowsMuteCheckbox.IsLinkedToDefaultDevice())
            {
                windowsMuteCheckbox.UpdateAudioDevice();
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
            // Reloads only when the changed device is the one named by ID; a default-linked
            // control with no ID ignores this event.
            if (windowsMuteCheckbox.IsCurrentDevice(deviceId))
            {
                windowsMuteCheckbox.UpdateAudioDevice();
            }
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
    }

    #endregion


}
