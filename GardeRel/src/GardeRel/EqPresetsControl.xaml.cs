/*
 * Applies equalizer presets to one Nahimic profile and keeps a per-profile custom preset in step
 * with later edits. Loading the control, or changing NSProfileId, opens that profile through the
 * shared settings object and wraps it as Profile, whose setter reads the profile's last preset
 * name from the registry. Clicking a preset radio button copies the ten equalizer values in
 * Settings from the preset store into the profile store. While loaded, the control observes
 * settings, and each SettingChanged for this profile copies the changed equalizer value back into
 * the custom preset store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using AudioDeviceManager;
using Microsoft.Win32;

using NahimicSettingsWPFControls;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls.ProfileControls;

using Common;
using System.ComponentModel;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for EqPresetsControl.xaml
    /// </summary>
    public partial class EqPresetsControl : UserControl, INahimicSettingsObserver
    {   
        #region Custom CallBacks
        /// <summary>
        /// Runs only when the value actually changes, reopening the profile for the new id.
        /// </summary>
        private static void OnNSProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EqPresetsControl control = (EqPresetsControl)d;
            control.UpdateProfile();
        }
        #endregion
        #region Custom DepProperties

        /// <summary>
        /// The default id comes from SettingsUserControl; the callback makes every later assignment
        /// reload Profile.
        /// </summary>
        public static readonly DependencyProperty NSProfileIdProperty = DependencyProperty.Register(
                        "NSProfileId",
                        typeof(Guid),
                        typeof(EqPresetsControl),
                        new PropertyMetadata(SettingsUserControl.DefaultProfileId, new PropertyChangedCallback(OnNSProfileIdChanged))
                        );

        #endregion

        #region Custom Properties
        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }

        private NSProfile _profile;

        /// <summary>
        /// Assigned in UserControl_Loaded; every registry read and write in this control uses this
        /// path.
        /// </summary>
        private string EQPresetRegPath;

        /// <summary>
        /// Sets the profile object, which is a COM object from Nahimic.
        /// It'll be used to change the settings of tabs in that profile.
        /// </summary>
        public NSProfile Profile
        {
            get
            {
                return _profile;
            }
            // Every assignment, even of the same object, re-reads the stored preset through
            // OnProfileChanged.
            set
            {
                _profile = value;

                OnProfileChanged();
            }
        }

        /// <summary>
        /// Opens the profile for the current NSProfileId on the shared settings object and wraps
        /// the returned interface; assigning Profile then runs OnProfileChanged.
        /// </summary>
        private void UpdateProfile()
        {
            INSProfile nsprofile = null;
            //open existent profile
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(NSProfileId, out nsprofile);
            Profile = new NSProfile(nsprofile);
        }

        /// <summary>
        /// Each set raises PropertyChanged so bindings on the preset selection refresh.
        /// </summary>
        public EEqPresetType CurrentEqPreset
        {
            get { return _currentEqPreset; }
            set { _currentEqPreset = value; NotifyPropertyChanged("CurrentEqPreset"); }
        }
        #endregion

        #region EqPreset extensions
        /// <summary>
        /// System supported sets of presets.
        /// </summary>
        public enum EEqPresetType
        {
            /// <summary>
            /// Flat is 0 and the rest follow in order, so Custom is 6. Member names matter:
            /// non-custom presets open the Nahimic store named by ToString(), and button names are
            /// parsed back to members, so renaming one breaks both.
            /// </summary>
            Flat = 0,
            Punchy,
            DeepBright,
            WarmCrunchy,
            Bright,
            Deep,
            Custom
        }

        /// <summary>
        /// The key is internal, so outside this assembly the value can only be read, through the
        /// public property below.
        /// </summary>
        internal static readonly DependencyPropertyKey CurrentEqPresetIsCustomKey = DependencyProperty.RegisterReadOnly(
            "CurrentEqPresetIsCustom",
            typeof(bool),
            typeof(EqPresetsControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentEqPresetIsCustomProperty = CurrentEqPresetIsCustomKey.DependencyProperty;

        public bool CurrentEqPresetIsCustom
        {
            get { return (bool)GetValue(CurrentEqPresetIsCustomProperty); }
        }

        /// <summary>
        /// All the EQ presets available in the system (factory presets).
        /// </summary>
        private List<EEqPresetType> FactoryPresets = new List<EEqPresetType>()
        {
            {EEqPresetType.Flat},
            {EEqPresetType.Punchy},
            {EEqPresetType.DeepBright},
            {EEqPresetType.WarmCrunchy},
            {EEqPresetType.Bright},
            {EEqPresetType.Deep},
        };

        /// <summary>
        /// All the settings that are managed by the EQ presets.
        /// </summary>
        private List<ENahimicSetting> Settings = new List<ENahimicSetting>()
        {
            ENahimicSetting.eSetting_EqualizerGainLeveller,
            ENahimicSetting.eSetting_EqualizerBand0LevelDb,
            ENahimicSetting.eSetting_EqualizerBand1LevelDb,
            ENahimicSetting.eSetting_EqualizerBand2LevelDb,
            ENahimicSetting.eSetting_EqualizerBand3LevelDb,
            ENahimicSetting.eSetting_EqualizerBand4LevelDb,
            ENahimicSetting.eSetting_EqualizerBand5LevelDb,
            ENahimicSetting.eSetting_EqualizerBand6LevelDb,
            ENahimicSetting.eSetting_EqualizerBand7LevelDb,
            ENahimicSetting.eSetting_EqualizerBand8LevelDb,
        };

        /// <summary>
        /// Starts as Custom, the same value UpdateCurrentPresetFromSettings assigns.
        /// </summary>
        private EEqPresetType _currentEqPreset = EEqPresetType.Custom;

        #endregion
        public EqPresetsControl()
        {
            InitializeComponent();
            // Binds the XAML to this control's own properties.
            this.DataContext = this;
        }

        /// <summary>
        /// Reads the preset name stored for this profile id under EQPresetRegPath and maps it to
        /// the enum; any stored name outside the seven member names yields Custom.
        /// </summary>
        private EEqPresetType GetLastSelectedEQPreset(string profileid)
        {
            String presetname = RegistryUtil.GetAppCurrentUserRegistryKey(EQPresetRegPath, profileid, EEqPresetType.Flat.ToString());
            return ConvertEQPresetNameToType(presetname);
        }

        /// <summary>
        /// Counterpart of GetLastSelectedEQPreset: writes the name under the same path, keyed by
        /// the profile id string.
        /// </summary>
        private void SaveLastSelectedEQPreset(string profileid, string presetname)
        {
            RegistryUtil.SetAppCurrentUserRegistryKey(EQPresetRegPath, profileid, presetname);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Must be set before UpdateProfile, because assigning Profile reads the registry under
            // this path.
            EQPresetRegPath = @"Nahimic\Bribero\2.5.30\LastEQPreset";
            UpdateProfile();
            UpdateCurrentPresetFromSettings(GetLastSelectedEQPreset(Profile.ID.ToString()));
            // Subscribing last means observer callbacks only start once Profile is set, which
            // SettingChanged dereferences.
            SubscribeToNahimicSettings();

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with SubscribeToNahimicSettings in Loaded; the flag makes a repeated Unloaded
            // harmless.
            UnsubscribeFromNahimicSettings();
        }


        private void OnProfileChanged()
        {
            // Runs from the Profile setter, reading the last preset stored for the new profile id.
            UpdateCurrentPresetFromSettings(GetLastSelectedEQPreset(Profile.ID.ToString()));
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
        /// Sets CurrentEqPreset to Custom, which also raises PropertyChanged.
        /// </summary>
        private void UpdateCurrentPresetFromSettings(EEqPresetType preferredtype)
        {
            CurrentEqPreset = EEqPresetType.Custom;
        }

        /// <summary>
        /// Exact, case-sensitive match on the seven member names; anything else, including null,
        /// falls to Custom. Example: a name Punchy gives Punchy, while punchy gives Custom.
        /// </summary>
        private EEqPresetType ConvertEQPresetNameToType(string presetname)
        {
            switch (presetname)
            {
                case "Flat":
                    return EEqPresetType.Flat;
                case "Punchy":
                    return EEqPresetType.Punchy;
                case "DeepBright":
                    return EEqPresetType.DeepBright;
                case "WarmCrunchy":
                    return EEqPresetType.WarmCrunchy;
                case "Bright":
                    return EEqPresetType.Bright;
                case "Deep":
                    return EEqPresetType.Deep;
                case "Custom":
                    return EEqPresetType.Custom;
                default:
                    return EEqPresetType.Custom;
            }
        }
        
        private void EQProfiles_Click(object sender, RoutedEventArgs e)
        {

            // The radio button's Name carries the preset, so button names in XAML must equal enum
            // member names or the click applies Custom.
            RadioButton btn = (RadioButton)sender;
            EEqPresetType preset = ConvertEQPresetNameToType(btn.Name);

            //set this flag to avoid settingchanged with its own changes
            IsBlind = true;

            //open the selected preset
            INSStore eqPresetStore = OpenEqPresetStore(preset);

            INSStore profileStore = OpenProfileStore();

            // Copies all ten values, the gain leveller and bands 0 to 8, from the preset into the
            // profile; the preset store itself is left unchanged.
            foreach (var setting in Settings)
            {
                //copy preset values to profile store
                SyncSetting(setting, eqPresetStore, profileStore);
            }

            IsBlind = false;
        }

        /// <summary>
        /// One custom preset per profile: the name is Custom_ followed by the profile id's string
        /// form, so two profiles never share custom values.
        /// </summary>
        private string CustomEqPresetName
        {
            get
            {
                //retrieve profile ID and open/create custom output device preset with a name that contains the profile id.
                string profileid = Profile.ID.ToString();
                return "Custom_" + profileid;
            }
        }

        /// <summary>
        /// Opens the settings store of the current Profile, so Profile must already be set.
        /// </summary>
        private INSStore OpenProfileStore()
        {
            INSStore profileStore;
            Profile.INSProfile.OpenStore(out profileStore);
            return profileStore;
        }

        /// <summary>
        /// Custom resolves to this profile's own preset, created on first use; every other type
        /// opens the store named after the enum member, e.g. Punchy opens Punchy.
        /// </summary>
        private INSStore OpenEqPresetStore(EEqPresetType type)
        {
            INSStore store = null;
            
            //if preset type is custom, then retrieve an OD preset directly named after the profile
            if (type == EEqPresetType.Custom)
            {
                // Any exception from the first open is taken to mean the preset is missing; it is
                // added and opened again, and a failure there propagates to the caller.
                try
                {   //if a custom setting already exists
                    NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(CustomEqPresetName, out store);
                }
                catch { //else create it
                    NahimicSettingsControl.s_NahimicSettings.AddEqPreset(CustomEqPresetName);
                    NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(CustomEqPresetName, out store);
                }
            }
            else
                NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(type.ToString(), out store);

            return store;
        }


        /// <summary>
        /// Applies a preset to the profile the same way a preset button click does, copying every
        /// entry of Settings with IsBlind raised during the copy.
        /// </summary>
        private void UpdateProfileSettings(EEqPresetType eqPreset)
        {
            //set this flag to avoid settingchanged with its own changes
            IsBlind = true;

            //open the selected preset
            INSStore eqPresetStore = OpenEqPresetStore(eqPreset);

            INSStore profileStore = OpenProfileStore();

            foreach (var setting in Settings)
            {
                //copy preset values to profile store
                SyncSetting(setting, eqPresetStore, profileStore);
            }

            IsBlind = false;
        }

        /// <summary>
        /// Copies one value as a float: it opens the same setting in both stores, reads from the
        /// source and writes to the destination. Direction depends on the caller: preset to profile
        /// on click, profile to custom preset in SettingChanged.
        /// </summary>
        private static void SyncSetting(ENahimicSetting setting, INSStore srcStore, INSStore dstStore)
        {
            INSSetting srcsetting;
            srcStore.OpenSetting(setting, out srcsetting);
            INSSetting dstsetting;
            dstStore.OpenSetting(setting, out dstsetting);

            float val;
            srcsetting.GetFloatSetting(out val);
            dstsetting.SetFloatSetting(val);
        }

        /// <summary>
        /// Keeps Subscribe and Unsubscribe paired when Loaded or Unloaded runs more than once.
        /// </summary>
        bool _subscribed = false;
        private void SubscribeToNahimicSettings()
        {
            if (_subscribed)
                return;
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
            _subscribed = true;
        }

        /// <summary>
        /// Should be called when the control is unloaded.
        /// </summary>
        private void UnsubscribeFromNahimicSettings()
        {
            if (!_subscribed)
                return;
            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
            _subscribed = false;
        }

        /// <summary>
        /// Raised around the preset copies in EQProfiles_Click and UpdateProfileSettings.
        /// </summary>
        public bool IsBlind { get; set; }

        /// <summary>
        /// Updating custom preset
        /// </summary>
        public void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId)
        {
            // Queued on the dispatcher at DataBind priority, so the checks and store access run on
            // the UI thread and this observer call returns before they do.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new Action(
                    delegate()
                    {
                        // Notifications without a profile id are ignored.
                        if (!profileId.HasValue)
                            return;

                        // Only equalizer settings listed in Settings on this control's profile
                        // matter; all others are dropped.
                        if (profileId != Profile.ID || !Settings.Contains(eSetting))
                            return;
                
                        INSStore customEQPresetStore, profileStore;
                        //something changed here!
                        UpdateCurrentPresetFromSettings(CurrentEqPreset);

                        // UpdateCurrentPresetFromSettings has just set CurrentEqPreset to Custom,
                        // so execution goes on to the copy below.
                        if (CurrentEqPreset != EEqPresetType.Custom)
                            return;

                        //let's overwrite the custom preset with this settings.
                        profileStore= OpenProfileStore();
                        // Opens, creating it if needed, this profile's Custom_ preset.
                        customEQPresetStore = OpenEqPresetStore(EEqPresetType.Custom);
                        // Copies only the changed setting, from the profile into the custom
                        // preset, the reverse of a preset click, so the custom preset tracks
                        // manual edits.
                        SyncSetting(eSetting, profileStore, customEQPresetStore);

                    }));
        }       

        public void StreamListChanged()
        {
        }


    }
}
