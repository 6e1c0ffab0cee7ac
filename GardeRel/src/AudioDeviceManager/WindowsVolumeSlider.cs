/*
 * A WPF user control that ties a templated Slider to one Windows audio endpoint's volume, either
 * the master level or one 1-based channel. The endpoint is either a fixed device ID or the default
 * device for a data flow. The Loaded handler resolves the device, reads its level into Value and
 * subscribes to volume notifications, and UpdateAudioDevice repeats this on the dispatcher when
 * MMDeviceNotification reports a change. User moves flow from the slider to the endpoint and
 * notifications flow back, while the IsUpdating and IsBlind flags stop the two directions from
 * echoing each other. Scale maps Value's Minimum..Maximum range to the endpoint's 0..1 range.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AudioDeviceManager;
using NAudio.CoreAudioApi;
using System.Threading;

namespace AudioDeviceManager
{
    [System.Windows.TemplatePart(Name = "PART_WVSlider", Type = typeof(System.Windows.Controls.Slider))]
    public partial class WindowsVolumeSlider : System.Windows.Controls.UserControl
    {
        #region Public and private Properties

        // Define the Minimum property
        public static readonly System.Windows.DependencyProperty MinimumProperty = System.Windows.DependencyProperty.Register("Minimum", typeof(Double), typeof(WindowsVolumeSlider));

        // Define the Maximum property
        public static readonly System.Windows.DependencyProperty MaximumProperty = System.Windows.DependencyProperty.Register("Maximum", typeof(Double), typeof(WindowsVolumeSlider));

        // Define the Value property
        // Coerce method is called when Value is changed and is constrained by minimum and maximum properties.
        // Changed callback is called when Value is changed and updates the slider.
        public static readonly System.Windows.DependencyProperty ValueProperty = System.Windows.DependencyProperty.Register("Value", typeof(Double), typeof(WindowsVolumeSlider),
            new System.Windows.PropertyMetadata(0.0, new System.Windows.PropertyChangedCallback(OnValueChanged), new System.Windows.CoerceValueCallback(OnCoerceValue)));

        // Define the Orientation property
        public static readonly System.Windows.DependencyProperty OrientationProperty = System.Windows.DependencyProperty.Register("Orientation", typeof(System.Windows.Controls.Orientation), typeof(WindowsVolumeSlider));

        // Define the Data Flow property
        public static readonly System.Windows.DependencyProperty DataFlowProperty = System.Windows.DependencyProperty.Register("DataFlow", typeof(DataFlow), typeof(WindowsVolumeSlider), new System.Windows.PropertyMetadata((DataFlow)0));

        // Define the MM Device Id property
        public static readonly System.Windows.DependencyProperty MMDeviceIDProperty = System.Windows.DependencyProperty.Register("MMDeviceID", typeof(string), typeof(WindowsVolumeSlider), new System.Windows.PropertyMetadata(OnMMDeviceIdPropertyChanged));

        // Define the value step property
        public static readonly System.Windows.DependencyProperty ValueStepProperty = System.Windows.DependencyProperty.Register("ValueStep", typeof(Double), typeof(WindowsVolumeSlider), new System.Windows.UIPropertyMetadata(0.0));

        // Defile the Use Defeault Device property
        public static readonly System.Windows.DependencyProperty UseDefaultDeviceProperty = System.Windows.DependencyProperty.Register("UseDefaultDevice", typeof(bool), typeof(WindowsVolumeSlider), new System.Windows.PropertyMetadata(false, OnUseDefaultDeviceChanged));

        /// <summary>
        /// Null makes the slider drive the master level. A number selects a 1-based channel, used
        /// as index Channel-1 into the endpoint's channel list or mapped to a speaker group by
        /// HasChannelVolume and SetChannelVolume.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ChannelProperty = System.Windows.DependencyProperty.Register("Channel", typeof(int?), typeof(WindowsVolumeSlider));

        private MMDeviceEnumerator m_deviceEnum;
        private MMDevice m_MMDevice;
        private AudioDevice m_ADevice;
        private AudioEndpointVolume m_MMDeviceVolume;
        /// <summary>
        /// Re-entrancy guard, raised while code itself writes Value or the slider, so
        /// OnValueChanged, WVSlider_ValueChanged and UpdateMasterVolume return early instead of
        /// echoing the change. It starts raised in the constructor, so nothing reaches the device
        /// before Loaded finishes.
        /// </summary>
        private bool IsUpdating;
        /// <summary>
        /// Raised while the user presses the mouse on the slider and for about 300 ms after
        /// release; incoming endpoint notifications are dropped meanwhile, so they do not pull the
        /// thumb away from the user.
        /// </summary>
        private bool IsBlind;
        private MMDeviceNotification m_deviceNotification;
        private DataFlow m_dataFlow;
        private string m_MMDeviceID;
        /// <summary>
        /// LoadMMDevice reads the UseDefaultDevice property directly; this copy only feeds
        /// IsLinkedToDefaultDevice, which MMDeviceNotification checks.
        /// </summary>
        private bool m_UseDefaultDevice;
        /// <summary>
        /// Set at the end of the first full Loaded pass and cleared by Unloaded. While it is set, a
        /// repeated Loaded only resyncs the slider; while it is clear, Unloaded does nothing.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// True when the channel level is read and written through the endpoint's per-channel
        /// volume list instead of the AudioDevice speaker-group levels. In channel mode it also
        /// decides whether UpdateMasterVolume is subscribed.
        /// </summary>
        private bool m_UseMMDeviceChannelVolume;

        /// <summary>
        /// Update MMDevice who control the slider if manually changed
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnMMDeviceIdPropertyChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            // The ID is cached before reloading because LoadMMDevice reads this field, not the
            // property.
            wvs.m_MMDeviceID = wvs.MMDeviceID;
            wvs.UpdateAudioDevice();
        }
        /// <summary>
        /// allows to know if a change in the delegate is taking in account or not
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnUseDefaultDeviceChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            wvs.m_UseDefaultDevice = (bool)e.NewValue;
        }
        #endregion

        public WindowsVolumeSlider()
        {
            this.InitializeComponent();
            // Both guards start raised, so slider events raised while the template is applied and
            // no device is resolved are neither sent to nor driven by the endpoint.
            IsUpdating = true;
            IsBlind = true;
        }

        private void WindowsVolumeSlider_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The device and subscriptions from the first pass are still in place, so only the
            // slider position is refreshed.
            if (_loaded)
            {
                this.PART_WVSlider.Value = Value;
                return;
            }
            // Unset Minimum and Maximum both default to 0, which would make Scale divide by a zero
            // range; that case falls back to 0..1.
            if (this.Minimum == this.Maximum && this.Minimum == 0)
            {
                Minimum = 0;
                Maximum = 1;
                this.PART_WVSlider.Minimum = 0;
                this.PART_WVSlider.Maximum = 1;
            }
            else
            {
                this.PART_WVSlider.Minimum = Minimum;
                this.PART_WVSlider.Maximum = Maximum;
            }
            // A positive step makes the thumb snap to its multiples and also sets the mouse-wheel
            // increment, since the wheel handler adds SmallChange. Example: range 0..100 with step
            // 5 gives 21 stops.
            if (ValueStep > 0)
            {
                this.PART_WVSlider.IsSnapToTickEnabled = true;
                this.PART_WVSlider.TickFrequency = ValueStep;
                this.PART_WVSlider.SmallChange = ValueStep;
            }
            this.PART_WVSlider.Orientation = this.Orientation;
            this.MouseWheel += WindowsVolumeSlider_MouseWheel;
            m_MMDeviceID = MMDeviceID;
            m_dataFlow = DataFlow;
            // The enumerator lives as long as the control, and the endpoint notification callback
            // is registered on it.
            m_deviceEnum = new MMDeviceEnumerator();
            m_UseDefaultDevice = UseDefaultDevice;
            bool deviceHasChanged;
            LoadMMDevice(out deviceHasChanged);
            // A missing or inactive endpoint leaves the control disabled. It is still registered
            // for notifications below, so UpdateAudioDevice can enable it later.
            IsEnabled = m_MMDevice == null ? false : (m_MMDevice.State == DeviceState.Active);
            if (IsEnabled)
            {
                // m_MMDevice was null before this first load, so deviceHasChanged is true whenever
                // a device was found.
                if (deviceHasChanged)
                {
                    m_ADevice = new AudioDevice(m_MMDevice);
                }
                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;
                if (this.Channel != null)
                {
                    InitChannelVolume();
                }
                else
                {
                    // Example: an endpoint scalar of 0.25 on a 0..100 slider gives Value 25.
                    Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0, 1, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                    this.m_MMDeviceVolume.OnVolumeNotification += UpdateMasterVolume;
                }
                this.PART_WVSlider.Value = Value;
            }
            // The guards drop only after Value and the slider are set, so the initial sync is not
            // written back to the endpoint.
            IsUpdating = false;
            IsBlind = false;
            // The callback is registered last, after the device fields it reads have been filled
            // in.
            m_deviceNotification = new MMDeviceNotification(this);
            m_deviceEnum.RegisterEndpointNotificationCallback(m_deviceNotification);
            _loaded = true;
        }

        /// <summary>
        /// Chooses how the selected channel is read. If the endpoint's channel list matches the
        /// mixer format's channel count, the channel comes straight from that list, but a
        /// two-channel mixer disables the control. Otherwise the channel must be in
        /// ChannelsListEnabled for the mixer size; it is read from the AudioDevice speaker-group
        /// level when one exists, else from the endpoint list. Only endpoint-list mode subscribes
        /// to volume notifications, which report endpoint levels per channel.
        /// </summary>
        private void InitChannelVolume()
        {
            int mixerformatchannel = m_ADevice.MixerFormat.Channels;
            if (m_MMDeviceVolume.Channels.Count == mixerformatchannel)
            {
                m_UseMMDeviceChannelVolume = true;
                if (mixerformatchannel == 2)
                {
                    IsEnabled = false;
                }
                else
                {
                    // Channel is 1-based, so channel 1 reads index 0.
                    Value = Scale(m_MMDeviceVolume.Channels[ Channel.Value-1].VolumeLevelScalar, 0, 1, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                }
            }
            else
            {
                m_UseMMDeviceChannelVolume = !HasChannelVolume(Channel.Value);
                List<Int32> channelslist = ChannelsListEnabled(mixerformatchannel);
                if (channelslist.Contains(Channel.Value))
                {
                    if (HasChannelVolume(Channel.Value))
                    {
                        Value = Scale(GetChannelVolume(Channel.Value), 0, 1, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                    }
                    else if (m_MMDeviceVolume.Channels.Count >= Channel.Value)
                    {
                        Value = Scale(m_MMDeviceVolume.Channels[Channel.Value - 1].VolumeLevelScalar, 0, 1, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                    }
                }
                else
                {
                    IsEnabled = false;
                }
            }
            // In speaker-group mode no handler is attached, so outside changes to those levels do
            // not move the slider.
            if (m_UseMMDeviceChannelVolume)
            {
                this.m_MMDeviceVolume.OnVolumeNotification += UpdateMasterVolume;
            }
        }

        /// <summary>
        /// Maps a 1-based channel number to a speaker group: 1 front, 2 center, 3 subwoofer, 4
        /// rear, 5 side; any other number has none.
        /// </summary>
        private bool HasChannelVolume(Int32 c)
        {
            switch (c)
            {
                case 1: return m_ADevice.HasFrontLevel();
                case 2: return m_ADevice.HasCenterLevel();
                case 3: return m_ADevice.HasSubwooferLevel();
                case 4: return m_ADevice.HasRearLevel();
                case 5: return m_ADevice.HasSideLevel();
                default: return false;
            }
        }

        /// <summary>
        /// Uses the same mapping as HasChannelVolume; an unmapped number reads as 0.
        /// </summary>
        private float GetChannelVolume(Int32 c)
        {
            switch (c)
            {
                case 1: return m_ADevice.FrontLevel;
                case 2: return m_ADevice.CenterLevel;
                case 3: return m_ADevice.SubwooferLevel;
                case 4: return m_ADevice.RearLevel;
                case 5: return m_ADevice.SideLevel;
                default: return 0;
            }
        }

        /// <summary>
        /// Writes follow the split chosen by InitChannelVolume: the endpoint channel list when its
        /// count matches the mixer format or endpoint mode was chosen, otherwise the AudioDevice
        /// group level. A channel past the end of the endpoint list is ignored, and so is a number
        /// outside 1..5 in group mode.
        /// </summary>
        private void SetChannelVolume(int channel, float volume)
        {
            // Called only if user has changed volume
            if (m_MMDeviceVolume.Channels.Count == m_ADevice.MixerFormat.Channels || m_UseMMDeviceChannelVolume)
            {
                if (channel - 1 < m_MMDeviceVolume.Channels.Count)
                {
                    m_MMDevice.AudioEndpointVolume.Channels[channel-1].VolumeLevelScalar = volume;
                }
            }
            else
            {
                switch (channel)
                {
                    case 1: m_ADevice.FrontLevel = volume; return;
                    case 2: m_ADevice.CenterLevel = volume; return;
                    case 3: m_ADevice.SubwooferLevel = volume; return;
                    case 4: m_ADevice.RearLevel = volume; return;
                    case 5: m_ADevice.SideLevel = volume; return;
                    default: return;
                }
            }
        }

        /// <summary>
        /// Channels selectable for each mixer size. Four channels allow front and rear, six add
        /// center and subwoofer, and eight add side. Any other size allows none, which makes
        /// InitChannelVolume disable the control.
        /// </summary>
        private List<Int32> ChannelsListEnabled(int mixerformatchannels)
        {
            List<Int32> channelslist = new List<int>();
            switch (mixerformatchannels)
            {
                case 4: return new List<int> { 1, 4 };
                case 6: return new List<int> { 1, 2, 3, 4 };
                case 8: return new List<int> { 1, 2, 3, 4, 5 };
                default: return channelslist;
            }
        }

        /// <summary>
        /// The wheel moves the inner slider, whose ValueChanged handler then writes to the
        /// endpoint; the slider keeps the result within its own range.
        /// </summary>
        private void WindowsVolumeSlider_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.PART_WVSlider.Value = this.PART_WVSlider.Value + this.PART_WVSlider.SmallChange;
            }
            else if (e.Delta < 0)
            {
                this.PART_WVSlider.Value = this.PART_WVSlider.Value - this.PART_WVSlider.SmallChange;
            }
        }

        /// <summary>
        /// Releases what Loaded or UpdateAudioDevice acquired. The volume handler is removed under
        /// the same condition that added it, the volume object is disposed, and the endpoint
        /// callback is unregistered. Clearing _loaded makes the next Loaded run the full setup
        /// again.
        /// </summary>
        private void WindowsVolumeSlider_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if(!_loaded)
                return;
            if (m_MMDeviceVolume != null)
            {
                if(Channel != null)
                {
                    if(m_UseMMDeviceChannelVolume)
                        this.m_MMDeviceVolume.OnVolumeNotification -= UpdateMasterVolume;
                }
                else
                    this.m_MMDeviceVolume.OnVolumeNotification -= UpdateMasterVolume;
                m_MMDeviceVolume.Dispose();
                m_MMDeviceVolume = null;
            }
            m_deviceEnum.UnregisterEndpointNotificationCallback(m_deviceNotification);
            m_deviceNotification = null;
            _loaded = false;
        }

        /// <summary>
        /// Resolves the endpoint into m_MMDevice: by m_MMDeviceID when set, else the
        /// multimedia-role default for m_dataFlow when UseDefaultDevice is true, else none. A
        /// failed lookup becomes null instead of throwing. deviceHasChanged is true when no device
        /// was held before or a different ID was found; a null lookup over an existing device
        /// reports false but still clears m_MMDevice.
        /// </summary>
        private void LoadMMDevice(out bool deviceHasChanged)
        {
            deviceHasChanged = false;
            MMDevice tmpMMDevice;
            if (m_MMDeviceID == null)
            {
                if (UseDefaultDevice)
                {
                    try
                    {
                        tmpMMDevice = m_deviceEnum.GetDefaultAudioEndpoint(m_dataFlow, Role.Multimedia);
                    }
                    catch
                    {
                        tmpMMDevice = null;
                    }
                }
                else
                {
                    tmpMMDevice = null;
                }
            }
            else
            {
                try
                {
                    tmpMMDevice = m_deviceEnum.GetDevice(m_MMDeviceID);
                }
                catch
                {
                    tmpMMDevice = null;
                }
            }
            if (m_MMDevice == null || (tmpMMDevice != null && tmpMMDevice.ID != m_MMDevice.ID))
            {
                deviceHasChanged = true;
            }
            m_MMDevice = tmpMMDevice;
        }

        /// <summary>
        /// Reloads the endpoint and rebinds the slider. The work is posted to the control's
        /// dispatcher, so a caller on a notification thread returns at once, and device fields and
        /// UI are only touched on the UI thread.
        /// </summary>
        public void UpdateAudioDevice()
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                bool deviceHasChanged;
                LoadMMDevice(out deviceHasChanged);
                // When no device is found, the current volume object is released and the control
                // disabled, as the mute checkbox does.
                if (m_MMDevice != null)
                {

                    // The old volume object is unhooked under the same rule that hooked it and is
                    // disposed before a new one is taken.
                    if (m_MMDeviceVolume != null)
                    {
                        if (Channel != null)
                        {
                            if (m_UseMMDeviceChannelVolume)
                                this.m_MMDeviceVolume.OnVolumeNotification -= UpdateMasterVolume;
                        }
                        else
                            this.m_MMDeviceVolume.OnVolumeNotification -= UpdateMasterVolume;
                        m_MMDeviceVolume.Dispose();
                        m_MMDeviceVolume = null;
                    }
                    // Binding is tried at most twice. An exception while building AudioDevice or
                    // reading levels disables the control and, if an attempt is left, the loop
                    // retries at once. An inactive device fails both passes the same way.
                    int nInitAttempt = 2;
                    do
                    {
                        --nInitAttempt;
                        IsEnabled = m_MMDevice != null && m_MMDevice.State == DeviceState.Active;
                        if (IsEnabled)
                        {
                            try
                            {
                                // AudioDevice is rebuilt on every reload here, whatever
                                // deviceHasChanged reports.
                                m_ADevice = new AudioDevice(m_MMDevice);
                                m_MMDeviceVolume = m_MMDevice.AudioEndpointVolume;
                                if (this.Channel != null)
                                {
                                    InitChannelVolume();
                                }
                                else
                                {
                                    Value = Scale(m_MMDeviceVolume.MasterVolumeLevelScalar, 0, 1, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                                    this.m_MMDeviceVolume.OnVolumeNotification += UpdateMasterVolume;
                                }
                                this.PART_WVSlider.Value = Value;
                            }
                            catch
                            {
                                IsEnabled = false;
                            }
                        }
                    } while (nInitAttempt > 0 && !IsEnabled);
                }
                else
                {
                    if (m_MMDeviceVolume != null)
                    {
                        // Removing a handler that was never attached does nothing.
                        this.m_MMDeviceVolume.OnVolumeNotification -= UpdateMasterVolume;
                        m_MMDeviceVolume.Dispose();
                        m_MMDeviceVolume = null;
                    }
                    IsEnabled = false;
                }
            }));
        }

        /// <summary>
        /// Return true if the device ID is the one controlled by the Control
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool IsCurrentDevice(string deviceId)
        {
            // An explicit device ID takes precedence. Without one, the ID of the AudioDevice last
            // built is compared, so a default-following control matches its current endpoint.
            // Before any device is bound, nothing matches.
            if (m_MMDeviceID != null)
            {
                return deviceId.Equals(m_MMDeviceID);
            }
            else if (m_ADevice != null)
            {
                return (deviceId.Equals(m_ADevice.ID));
            }
            return false;
        }

        public bool IsLinkedToDefaultDevice()
        {
            // MMDeviceNotification checks this to decide whether a default-device change should
            // reload the control.
            return m_UseDefaultDevice;
        }




        // Use Default Device is true when the control follow default audio device or eventually the one setted by MMDeviceIDProperty
        public bool UseDefaultDevice { get { return (bool)GetValue(UseDefaultDeviceProperty); } set { SetValue(UseDefaultDeviceProperty, value); } }
        // Step of value
        public double ValueStep { get { return (double)GetValue(ValueStepProperty); } set { SetValue(ValueStepProperty, value); } }

        // Value Minimum
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }

        // Value Maximum
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        // Value
        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }

        // Orientation of Slider
        public System.Windows.Controls.Orientation Orientation { get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        // Audio device data flow property : input or output
        public DataFlow DataFlow { get { return (DataFlow)GetValue(DataFlowProperty); } set { SetValue(DataFlowProperty, value); } }

        // Audio device id property
        public string MMDeviceID { get { return (string)GetValue(MMDeviceIDProperty); } set { SetValue(MMDeviceIDProperty, value); } }

        // Channel
        public Nullable<int> Channel { get { return (int?)GetValue(ChannelProperty); } set { SetValue(ChannelProperty, value); } }

        #region UI element event handler

        /// <summary>
        /// ValueChanged event from template
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WVSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // Skips changes made by the control itself, such as OnValueChanged or
            // UpdateMasterVolume moving the thumb, so only user moves reach the endpoint.
            if (IsUpdating)
                return;
            IsUpdating = true;
            // Example: a 0..100 slider at 40 gives 0.4 for the endpoint.
            double scale = Scale(this.PART_WVSlider.Value, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum, 0.0, 1.0);
            if (m_MMDevice != null)
            {
                if (m_MMDevice.AudioEndpointVolume != null)
                {
                    if(Channel != null)
                    {
                        // A disabled slider in channel mode writes nothing.
                        if(PART_WVSlider.IsEnabled)
                            SetChannelVolume((int)Channel, (float)scale);
                    }
                    else
                    {
                        m_MMDevice.AudioEndpointVolume.MasterVolumeLevelScalar = (float)scale;
                        // Setting the master level also unmutes the endpoint.
                        m_MMDevice.AudioEndpointVolume.Mute = false;
                    }
                }
            }
            // Value is set while IsUpdating is still raised, so OnValueChanged does not push it
            // back into the slider.
            Value = PART_WVSlider.Value;
            IsUpdating = false;
        }



        private void WindowsVolumeBaseControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void WVSlider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Stop to update Value if user change value manually
            IsBlind = true;
        }

        private void WVSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // About 300 ms after release, a worker thread lowers IsBlind through the dispatcher.
            // Notifications arriving just after the drag, including echoes of its own writes, are
            // therefore still ignored.
            Thread Unblind = new Thread(new ThreadStart(() =>
                {
                    if(this != null)
                    {
                        Thread.Sleep(300);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
                        {
                            IsBlind = false;
                        }));
                    }
                }));
            Unblind.Start();
        }
        #endregion


        /// <summary>
        /// Update Master Volume and Mute notification from Windows AudidoEndPointVolume 
        /// </summary>
        /// <param name="data"></param>
        public void UpdateMasterVolume(AudioVolumeNotificationData data)
        {
            // The notification can arrive off the UI thread, so a new thread runs the update
            // synchronously on the dispatcher. The update does nothing while either guard is
            // raised. In endpoint channel mode it reads that channel's level, or 0 when the
            // channel exceeds the reported count; otherwise it reads the master level.
            Thread threadUpdateMasterVolume = new Thread(new ThreadStart(delegate ()
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
                {
                    if (IsUpdating || IsBlind)
                        return;
                    IsUpdating = true;
                    double NScale;
                    if (Channel != null && m_UseMMDeviceChannelVolume)
                    {
                        if (Channel <= data.Channels)
                        {
                            // Channel is 1-based, so channel 2 reads ChannelVolume[1].
                            NScale = Scale(data.ChannelVolume[(int)Channel-1], 0.0, 1.0, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                        }
                        else
                            NScale = 0;
                    }
                    else
                        NScale = Scale(data.MasterVolume, 0.0, 1.0, this.PART_WVSlider.Minimum, this.PART_WVSlider.Maximum);
                    Value = NScale;
                    this.PART_WVSlider.Value = Value;
                    IsUpdating = false;
                }));
            }));
            // The new thread's automatic cleanup of COM wrappers is turned off before it starts.
            threadUpdateMasterVolume.DisableComObjectEagerCleanup();
            threadUpdateMasterVolume.Start();
        }




        #region implementation details
        /// <summary>
        /// Linear map from MinValue..MaxValue onto MinScaledValue..MaxScaledValue, with no
        /// clamping. Example: 30 in 0..60 mapped to 0..1 gives 0.5. Equal MinValue and MaxValue
        /// divide by a zero range, which Loaded avoids for the unset 0..0 case.
        /// </summary>
        private static Double Scale(Double value, Double MinValue, Double MaxValue, Double MinScaledValue, Double MaxScaledValue)
        {
            Double scale = (value - MinValue) / (MaxValue - MinValue);
            return scale * (MaxScaledValue - MinScaledValue) + MinScaledValue;
        }

        /// <summary>
        /// Takes the Slider named PART_WVSlider from the template. It hooks the slider's value and
        /// mouse events and copies the current range, orientation and value into it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            System.Windows.Controls.Slider newSlider = this.GetTemplateChild("PART_WVSlider") as System.Windows.Controls.Slider;
            if (newSlider != null)
            {
                PART_WVSlider = newSlider;
                newSlider.ValueChanged += WVSlider_ValueChanged;
                newSlider.PreviewMouseUp += WVSlider_MouseUp;
                newSlider.PreviewMouseDown += WVSlider_MouseDown;
                newSlider.Minimum = Minimum;
                newSlider.Maximum = Maximum;
                newSlider.Orientation = Orientation;
                newSlider.Value = Value;
            }
            newSlider = null;
        }

        /// <summary>
        /// Clamps Value into Minimum..Maximum. Example: with 0..100, 120 becomes 100 and -5 becomes
        /// 0.
        /// </summary>
        private static Object OnCoerceValue(System.Windows.DependencyObject d, Object baseValue)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            Double value = (Double)baseValue;
            Double coercedValue = value;
            //apply the coercion.
            if (value >= wvs.Minimum && value <= wvs.Maximum)
            {
                coercedValue = value;
            }
            else
            {
                if (value < wvs.Minimum)
                {
                    coercedValue = wvs.Minimum;
                }
                if (value > wvs.Maximum)
                {
                    coercedValue = wvs.Maximum;
                }
            }
            return coercedValue;
        }

        /// <summary>
        /// Pushes an outside change of Value into the slider, rescaled from Minimum..Maximum to the
        /// slider's own range, and is skipped while the control writes Value itself. The slider's
        /// ValueChanged handler sees IsUpdating raised, so this path never writes to the endpoint.
        /// </summary>
        private static void OnValueChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            WindowsVolumeSlider wvs = (WindowsVolumeSlider)d;
            if (wvs.IsUpdating)
                return;
            wvs.IsUpdating = true;
            wvs.PART_WVSlider.Value = Scale(wvs.Value, wvs.Minimum, wvs.Maximum, wvs.PART_WVSlider.Minimum, wvs.PART_WVSlider.Maximum);
            wvs.IsUpdating = false;
        }
        #endregion

    }
}
