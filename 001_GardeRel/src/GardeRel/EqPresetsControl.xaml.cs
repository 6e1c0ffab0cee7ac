/*
 * Keeps a row of EQ preset radio buttons in step with one audio profile's ten speaker and
 * headphone EQ settings. Choosing a button copies that preset's values into the profile and saves
 * the preset's name under the profile's ID. Loading, a profile change or an external change to one
 * of those settings works out which preset the profile's current values match, trying the saved or
 * current preset first, then the factory presets, then falling back to Custom. When the result is
 * Custom, the profile's values are copied back into a per-profile custom preset so they can be
 * restored later.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using NahimicSettingsControlLib;

namespace GardeRel
{
    public partial class EqPresetsControl : INahimicSettingsObserver
    {
        /// <summary>
        /// The member names double as the stored preset names and as the radio buttons' Name
        /// values, so renaming one breaks both the saved-name lookup and the click handler.
        /// </summary>
        public enum EEqPresetType
        {
            Flat,
            Punchy,
            DeepBright,
            WarmCrunchy,
            Bright,
            Deep,
            Custom,
        }

        #region DependencyProperty NSProfileId

        /// <summary>
        /// Setting a new ID reopens the profile through UpdateProfile, and the Profile setter then
        /// re-derives the selected preset.
        /// </summary>
        public static readonly DependencyProperty NSProfileIdProperty =
            DependencyProperty.Register("NSProfileId", typeof(Guid),
                typeof(EqPresetsControl),
                new PropertyMetadata(
                    SettingsUserControl.DefaultProfileId,
                    OnNSProfileIdChanged));

        private static void OnNSProfileIdChanged(DependencyObject d,
           DependencyPropertyChangedEventArgs e)
        {
            EqPresetsControl control = (EqPresetsControl)d;
            control.UpdateProfile();
        }

        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }

        private NSProfile _profile;

        public NSProfile Profile
        {
            get => _profile;
            set
            {
                _profile = value;
                OnProfileChanged();
            }
        }

        /// <summary>
        /// Each call wraps a freshly opened profile in a new NSProfile and assigns it through the
        /// Profile setter, so OnProfileChanged runs every time, even for the same ID.
        /// </summary>
        private void UpdateProfile()
        {
            INSProfile profile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(NSProfileId, ref profile);
            Profile = new NSProfile(profile);
        }

        #endregion

        /// <summary>
        /// The read-only CurrentEqPresetIsCustom property is updated before PropertyChanged is
        /// raised, so both values agree when listeners react.
        /// </summary>
        public EEqPresetType CurrentEqPreset
        {
            get => _currentEqPreset;
            set
            {
                _currentEqPreset = value;
                Update_CurrentEqPresetIsCustom();
                NotifyPropertyChanged("CurrentEqPreset");
            }
        }

        /// <summary>
        /// The order matters: the preset is applied to the profile and only then saved as the
        /// profile's last choice, so the saved name always refers to values already written.
        /// </summary>
        private void SelectCurrentEqPreset(EEqPresetType type)
        {
            CurrentEqPreset = type;
            UpdateProfileSettings(CurrentEqPreset);
            SaveLastSelectedEQPreset(Profile.ID.ToString(), CurrentEqPreset.ToString());
        }

        /// <summary>
        /// The key stays internal so only this control can set the flag, while bindings read it
        /// through the public property below.
        /// </summary>
        internal static readonly DependencyPropertyKey CurrentEqPresetIsCustomKey =
            DependencyProperty.RegisterReadOnly("CurrentEqPresetIsCustom", typeof(bool),
                typeof(EqPresetsControl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentEqPresetIsCustomProperty =
            CurrentEqPresetIsCustomKey.DependencyProperty;

        public bool CurrentEqPresetIsCustom => (bool)GetValue(CurrentEqPresetIsCustomProperty);

        /// <summary>
        /// Custom is the only enum member missing from FactoryPresets, so the flag is true exactly
        /// when Custom is current.
        /// </summary>
        private void Update_CurrentEqPresetIsCustom()
        {
            bool isFactoryPreset = FactoryPresets.Contains(CurrentEqPreset);

            SetValue(CurrentEqPresetIsCustomKey, !isFactoryPreset);
        }

        /// <summary>
        /// Listed in the order they are tried when guessing a preset, so if two presets share the
        /// same values the earlier one wins.
        /// </summary>
        List<EEqPresetType> FactoryPresets = new List<EEqPresetType>
        {
            EEqPresetType.Flat,
            EEqPresetType.Punchy,
            EEqPresetType.DeepBright,
            EEqPresetType.WarmCrunchy,
            EEqPresetType.Bright,
            EEqPresetType.Deep
        };

        /// <summary>
        /// The ten settings that make up a preset; matching, copying and change filtering all use
        /// only these, so any other setting change is ignored here.
        /// </summary>
        List<ENahimicSetting> Settings = new List<ENahimicSetting>
        {
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_1OCTWIDE,
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_2OCTWIDE,
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_POWER,
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_BOOST,
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_WARMTH,
            ENahimicSetting.NAHIMIC_SETTING_SPEAKER_SAFETY,
            ENahimicSetting.NAHIMIC_SETTING_HEADPHONE_1OCTWIDE,
            ENahimicSetting.NAHIMIC_SETTING_HEADPHONE_2OCTWIDE,
            ENahimicSetting.NAHIMIC_SETTING_HEADPHONE_POWER,
            ENahimicSetting.NAHIMIC_SETTING_HEADPHONE_BOOST
        };

        EEqPresetType _currentEqPreset = EEqPresetType.Custom;
        /// <summary>
        /// Two float values count as equal when they differ by at most 0.01: for example, 3.004 and
        /// 3.0 match, but 3.02 and 3.0 do not.
        /// </summary>
        private readonly float _comparisonEpsilon = 0.01f;

        public EqPresetsControl()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        string EQPresetRegPath;
        /// <summary>
        /// Flat's name is passed as the fallback value, so a profile with no saved choice starts by
        /// testing Flat.
        /// </summary>
        private EEqPresetType GetLastSelectedEQPreset(string profileid)
        {
            var presetname = AppSettings.readXmlEQPresetData<string>(profileid, EEqPresetType.Flat.ToString());
            return ConvertEQPresetNameToType(presetname);
        }

        private void SaveLastSelectedEQPreset(string profileid, string presetname)
        {
            AppSettings.writeXmlEQPresetData<string>(profileid, presetname);
        }

        /// <summary>
        /// The profile is opened before the preset is derived, because every step after it reads
        /// Profile.ID and its settings store; subscribing comes last.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            EQPresetRegPath = "Cyberel\\BelleTra\\1.1.6\\LastEQPreset";
            UpdateProfile();
            UpdateCurrentPresetFromSettings(GetLastSelectedEQPreset(Profile.ID.ToString()));
            UpdateButtons();
            SubscribeToNahimicSettings();
        }

        /// <summary>
        /// Unsubscribes so the settings observer handler stops calling back into an unloaded
        /// control; the _subscribed flag makes a repeated Loaded and Unloaded pair safe.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromNahimicSettings();
        }

        private void OnProfileChanged()
        {
            UpdateCurrentPresetFromSettings(GetLastSelectedEQPreset(Profile.ID.ToString()));
            UpdateButtons();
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
        /// Only the button for the current preset is set to checked; no other button is cleared
        /// here.
        /// </summary>
        private void UpdateButtons()
        {
            switch (CurrentEqPreset)
            {
                default:
                    break;
                case EEqPresetType.Flat:
                    Flat.IsChecked = true;
                    break;
                case EEqPresetType.Punchy:
                    Punchy.IsChecked = true;
                    break;
                case EEqPresetType.DeepBright:
                    DeepBright.IsChecked = true;
                    break;
                case EEqPresetType.WarmCrunchy:
                    WarmCrunchy.IsChecked = true;
                    break;
                case EEqPresetType.Bright:
                    Bright.IsChecked = true;
                    break;
                case EEqPresetType.Deep:
                    Deep.IsChecked = true;
                    break;
                case EEqPresetType.Custom:
                    Custom.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Priority order: the preferred preset, then the factory presets in list order, then
        /// Custom without any check. For example, if Bright was saved but the values now equal
        /// Flat's, Flat is chosen. If the preferred preset is Custom and the custom store holds the
        /// same values, Custom is kept even when a factory preset would also match.
        /// </summary>
        private void UpdateCurrentPresetFromSettings(EEqPresetType preferredtype)
        {
            if (EqPresetMatch(preferredtype))
            {
                CurrentEqPreset = preferredtype;
                return;
            }

            foreach (EEqPresetType type in FactoryPresets)
            {
                if (EqPresetMatch(type))
                {
                    CurrentEqPreset = type;
                    return;
                }
            }

            CurrentEqPreset = EEqPresetType.Custom;
        }

        /// <summary>
        /// Any name not listed, including null or an empty name, becomes Custom.
        /// </summary>
        private EEqPresetType ConvertEQPresetNameToType(string presetname)
        {
            EEqPresetType type = EEqPresetType.Custom;
            switch (presetname)
            {
                case "Flat":
                    type = EEqPresetType.Flat;
                    break;
                case "Punchy":
                    type = EEqPresetType.Punchy;
                    break;
                case "DeepBright":
                    type = EEqPresetType.DeepBright;
                    break;
                case "WarmCrunchy":
                    type = EEqPresetType.WarmCrunchy;
                    break;
                case "Bright":
                    type = EEqPresetType.Bright;
                    break;
                case "Deep":
                    type = EEqPresetType.Deep;
                    break;
                case "Custom":
                    type = EEqPresetType.Custom;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Relies on each radio button's Name being exactly an enum member name; any other name
        /// selects Custom.
        /// </summary>
        private void EQProfiles_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rb = (RadioButton)sender;
            var type = ConvertEQPresetNameToType(rb.Name);
            SelectCurrentEqPreset(type);
        }

        /// <summary>
        /// One custom preset per profile, keyed by the profile's GUID appended to the prefix.
        /// </summary>
        private string CustomEqPresetName
        {
            get
            {
                var profileid = Profile.ID.ToString();
                string name = "Custom_" + profileid;
                return name;
            }
        }

        static string EqPresetName(EEqPresetType type) => type.ToString();

        private INSStore OpenProfileStore()
        {
            Profile.INSProfile.OpenStore(out INSStore store);
            return store;
        }

        /// <summary>
        /// The custom preset is created when it is first needed: if opening it throws, it is added
        /// and then opened again. Factory presets are opened by name and are not created.
        /// </summary>
        private INSStore OpenEqPresetStore(EEqPresetType type)
        {
            INSStore store = null;
            if (type == EEqPresetType.Custom)
            {
                try
                {
                    NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(CustomEqPresetName, out store);
                }
                catch
                {
                    NahimicSettingsControl.s_NahimicSettings.AddEqPreset(CustomEqPresetName);
                    NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(CustomEqPresetName, out store);
                }
            }
            else
            {
                NahimicSettingsControl.s_NahimicSettings.OpenEqPresetStore(EqPresetName(type), out store);
            }

            return store;
        }

        /// <summary>
        /// Both stores are reopened on each call; the comparison stops at the first of the ten
        /// settings that differs by more than the epsilon.
        /// </summary>
        private bool EqPresetMatch(EEqPresetType eqPreset)
        {
            INSStore storeEq = OpenEqPresetStore(eqPreset);
            INSStore storeProfile = OpenProfileStore();

            foreach (ENahimicSetting e in Settings)
            {
                storeEq.OpenSetting(e, out INSSetting settingEq);
                storeProfile.OpenSetting(e, out INSSetting settingProfile);
                settingEq.GetFloatSetting(out float source);
                settingProfile.GetFloatSetting(out float value);
                if (Math.Abs(source - value) > _comparisonEpsilon)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// IsBlind is set to true while this control writes the preset into the profile and is
        /// cleared once all ten settings are copied.
        /// </summary>
        private void UpdateProfileSettings(EEqPresetType eqPreset)
        {
            IsBlind = true;

            INSStore storeEq = OpenEqPresetStore(eqPreset);
            INSStore storeProfile = OpenProfileStore();

            foreach (ENahimicSetting e in Settings)
                SyncSetting(e, storeEq, storeProfile);

            IsBlind = false;
        }

        /// <summary>
        /// Copies one float value from the source store to the destination store; the argument
        /// order sets the direction (preset to profile when applying, profile to custom preset when
        /// mirroring).
        /// </summary>
        private static void SyncSetting(ENahimicSetting setting, INSStore srcStore, INSStore dstStore)
        {
            srcStore.OpenSetting(setting, out INSSetting srcSetting);
            dstStore.OpenSetting(setting, out INSSetting dstSetting);

            srcSetting.GetFloatSetting(out float value);
            dstSetting.SetFloatSetting(value);
        }

        /// <summary>
        /// The guard flag stops a second Loaded from registering the same observer twice.
        /// </summary>
        private void SubscribeToNahimicSettings()
        {
            if (_subscribed)
                return;

            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Subscribe(this);
            _subscribed = true;
        }

        private void UnsubscribeFromNahimicSettings()
        {
            if (!_subscribed)
                return;

            NahimicSettingsControl.s_NahimicSettingsObserverHandler.Unsubscribe(this);
            _subscribed = false;
        }

        bool _subscribed;

        #region INahimicSettingsObserver Members

        public bool IsBlind { get; set; } = false;

        /// <summary>
        /// Called from outside the UI thread's control flow, so the work is queued on the
        /// dispatcher at DataBind priority before it touches Profile or the buttons. Changes with
        /// no profile ID, for another profile or for a setting outside the ten EQ settings are
        /// dropped.
        /// </summary>
        public void SettingChanged(ENahimicSetting eSetting,
            Guid? appId, Guid? profileId)
        {
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind,
                new Action(() =>
                {
                    if (!profileId.HasValue ||
                        profileId != Profile.ID ||
                        !Settings.Contains(eSetting))
                        return;

                    // The current preset is tried first, so a change that keeps its values within
                    // the epsilon leaves the selection unchanged.
                    UpdateCurrentPresetFromSettings(CurrentEqPreset);
                    UpdateButtons();

                    // Only when the result is Custom are the profile's values mirrored into this
                    // profile's custom preset, all of them, so selecting Custom later restores the
                    // edits together with the values a factory preset had set.
                    if (CurrentEqPreset != EEqPresetType.Custom)
                        return;

                    foreach (ENahimicSetting setting in Settings)
                        UpdateCustomEQPresetSetting(setting);
                }));
        }

        /// <summary>
        /// Copies a single setting from the profile into this profile's custom preset, creating
        /// that preset first if it does not exist yet.
        /// </summary>
        public void UpdateCustomEQPresetSetting(ENahimicSetting eSetting)
        {
            INSStore storeProfile = OpenProfileStore();
            INSStore storeEq = OpenEqPresetStore(EEqPresetType.Custom);
            SyncSetting(eSetting, storeProfile, storeEq);
        }

        /// <summary>
        /// Required by the observer interface; a change to the stream list leaves the preset state
        /// untouched.
        /// </summary>
        public void StreamListChanged()
        {
        }

        #endregion
    }
}
