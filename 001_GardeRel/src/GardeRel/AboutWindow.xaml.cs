/*
 * Backs a draggable About window that shows a product version, opens hyperlinks and offers a
 * two-step reset of all audio settings. The reset button toggles a bindable confirmation flag, and
 * only the popup's OK button runs MasterReset. MasterReset resets every resettable profile, the
 * listed global settings and the main window's microphone, HD recorder and sound tracker tabs,
 * then restores a few defaults. Settings are reached through a shared static settings-control
 * object, and GlobalStore opens a fresh store on each read.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Resources;
using System.ComponentModel;
using NahimicSettingsWPFControls;
using NahimicSettingsControlLib;
using System.Runtime.InteropServices;

namespace GardeRel
{
    public partial class AboutWindow : Window, INotifyPropertyChanged
    {
        
        /// <summary>
        /// Backing field for ShowConfirmPopUp. The toggles read it directly but write through the
        /// property setter, so bindings are told of each change.
        /// </summary>
        bool _showpopup = false;


        /// <summary>
        /// Main window whose named tab items MasterReset looks up; it needs tabItemMicrophone,
        /// tabItemHDAudioRecorder and tabItemSoundTracker for the casts and Reset calls to succeed.
        /// </summary>
        Window _mainwindow = null;
        /// <summary>
        /// Global settings visited in list order by ResetGlobalNHSettings; each one is reset only
        /// if it reports that it can be.
        /// </summary>
        List<ENahimicSetting> GlobalSettings = new List<ENahimicSetting>() 
        {
            ENahimicSetting.enNSSysWantedEffect, // Effect Enhancement
            ENahimicSetting.enNSSysWantedDevice, // Device type

            ENahimicSetting.enNSHDAudioRecorderEnabled, // HD Audio Recorder
            ENahimicSetting.enHDAudioRecorderAudioSource, // HD Audio Recorder Audio Source

            ENahimicSetting.enNSSTPopUpAudioInputDevice, // Sound Tracker PopUp AudioInputDevice
            ENahimicSetting.enNSSTPopUpAudioInputRender, // Sound Tracker PopUp AudioInputRender
            ENahimicSetting.enNSSTPopUpAudioInputCapture, // Sound Tracker PopUp AudioInputCapture
            ENahimicSetting.enNSSTPopUpAudioOutputDevice, // Sound Tracker PopUp AudioOutputDevice
            ENahimicSetting.enNSSTPopUpAudioOutputCapture, // Sound Tracker PopUp AudioOutputCapture
            ENahimicSetting.enNSSTPopUpAudioOutputRender, // Sound Tracker PopUp AudioOutputRender
            ENahimicSetting.enNSSTPopUpAudioInputDeviceEnabled, // Sound Tracker PopUp AudioInputDeviceEnabled
            ENahimicSetting.enNSSTPopUpAudioOutputDeviceEnabled, // Sound Tracker PopUp AudioOutputDeviceEnabled

            ENahimicSetting.enNSMicroFunction, // Microphone Effect
            ENahimicSetting.enNSMicroDeviceType, // Microphone Device Type
            ENahimicSetting.enNSMicroEffectLevel
        };
        public AboutWindow(Window Mainwindow)
        {
            this.InitializeComponent();

            _mainwindow = Mainwindow;
        }

        /// <summary>
        /// Opens a store on every read instead of caching one, so each access in
        /// ResetGlobalNHSettings gets its own store object from OpenStore's out parameter.
        /// </summary>
        public INSStore GlobalStore
        {
            get
            {
                INSStore Store = null;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out Store);
                return Store;
            }
        }
        public bool ShowConfirmPopUp
        {
            get
            {
                return _showpopup;
            }
            // Raises PropertyChanged so that anything bound to ShowConfirmPopUp re-reads it.
            private set { _showpopup = value; NotifyPropertyChanged("ShowConfirmPopUp"); }

        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Lets the user drag the borderless window by its header; DragMove needs the left button
        /// held down, which this handler ensures.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public string ProductVersion
        {
            get
            {
                return "1.1.6";
            }
        }

        /// <summary>
        /// Launches the link's URI with the shell's default handler instead of navigating inside
        /// the window.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            var hyperlink = (Hyperlink)sender;
            Process.Start(hyperlink.NavigateUri.ToString());
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// This button and the popup's close button both flip the flag, so one click opens a closed
        /// popup and the next closes it.
        /// </summary>
        private void ResetAllButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowConfirmPopUp = !_showpopup;
        }
        private void CloseConfirmPopUpButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowConfirmPopUp = !_showpopup;
        }

        /// <summary>
        /// The reset runs before the popup is hidden, so if MasterReset throws, the toggle is never
        /// reached and the popup stays open.
        /// </summary>
        private void ConfirmPopUpOkButton_Click(object sender, RoutedEventArgs e)
        {
            MasterReset();
            this.ShowConfirmPopUp = !_showpopup;
        }

        /// <summary>
        /// Store settings are reset first, then each tab's own Reset runs, and the sound tracker
        /// popup is set to show at startup again.
        /// </summary>
        private void MasterReset()
        {
            ResetAllAudioProfileNHSettings();
            ResetGlobalNHSettings();

            // For Microphone
            TabItem tab_item_microphone = (TabItem)_mainwindow.FindName("tabItemMicrophone");
            // For HD Audio Recorder
            TabItem tab_item_hd_audio_recorder = (TabItem)_mainwindow.FindName("tabItemHDAudioRecorder");
            //For Sound Tracker
            TabItem tab_item_sound_tracker = (TabItem)_mainwindow.FindName("tabItemSoundTracker");

            // FindName returns null for an unknown name and a null casts without error, so a
            // missing tab would surface as an exception at the Reset call.
            HDAudioControlTab HDAudioControlTab = (HDAudioControlTab)tab_item_hd_audio_recorder.FindName("TabHDAudio");
            SoundTracker SoundTrackerControlTab = (SoundTracker)tab_item_sound_tracker.FindName("TabSoundTracker");
            HDAudioControlTab.Reset();
            SoundTrackerControlTab.Reset();

            MicrophoneTab MicrophoneTab = (MicrophoneTab)tab_item_microphone.FindName("TabMicro");
            MicrophoneTab.Reset();

            AppSettings.ShowSoundTrackerPopUpAtStartup = true;
        }

        private void ResetAllAudioProfileNHSettings()
        {
            int profilecount = 0;

            // The innermost exception's HRESULT is compared. If the service pipe is unavailable,
            // the control is reinitialized and the count read once more, and a second failure
            // propagates. Any other failure propagates too.
            try 
	        {
                NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out profilecount);
	        }
	        catch (System.Exception ex)
	        {
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                if (Marshal.GetHRForException(ex) == (int)NahimicSettings2.NSHResult.s_ServicePipeNotAvailable)
                {
                    NahimicSettingsControl.s_NahimicSettings.InitNahimicSettingsControl();
                    NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out profilecount);
                }
                else
                {
                    throw;
                }
	        }
                 
            // Profiles are visited by index from 0 to count-1; with a count of 0 none are touched.
            // Null profiles and profiles that report they cannot be reset are skipped.
            for (int count = 0; count < profilecount; count++)
            {
                INSProfile theProfile = null;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(count, out theProfile);
                if (theProfile != null)
                {
                    bool bCanBeReset = false;
                    theProfile.CanBeReset(ref bCanBeReset);
                    if (true == bCanBeReset)
                    {
                        theProfile.Reset();
                    }
                }
            }
            // After the profile resets, microphone mute is forced to true if it currently reads
            // false.
            INSSetting theNHSettings;
            GlobalStore.OpenSetting(ENahimicSetting.enNSMicroMute, out theNHSettings);
            bool GetSetting;
            theNHSettings.GetBoolSetting(out GetSetting);
            if (false == GetSetting)
            {
                theNHSettings.SetBoolSetting(true);
            }

            // Rebinds the default application to the default profile, so the application's profile
            // choice is reset along with the profile contents.
            INSApplication defaultApplication = null;

            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(ref defaultApplication);

            INSProfile defaultProfile = null;

            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(ref defaultProfile);

            defaultApplication.SetProfile(defaultProfile);

        }
        private void ResetGlobalNHSettings()
        {
            INSSetting theNHSettings;
            // A single variable holds each setting in turn, and each one is opened from a freshly
            // opened store.
            foreach (ENahimicSetting setting in GlobalSettings)
            {
                GlobalStore.OpenSetting(setting, out theNHSettings);
                bool canbereset = false;
                theNHSettings.CanBeReset(ref canbereset);
                if (true == canbereset)
                {
                    theNHSettings.Reset();
                }
            }
            // After the list is reset, the tray setting is forced to true if it reads false.
            GlobalStore.OpenSetting(ENahimicSetting.enNSShowTray, out theNHSettings);
            bool GetSetting;
            theNHSettings.GetBoolSetting(out GetSetting);
            if (false == GetSetting)
            {
                theNHSettings.SetBoolSetting(true);
            }

        }
                                                                    
    }
}
