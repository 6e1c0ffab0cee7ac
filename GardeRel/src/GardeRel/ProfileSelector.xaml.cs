/*
 * Shows a profile picker limited to the profiles named in the comma-separated ProfileNamesList,
 * and tracks two profiles: the one the default application uses and the one shown as current. When
 * the name list changes, when the control loads, or when the settings object reports an
 * application change, the same steps run in order: read the application's profile, choose the
 * current profile from the allowed names, then rebuild the list of other selectable profiles.
 * Picking from that list writes the profile back to the default application. Opening and closing
 * the menu go through a mouse capture manager that is created on load.
 */
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using GardeRel.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for ProfileSelector.xaml
    /// </summary>
    public partial class ProfileSelector : UserControl, INSNotificationClient, INotifyPropertyChanged
    {
        /// <summary>
        /// A change rebuilds the allowed names first, then the current profile, then the selectable
        /// list; the last step needs the current profile because it excludes that profile by name.
        /// </summary>
        public static readonly DependencyProperty ProfileNamesListProperty = DependencyProperty.Register("ProfileNamesList", typeof(string), typeof(ProfileSelector), new PropertyMetadata(OnProfileNameListChanged));
        /// <summary>
        /// Filled lazily by ApplicationProfiles; null means it has not been read yet.
        /// </summary>
        private ObservableCollection<NSProfile> _applicationProfiles = null;

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnProfileNameListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileSelector control = (ProfileSelector)d;
            control.UpdateProfileNames();
            control.UpdateCurrentProfile();
            control.UpdateSelectableProfiles();
        }

        public string ProfileNamesList { 
            get { 
                return (string)GetValue(ProfileNamesListProperty); 
            } 
            set { 
                SetValue(ProfileNamesListProperty, value); 
            } 
        }

        /// <summary>
        /// Nothing is cached: each read calls OpenDefaultApplication again and returns whatever it
        /// hands back.
        /// </summary>
        public INSApplication DefaultApplication
        {
            get
            {
                INSApplication application = null;
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
                return application;
            }
        }

        private NSProfile _appCurrentProfile = null;
        /// <summary>
        /// Both this setter and CurrentProfile's also raise the notification for
        /// CurrentProfileIsApplicationCurrentProfile, since that value is derived from the two.
        /// </summary>
        public NSProfile ApplicationCurrentProfile
        {
            get
            {
                return _appCurrentProfile;
            }
            private set
            {
                _appCurrentProfile = value;
                NotifyPropertyChanged("ApplicationCurrentProfile");
                NotifyPropertyChanged("CurrentProfileIsApplicationCurrentProfile");
            }
        }

        private NSProfile _currentProfile = null;
        public NSProfile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }
            private set
            {
                _currentProfile = value;
                NotifyPropertyChanged("CurrentProfile");
                NotifyPropertyChanged("CurrentProfileIsApplicationCurrentProfile");
            }
        }

        public bool CurrentProfileIsApplicationCurrentProfile
        {
            get
            {
                // Compared with ==; it is false when the displayed profile differs from the one
                // the application uses.
                return ApplicationCurrentProfile == CurrentProfile;
            }
        }

        /// <summary>
        /// Allowed names in list order; the first entry is the last fallback when choosing the
        /// current profile.
        /// </summary>
        private List<string> _profileNames = new List<string>();

        public ObservableCollection<NSProfile> ApplicationProfiles
        {
            get {
                // Built on first read from the profile count and index lookups; once built it is
                // kept as is, and the profile callbacks below do not reset it.
                if (_applicationProfiles == null)
                {
                    _applicationProfiles = new ObservableCollection<NSProfile>();

                    int count = 0;
                    NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out count);
                    for (int i = 0; i < count; i++)
                    {
                        INSProfile profile = null;
                        NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out profile);
                        _applicationProfiles.Add(new NSProfile(profile));
                    }
                }
                return _applicationProfiles;
            }
        }

        private ObservableCollection<NSProfile> _selectableProfiles = new ObservableCollection<NSProfile>();
        public ObservableCollection<NSProfile> SelectableProfiles
        {
            get
            {
                return _selectableProfiles;
            }
        }

        /// <summary>
        /// Exact, case-sensitive match, so " B" from a list written as "A, B" does not match a
        /// profile named "B".
        /// </summary>
        private bool ContainsProfile(string profileName)
        {
            foreach (string name in _profileNames)
            {
                if (name.Equals(profileName))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the application's profiles rather than the allowed names, returning the first
        /// match by name or null when there is none.
        /// </summary>
        private NSProfile FindProfile(string profileName)
        {
            foreach (NSProfile profile in ApplicationProfiles)
            {
                if (profile.Name.Equals(profileName))
                {
                    return profile;
                }
            }
            return null;
        }

        private bool _isMenuOpen = false;
        public bool IsMenuOpen
        {
            get
            {
                return _isMenuOpen;
            }
            set
            {
                _isMenuOpen = value;
                NotifyPropertyChanged("IsMenuOpen");
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public ProfileSelector()
        {
            InitializeComponent();

            // Set here so ApplicationCurrentProfile is not null when a ProfileNamesList change
            // runs UpdateCurrentProfile, which reads its Name.
            UpdateApplicationCurrentProfile();
        }


        private void UpdateProfileNames()
        {
            _profileNames.Clear();
            // Split neither trims nor drops empty pieces: "A,,B" yields three names, one of them
            // empty.
            foreach (string profileName in ProfileNamesList.Split(',').ToList()) {
                _profileNames.Add(profileName);
            }
        }

        private void UpdateApplicationCurrentProfile()
        {
            INSProfile application_profile;
            DefaultApplication.GetProfile(out application_profile);

            ApplicationCurrentProfile = new NSProfile(application_profile);
        }

        private void SetApplicationCurrentProfile(NSProfile profile)
        {
            // The choice goes to the default application first, then the property is updated so
            // bindings reflect it.
            DefaultApplication.SetProfile(profile.INSProfile);
            ApplicationCurrentProfile = profile;
        }

        private void UpdateCurrentProfile()
        {
            NSProfile applicationProfile = ApplicationCurrentProfile;
            
            // Fallback order: the application's own profile if allowed, then the saved gaming
            // profile, then the saved multimedia profile, then the first listed name. E.g. list
            // "Music,Movie", application on "Game", saved gaming "Music" gives Music.
            if (ContainsProfile(applicationProfile.Name))
            {
                CurrentProfile = applicationProfile;
            }
            else
            {
                if (ContainsProfile(AppSettings.SavedGamingProfile))
                {
                    CurrentProfile = FindProfile(AppSettings.SavedGamingProfile);
                }
                else if (ContainsProfile(AppSettings.SavedMultimediaProfile))
                {
                    CurrentProfile = FindProfile(AppSettings.SavedMultimediaProfile);
                }
                else if(_profileNames.Count > 0)
                {
                    CurrentProfile = FindProfile(_profileNames[0]);
                }
            }
        }

        private void UpdateSelectableProfiles()
        {
            // Cleared and refilled in place so bindings to this same collection see the changes.
            SelectableProfiles.Clear();

            foreach (NSProfile profile in ApplicationProfiles)
            {
                // Keeps allowed profiles other than the current one, in the application's order;
                // e.g. list "A,B,C" with current B gives A then C.
                if (ContainsProfile(profile.Name) && !profile.Name.Equals(CurrentProfile.Name))
                {
                    SelectableProfiles.Add(profile);
                }
            }
        }

        private void ProfileSelectorUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateApplicationCurrentProfile();
            UpdateCurrentProfile();
            UpdateSelectableProfiles();
            INSNotificationClient interfaceClient = this;
            // Notifications are received only while loaded; Unloaded removes this registration.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref interfaceClient);

            // Created only here, so OpenMenu, CloseMenu and HandleWindowActivated depend on Loaded
            // having run first.
            _mouseCaptureManager = new MouseCaptureManager(this.ProfileGrid);
            _mouseCaptureManager.Exited += _mouseCaptureManager_Exited;
        }

        private void ProfileSelectorUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient interfaceClient = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref interfaceClient);
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            OpenMenu();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseMenu();
        }

        MouseCaptureManager _mouseCaptureManager = null;

        private void OpenMenu()
        {
            IsMenuOpen = true;
            Console.WriteLine("Mouse Capture ENTER");
            _mouseCaptureManager.Enter();
        }

        /// <summary>
        /// IsMenuOpen is not cleared here; it is reset when the manager raises Exited.
        /// </summary>
        private void CloseMenu()
        {
            Console.WriteLine("Mouse Capture EXIT");
            _mouseCaptureManager.Exit();
        }

        /// <summary>
        /// Called from outside the control when the window activates; capture is restored only
        /// while the menu is open.
        /// </summary>
        public void HandleWindowActivated()
        {
            if (IsMenuOpen)
            {
                _mouseCaptureManager.Recapture();
            }
        }

        private void _mouseCaptureManager_Exited(object sender, EventArgs e)
        {
            Console.WriteLine("Mouse Capture EXITED");
            IsMenuOpen = false;
        }

        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check skips selection changes that leave nothing selected.
            if (ProfileList.SelectedItem != null)
            {
                NSProfile profile = (NSProfile)ProfileList.SelectedItem;
                // CurrentProfile is set before the write so both properties end up on the same
                // instance.
                CurrentProfile = profile;
                SetApplicationCurrentProfile(CurrentProfile);

                CloseMenu();
                // Rebuilt last so the newly chosen profile leaves the list and the previous
                // current one returns to it.
                UpdateSelectableProfiles();
            }
        }

        private void CurrentProfileButton_Click(object sender, RoutedEventArgs e)
        {
            // Reapplies the displayed profile to the application, which changes something when
            // CurrentProfileIsApplicationCurrentProfile is false.
            SetApplicationCurrentProfile(CurrentProfile);

            CloseMenu();
        }

        #region INSNotificationClient

        public void ApplicationAdded(Guid appId)
        {
        }

        public void ApplicationChanged(Guid appId)
        {
            // Queued onto the control's dispatcher thread at DataBind priority, so the three
            // updates and their collection changes run there, in order, after this call returns.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
            (Action)(() => 
            {
                UpdateApplicationCurrentProfile();
                UpdateCurrentProfile();
                UpdateSelectableProfiles();
            }));
        }

        /// <summary>
        /// This and the callbacks that follow, like ApplicationAdded, belong to the notification
        /// interface and take no action.
        /// </summary>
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
