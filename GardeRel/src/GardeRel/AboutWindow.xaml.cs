/*
 * Backs an about window that also offers a master reset of audio settings and an analytics opt-in
 * toggle. Clicking Reset shows a confirm popup through ShowConfirmPopUp, and confirming runs
 * MasterReset. That resets resettable profiles and the listed global settings, and forces the
 * custom speaker and headphone flags on. It then points the default application at the default
 * profile and resets tab controls found by name on the main window. Changes are raised through
 * INotifyPropertyChanged so bindings refresh, and the first close is deferred to play a fade-out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using NahimicSettingsControlLib;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Windows.Documents;

namespace GardeRel
{
    public partial class AboutWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Global-store settings reset by ResetGlobalNHSettings in this order; the custom headphone
        /// flag is not listed and is handled separately there.
        /// </summary>
        private List<ENahimicSetting> GlobalSettings = new List<ENahimicSetting>
        {
            ENahimicSetting.NS_ST_ISHP_BOOST_ID,
            ENahimicSetting.NS_ST_ISHP_BOOST_LEVEL_ID,
            ENahimicSetting.NS_ST_AXFORCE_ID,
            ENahimicSetting.NS_ST_AXFORCE_LEVEL_ID,
            ENahimicSetting.NS_ST_LIB_ID,
            ENahimicSetting.NS_ST_LIB_LEVEL_ID,
            ENahimicSetting.NS_ST_WAVES_ID,
            ENahimicSetting.NS_ST_DOLBY_ID,
            ENahimicSetting.NS_ST_CONTINUOUS_VOICE_LEVELER_ID,
            ENahimicSetting.NS_ST_CONTINUOUS_VOICE_LEVELER_LEVEL_ID,
            ENahimicSetting.NS_ST_OCTAVE_UP_ID,
            ENahimicSetting.NS_ST_OCTAVE_UP_LEVEL_ID,
            ENahimicSetting.NS_ST_SOUND_BOOST_ID,
            ENahimicSetting.NS_ST_SOUND_BOOST_LEVEL_ID,
            ENahimicSetting.NS_ST_VOICE_SHAPER_ID
        };

        private bool _showpopup;
        /// <summary>
        /// The setter is private so only the popup click handlers change it, and each change raises
        /// PropertyChanged for the binding.
        /// </summary>
        public bool ShowConfirmPopUp
        {
            get { return _showpopup; }
            private set
            {
                _showpopup = value;
                NotifyPropertyChanged("ShowConfirmPopUp");
            }
        }
        
        /// <summary>
        /// Reads live from the app's analytics tracker rather than a field, so the getter reflects
        /// changes made elsewhere, such as by MasterReset, once PropertyChanged is raised.
        /// </summary>
        public bool AnalyticsBoxState
        {
            get
            {
                return ((App)Application.Current).AnalyticsTracker.IsEnabled();
            }
            // Routes through AnalyticsEnable or AnalyticsDisable so the tracker changes and any
            // action is sent before bindings are notified.
            set
            {
                if (value)
                    AnalyticsEnable();
                else
                    AnalyticsDisable();

                NotifyPropertyChanged("AnalyticsBoxState");
            }
        }

        private Window _mainwindow;

        /// <summary>
        /// The main window is kept so MasterReset can look up its named tab items; if a name is
        /// absent, FindName gives null and the later calls there throw.
        /// </summary>
        public AboutWindow(Window Mainwindow)
        {
            InitializeComponent();
            _mainwindow = Mainwindow;
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public string ProductVersion
        {
            get { return "2.5.30"; }
        }

        /// <summary>
        /// Sender must be a Hyperlink with NavigateUri set; the address is handed to the shell's
        /// default handler.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Hyperlink h = (Hyperlink)sender;
            Process.Start(h.NavigateUri.ToString());
        }

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Calls OpenStore on every read instead of caching, so each use of GlobalStore below opens
        /// it again.
        /// </summary>
        public INSStore GlobalStore
        {
            get
            {
                INSStore globalStore;

                NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenStore(out globalStore);

                return globalStore;
            }
        }

        /// <summary>
        /// All three popup handlers toggle rather than set, so they rely on the popup being closed
        /// when Reset is clicked and open when Close or OK is clicked.
        /// </summary>
        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmPopUp = !_showpopup;
        }

        private void CloseConfirmPopUpButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmPopUp = !_showpopup;
        }

        /// <summary>
        /// The reset runs before the popup is hidden, so the popup stays up until MasterReset
        /// returns or throws.
        /// </summary>
        private void ConfirmPopUpOkButton_Click(object sender, RoutedEventArgs e)
        {
            MasterReset();
            ShowConfirmPopUp = !_showpopup;
        }

        #region Methods

        /// <summary>
        /// Library-level profiles and globals are reset first, then the tab controls; the startup
        /// popup flags are set back to true and ShowAtStartup is raised on the control that owns
        /// each one so their bindings update.
        /// </summary>
        private void MasterReset()
        {
            ResetAllAudioProfileNHSettings();
            ResetGlobalNHSettings();

            var MicrophoneTabItem = (TabItem)_mainwindow.FindName("tabItemMicrophone");
            var HDAudioTab = (TabItem)_mainwindow.FindName("tabItemHDAudioRecorder");
            var SoundTrackerTab = (TabItem)_mainwindow.FindName("tabItemSoundTracker");

            HDAudioControlTab hdAudioTabFind = (HDAudioControlTab)HDAudioTab.FindName("TabHDAudio");
            SoundTracker soundTrackerTabFind = (SoundTracker)SoundTrackerTab.FindName("TabSoundTracker");

            hdAudioTabFind.Reset();
            soundTrackerTabFind.SoundTrackerSettings.Reset();

            MicrophoneTab microphoneTabFind = (MicrophoneTab)MicrophoneTabItem.FindName("TabMicro");
            microphoneTabFind.Reset();

            AppSettings.ShowSoundTrackerPopUpAtStartup = true;
            soundTrackerTabFind.SoundTrackerSettings.NotifyPropertyChanged("ShowAtStartup");

            AppSettings.ShowLaunchPadPopUpAtStartup = true;
            hdAudioTabFind.NotifyPropertyChanged("ShowAtStartup");

            // Turns analytics back on as part of the reset; calling the tracker directly skips the
            // ActivateAnalytics action AnalyticsEnable would send, and the notify refreshes the
            // checkbox.
            if (!((App)Application.Current).AnalyticsTracker.IsEnabled())
            {
                ((App)Application.Current).AnalyticsTracker.Enable();
                NotifyPropertyChanged("AnalyticsBoxState");
            }
        }
        
        /// <summary>
        /// Walks indices 0 to count minus one, so a count of 0 does nothing; null profiles and
        /// those whose CanBeReset reports false are skipped.
        /// </summary>
        private void ResetAllAudioProfileNHSettings()
        {
            int profileCount = 0;

            NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out profileCount);

            for (int profileIndex = 0; profileIndex < profileCount; profileIndex++)
            {
                INSProfile profile = null;

                NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.GetProfile(profileIndex, out profile);

                if (profile != null)
                {
                    bool canBeReset = false;

                    profile.CanBeReset(out canBeReset);

                    if (canBeReset)
                    {
                        profile.Reset();
                    }
                }
            }

            // The custom speaker flag is written only when it reads false, so a true value is left
            // untouched and the result is always true.
            INSSetting customSpeakerSetting;

            GlobalStore.OpenSetting(ENahimicSetting.NS_ST_CUSTOM_SPEAKER_ID, out customSpeakerSetting);

            bool enableCustomSpeaker;

            customSpeakerSetting.GetBoolSetting(out enableCustomSpeaker);

            if (!enableCustomSpeaker)
            {
                customSpeakerSetting.SetBoolSetting(true);
            }

            // Last step rebinds the default application to the default profile returned by the
            // library.
            INSApplication defaultApplication = null;
            NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out defaultApplication);

            INSProfile defaultProfile = null;
            NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);

            defaultApplication.SetProfile(defaultProfile);

        }

        /// <summary>
        /// Each listed setting is opened and reset only when its CanBeReset reports true; the
        /// opened setting is used without a null check.
        /// </summary>
        private void ResetGlobalNHSettings()
        {
            foreach (ENahimicSetting item in GlobalSettings)
            {
                INSSetting setting = null;

                GlobalStore.OpenSetting(item, out setting);

                bool canBeReset;

                setting.CanBeReset(out canBeReset);

                if (canBeReset)
                {
                    setting.Reset();
                }
            }

            // Same rule as the custom speaker flag: written to true only when it currently reads
            // false.
            INSSetting customHeadphonesSetting;

            GlobalStore.OpenSetting(ENahimicSetting.NS_ST_CUSTOM_HEADPHONES_ID, out customHeadphonesSetting);

            bool enableCustomHeadphones;

            customHeadphonesSetting.GetBoolSetting(out enableCustomHeadphones);

            if (!enableCustomHeadphones)
            {
                customHeadphonesSetting.SetBoolSetting(true);
            }
        }

        /// <summary>
        /// The first close is cancelled and this handler unsubscribed, so when the 0.2 second fade
        /// to opacity 0 completes, the Close in the lambda no longer reaches here and the window
        /// really closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Closing -= Window_Closing;

            e.Cancel = true;

            DoubleAnimation animation = new DoubleAnimation(0.0, TimeSpan.FromSeconds(.2));
            animation.Completed += (s, _) => this.Close();

            this.BeginAnimation(OpacityProperty, animation);
        }
        #endregion

        #region Mentions part

        /// <summary>
        /// Each mention button opens a fixed web address with the shell's default handler.
        /// </summary>
        private void FaceBookButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.facebook.com/soundbrand.example");
        }

        private void TwitterButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://twitter.com/soundbrand_example");
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://support.example/");
        }

        #endregion Mentions part

        #region UserAnalytics part

        /// <summary>
        /// Enabling comes first so the ActivateAnalytics action with value 1 can be sent; it is
        /// sent only while this window is visible.
        /// </summary>
        private void AnalyticsEnable()
        {
            ((App)Application.Current).AnalyticsTracker.Enable();

            if (this.IsVisible)
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ActivateAnalytics, 1);
        }

        /// <summary>
        /// Reverse order of enabling: the value 0 action is sent while tracking is still on, then
        /// tracking is turned off.
        /// </summary>
        private void AnalyticsDisable()
        {
            //send a last time to say I stop
            if (this.IsVisible)
                ((App)Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.ActivateAnalytics, 0);

            ((App)Application.Current).AnalyticsTracker.Disable();
        }

        /// <summary>
        /// Clicking the label flips the state through the property, taking the same path as the
        /// checkbox binding.
        /// </summary>
        private void AnalyticsTextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AnalyticsBoxState = !AnalyticsBoxState;
        }

        #endregion Analytics Part
    }
}
