/*
 * Shows the engine's audio profiles in a horizontally scrolling list and applies the one the user
 * picks to the default application. ApplicationProfiles builds the list once, on first read: it
 * reads every profile from the shared settings object, skips one hidden id, puts factory profiles
 * first in FactoryAudioProfileOrder order, then appends custom profiles oldest first.
 * UpdateCurrentProfile finds the default application's active profile in that list and sets
 * CurrentProfile. It runs at construction, on Loaded, and on the UI thread after an
 * ApplicationChanged notification. Loaded registers the control for engine notifications and
 * Unloaded unregisters it, while the scroll handlers keep CanScrollLeft and CanScrollRight in step
 * with the viewer's offset.
 */
#pragma warning disable 1591

namespace GardeRel {
    using GardeRel.Data;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.CodeDom.Compiler;
    using System.Linq;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    
    public partial class HorizontalProfileSelector : UserControl, System.ComponentModel.INotifyPropertyChanged, NahimicSettingsControlLib.INSNotificationClient {

        /// <summary>
        /// Width of one scroll step in device-independent units, used by the arrow buttons and
        /// multiplied by the step counts chosen in UserControl_Loaded, e.g. 2.5 steps move 2.5 * 55
        /// = 137.5 units.
        /// </summary>
        private double _scrollWidth = 55;
        /// <summary>
        /// Factory profile ids in the order they are shown. Being in this list is also what marks a
        /// profile as factory rather than custom, and its Count of 7 sets the autoscroll threshold
        /// in UserControl_Loaded.
        /// </summary>
        public System.Collections.Generic.List<Guid> FactoryAudioProfileOrder = new System.Collections.Generic.List<Guid> { new Guid("880d3113-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3114-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3115-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3117-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3110-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3111-9836-11e5-a837-0800200c9a66"),
            new Guid("880d3112-9836-11e5-a837-0800200c9a66")
        };

        private bool _canscrollright = true;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copying the handler to a local first means an unsubscribe on another thread cannot null
        /// it between the check and the call.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each read calls OpenDefaultApplication again; no application object is kept between
        /// reads.
        /// </summary>
        public NahimicSettingsControlLib.INSApplication DefaultApplication
        {
            get
            {
                NahimicSettingsControlLib.INSApplication nsApp = null;
                NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out nsApp);
                return nsApp;
            }
        }

        public bool CanScrollRight
        {
            get
            {
                return _canscrollright;
            }

            set
            {
                _canscrollright = value;
                NotifyPropertyChanged("CanScrollRight");
            }
        }

        private bool _canscrollleft = true;
        /// <summary>
        /// Stays false until the first non-null selection, so that first selection sends no
        /// analytics action and every later one does.
        /// </summary>
        private bool _profileChanged;

        public bool CanScrollLeft
        {
            get
            {
                return _canscrollleft;
            }

            set
            {
                _canscrollleft = value;
                NotifyPropertyChanged("CanScrollLeft");
            }
        }

        private AudioProfile _currentProfile;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the same profile is
        /// assigned again.
        /// </summary>
        public AudioProfile CurrentProfile
        {
            get
            {
                return _currentProfile;
            }
            set
            {
                _currentProfile = value;
                NotifyPropertyChanged("CurrentProfile");
            }
        }

        private ObservableCollection<AudioProfile> _applicationProfiles;

