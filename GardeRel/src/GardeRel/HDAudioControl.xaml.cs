/*
 * The code-behind for a WPF tab that edits launchpad audio pads, their configurations and their
 * keyboard shortcuts, plus a value converter used for sliding layout. On Loaded it creates the
 * mouse capture manager for the pad property panel and checks the radio button for the current
 * config. It then initializes the config manager and subscribes to the three shortcut capture
 * controls; Unloaded undoes these steps in reverse. When a captured shortcut collides with one
 * already in use, a control raises "ShortcutTypeAlreadyAssigned", which opens a confirmation
 * popup; its OK button applies the shortcut and its Close button cancels it.
 */
namespace GardeRel {
	using System;
	using System.Windows.Controls;
	using GardeRel.Data;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
	using System.Windows.Data;
	using System.Threading;

    public partial class HDAudioControlTab : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Built in the constructor with this control passed in. It supplies SelectedConfig and
        /// ConfigList, is initialized on every Loaded and uninitialized on every Unloaded.
        /// </summary>
        private LaunchpadConfigManager _configManager;
        /// <summary>
        /// Created only in UserControl_Loaded, so it stays null until the first load. Handlers that
        /// call Enter, Exit or Recapture on it therefore require the control to have been loaded.
        /// </summary>
        private MouseCaptureManager _mouseCaptureManager;
        /// <summary>
        /// False until a Loaded finishes and set back to false by Unloaded. Loaded reads it to
        /// decide whether to clear the startup popup setting.
        /// </summary>
        bool _isInit = false;
        bool _isShortcutConfirmationPopupOpened = false;
        /// <summary>
        /// ShortCutTypeNum stands for "no conflicting type". It is restored whenever the
        /// confirmation popup closes and on unload.
        /// </summary>
        ShortcutType _shortcuTypeAssigned = ShortcutType.ShortCutTypeNum;

        public event PropertyChangedEventHandler PropertyChanged;
   
        /// <summary>
        /// Reads and writes AppSettings directly rather than a field, so the value is shared with
        /// anything else using that setting. The setter notifies bindings.
        /// </summary>
        public bool ShowAtStartup
        {
            get
            {
                return AppSettings.ShowLaunchPadPopUpAtStartup;
            }
            set
            {
                AppSettings.ShowLaunchPadPopUpAtStartup = value;
                NotifyPropertyChanged("ShowAtStartup");
            }
        }

        /// <summary>
        /// Set true by ShortcutControl_PropertyChanged when a conflict needs confirmation. Set
        /// false by either popup button and on unload.
        /// </summary>
        public bool ShowConfirmationShortcutPopup
        {
            get
            {
                return _isShortcutConfirmationPopupOpened;
            }
            set
            {
                _isShortcutConfirmationPopupOpened = value;
                NotifyPropertyChanged("ShowConfirmationShortcutPopup");
            }
        }

        /// <summary>
        /// The type the newly captured key combination already belongs to, copied from whichever
        /// shortcut control needs confirmation.
        /// </summary>
        public ShortcutType ShortcutTypeAssigned
        {
            get
            {
                return _shortcuTypeAssigned;
            }
            set
            {
                _shortcuTypeAssigned = value;
                NotifyPropertyChanged("ShortcutTypeAssigned");
            }
        }

        /// <summary>
        /// InitializeComponent must run first so the named XAML elements exist before anything
        /// touches them.
        /// </summary>
        public HDAudioControlTab()
        {
            this.InitializeComponent();
            _configManager = new LaunchpadConfigManager(this);
        }

        /// <summary>
        /// The config manager is reset before Config1 is checked, so the radio button selection
        /// matches the freshly reset configs.
        /// </summary>
        public void Reset()
        {
            AudioCaptureNotificationPopupStateCheckBox.IsChecked = true;
            AudioCaptureNotificationStateCheckBox.IsChecked = true;
            LaunchpadStateCheckBox.IsChecked = false;

            _configManager.Reset();
            Config1.IsChecked = true;
        }

