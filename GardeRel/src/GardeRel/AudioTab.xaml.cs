/*
 * Drives an audio settings tab that tracks the system's default render device, shows its
 * compatibility, USB and S/PDIF state, and manages audio profiles through create, edit, import,
 * export, reset and delete actions. The constructor resolves the default device and records an
 * analytics action, while the Loaded handler runs Initialize to register for Core Audio endpoint
 * notifications and audio stream monitor callbacks, and Unloaded undoes both through Uninitialize.
 * Device changes arrive on the endpoint callback, are marshalled to the dispatcher, and flow
 * through the RenderDefaultDevice setter, which recomputes every derived flag and raises change
 * notifications for the bindings. A shared set of private flags decides whether the S/PDIF encoded
 * stream popup, the property panel and the confirmation popups are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Microsoft.Win32;
using GardeRel.Data;
using GardeRel.Popups;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using NahimicSettingsControlLib;
using AudioDeviceManager;
using AnalyticsService;
using DataSystem;

namespace GardeRel
{
	public partial class AudioTab : System.Windows.Controls.UserControl, IMMNotificationClient, System.ComponentModel.INotifyPropertyChanged, DataSystem.IStoreMonitorCom
	{
        #region Public fields
        public bool IsAudioDeviceInit
        {
            get { return _isAudioDeviceInit; }
            set
            {
                _isAudioDeviceInit = value;
                NotifyPropertyChanged("IsAudioDeviceInit");
            }
        }

        /// <summary>
        /// Every assignment, including the null assignment made while clearing, recomputes the
        /// compatibility, USB and S/PDIF flags, so those flags always match the current device.
        /// </summary>
        public AudioDeviceManager.AudioDevice RenderDefaultDevice
        {
            get { return _RenderDefaultDevice; }
            private set
            {
                _RenderDefaultDevice = value;

                NotifyPropertyChanged("RenderDefaultDevice");
                UpdateRenderDefaultDeviceCompatibleState();
				UpdateRenderDefaultDeviceUsbState();
				UpdateRenderDefaultDeviceSpdifState();
            }
        }

        public bool IsRenderDefaultDeviceCompatible
        {
            get { return _isRenderDefaultDeviceCompatible; }
            private set
            {
                _isRenderDefaultDeviceCompatible = value;

                NotifyPropertyChanged("IsRenderDefaultDeviceCompatible");
            }
        }

		public bool IsRenderDefaultDeviceUsb
		{
			get { return _isRenderDefaultDeviceUsb; }
			private set
			{
				_isRenderDefaultDeviceUsb = value;

				NotifyPropertyChanged("IsRenderDefaultDeviceUsb");
			}
		}

		/// <summary>
		/// Computed only, so it has no setter and each flag change must raise its name by hand; for
		/// example, S/PDIF device true, encoded stream true and popup not closed gives true, and
		/// closing the popup makes it false.
		/// </summary>
		public bool ShowPopupWhenEncodedStreamOnSpdif
		{
			get
			{
				return _isRenderDefaultDeviceSpdif && _isPlayingEncodedStream && !_isClosedPopup;
			}
		}

        public bool ShowDeleteProfileConfirmationPopup
        {
            get { return _isDeletingProfile; }
            set
            {
                _isDeletingProfile = value;
                NotifyPropertyChanged("ShowDeleteProfileConfirmationPopup");
            }
        }

        public bool ShowResetProfileConfirmationPopup
        {
            get { return _isResetingProfile; }
            set
            {
                _isResetingProfile = value;
                NotifyPropertyChanged("ShowResetProfileConfirmationPopup");
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// Set at the end of Initialize and cleared in Uninitialize, so teardown runs at most once
        /// per load.
        /// </summary>
        private bool _isInit = false;
        private bool _isAudioDeviceInit;
        private MMDeviceEnumerator _mmDeviceEnumerator;
        private MouseCaptureManager _mouseCaptureManager;
        private AudioDevice _RenderDefaultDevice;
        private bool _isRenderDefaultDeviceCompatible = false;
		private bool _isRenderDefaultDeviceUsb = false;
		/// <summary>
		/// Held without its own notified property because only ShowPopupWhenEncodedStreamOnSpdif
		/// reads it.
		/// </summary>
		private bool _isRenderDefaultDeviceSpdif = false;

		// Init to true because the state we want at startup is popup closed and no encoded stream
		private bool _isClosedPopup = true;
		private bool _isPlayingEncodedStream = false;

		// Delete Profile Popup
        private bool _isDeletingProfile = false;
        private bool _isResetingProfile = false;
        #endregion

        #region Private fields
        /// <summary>
        /// Guards the open and close storyboards so neither runs twice in a row.
        /// </summary>
        private bool _isPropertyPanelOpen = false;

        private bool _isRegisteredAction = false;

        /// <summary>
        /// Non-null only while this control is registered with the stream monitor store.
        /// </summary>
        private IStoreMonitorCom _monitorObj = null;

        private IStore _audioStreamMonitorStore;
        #endregion

        #region Constructor
        /// <summary>
        /// Resolves the default device here, before Loaded runs, so the analytics action can report
        /// the device type right away.
        /// </summary>
        public AudioTab()
        {
            InitializeComponent();

            InitializeAudioDevice();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Runs on every Loaded event; Uninitialize disposes the enumerator and unregisters the
        /// monitor, so a later load builds them afresh.
        /// </summary>
        private void Initialize()
        {
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            // From here on, Core Audio can call OnDefaultDeviceChanged on this instance.
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            _mouseCaptureManager = new MouseCaptureManager(DevicePropertiesSlideGrid);
            _mouseCaptureManager.Exited += _mouseCaptureManager_Exited;

            // Reads the current encoded stream count right after registering, so the popup state
            // is correct even if no change notification arrives.
            _audioStreamMonitorStore = AudioStreamMonitorDataSystem.GetControlStore();
            RegisterMonitorDataSystem();
            UpdatePopupVisibility_EncodedStreamOnSpdif();

            // The XAML bindings read this control's own properties, such as
            // ShowPopupWhenEncodedStreamOnSpdif.
            this.DataContext = this;

            _isInit = true;

            // Called a second time, after the constructor's call, so the device and its
            // PropertyChanged hook are current for this load.
            UpdateDefaultDevice();
        }

        private void Uninitialize()
        {
            // Skips all teardown when Initialize has not run or Uninitialize already ran.
            if (_isInit == true)
            {
                if (_mmDeviceEnumerator != null)
                {
                    _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                    // Initialize creates a new one on the next load.
                    _mmDeviceEnumerator.Dispose();
                    _mmDeviceEnumerator = null;
                }

                // Stops any effect test sound still playing when the tab leaves the visual tree.
                PlayToggleButton.Stop();

                if (_isRegisteredAction)
                {
                    ((App)Application.Current).AnalyticsTracker.UnregisterAction(Tracker.Action.OpenAudio);
                    _isRegisteredAction = false;
                }

                UnregisterMonitorDataSystem();

                // Back to Page1 when UserControl_Unloaded
                this.BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);

                // Returns early when the panel is already closed, so calling it here is harmless.
                ClosePropertyPanel();

                _isInit = false;
            }
        }

        /// <summary>
        /// Runs once, from the constructor; the registration flag keeps RegisterAction from running
        /// twice, while SendAction runs on every call.
        /// </summary>
        private void InitializeAudioDevice()
        {
            UpdateDefaultDevice();

            IsAudioDeviceInit = true;

            // The device type is lowercased for the report, and "no device" is sent when no
            // default device resolved.
            if (!_isRegisteredAction)
            {
                ((App)Application.Current).AnalyticsTracker.RegisterAction(Tracker.Action.OpenAudio,
                    new String[] { RenderDefaultDevice != null ? RenderDefaultDevice.NahimicType.ToString().ToLower() : "no device" },
                    false);
                _isRegisteredAction = true;
            }
            ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.OpenAudio);
        }

        /// <summary>
        /// Does nothing when the store is null, which leaves _monitorObj null so
        /// UnregisterMonitorDataSystem also does nothing.
        /// </summary>
        public void RegisterMonitorDataSystem()
        {
            if (_audioStreamMonitorStore != null)
            {
                // The ref argument is a separate local, so anything the store writes back through
                // it does not reach _monitorObj, which keeps this instance.
                IStoreMonitorCom monitorObj = this;
                IStoreMonitorCom registeredObj = monitorObj;
                _audioStreamMonitorStore.RegisterMonitor(ref registeredObj);
                _monitorObj = monitorObj;
            }
        }

        /// <summary>
        /// Passes the field by ref, then nulls it, so a second call is a no-op.
        /// </summary>
        public void UnregisterMonitorDataSystem()
        {
            if (_monitorObj != null)
            {
                _audioStreamMonitorStore.UnregisterMonitor(ref _monitorObj);
                _monitorObj = null;
            }
        }

        /// <summary>
        /// Unhooks the old device first so its PropertyChanged no longer reaches this control after
        /// the switch.
        /// </summary>
        private void UpdateDefaultDevice()
        {
            CleanDefaultDevice();

            try
            {
                RenderDefaultDevice = App.AudioRenderDevicesService.DefaultDevice;
                // If DefaultDevice returned null, this dereference throws a NullReferenceException
                // that the catch below handles.
                RenderDefaultDevice.PropertyChanged += RenderDefaultDevice_PropertyChanged;
            }
            catch
            {
                // Any failure to read or hook the device leaves the tab with no device, and the
                // setter resets all derived flags to their no-device values.
                RenderDefaultDevice = null;
            }
            
        }

        /// <summary>
        /// Does nothing when no device is set; otherwise the null assignment runs the setter and
        /// recomputes the flags.
        /// </summary>
        private void CleanDefaultDevice()
        {
            if (RenderDefaultDevice != null)
            {
                RenderDefaultDevice.PropertyChanged -= RenderDefaultDevice_PropertyChanged;

                RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// Unlike the USB and S/PDIF helpers, passes the device, null included, straight to the
        /// App's compatibility check.
        /// </summary>
        private void UpdateRenderDefaultDeviceCompatibleState()
        {
            IsRenderDefaultDeviceCompatible = ((App)Application.Current).IsCompatible(RenderDefaultDevice);
        }

        private void UpdateRenderDefaultDeviceUsbState()
		{
			if (RenderDefaultDevice == null)
			{
				IsRenderDefaultDeviceUsb = false;
				return;
			}

			IsRenderDefaultDeviceUsb = RenderDefaultDevice.IsUsb;
		}

		/// <summary>
		/// Always notifies, since ShowPopupWhenEncodedStreamOnSpdif depends on this flag.
		/// </summary>
		private void UpdateRenderDefaultDeviceSpdifState()
		{
			if (RenderDefaultDevice == null)
			{
				_isRenderDefaultDeviceSpdif = false;
				NotifyPropertyChanged("ShowPopupWhenEncodedStreamOnSpdif");
				return;
			}

			_isRenderDefaultDeviceSpdif = RenderDefaultDevice.NahimicType == EAudioDeviceType.SPDIF;
			NotifyPropertyChanged("ShowPopupWhenEncodedStreamOnSpdif");
		}

		/// <summary>
		/// A count of zero resets to the startup state: no encoded stream and popup closed.
		/// </summary>
		private void UpdatePopupVisibility_EncodedStreamOnSpdif()
		{
			if (AudioStreamMonitorDataSystem.EncodedStreamsCount == 0)
			{
				_isPlayingEncodedStream = false;
				_isClosedPopup = true;
				NotifyPropertyChanged("ShowPopupWhenEncodedStreamOnSpdif");
			}
			else
			{
				// Only acts when the popup is marked closed, so a later count change while the
				// popup is shown changes nothing, but one arriving after the user closed it shows
				// the popup again.
				if (_isClosedPopup)
				{
					_isPlayingEncodedStream = true;
					_isClosedPopup = false;
					NotifyPropertyChanged("ShowPopupWhenEncodedStreamOnSpdif");
				}
			}
		}

        /// <summary>
        /// Does not open with no device, since the panel shows that device's properties.
        /// </summary>
        private void OpenPropertyPanel()
        {
            if (_isPropertyPanelOpen || RenderDefaultDevice == null)
            {
                return;
            }

            this.BeginStoryboard((Storyboard)SuperMainGrid.Resources["OpenPropertyPanel"]);

            _isPropertyPanelOpen = true;
        }

        private void ClosePropertyPanel()
        {
            if (!_isPropertyPanelOpen)
            {
                return;
            }

            // Closes any open format dropdowns before the panel slides away.
            DevicePropertyPanelID.AudioFormatSelectorID.CloseAllCombobox();
            this.BeginStoryboard((Storyboard)SuperMainGrid.Resources["ClosePropertyPanel"]);
            
            _isPropertyPanelOpen = false;
        }

        /// <summary>
        /// Recaptures the mouse on window activation so an open panel still closes through the
        /// capture manager.
        /// </summary>
        public void HandleWindowActivated()
        {
            if (_isPropertyPanelOpen)
            {
                _mouseCaptureManager.Recapture();
            }
        }
        #endregion

        #region Interface IMMNotificationClient
        /// <summary>
        /// Core Audio calls this on its own thread; the work is queued to the UI dispatcher because
        /// the setter raises binding notifications and starts UI updates.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId)
        {
            // Callbacks for other flows or roles also trigger a refresh, since the arguments are
            // not checked.
            App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
            {
                lock (this)
                {
                    UpdateDefaultDevice();
                }
            }));
        }

        /// <summary>
        /// The remaining endpoint callbacks are required by IMMNotificationClient but need no
        /// action here.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
        #endregion

        #region Interface INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the event once for the check and again for the call, raising it only when there is
        /// at least one subscriber.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Handle Control Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninitialize();
        }

        /// <summary>
        /// Store callback; only the encoded stream count path is acted on, and all other paths are
        /// ignored.
        /// </summary>
        public void OnValueChanged(string szPath)
        {
            if (szPath == "AudioStreamMonitor.Control.uEncodedStreamsCount")
            {
                UpdatePopupVisibility_EncodedStreamOnSpdif();
            }
        }

        /// <summary>
        /// A positive delta (wheel up) returns to page 1; zero or negative moves to page 2 and
        /// records the equalizer opening.
        /// </summary>
        private void PagesGrid_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                this.BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);
            }
            else
            {
                this.BeginStoryboard((Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
                ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.OpenEq);
            }
        }

        /// <summary>
        /// Only a NahimicType change triggers a refresh, and only the compatibility flag is
        /// refreshed then, not the USB or S/PDIF flags.
        /// </summary>
        public void RenderDefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NahimicType")
            {
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }

        /// <summary>
        /// Closing goes through Exit, whose Exited event calls ClosePropertyPanel, so both closing
        /// paths share one route.
        /// </summary>
        private void DevicePropertiesButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isPropertyPanelOpen)
            {
                _mouseCaptureManager.Exit();
            }
            else
            {
                _mouseCaptureManager.Enter();
                OpenPropertyPanel();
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
		/// Marks the popup closed until the encoded stream count drops to zero or changes again.
		/// </summary>
		private void ClosePopup_Click(object sender, EventArgs e)
        {
			_isClosedPopup = true;
			NotifyPropertyChanged("ShowPopupWhenEncodedStreamOnSpdif");
		}

		private void EditProfileButton_Click(object sender, RoutedEventArgs e)
        {

            // Reuses one window; its Unloaded handler clears the field so the next click builds a
            // new one.
            if (_editProfileWindow == null)
            {
                _editProfileWindow = new EditProfileWindow(ProfileSelector, true);
                _editProfileWindow.Owner = Window.GetWindow(this);
                _editProfileWindow.Unloaded += _editProfileWindow_Unloaded;
            }

            _editProfileWindow.WindowState = WindowState.Normal;
            _editProfileWindow.Show();
            _editProfileWindow.Activate();
		}

        #endregion

        #region Effect Tester Events
        private void VirtualSurroundButton_Unchecked(object sender, EventArgs e)
        {
            PlayToggleButton.Stop();
        }

        private void GlobalOnOff_Unchecked(object sender, EventArgs e)
        {
            PlayToggleButton.Stop();
			((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateAudioEffects, 0);
        }
		private void GlobalOnOff_Checked(object sender, EventArgs e)
		{
			PlayToggleButton.Stop();
			((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateAudioEffects, 1);
		}

		/// <summary>
		/// Restarts playback only when the tester is already playing.
		/// </summary>
		private void VirtualSurroundComboBox_SelectionChanged(object sender, EventArgs e)
        {
            if (PlayToggleButton.IsChecked == true)
            {
                PlayToggleButton.Stop();
                PlayToggleButton.Play();
            }
        }
        #endregion

        #region Edit profile window
        private EditProfileWindow _editProfileWindow;

        void _editProfileWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _editProfileWindow = null;
        }
        #endregion

        #region Delete Profile Popup
        private void DeleteProfileButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowDeleteProfileConfirmationPopup = true;
        }

        private void CloseDeleteProfilePopup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowDeleteProfileConfirmationPopup = false;
        }

        /// <summary>
        /// Only custom profiles are deleted; for any other profile the popup just closes.
        /// </summary>
        private void OKDeleteProfilePopup_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (ProfileSelector.CurrentProfile.IsCustom)
            {
                AudioProfile profileToDelete = ProfileSelector.CurrentProfile;
                INSProfile defaultBaseProfile;
                // Switches the default application to the default profile before removal, so
                // nothing stays tied to the deleted one.
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultBaseProfile);   
                ProfileSelector.DefaultApplication.SetProfile(defaultBaseProfile);
                
                NSProfile appnsprofile = new NSProfile(defaultBaseProfile);


                // Finds the list entry whose wrapped profile equals the default one; if none
                // matches, CurrentProfile is left unchanged.
                AudioProfile defaultProfile = ProfileSelector.ApplicationProfiles.FirstOrDefault(ap => ap.NSAudioProfile.Equals(appnsprofile));
                if (defaultProfile != null)
                {
                    ProfileSelector.CurrentProfile = defaultProfile;
                }

                // Removes the profile from the settings engine, then its stored file, then the
                // selector list, in that order.
                NahimicSettingsControl.s_NahimicSettings.RemoveProfile(profileToDelete.NSAudioProfile.INSProfile);
                Storage.DeleteCustomProfileFile(profileToDelete);
                ProfileSelector.ApplicationProfiles.Remove(profileToDelete);
            }

            ShowDeleteProfileConfirmationPopup = false;
        }
        #endregion

        #region Profile Buttons management
        /// <summary>
        /// The file name defaults to the current profile's name with an .npx extension.
        /// </summary>
        private void ExportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();

            sfd.Title = "Save an Audio Profile";
            sfd.FileName = ProfileSelector.CurrentProfile.Name;
            sfd.DefaultExt = ".npx";
            sfd.Filter = "npx documents (.npx)|*.npx";

			// Creates the documents folder before it is used as the dialog's starting directory.
			AppSettings.CreateDocNahimicFolder();
			sfd.InitialDirectory = AppSettings.MyDocNahimicFolderPath;

            if (sfd.ShowDialog() == true)
            {
                String selectedPath = sfd.FileName;
                Storage.ExportAudioProfile(ProfileSelector.CurrentProfile, selectedPath);
            }
        }

        /// <summary>
        /// A successful import is added to the list, selected, and written to the temporary profile
        /// folder.
        /// </summary>
        private void ImportProfileButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fod = new Microsoft.Win32.OpenFileDialog();

            fod.Title = "Open an Audio Profile";
            fod.Filter = "npx documents (.npx)|*.npx";

			AppSettings.CreateDocNahimicFolder();
			fod.InitialDirectory = AppSettings.MyDocNahimicFolderPath;

            if (fod.ShowDialog() == true)
            {
                String selectedPath = fod.FileName;
                AudioProfile profile = Storage.ImportAudioProfile(selectedPath);

                if (profile != null)
                {
                    ProfileSelector.ApplicationProfiles.Add(profile);
                    ProfileSelector.CurrentProfile = profile;

                    // The saved copy is named after the profile's ID, not the source file name.
                    string profilePath = AppSettings.tempProfileFolderPath + "\\" + profile.NSAudioProfile.ID + ".npx";
                    Storage.ExportAudioProfile(profile, profilePath);
                }
                else
                {
                    // file failed to parse.
                    PopupImportProfileError.ShowImportProfileErrorPopup = true;
                }
            }
        }
        #endregion

        #region Profile Reset Methods
        private void ProfileResetBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowResetProfileConfirmationPopup = true;
        }

        private void CloseResetProfilePopup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowResetProfileConfirmationPopup = false;
        }

        /// <summary>
        /// Hands the reset to the reset button's own handler, then hides the confirmation popup.
        /// </summary>
        private void OKResetProfilePopup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ProfileResetBtn.ProfileResetButton_Click(this, new EventArgs());
            ShowResetProfileConfirmationPopup = false;
        }
        #endregion

        #region Profile Buttons Management
        /// <summary>
        /// Same single-window reuse as EditProfileButton_Click, but with a false second argument
        /// for a new profile.
        /// </summary>
        private void CreateProfileButton_Click(object sender, RoutedEventArgs e)
        {
            if (_editProfileWindow == null)
            {
                _editProfileWindow = new EditProfileWindow(ProfileSelector, false);
                _editProfileWindow.Owner = Window.GetWindow(this);
                _editProfileWindow.Unloaded += _editProfileWindow_Unloaded;
            }

            _editProfileWindow.WindowState = WindowState.Normal;
            _editProfileWindow.Show();
            _editProfileWindow.Activate();
        }                
        #endregion

        #region GoToPage2Button Events
        /// <summary>
        /// Same page change and analytics action as scrolling the wheel down.
        /// </summary>
        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            this.BeginStoryboard((Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
            ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.OpenEq);
        }
        #endregion
    }
}
