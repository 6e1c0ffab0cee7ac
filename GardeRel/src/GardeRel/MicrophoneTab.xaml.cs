/*
 * Backs the microphone tab: it tracks the default capture and render endpoints, publishes their
 * state through property-change notifications for bindings, and drives a noise-suppression
 * controller that is rebuilt for each capture device. The constructor resolves both devices.
 * Loaded and Unloaded manage the analytics action, a fresh mouse capture manager and the
 * DataContext. Core Audio default-device callbacks are moved onto the UI dispatcher and re-resolve
 * the device that changed. The noise suppression the controller gets is the stored setting ANDed
 * with the global on/off switch. The property panel opens and closes through storyboards, and
 * closing is driven by the mouse capture manager's Exited event.
 */
using AnalyticsService;
using AudioDeviceManager;
using NahimicSettingsWPFControls;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace GardeRel
{
    /// <summary>
    /// Logique d'interaction pour MicrophoneTab.xaml
    /// </summary>
    public partial class MicrophoneTab : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        /// <summary>
        /// Set at the end of Initialize; it lets Uninitialize act only after a load has completed,
        /// so an Unloaded without a matching Loaded does nothing.
        /// </summary>
        private bool m_IsInit = false;
        private bool m_IsAudioDevicesInit = false;

        private AudioDeviceManager.AudioDevice _CaptureDefaultDevice = null;
        public bool IsAudioDevicesInit
        {
            get => m_IsAudioDevicesInit;
            set
            {
                this.m_IsAudioDevicesInit = value;
                this.NotifyPropertyChanged("IsAudioDevicesInit");
            }
        }
        /// <summary>
        /// Every assignment, including the nulls from clean-up and failed lookups, recomputes
        /// compatibility and USB state and rebuilds the Daltazo controller.
        /// </summary>
        public AudioDeviceManager.AudioDevice CaptureDefaultDevice 
        { 
            get => _CaptureDefaultDevice;
            private set
            {
                this._CaptureDefaultDevice = value;
                this.NotifyPropertyChanged("CaptureDefaultDevice");
                UpdateCaptureDefaultDeviceCompatibleState();
                UpdateCaptureDefaultDeviceUsbState();
                // The rebuilt controller immediately receives the stored noise-suppression
                // setting, or off while the global switch is off.
                UpdateRtkFxController();
            }
        }

        private bool _isCaptureDefaultDeviceCompatible = false;
        public bool IsCaptureDefaultDeviceCompatible
        {
            get => _isCaptureDefaultDeviceCompatible;
            private set
            {
                this._isCaptureDefaultDeviceCompatible = value;
                this.NotifyPropertyChanged("IsCaptureDefaultDeviceCompatible");
            }
        }

        private bool _isCaptureDefaultDeviceUsb = false;
        public bool IsCaptureDefaultDeviceUsb
        {
            get => _isCaptureDefaultDeviceUsb;
            private set
            {
                this._isCaptureDefaultDeviceUsb = value;
                this.NotifyPropertyChanged("IsCaptureDefaultDeviceUsb");
            }
        }

        private void UpdateCaptureDefaultDeviceCompatibleState()
        {
            // Called with null too when no capture device exists; the App decides what null means.
            IsCaptureDefaultDeviceCompatible = ((App)App.Current).IsCompatible(CaptureDefaultDevice);
        }

        private void UpdateCaptureDefaultDeviceUsbState()
        {
            if (CaptureDefaultDevice == null)
            {
                IsCaptureDefaultDeviceUsb = false;
                return;
            }
            IsCaptureDefaultDeviceUsb = (CaptureDefaultDevice.IsUsb == true);
        }

        /// <summary>
        /// Tracks whether the OpenMicro analytics action is registered, so the constructor path and
        /// Initialize never register it twice; Uninitialize clears it.
        /// </summary>
        private bool _isRegisteredAction = false;
        private MMDeviceEnumerator _mmDeviceEnumerator = null;
        private AudioDeviceManager.AudioDevice _RenderDevice = null;
        public AudioDeviceManager.AudioDevice RenderDefaultDevice { get => _RenderDevice; }

        /// <summary>
        /// Opened in shared mode and started on the current capture device, and kept here so it can
        /// be stopped and disposed when that device is replaced.
        /// </summary>
        private NAudio.CoreAudioApi.AudioClient _CaptureClient = null;

        /// <summary>
        /// A new instance is created on each load and bound to the slide grid; its Exited event is
        /// what closes the property panel.
        /// </summary>
        private MouseCaptureManager _mouseCaptureManager = null;

        private AudioDeviceManager.DaltazoFxController _rtkFxController = null;
        public AudioDeviceManager.DaltazoFxController RtkFxController
        {
            get => _rtkFxController;
            private set
            {
                _rtkFxController = value;
                this.NotifyPropertyChanged("RtkFxController");
            }
        }

        private void UpdateRtkFxController()
        {
            // Receives null when there is no capture device; users of the controller check IsValid
            // before touching it.
            this.RtkFxController = AudioDeviceManager.DaltazoFxController.BuildController(this.CaptureDefaultDevice);

            SynchronizeRtkNoiseSuppressionState();
        }

        private bool _isReseting = false;
        public bool ShowResetConfirmationPopup
        {
            get => this._isReseting;
            set
            {
                this._isReseting = value;
                this.NotifyPropertyChanged("ShowResetConfirmationPopup");
            }
        }

        /// <summary>
        /// The value lives in AppSettings, not in the controller, so it survives controller
        /// rebuilds and global-switch toggles.
        /// </summary>
        public bool RtkNoiseSuppressionState
        {
            get => AppSettings.RtkNoiseSuppressionState;
            set
            {
                AppSettings.RtkNoiseSuppressionState = value;

                if (this.RtkFxController != null && this.RtkFxController.IsValid == true)
                {
                    // Example: with the setting true and the switch off, the controller gets
                    // false; turning the switch on later runs SynchronizeRtkNoiseSuppressionState,
                    // which pushes true.
                    this.RtkFxController.NoiseSuppressionState = AppSettings.RtkNoiseSuppressionState && this.GlobalOnOff.IsChecked == true;
                }

                this.NotifyPropertyChanged("RtkNoiseSuppressionState");
            }
        }
        /// <summary>
        /// Does nothing without a valid controller; the stored setting stays as it is. While the
        /// global switch is off, the controller's noise suppression stays off.
        /// </summary>
        private void SynchronizeRtkNoiseSuppressionState()
        {
            if (this.RtkFxController == null) { return; }
            if (this.RtkFxController.IsValid == false) { return; }

            this.RtkFxController.NoiseSuppressionState = this.RtkNoiseSuppressionState && this.GlobalOnOff.IsChecked == true;
        }

        private void GlobalOnOff_Checked(object sender, EventArgs e)
        {
            SynchronizeRtkNoiseSuppressionState();
            ((App)App.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateMicroEffects, 1);
        }

        private void GlobalOnOff_Unchecked(object sender, EventArgs e)
        {
            // Only the controller is switched off; the stored setting is left as it is, so
            // GlobalOnOff_Checked can restore it.
            if (this.RtkFxController != null)
            {
                this.RtkFxController.NoiseSuppressionState = false;
            }
            ((App)App.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateMicroEffects, 0);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised synchronously on the calling thread; device callbacks reach it only through the
        /// dispatcher.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Devices are resolved here, before Loaded; DataContext is set later, in Initialize or Reset.
        /// </summary>
        public MicrophoneTab()
        {
            this.InitializeComponent();
            this.InitializeAudioDevice();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Uninitialize();
        }

        /// <summary>
        /// Runs on every Loaded. The enumerator is created and this control registered for endpoint
        /// notifications on the first load only, and they stay for the control's life, so the
        /// devices follow changes while the tab is unloaded.
        /// </summary>
        private void Initialize()
        {
            if (this._mmDeviceEnumerator == null)
            {
                this._mmDeviceEnumerator = new MMDeviceEnumerator();
                this._mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);
            }

            // Uninitialize unregisters the OpenMicro action, so each load registers it again; a
            // load is the tab being opened.
            if (this._isRegisteredAction == false)
            {
                ((App)App.Current).AnalyticsTracker.RegisterAction(Tracker.Action.OpenMicro, new string[1] { CaptureDefaultDevice != null ? CaptureDefaultDevice.NahimicType.ToString().ToLower() : "no device" }, false);
                this._isRegisteredAction = true;
            }
            ((App)App.Current).AnalyticsTracker.SendAction(Tracker.Action.OpenMicro, -1);

            // The panel's Exited handler is attached here, so every path that ends mouse capture
            // also closes the panel.
            this._mouseCaptureManager = new MouseCaptureManager(this.DevicePropertiesSlideGrid);
            this._mouseCaptureManager.Exited += _mouseCaptureManager_Exited;

            this.DataContext = this;
            // _RenderDevice is assigned directly, without a notifying setter, so bindings learn of
            // the current render device only through explicit notifications like this one.
            this.NotifyPropertyChanged("RenderDefaultDevice");

            this.m_IsInit = true;
        }

        private void Uninitialize()
        {
            if (this.m_IsInit == true)
            {
                if (this._isRegisteredAction == true)
                {
                    ((App)App.Current).AnalyticsTracker.UnregisterAction(Tracker.Action.OpenMicro);
                    this._isRegisteredAction = false;
                }

                // Closing here means the tab always reopens with the panel hidden.
                this.ClosePropertyPanel();
                this.m_IsInit = false;
            }
        }

        private void InitializeAudioDevice()
        {
            UpdateCaptureDefaultDevice();
            UpdateRenderDefaultDevice();
            // Set after both lookups even if they failed, because each lookup catches its own
            // errors and leaves its device null.
            IsAudioDevicesInit = true;

            // The OpenMicro action is registered here, tagged with the lowercased device type or
            // "no device", and again by Initialize on a load after an unload.
            if (this._isRegisteredAction == false)
            {
                ((App)App.Current).AnalyticsTracker.RegisterAction(Tracker.Action.OpenMicro, new string[1] { CaptureDefaultDevice != null ? CaptureDefaultDevice.NahimicType.ToString().ToLower() : "no device" }, false);
                this._isRegisteredAction = true;
            }
            // The send is skipped while the control is not visible; Initialize sends on each load.
            if (this.IsVisible)
            {
                ((App)App.Current).AnalyticsTracker.SendAction(Tracker.Action.OpenMicro, -1);
            }
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string deviceId)
        {
            // Core Audio calls this on a non-UI thread, so the work is queued with BeginInvoke:
            // the setters raise binding notifications and read GlobalOnOff. The role and deviceId
            // are ignored and the services' DefaultDevice is read again, so one default change
            // reported for several roles runs the update several times.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if (flow == DataFlow.Capture)
                {
                    lock (this) { UpdateCaptureDefaultDevice(); }
                    // The setter has already raised this during the update; it is raised once more
                    // after the lock.
                    this.NotifyPropertyChanged("CaptureDefaultDevice");
                }
                else if (flow == DataFlow.Render)
                {
                    lock (this) { UpdateRenderDefaultDevice(); }
                    // This is the only notification for a render change, because
                    // UpdateRenderDefaultDevice writes the field directly.
                    this.NotifyPropertyChanged("RenderDefaultDevice");
                }
            }));
        }

        /// <summary>
        /// The capture client is stopped and released before the device reference is dropped.
        /// </summary>
        private void CleanCaptureDefaultDevice()
        {
            if (this.CaptureDefaultDevice != null)
            {
                // The client is stopped before it is disposed.
                if (this._CaptureClient != null) { this._CaptureClient.Stop(); this._CaptureClient.Dispose(); this._CaptureClient = null; }
                this.CaptureDefaultDevice.PropertyChanged -= _CaptureDefaultDevice_PropertyChanged;
                // Assigning null goes through the setter, so the controller is rebuilt for no
                // device; the following lookup rebuilds it again, giving two rebuilds per device
                // change.
                this.CaptureDefaultDevice = null;
            }
        }

        private void UpdateCaptureDefaultDevice()
        {
            // Clearing first detaches the old device's handler and releases its client before the
            // new device is attached.
            this.CleanCaptureDefaultDevice();

            try
            {
                // If DefaultDevice is null, the handler attachment on the next line throws, and
                // the catch drops everything, leaving no device.
                this.CaptureDefaultDevice = App.AudioCaptureDevicesService.DefaultDevice;
                this.CaptureDefaultDevice.PropertyChanged += _CaptureDefaultDevice_PropertyChanged;
                this._CaptureClient = this.CaptureDefaultDevice.GetMMDevice().AudioClient;

                if (this._CaptureClient != null)
                {
                    NAudio.Wave.WaveFormat format = this._CaptureClient.MixFormat;
                    // The device's mix format is used, which shared mode accepts without
                    // conversion; the two durations are in 100-nanosecond units.
                    this._CaptureClient.Initialize(NAudio.CoreAudioApi.AudioClientShareMode.Shared, NAudio.CoreAudioApi.AudioClientStreamFlags.None, 100, 10, format, Guid.Empty);
                    this._CaptureClient.Start();
                }
            }
            catch
            {
                // A client that failed to initialize or start is released, and the device's
                // handler is detached before it is dropped.
                if (this.CaptureDefaultDevice != null) { this.CaptureDefaultDevice.PropertyChanged -= _CaptureDefaultDevice_PropertyChanged; }
                this.CaptureDefaultDevice = null;
                // Disposed without Stop because Start may never have run.
                if (this._CaptureClient != null) { this._CaptureClient.Dispose(); }
                this._CaptureClient = null;
            }
        }

        private void _CaptureDefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only compatibility is refreshed; USB state and the controller are not recomputed for
            // a type change.
            if (e.PropertyName == "NahimicType")
            {
                UpdateCaptureDefaultDeviceCompatibleState();
            }
        }

        private void CleanRenderDefaultDevice()
        {
            if (this._RenderDevice != null)
            {
                this._RenderDevice.PropertyChanged -= _RenderDevice_PropertyChanged;
                this._RenderDevice = null;
            }
        }

        private void UpdateRenderDefaultDevice()
        {
            this.CleanRenderDefaultDevice();
            try
            {
                // A null default makes the next line throw, and the catch leaves the field null.
                this._RenderDevice = App.AudioRenderDevicesService.DefaultDevice;
                this._RenderDevice.PropertyChanged += _RenderDevice_PropertyChanged;
            }
            catch
            {
                this._RenderDevice = null;
            }
        }

        private void _RenderDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NahimicType")
            {
                // A type change re-announces the whole property so bindings read the device again.
                this.NotifyPropertyChanged("RenderDefaultDevice");
            }
        }

        /// <summary>
        /// Only default-device changes are acted on; these notifications are ignored.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId) { }
        public void OnDeviceRemoved(string deviceId) { }
        public void OnDeviceStateChanged(string deviceId, DeviceState newState) { }
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }

        /// <summary>
        /// Keeps the open and close storyboards from running twice in a row.
        /// </summary>
        private bool _isPropertyPanelOpen = false;

        private void OpenPropertyPanel()
        {
            if (this._isPropertyPanelOpen) { return; }
            // The panel cannot open without a capture device.
            if (this.CaptureDefaultDevice == null) { return; }
            this.BeginStoryboard((Storyboard)this.SuperMainGrid.Resources["OpenPropertyPanel"]);
            this._isPropertyPanelOpen = true;
        }

        private void ClosePropertyPanel()
        {
            if (!this._isPropertyPanelOpen) { return; }
            // The format dropdowns are closed before the panel slides away, so none stays open
            // over the hidden panel.
            this.DevicePropPanel.AudioFormatSelectorID.CloseAllCombobox();
            this.BeginStoryboard((Storyboard)this.SuperMainGrid.Resources["ClosePropertyPanel"]);
            this._isPropertyPanelOpen = false;
        }

        private void DevicePropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            if (this._isPropertyPanelOpen)
            {
                // While the panel is open the button ends mouse capture, and the panel is closed
                // through the Exited handler rather than directly here.
                this._mouseCaptureManager.Exit();
                return;
            }
            // Capture is entered before the panel opens; if OpenPropertyPanel returns early
            // because there is no device, capture is still entered.
            this._mouseCaptureManager.Enter();
            this.OpenPropertyPanel();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // The panel is closed through the Exited handler, not directly here.
            this._mouseCaptureManager.Exit();
        }

        private void _mouseCaptureManager_Exited(object sender, EventArgs e)
        {
            this.ClosePropertyPanel();
        }

        /// <summary>
        /// Default state: loopback off, Daltazo noise suppression on.
        /// </summary>
        public void Reset()
        {
            // The resets go through bindings, which need the DataContext even if the tab was never
            // loaded (Initialize sets it on Loaded).
            this.DataContext = this;
            this.ResetLoopback();
            this.ResetRtk();
        }

        private void ResetLoopback()
        {
            // Setting IsChecked goes through the checkbox's binding.
            this.LoopBackCheckBox.IsChecked = false;
        }

        private void ResetRtk()
        {
            // Through the checkbox's binding this writes the stored setting, and
            // RtkNoiseSuppressionState pushes it to a valid controller.
            this.RtkNoiseSuppressionCheckBox.IsChecked = true;
        }

        private void ResetButton_Activated(object sender, EventArgs e)
        {
            // This button resets only noise suppression; loopback is left as it is, unlike Reset.
            this.ResetRtk();
        }

        public void HandleWindowActivated()
        {
            if (this._isPropertyPanelOpen)
            {
                // Capture is taken again only while the panel is open.
                this._mouseCaptureManager.Recapture();
            }
        }

        private void CloseResetPopup_Click(object sender, RoutedEventArgs e)
        {
            this.ShowResetConfirmationPopup = false;
        }

        private void OKResetPopup_Click(object sender, RoutedEventArgs e)
        {
            // The confirmed reset is routed through the reset button's own click handling rather
            // than calling ResetRtk directly.
            this.ResetButton.PART_Button_Click(this, new RoutedEventArgs());
            this.ShowResetConfirmationPopup = false;
        }

        private void ConfirmationResetButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowResetConfirmationPopup = true;
        }

        private void LoopBack_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsChecked is a bool?, so a null state stays null when negated.
            this.LoopBackCheckBox.IsChecked = !this.LoopBackCheckBox.IsChecked;
        }
    }
}
