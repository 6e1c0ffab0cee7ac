/*
 * Keeps a WPF tab in step with the system's default audio render endpoint and exposes that device
 * and two flags derived from it to data binding. On Loaded, Initialize builds the device wrapper,
 * registers for endpoint notifications and sets up mouse capture around the device property
 * slide-in panel. Default-device callbacks are queued onto the UI dispatcher, where the wrapper is
 * disposed and rebuilt. Each assignment of RenderDefaultDevice recomputes the compatibility and
 * USB flags. The property panel opens directly, but it closes from the capture manager's Exited
 * event. On Unloaded, any open panel or menu is closed, then notifications are unregistered and
 * the device is disposed.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for Audio.xaml
    /// </summary>
    public partial class AudioTab : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only as the last step of Initialize, so Uninitialize does its cleanup only after a
        /// completed Initialize, and only once until the next Initialize.
        /// </summary>
        bool _isInit;
        MMDeviceEnumerator _mmDeviceEnumerator;
        MouseCaptureManager _mouseCaptureManager;
       
        public AudioTab()
        {
            InitializeComponent();
        }

        AudioDeviceManager.AudioDevice _RenderDefaultDevice;
        public AudioDeviceManager.AudioDevice RenderDefaultDevice
        {
            get { return _RenderDefaultDevice; }
            // Every assignment, including null, raises the change notification first and then
            // recomputes both derived flags, so bindings never keep flag values from a previous
            // device.
            private set
            {
                _RenderDefaultDevice = value;
                NotifyPropertyChanged("RenderDefaultDevice");
                UpdateRenderDefaultDeviceCompatibleState();
                UpdateRenderDefaultDeviceUsbState();
            }
        }

        bool _isRenderDefaultDeviceCompatible;
        public bool IsRenderDefaultDeviceCompatible
        {
            get { return _isRenderDefaultDeviceCompatible; }
            private set
            {
                _isRenderDefaultDeviceCompatible = value;
                NotifyPropertyChanged("IsRenderDefaultDeviceCompatible");
            }
        }

        bool _isRenderDefaultDeviceUsb;
        public bool IsRenderDefaultDeviceUsb
        {
            get { return _isRenderDefaultDeviceUsb; }
            private set
            {
                _isRenderDefaultDeviceUsb = value;
                NotifyPropertyChanged("IsRenderDefaultDeviceUsb");
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ClosePanel();
            Uninitialize();
            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// A positive wheel delta (scrolling up) returns to page 1; any other delta, including
        /// zero, plays the animation to page 2.
        /// </summary>
        private void PagesGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);
            }
            else
            {
                BeginStoryboard((Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
            }
        }

        /// <summary>
        /// The previous wrapper is detached and disposed before a new one is built, so at most one
        /// device is subscribed at a time. If building the wrapper throws, the property is set to
        /// null, which also resets the USB flag to false.
        /// </summary>
        void UpdateDefaultDevice()
        {
            CleanDefaultDevice();

            try
            {
                RenderDefaultDevice = new AudioDeviceManager.AudioDevice(DataFlow.Render);
                RenderDefaultDevice.PropertyChanged += RenderDefaultDevice_PropertyChanged;
            }
            catch
            {
                RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// The handler is removed before Dispose so a disposed device cannot call back into this
        /// control. The null assignment goes through the setter, so both flags are recomputed.
        /// </summary>
        void CleanDefaultDevice()
        {
            if (RenderDefaultDevice != null)
            {
                RenderDefaultDevice.PropertyChanged -= RenderDefaultDevice_PropertyChanged;
                RenderDefaultDevice.Dispose();
                RenderDefaultDevice = null;
            }
        }
        /// <summary>
        /// The result comes entirely from App.IsCompatible, which receives null when no device is
        /// available.
        /// </summary>
        void UpdateRenderDefaultDeviceCompatibleState()
        {
            IsRenderDefaultDeviceCompatible = ((App)Application.Current).IsCompatible(RenderDefaultDevice);
        }

        void UpdateRenderDefaultDeviceUsbState()
        {
            if (RenderDefaultDevice == null)
            {
                IsRenderDefaultDeviceUsb = false;
            }
            else
            {
                IsRenderDefaultDeviceUsb = RenderDefaultDevice.IsUsb;
            }
        }

        /// <summary>
        /// Only a "NahimicType" change recomputes compatibility; the USB flag is set only when the
        /// device itself is replaced.
        /// </summary>
        public void RenderDefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NahimicType")
            {
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }

        /// <summary>
        /// The device is built before the notification callback is registered. DataContext is set
        /// to this control so XAML bindings resolve against the properties above.
        /// </summary>
        void Initialize()
        {
            UpdateDefaultDevice();

            // Create notification client to monitor default device changes
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            _mouseCaptureManager = new MouseCaptureManager(DevicePropertiesSlideGrid);
            _mouseCaptureManager.Exited += _mouseCaptureManager_Exited;

            DataContext = this;

            _isInit = true;
        }

        void Uninitialize()
        {
            if (_isInit)
            {
                if (_mmDeviceEnumerator != null)
                {
                    _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                    _mmDeviceEnumerator.Dispose();
                }

                CleanDefaultDevice();

                _isInit = false;
            }
        }

        /// <summary>
        /// Endpoint callbacks can arrive off the UI thread, so the rebuild is queued to the UI
        /// dispatcher at DataBind priority. Flow, role and id are ignored, so any default change,
        /// including capture or a different role, rebuilds the render device.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                lock (this)
                {
                    UpdateDefaultDevice();
                }
            }));
        }
        /// <summary>
        /// These remaining notification callbacks are required by IMMNotificationClient and do
        /// nothing here.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId) { }
        public void OnDeviceRemoved(string deviceId) { }
        public void OnDeviceStateChanged(string deviceId, DeviceState newState) { }
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }


        // Property Panel

        bool _isPropertyPanelOpen;

        /// <summary>
        /// Does nothing if the panel is already open or there is no device, so the open animation
        /// never plays twice in a row.
        /// </summary>
        void OpenPropertyPanel()
        {
            if (_isPropertyPanelOpen)
            {
                return;
            }

            if (RenderDefaultDevice == null)
            {
                return;
            }

            BeginStoryboard((Storyboard)SuperMainGrid.Resources["OpenPropertyPanel"]);

            _isPropertyPanelOpen = true;
        }

        /// <summary>
        /// Open combo boxes in the audio format selector are closed before the panel slides away.
        /// </summary>
        void ClosePropertyPanel()
        {
            if (!_isPropertyPanelOpen)
            {
                return;
            }

            DevicePropertyPanelID.AudioFormatSelectorID.CloseAllCombobox();
            BeginStoryboard((Storyboard)SuperMainGrid.Resources["ClosePropertyPanel"]);

            _isPropertyPanelOpen = false;
        }

        /// <summary>
        /// Acts as a toggle. Opening enters mouse capture and then shows the panel. Closing only
        /// calls Exit, and the panel is hidden by the Exited handler.
        /// </summary>
        private void DevicePropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isPropertyPanelOpen)
            {
                _mouseCaptureManager.Exit();
            }
            else
            {
                if (RenderDefaultDevice != null)
                {
                    _mouseCaptureManager.Enter();
                    OpenPropertyPanel();
                }
            }
        }

        private void _mouseCaptureManager_Exited(object sender, EventArgs e)
        {
            ClosePropertyPanel();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _mouseCaptureManager.Exit();
        }

        /// <summary>
        /// When the window is reactivated and the panel is open, capture is restored. Otherwise the
        /// call goes to whichever profile menu is open, checking gaming before multimedia.
        /// </summary>
        public void HandleWindowActivated()
        {
            if (_isPropertyPanelOpen)
            {
                _mouseCaptureManager.Recapture();
            }
            else
            {
                if (GamingProfileSelector.IsMenuOpen)
                {
                    GamingProfileSelector.HandleWindowActivated();
                }
                else if (MultimediaProfileSelector.IsMenuOpen)
                {
                    MultimediaProfileSelector.HandleWindowActivated();
                }
            }
        }

        /// <summary>
        /// Closes at most one thing: the property panel if it is open, otherwise the gaming menu,
        /// otherwise the multimedia menu.
        /// </summary>
        void ClosePanel()
        {
            if (_isPropertyPanelOpen)
            {
                _mouseCaptureManager.Exit();
            }
            else
            {
                if (GamingProfileSelector.IsMenuOpen)
                {
                    GamingProfileSelector.CloseMenu();
                }
                else if (MultimediaProfileSelector.IsMenuOpen)
                {
                    MultimediaProfileSelector.CloseMenu();
                }
            }
        }

        /// <summary>
        /// Saves the selected profile name. When nothing is selected, "Roleplay" is stored only if
        /// no name was saved before, so an earlier choice is kept.
        /// </summary>
        private void GamingProfileSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (GamingProfileSelector.CurrentProfile != null)
            {
                AppSettings.SavedGamingProfile = GamingProfileSelector.CurrentProfile.Name;
            }
            else if (AppSettings.SavedGamingProfile == null)
            {
                AppSettings.SavedGamingProfile = "Roleplay";
            }
            
        }

        /// <summary>
        /// Follows the same rule as the gaming selector, with "Music" as the fallback when nothing
        /// is selected and nothing was saved.
        /// </summary>
        private void MultimediaProfileSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MultimediaProfileSelector.CurrentProfile != null)
            {
                AppSettings.SavedMultimediaProfile = MultimediaProfileSelector.CurrentProfile.Name;
            }
            else if (AppSettings.SavedMultimediaProfile == null)
            {
                AppSettings.SavedMultimediaProfile = "Music";
            }
        }

        /// <summary>
        /// A change is written back only when the sender is a settings slider and the active EQ
        /// preset is the custom one; changes under built-in presets are not stored.
        /// </summary>
        private void EQSlider_ValueChanged(object sender, EventArgs e)
        {
            if (sender is NahimicSettingsWPFControls.NahimicSettingsSlider)
            {
                if (EqPresetsCtrl.CurrentEqPresetIsCustom)
                {
                    EqPresetsCtrl.UpdateCustomEQPresetSetting((sender as NahimicSettingsWPFControls.NahimicSettingsSlider).NSetting);
                }
            }
        }
    }
}