        /// <summary>
        /// Built on the first read and cached in _applicationProfiles afterwards; nothing in this
        /// class rebuilds it, so profiles added or removed later are not picked up by this getter.
        /// </summary>
        public ObservableCollection<AudioProfile> ApplicationProfiles
        {
            get
            {
                if (_applicationProfiles == null)
                {
                    _applicationProfiles = new ObservableCollection<AudioProfile>();
                    List<AudioProfile> listAudioProfile = new System.Collections.Generic.List<AudioProfile>();
                    int cProfile = 0;
                    NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out cProfile);
                    // Profiles are read by index from 0 to cProfile - 1; a count of 0 leaves the
                    // collection empty.
                    for (int i = 0; i < cProfile; i++)
                    {
                        NahimicSettingsControlLib.INSProfile nsProfile = null;
                        NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out nsProfile);
                        Guid id;
                        nsProfile.GetId(out id);
                        // Profile Hidden
                        if (id == new Guid("880d3116-9836-11e5-a837-0800200c9a66"))
                            continue;

                        NahimicSettingsWPFControls.ProfileControls.NSProfile NSProfile = new NahimicSettingsWPFControls.ProfileControls.NSProfile(nsProfile);
                        // Factory profiles take their icon from their name via
                        // GetIconFactoryProfile, while custom profiles take it from Storage by id
                        // and are flagged isCustom.
                        if (FactoryAudioProfileOrder.Contains(NSProfile.ID))
                        {
                            EAudioProfileIcon icon = GetIconFactoryProfile(NSProfile.Name);
                            listAudioProfile.Add(new Data.AudioProfile(NSProfile, icon, false));
                        }
                        else
                        {
                            EAudioProfileIcon icon = Data.Storage.GetIconCustomProfile(NSProfile.ID);
                            listAudioProfile.Add(new Data.AudioProfile(NSProfile, icon, isCustom: true));
                        }
                    }

                    // Each factory profile is moved from the working list into the result, so once
                    // the loop ends the working list holds only custom profiles. A factory profile
                    // the engine does not report is skipped.
                    foreach (Guid profileGuid in FactoryAudioProfileOrder)
                    {
                        var audioProfile = GetAudioProfile(profileGuid, listAudioProfile);
                        if (audioProfile == null)
                            continue;
                        listAudioProfile.Remove(audioProfile);
                        _applicationProfiles.Add(audioProfile);
                    }
                    {
                        // What is left in the working list here is custom profiles only, which are
                        // appended in creation-time order after all the factory ones.
                        if (listAudioProfile.Count > 0)
                        {
                            var listOrder = GetOrderListCustomProfile(listAudioProfile);
                            foreach (CustomAudioProfile customAudioProfile in listOrder)
                            {
                                _applicationProfiles.Add(customAudioProfile.AudioProfile);
                            }
                        }
                    }
                }
                return _applicationProfiles;
            }
        }

        /// <summary>
        /// Pairs each profile with the creation time Storage holds for its id and sorts ascending,
        /// so the oldest custom profile comes first. List.Sort is not stable, so profiles with
        /// equal times may come out in any order.
        /// </summary>
        private List<CustomAudioProfile> GetOrderListCustomProfile(List<AudioProfile> listAudioProfileToOrder)
        {
            List<CustomAudioProfile> customAudioProfileList = new List<CustomAudioProfile>();
            foreach (var audioProfile in listAudioProfileToOrder)
            {
                CustomAudioProfile customAudioProfile = new CustomAudioProfile(audioProfile, Storage.GetCreationTime(audioProfile.NSAudioProfile.ID));
                customAudioProfileList.Add(customAudioProfile);
            }
            customAudioProfileList.Sort((x, y) => DateTime.Compare(x.CreationTime, y.CreationTime));
            return customAudioProfileList;
        }

        /// <summary>
        /// Linear search that returns the first profile whose id matches, or null when none does;
        /// ApplicationProfiles skips that factory slot on null.
        /// </summary>
        private AudioProfile GetAudioProfile(Guid profileGuid, List<AudioProfile> ListProfile)
        {
            foreach(AudioProfile audioProfile in ListProfile)
            {
                if(audioProfile.NSAudioProfile.ID.Equals(profileGuid))
                {
                    return audioProfile;
                }
            }
            return null;
        }

        /// <summary>
        /// The profile name is parsed as an EAudioProfileIcon member name. A name that matches no
        /// member returns EAudioProfileIcon_enum_count instead of failing.
        /// </summary>
        private EAudioProfileIcon GetIconFactoryProfile(string profileName)
        {

            EAudioProfileIcon eap;
            if (Enum.TryParse(profileName, out eap))
            {
                return eap;
            }
            return EAudioProfileIcon.EAudioProfileIcon_enum_count;
        }

        public HorizontalProfileSelector()
        {
            this.InitializeComponent();

            // Reading ApplicationProfiles here builds the list during construction, so the shared
            // settings object must already be usable when this control is created.
            UpdateCurrentProfile();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {            
            UpdateCurrentProfile();
            NahimicSettingsControlLib.INSNotificationClient notificationClient = this;
            // This registration pairs with the unregister in UserControl_Unloaded; each Loaded
            // adds one and each Unloaded removes one.
            NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref notificationClient);

            if (CanScrollRight) { // Autoscroll to fit selected profile in case hsv not loaded
                // With 7 factory profiles the threshold is 7 - 3 = 4, so only a selected index of
                // 5 or more triggers the autoscroll.
                if (ProfileList.SelectedIndex > FactoryAudioProfileOrder.Count - 3)
                {
                    double scroll = 2.5;
                    // At offset 0 the step count depends on the index, e.g. index 6 gives 2.0 * 55
                    // = 110 units. Once already scrolled, 4.5 steps (247.5 units) are added to the
                    // current offset.
                    if(HorizontalScrollViewer.ContentHorizontalOffset == 0)
                    {
                            scroll = GetScrollNumberForFirstProfiles(ProfileList.SelectedIndex);
                    }
                    else
                    {
                        scroll = 4.5;
                    }
                    HorizontalScrollViewer.ScrollToHorizontalOffset(HorizontalScrollViewer.ContentHorizontalOffset + scroll * _scrollWidth);
                }
            }            
        }

        /// <summary>
        /// Maps selected index 5, 6, 7 and 8 to 1, 2, 3 and 4 scroll steps; any other index gets
        /// 2.5 steps.
        /// </summary>
        private double GetScrollNumberForFirstProfiles(int profileindex)
        {
            switch (profileindex)
            {
                case 5:
                    {
                        return 1.0;
                    }
                case 6:
                    {
                        return 2.0;
                    }
                case 7:
                    {
                        return 3.0;
                    }
                case 8:
                    {
                        return 4.0;
                    }
                default:
                    {
                        return 2.5;
                    }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            NahimicSettingsControlLib.INSNotificationClient notificationClient = this;
            NahimicSettingsWPFControls.NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref notificationClient);
        }

        /// <summary>
        /// Wraps the default application's active profile and looks for an item in
        /// ApplicationProfiles with the same id. If none matches, for example while the hidden
        /// profile is active, CurrentProfile keeps its previous value. The loop does not stop at a
        /// match, so the last matching item wins.
        /// </summary>
        private void UpdateCurrentProfile()
        {
            NahimicSettingsControlLib.INSProfile nsProfile = null;
            DefaultApplication.GetProfile(out nsProfile);
            NahimicSettingsWPFControls.ProfileControls.NSProfile NSProfile = new NahimicSettingsWPFControls.ProfileControls.NSProfile(nsProfile);

            //Not recreate current profile
            foreach (AudioProfile s in ApplicationProfiles)
            {
                if (s.NSAudioProfile.ID == NSProfile.ID)
                {
                    CurrentProfile = s;
                }
            }
        }

        private void ProfileList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null SelectedItem, such as when the selection is cleared, is ignored, so the
            // engine and CurrentProfile are left unchanged.
            if (ProfileList.SelectedItem != null)
            {
                CurrentProfile = (AudioProfile)ProfileList.SelectedItem;
                // Writes the choice back to the engine through the default application before the
                // list is scrolled and analytics are sent.
                SetCurrentProfile(CurrentProfile);
                ProfileList.ScrollIntoView(ProfileList.SelectedItem);
                if (_profileChanged)
                    ((App)System.Windows.Application.Current).AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.SelectAudioProfile, ProfileList.SelectedIndex);
                else
                    _profileChanged = true;
            }
        }

        private void SetCurrentProfile(AudioProfile profile)
        {
            DefaultApplication.SetProfile(profile.NSAudioProfile.INSProfile);
        }

        /// <summary>
        /// Exact comparisons: at the right end the offset equals ScrollableWidth. When all content
        /// fits, both values are 0, so both scroll directions turn off.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            ScrollViewer sv = (ScrollViewer)sender;
            if (sv.HorizontalOffset == sv.ScrollableWidth)
                CanScrollRight = false;
            else
                CanScrollRight = true;

            if (sv.HorizontalOffset == 0)
                CanScrollLeft = false;
            else
                CanScrollLeft = true;
        }

        private void ScrollRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Moves one step of _scrollWidth; the left button below does the same in the other
            // direction.
            HorizontalScrollViewer.ScrollToHorizontalOffset(HorizontalScrollViewer.HorizontalOffset + _scrollWidth);
        }

        private void ScrollLeftButton_Click(object sender, RoutedEventArgs e)
        {
            HorizontalScrollViewer.ScrollToHorizontalOffset(HorizontalScrollViewer.HorizontalOffset - _scrollWidth);
        }

        #region NAHIMIC MEDIA ENGINE

        /// <summary>
        /// Of the engine callbacks, only ApplicationChanged does anything; the others are empty
        /// members kept to satisfy the notification interface.
        /// </summary>
        public void ApplicationAdded(Guid appId)
        {
        }

        public void ApplicationChanged(Guid appId)
        {
            // BeginInvoke queues the update on this control's dispatcher at DataBind priority, so
            // it runs on the UI thread whatever thread the notification comes from, and the caller
            // does not wait for it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                UpdateCurrentProfile();
            }));
        }

        public void ApplicationRemoved(Guid appId)
        {
        }

        public void ApplicationSettingChanged(Guid appId, NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
        }

        public void ApplicationStreamListChanged(Guid appId)
        {
        }

        public void GlobalSettingChanged(NahimicSettingsControlLib.ENahimicSetting eSetting)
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

        public void ProfileSettingChanged(Guid profileId, NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
        }

        #endregion NAHIMIC MEDIA ENGINE
    }
}
#pragma warning restore 1591
