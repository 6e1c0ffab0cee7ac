/*
 * A WPF user control that lets the user pick one of a configured subset of the profiles held by
 * the shared settings object, and applies the pick to the default application. A comma-separated
 * dependency property supplies the allowed names. Setting it, loading the control, or a settings
 * notification rebuilds the name list, the current profile and the selectable list in that order,
 * because each step reads the one before it. Opening and closing the menu goes through a mouse
 * capture manager, whose Exited event clears IsMenuOpen. The profile properties raise change
 * notifications so bindings follow the state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using System.Windows.Threading;

namespace GardeRel
{
    public partial class ProfileSelector : UserControl, INSNotificationClient, INotifyPropertyChanged
    {
        // ProfileNamesList DependencyProperty/"Property Keyword" pair
        // dependency property
        public static readonly DependencyProperty ProfileNamesListProperty =
                DependencyProperty.Register("ProfileNamesList", typeof(string), typeof(ProfileSelector),
                    new PropertyMetadata(new PropertyChangedCallback(OnProfileNameListChanged)));

        // .NET property wrapper
        public string ProfileNamesList
        {
            get { return (string)GetValue(ProfileNamesListProperty); }
            set { SetValue(ProfileNamesListProperty, value); }
        }

        /// <summary>
        /// Names parsed from ProfileNamesList, kept in configured order; ContainsProfile,
        /// UpdateCurrentProfile and UpdateSelectableProfiles all read it.
        /// </summary>
        List<string> _profileNames = new List<string>();

        public INSApplication DefaultApplication
        {
            get
            {
                INSApplication application = null;
                // Each read opens the default application again through the out parameter; nothing
                // is cached, so callers get whatever the settings object returns at that moment.
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
                return application;
            }
        }

        private ObservableCollection<NSProfile> _applicationProfiles;
        public ObservableCollection<NSProfile> ApplicationProfiles
        {
            get
            {
                // Filled lazily on first read, with profile indices 0 to count-1 in settings
                // order; in this class the field is never rebuilt afterwards, so later reads
                // return the same collection.
                if (_applicationProfiles == null)
                {
                    _applicationProfiles = new ObservableCollection<NSProfile>();

                    int profileCount = 0;
                    NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out profileCount);

                    for (int i = 0; i < profileCount; ++i)
                    {
                        INSProfile profile = null;
                        NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out profile);

                        var profileViewModel = new NSProfile(profile);
                        _applicationProfiles.Add(profileViewModel);
                    }
                }

                return _applicationProfiles;
            }
        }

        private ObservableCollection<NSProfile> _selectableProfiles = new ObservableCollection<NSProfile>();
        public ObservableCollection<NSProfile> SelectableProfiles
        {
            // Callers bind to this one instance, so it is refilled with Clear and Add and keeps
            // raising collection notifications.
            get { return _selectableProfiles; }
            // not inferring value setter on purpose
        }

        private NSProfile _appCurrentProfile;
        public NSProfile ApplicationCurrentProfile
        {
            get { return _appCurrentProfile; }
            private set
            {
                _appCurrentProfile = value;
                NotifyPropertyChanged();
                // CurrentProfileIsApplicationCurrentProfile depends on both profile properties, so
                // both setters raise it.
                NotifyPropertyChanged(nameof(CurrentProfileIsApplicationCurrentProfile));
            }
        }

        private NSProfile _currentProfile;
        public NSProfile CurrentProfile
        {
            get { return _currentProfile; }
            private set
            {
                _currentProfile = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(CurrentProfileIsApplicationCurrentProfile));
            }
        }

        public bool CurrentProfileIsApplicationCurrentProfile
        {
            // After a selection from ProfileList both properties hold the same object, so this is
            // true until a refresh replaces ApplicationCurrentProfile with a new wrapper.
            get { return ApplicationCurrentProfile == CurrentProfile; }
        }

        bool ContainsProfile(String profileName)
        {
            // Match is exact and case-sensitive, and names are not trimmed: a list "Gaming, Music"
            // yields " Music", which does not match "Music".
            foreach (var name in _profileNames)
            {
                if (name.Equals(profileName))
                {
                    return true;
                }
            }
            return false;
        }

        NSProfile FindProfile(string profileName)
        {
            // Returns the first profile in ApplicationProfiles with that exact name, or null when
            // none has it.
            foreach (var profile in ApplicationProfiles)
            {
                if (profile.Name.Equals(profileName))
                {
                    return profile;
                }
            }
            return null;
        }

        static void OnProfileNameListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ps = (ProfileSelector)d;
            // Order matters: UpdateCurrentProfile reads the new names, and
            // UpdateSelectableProfiles reads the CurrentProfile name it sets.
            ps.UpdateProfileNames();
            ps.UpdateCurrentProfile();
            ps.UpdateSelectableProfiles();
        }

        private bool _isMenuOpen;
        public bool IsMenuOpen
        {
            get { return _isMenuOpen; }
            set
            {
                _isMenuOpen = value;
                NotifyPropertyChanged();
            }
        }

        #region INotifyPropertyChanged event and function

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Constructor

        public ProfileSelector()
        {
            InitializeComponent();
            // Sets ApplicationCurrentProfile before any ProfileNamesList change, because
            // UpdateCurrentProfile reads its Name.
            UpdateApplicationCurrentProfile();
        }

        void UpdateProfileNames()
        {
            // Clearing first makes a new list replace the old names rather than append to them.
            _profileNames.Clear();
            // Converts the comma-separated list into the profile name list.
            foreach (var name in ProfileNamesList.Split(',').ToList())
            {
                // For example, "Gaming,Movie,Music" gives three names, and an empty string gives
                // one empty name.
                _profileNames.Add(name);
            }
        }

        void UpdateApplicationCurrentProfile()
        {
            INSProfile profile;
            DefaultApplication.GetProfile(out profile);
            // Every refresh wraps the returned profile in a new NSProfile.
            var nsProfile = new NSProfile(profile);
            ApplicationCurrentProfile = nsProfile;
        }
        void SetApplicationCurrentProfile(NSProfile profile)
        {
            // The settings object is written before the local property changes, so the UI reflects
            // the profile just applied.
            DefaultApplication.SetProfile(profile.INSProfile);
            ApplicationCurrentProfile = profile;
        }

        void UpdateCurrentProfile()
        {
            var nsProfile = ApplicationCurrentProfile;
            // Fallback order: the profile the default application is using, then the saved gaming
            // profile, then the saved multimedia profile, then the first configured name that
            // names a profile. If the configured list is empty, CurrentProfile keeps its old value.
            if (ContainsProfile(nsProfile.Name))
            {
                CurrentProfile = nsProfile;
            }
            else if (ContainsProfile(AppSettings.SavedGamingProfile))
            {
                CurrentProfile = FindProfile(AppSettings.SavedGamingProfile);
            }
            else if (ContainsProfile(AppSettings.SavedMultimediaProfile))
            {
                CurrentProfile = FindProfile(AppSettings.SavedMultimediaProfile);
            }
            else if (_profileNames.Count > 0)
            {
                // Names are tried in configured order, and the first one that FindProfile resolves
                // wins.
                CurrentProfile = _profileNames.Select(FindProfile).FirstOrDefault(profile => profile != null);
            }
        }

        void UpdateSelectableProfiles()
        {
            SelectableProfiles.Clear();
            // Selectable profiles are ordered based on the order they are       
            // defined in the configuration.
            foreach (var name in _profileNames)
            {
                foreach (var profile in ApplicationProfiles)
                {
                    if (name.Equals(profile.Name))
                    {
                        // The current profile is left out: with names "A,B,C" and current B, the
                        // list becomes A then C; names with no matching profile add nothing.
                        if (profile.Name.Equals(CurrentProfile.Name))
                        {
                            break;
                        }

                        SelectableProfiles.Add(profile);
                        break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Created only in the Loaded handler; OpenMenu, CloseMenu and HandleWindowActivated use
        /// it, so they need Loaded to have run.
        /// </summary>
        MouseCaptureManager _mouseCaptureManager;

        void ProfileSelectorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshes in the same order as a ProfileNamesList change, reading the default
            // application again since settings may differ from construction time.
            UpdateApplicationCurrentProfile();
            UpdateCurrentProfile();
            UpdateSelectableProfiles();
            INSNotificationClient client = this;
            // Registered here and unregistered on Unloaded, so ApplicationChanged refreshes happen
            // only while the control is loaded.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);

            _mouseCaptureManager = new MouseCaptureManager(ProfileGrid);
            // The Exited handler is what resets IsMenuOpen, whichever path ends the capture.
            _mouseCaptureManager.Exited += _mouseCaptureManager_Exited;
        }

        void ProfileSelectorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMenu();
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseMenu();
        }

        void OpenMenu()
        {
            // IsMenuOpen turns true here, but CloseMenu does not set it false; that waits for the
            // manager's Exited event.
            IsMenuOpen = true;
            Console.WriteLine("Mouse Capture ENTER");
            _mouseCaptureManager.Enter();
        }
        public void CloseMenu()
        {
            Console.WriteLine("Mouse Capture EXIT");
            _mouseCaptureManager.Exit();
        }

        public void HandleWindowActivated()
        {
            if (IsMenuOpen)
            {
                // Capture is taken again after the window is reactivated, and only while the menu
                // is open.
                _mouseCaptureManager.Recapture();
            }
        }

        // Event raised when the mouse capture manager exits.
        void _mouseCaptureManager_Exited(object sender, System.EventArgs e)
        {
            Console.WriteLine("Mouse Capture EXITED");
            IsMenuOpen = false;
        }

        void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check skips selection events that carry no selected item.
            if (ProfileList.SelectedItem != null)
            {
                var selectedProfile = (NSProfile)ProfileList.SelectedItem;
                // CurrentProfile is set before UpdateSelectableProfiles so the chosen profile
                // drops out of the selectable list.
                CurrentProfile = selectedProfile;
                SetApplicationCurrentProfile(CurrentProfile);
                CloseMenu();
                UpdateSelectableProfiles();
            }
        }

        void CurrentProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // Applies the shown profile to the default application again, which makes
            // CurrentProfileIsApplicationCurrentProfile true afterwards.
            SetApplicationCurrentProfile(CurrentProfile);
            CloseMenu();
        }

        #region INSNotificationClient

        /// <summary>
        /// Of the notification callbacks, only ApplicationChanged does any work; the rest are
        /// empty.
        /// </summary>
        public void ApplicationAdded(Guid appId)
        {
        }

        public void ApplicationChanged(Guid appId)
        {
            // BeginInvoke queues the refresh on the control's dispatcher at DataBind priority and
            // returns without waiting; the steps run in the same order as on load.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateApplicationCurrentProfile();
                UpdateCurrentProfile();
                UpdateSelectableProfiles();

            }), DispatcherPriority.DataBind);
        }

        public void ApplicationRemoved(Guid appId)
        {
        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting eSetting)
        {
        }

        public void ApplicationStreamListChanged(Guid appId)
        {
        }

        public void GlobalSettingChanged(ENahimicSetting eSetting)
        {
        }

        public void GlobalStreamListChanged()
        {
        }

        public void ProfileAdded(Guid profileId)
        {
        }

        public void ProfileChanged(Guid profileId)
        {
        }

        public void ProfileRemoved(Guid profileId)
        {
        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting)
        {
        }

        #endregion
    }
}