        /// <summary>
        /// Points the property panel at the clicked pad, then raises change notifications for
        /// KeyboardShortcut, ColorPad and AudioFileName so bindings re-read them. Entering mouse
        /// capture on the panel grid ties its closing to the manager's Exited event.
        /// </summary>
        private void NumPad_SettingsSelected(object sender, RoutedEventArgs e)
        {
            AudioPadControl audioPadControl = (AudioPadControl)sender;
            AudioPadProperties.AudioPad = audioPadControl.AudioPad;

            AudioPadProperties.ShortcutCaptureControl.NotifyPropertyChanged("KeyboardShortcut");
            AudioPadProperties.AudioPad.NotifyPropertyChanged("ColorPad");
            AudioPadProperties.AudioPad.NotifyPropertyChanged("AudioFileName");

            _mouseCaptureManager.Enter();
        }

        /// <summary>
        /// Plays the audio of the pad whose control raised the event.
        /// </summary>
        private void NumPad_PlayingStarted(object sender, RoutedEventArgs e)
        {
            AudioPadControl audioPadControl = (AudioPadControl)sender;
            audioPadControl.AudioPad.Play();
        }

        /// <summary>
        /// The getter delegates to the config manager. The setter also reports the new config's ID
        /// to analytics, so every config button click is tracked.
        /// </summary>
        public LaunchpadConfig CurrentConfig
        {
            get { return _configManager.SelectedConfig; }
            set
            {
                _configManager.SelectedConfig = value;
                NotifyPropertyChanged("CurrentConfig");
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.SelectLaunchpadConfig, (int)_configManager.SelectedConfig.ID);
            }
        }

        /// <summary>
        /// Analytics for opening the recorder are sent only while the control is visible. This
        /// keeps loads of a hidden tab from being counted.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsVisible == true)
            {
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.OpenHDAudioRecorder, -1);
            }

            // A new manager and Exited handler are created on every load, replacing the previous
            // instance.
            _mouseCaptureManager = new MouseCaptureManager(AudioPadPropertiesSlideGrid);
            _mouseCaptureManager.Exited += new EventHandler(_mouseCaptureManager_Exited);

            // IDs 0, 1 and 2 map to Config1, Config2 and Config3. Any other ID leaves no radio
            // button checked.
            switch (CurrentConfig.ID)
            {
                case 0:
                    Config1.IsChecked = true;
                    break;
                case 1:
                    Config2.IsChecked = true;
                    break;
                case 2:
                    Config3.IsChecked = true;
                    break;
            }

            _configManager.Initialize();

            ONOffShortcutControl.PropertyChanged += ShortcutControl_PropertyChanged;
            SwitchConfigShortcutControl.PropertyChanged += ShortcutControl_PropertyChanged;
            AudioPadProperties.ShortcutCaptureControl.PropertyChanged += ShortcutControl_PropertyChanged;
			
            // Forces bindings to re-read the AppSettings value, which may have changed while the
            // control was unloaded.
            NotifyPropertyChanged("ShowAtStartup");
            // On a first load _isInit is false, so the setting is kept and the popup can show. The
            // setting is cleared only when Loaded runs again without an Unloaded in between.
            if (ShowAtStartup == true && _isInit == true)
            {
                AppSettings.ShowLaunchPadPopUpAtStartup = false;
            }
            _isInit = true;
        }

        /// <summary>
        /// Checks the controls in a fixed order: SwitchConfig, then ONOff, then the pad's control.
        /// The first one that needs confirmation supplies the conflicting type and opens the popup.
        /// </summary>
        void ShortcutControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShortcutTypeAlreadyAssigned")
            {
                if (SwitchConfigShortcutControl.IsNeedingConfirmation == true)
                {
                    ShortcutTypeAssigned = SwitchConfigShortcutControl.ShortcutTypeAlreadyAssigned;
                    ShowConfirmationShortcutPopup = true;
                }
                else if (ONOffShortcutControl.IsNeedingConfirmation == true)
                {
                    ShortcutTypeAssigned = ONOffShortcutControl.ShortcutTypeAlreadyAssigned;
                    ShowConfirmationShortcutPopup = true;
                }
                else if (AudioPadProperties.ShortcutCaptureControl.IsNeedingConfirmation == true)
                {
                    // Leaving mouse capture can close the property panel through the Exited
                    // handler, which cancels the pad's capture. The confirmation flag is therefore
                    // set back to true afterwards so the popup buttons still find this control.
                    _mouseCaptureManager.Exit();
                    AudioPadProperties.ShortcutCaptureControl.IsNeedingConfirmation = true;
                    ShortcutTypeAssigned = AudioPadProperties.ShortcutCaptureControl.ShortcutTypeAlreadyAssigned;
                    ShowConfirmationShortcutPopup = true;
                }
            }
        }

        /// <summary>
        /// Unsubscribing here matters because Loaded subscribes again each time. Without it, a
        /// reload would run ShortcutControl_PropertyChanged twice per event.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            _configManager.Uninitialize();

            ClosePropertyPanel();
            BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);

            ONOffShortcutControl.PropertyChanged -= ShortcutControl_PropertyChanged;
            SwitchConfigShortcutControl.PropertyChanged -= ShortcutControl_PropertyChanged;
            AudioPadProperties.ShortcutCaptureControl.PropertyChanged -= ShortcutControl_PropertyChanged;
            ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
            ShowConfirmationShortcutPopup = false;
            _isInit = false;
        }

        /// <summary>
        /// A positive Delta (wheel up) returns to page 1. Zero or negative goes to page 2 and
        /// refreshes both shortcut displays shown there.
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
                ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                SwitchConfigShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
            }
        }

        private void Config1_Click_1(object sender, RoutedEventArgs e)
        {
            // The enum value is cast to an index into ConfigList. Assigning through CurrentConfig
            // also sends analytics.
            CurrentConfig = _configManager.ConfigList[(int)LaunchpadConfig.LaunchpadConfigID.Config1];
        }

        private void Config2_Click_1(object sender, RoutedEventArgs e)
        {
            CurrentConfig = _configManager.ConfigList[(int)LaunchpadConfig.LaunchpadConfigID.Config2];
        }

        private void Config3_Click_1(object sender, RoutedEventArgs e)
        {
            CurrentConfig = _configManager.ConfigList[(int)LaunchpadConfig.LaunchpadConfigID.Config3];
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        void _mouseCaptureManager_Exited(object sender, EventArgs e)
        {
            ClosePropertyPanel();
        }

        /// <summary>
        /// Any shortcut capture in progress on the pad is cancelled before the panel's closing
        /// animation starts.
        /// </summary>
        private void ClosePropertyPanel()
        {
            AudioPadProperties.ShortcutCaptureControl.CancelShortcutCapture();
            BeginStoryboard((Storyboard)MainGrid.Resources["ClosePropertyPanel"]);
        }

        /// <summary>
        /// Exits mouse capture, and the Exited handler then closes the property panel.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            _mouseCaptureManager.Exit();
        }

        /// <summary>
        /// Called from outside when the window is activated, so the property panel regains mouse
        /// capture.
        /// </summary>
        public void HandleWindowActivated()
        {
            _mouseCaptureManager.Recapture();
        }

        private void NextPageButton_Click(object sender, RoutedEventArgs e)
        {
            BeginStoryboard((Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
            ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
            SwitchConfigShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
        }

        private void PreviousPageButton_Click(object sender, RoutedEventArgs e)
        {
            BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);
        }

        /// <summary>
        /// Analytics fire only while visible. A change made while hidden, such as one from Reset,
        /// sends nothing; checked sends 1 and unchecked sends 0.
        /// </summary>
        private void AudioCaptureNotificationStateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (IsVisible == true)
            {
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ActivateHDAudioRecorder, 1);
            }
        }

        private void AudioCaptureNotificationStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsVisible == true)
            {
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ActivateHDAudioRecorder, 0);
            }
        }

        /// <summary>
        /// Capture starts only if neither page-two control is already capturing, so at most one of
        /// the two captures at a time. The pad's capture control is not checked here.
        /// </summary>
        private void ONOffShortcutControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SwitchConfigShortcutControl.IsShortcutCapturing == false && ONOffShortcutControl.IsShortcutCapturing == false)
            {
                ONOffShortcutControl.StartShortcutCapture();
            }
        }

        /// <summary>
        /// Same guard as the ON/OFF handler, with capture started on the config-switch control
        /// instead.
        /// </summary>
        private void SwitchConfigShortcutControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SwitchConfigShortcutControl.IsShortcutCapturing == false && ONOffShortcutControl.IsShortcutCapturing == false)
            {
                SwitchConfigShortcutControl.StartShortcutCapture();
            }
        }

        /// <summary>
        /// Cancels the first control needing confirmation, checking ONOff before SwitchConfig
        /// before the pad. Either way the popup state is then cleared.
        /// </summary>
        private void CloseShortcutPopup_Click(object sender, RoutedEventArgs e)
        {
            if (ONOffShortcutControl.IsNeedingConfirmation == true)
            {
                ONOffShortcutControl.CancelShortcutCapture();
            }
            else if (SwitchConfigShortcutControl.IsNeedingConfirmation == true)
            {
                SwitchConfigShortcutControl.CancelShortcutCapture();
            }
                 else if (AudioPadProperties.ShortcutCaptureControl.IsNeedingConfirmation == true)
            {
                AudioPadProperties.ShortcutCaptureControl.CancelShortcutCapture();
            }
            ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
            ShowConfirmationShortcutPopup = false;
        }

        /// <summary>
        /// Applies the pending shortcut to the first control needing confirmation, then calls
        /// CheckOrReplaceShortcut with false.
        /// </summary>
        private void OKShortcutPopup_Click(object sender, RoutedEventArgs e)
        {
            if (ONOffShortcutControl.IsNeedingConfirmation == true)
            {
                ONOffShortcutControl.SetShortcut(ONOffShortcutControl.ShorcutToSetIfConfirm);
                ONOffShortcutControl.CheckOrReplaceShortcut(ONOffShortcutControl.ShorcutToSetIfConfirm, false);
            }
            else if (SwitchConfigShortcutControl.IsNeedingConfirmation == true)
            {
                SwitchConfigShortcutControl.SetShortcut(SwitchConfigShortcutControl.ShorcutToSetIfConfirm);
                SwitchConfigShortcutControl.CheckOrReplaceShortcut(SwitchConfigShortcutControl.ShorcutToSetIfConfirm, false);
            }
            else if (AudioPadProperties.ShortcutCaptureControl.IsNeedingConfirmation == true)
            {
                AudioPadProperties.ShortcutCaptureControl.SetShortcut(AudioPadProperties.ShortcutCaptureControl.ShorcutToSetIfConfirm);
                AudioPadProperties.ShortcutCaptureControl.CheckOrReplaceShortcut(AudioPadProperties.ShortcutCaptureControl.ShorcutToSetIfConfirm, false);
            }

            // The popup closes at once, without waiting for the worker. After a 300 ms sleep off
            // the UI thread, the worker queues a DataBind-priority refresh of both page-two
            // shortcut displays on the dispatcher, so they show any shortcut that was replaced.
            BackgroundWorker updateUIWorker = new BackgroundWorker();
            updateUIWorker.DoWork += (s, evt) =>
            {
                Thread.Sleep(300);
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(
                    () =>
                    {
                        ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                        SwitchConfigShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                    }));
            };
            updateUIWorker.RunWorkerAsync();
            ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
            ShowConfirmationShortcutPopup = false;
        }

        /// <summary>
        /// Accepting turns the launchpad on and stops the popup from showing at startup. Analytics
        /// records 1.
        /// </summary>
        private void OkFirstTimePopUpButton_Click(object sender, RoutedEventArgs e)
        {
            LaunchpadStateCheckBox.IsChecked = true;
            ShowAtStartup = false;
            ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ConfirmLaunchPadActivation, 1);
        }

        /// <summary>
        /// Declining only stops the popup from showing at startup, leaving the launchpad checkbox
        /// unchanged. Analytics records 0.
        /// </summary>
        private void CloseFirstTimePopUpButton_Click(object sender, RoutedEventArgs e)
        {
            ShowAtStartup = false;
            ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ConfirmLaunchPadActivation, 0);
        }
    }
 
    /// <summary>
    /// Turns a width into a negative left margin. For example, 300 becomes Thickness(-300, 0, 0,
    /// 0), shifting an element left by that width. The value must be a boxed double, otherwise the
    /// cast throws InvalidCastException; ConvertBack always throws, so the converter only works one
    /// way.
    /// </summary>
    public class WidthToSlideMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = (double)value;
            Thickness sliceMargin = new System.Windows.Thickness(-width, 0, 0, 0);
            return sliceMargin;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
