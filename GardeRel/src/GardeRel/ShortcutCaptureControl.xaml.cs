/*
 * A WPF control that shows one stored keyboard shortcut and lets the user record a new one through
 * the launchpad COM object, which it registers with as an IObserver. The Shortcut dependency
 * property chooses which stored value is read and written: launchpad on/off, config switch, a
 * pad's sound, or the sound tracker state. For the sound case, AudioPad names the pad. Both
 * properties are copied into private fields that GetShorcutValue and SetShorcutValue use. A click
 * starts capture, and OnShortcutCaptureComplete moves the result onto the UI dispatcher, checks it
 * against the other stored shortcuts, and either saves it or holds it for confirmation. Shortcuts
 * travel as a uint packing four virtual-key bytes, which UIntToKeyboardShortcut turns into text.
 */
using Cursor2DControlLib;
using AudioLaunchpadCOMDllLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GardeRel
{
    public partial class ShortcutCaptureControl : UserControl, IObserver, INotifyPropertyChanged
    {
        /// <summary>
        /// OnShortcutPropertyChanged mirrors changes into _shortcutType. That field, not the
        /// property, is what selects the stored value in GetShorcutValue and SetShorcutValue.
        /// </summary>
        public static readonly DependencyProperty ShortcutProperty =
            DependencyProperty.Register("Shortcut", typeof(ShortcutType), typeof(ShortcutCaptureControl), new PropertyMetadata(OnShortcutPropertyChanged));

        /// <summary>
        /// Only non-null values reach _audiopad, so setting this to null leaves the previous pad in
        /// use by the sound getters and setters.
        /// </summary>
        public static readonly DependencyProperty AudioPadProperty =
            DependencyProperty.Register("AudioPad", typeof(Data.AudioPad), typeof(ShortcutCaptureControl), new PropertyMetadata(OnAudioPadPropertyChanged));

        private ShortcutType _shortcutType;
        private Data.AudioPad _audiopad;

        private Cursor2DControl _Cursor2dcontroller;
        private AudioLaunchpadCOM _audioLaunchpadCom;
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds "_" while a capture runs, which makes the KeyboardShortcut getter show that
        /// placeholder instead of reading the stored value. Any other content, null included, only
        /// means the stored value is read.
        /// </summary>
        private string _keyboardshortcut;
        private bool _isShortcutCapturing;

        /// <summary>
        /// Set by CheckOrReplaceShortcut when a captured key already belongs to another action.
        /// _shorcutToSetIfConfirm keeps that key and _shortcuTypeAlreadyAssigned names its current
        /// owner.
        /// </summary>
        private bool _isNeedingConfirmation;
        private uint _shorcutToSetIfConfirm;
        private ShortcutType _shortcuTypeAlreadyAssigned;

        /// <summary>
        /// Writes the display name of the key whose scan code sits in bits 16–23 of lParam, and
        /// returns the length written, or 0 when there is no name.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetKeyNameTextW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetKeyNameTextW(uint lParam, System.Text.StringBuilder lpString, int nSize);

        /// <summary>
        /// With map type 0 (virtual key to scan code) this returns the scan code for a virtual key,
        /// or 0 when there is none.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MapVirtualKeyW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint MapVirtualKeyW(uint uCode, uint uMapType);
       
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private static void OnShortcutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shortcutCapture = (ShortcutCaptureControl)d;
            shortcutCapture._shortcutType = shortcutCapture.Shortcut;
        }
    
        private static void OnAudioPadPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shortcutCapture = (ShortcutCaptureControl)d;
            if (shortcutCapture.AudioPad != null)
            {
                shortcutCapture._audiopad = shortcutCapture.AudioPad;

                // The displayed text depends on the pad in the sound case, so bindings are told to
                // read it again.
                shortcutCapture.NotifyPropertyChanged("KeyboardShortcut");
            }
        }
 
        public ShortcutType Shortcut
        {
            get { return (ShortcutType)GetValue(ShortcutProperty); }
            set { SetValue(ShortcutProperty, value); }
        }

        public Data.AudioPad AudioPad
        {
            get { return (Data.AudioPad)GetValue(AudioPadProperty); }
            set { SetValue(AudioPadProperty, value); }
        }

        public string KeyboardShortcut
        {
            // The text is rebuilt from the stored value on every read rather than cached;
            // _keyboardshortcut only decides between that and the placeholder.
            get
            {
                if(_keyboardshortcut != "_")
                {
                    uint key = GetShorcutValue();
                    return UIntToKeyboardShortcut(key);
                }

                return "_";
            }

            // The assigned value is discarded. Writing this property only tells bindings to call
            // the getter again, which is how the methods below refresh the text.
            set { NotifyPropertyChanged("KeyboardShortcut"); }
        }

        public bool IsShortcutCapturing
        {
            get
            {
                return _isShortcutCapturing;
            }

            set
            {
                _isShortcutCapturing = value;
                NotifyPropertyChanged("IsShortcutCapturing");
            }
        }

        public bool IsNeedingConfirmation
        {
            get
            {
                return _isNeedingConfirmation;
            }

            set
            {
                _isNeedingConfirmation = value;
                NotifyPropertyChanged("IsNeedingConfirmation");
            }
        }
        
        public uint ShorcutToSetIfConfirm
        {
            get
            {
                return _shorcutToSetIfConfirm;
            }

            set
            {
                _shorcutToSetIfConfirm = value;
                NotifyPropertyChanged("ShorcutToSetIfConfirm");
            }
        }

        public ShortcutType ShortcutTypeAlreadyAssigned
        {
            get
            {
                return _shortcuTypeAlreadyAssigned;
            }

            set
            {
                _shortcuTypeAlreadyAssigned = value;
                NotifyPropertyChanged("ShortcutTypeAlreadyAssigned");
            }
        }

        public ShortcutCaptureControl()
        {
            InitializeComponent();

            // Each control creates its own pair of COM instances, which every getter and setter
            // below goes through.
            _audioLaunchpadCom = new AudioLaunchpadCOMClass();
            _Cursor2dcontroller = new Cursor2DControlClass();
        }

        private void ShortcutControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Registration takes a ref to an IObserver variable, hence the local. Bindings may set
            // the properties before load, so the fields are copied again and the text is
            // refreshed.
            IObserver observer = this;
            _audioLaunchpadCom.RegisterObserver(ref observer);

            _shortcutType = Shortcut;
            _audiopad = AudioPad;
            NotifyPropertyChanged("KeyboardShortcut");
        }

        private void ShortcutControl_Unloaded(object sender, RoutedEventArgs e)
        {
            IObserver observer = this;
            // Cancelling after unregistering ends a capture this control still has running, so the
            // COM object is not left capturing after the control is gone.
            _audioLaunchpadCom.UnregisterObserver(ref observer);
            CancelShortcutCapture();
        }

        private void ShortcutTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks do nothing for NONE and SwitchConfigLaunchpad; the public
            // StartShortcutCapture can still be called directly.
            if (_shortcutType != ShortcutType.NONE && _shortcutType != ShortcutType.SwitchConfigLaunchpad)
            {
                StartShortcutCapture();
            }
        }

        private void CancelShortcutButton_Click(object sender, RoutedEventArgs e)
        {
            CancelShortcutCapture();
        }

        public void StartShortcutCapture()
        {
            try
            {
                // A second start while capturing is ignored.
                if (!IsShortcutCapturing)
                {
                    // The COM call comes first, so if it throws, the catch leaves the flag false
                    // and the placeholder is never set.
                    _audioLaunchpadCom.StartShortcutCapture();
                    IsShortcutCapturing = true; 
                    // "_" must be in place before the refresh so that the getter returns the
                    // placeholder.
                    _keyboardshortcut = "_";
                    KeyboardShortcut = "_"; 
                }
            }
            catch(Exception) 
            {
                IsShortcutCapturing = false;
            }
        }

        public void CancelShortcutCapture()
        {
            // Exceptions are swallowed: if the COM cancel throws, both flags keep their current
            // values.
            try
            {
                if (IsShortcutCapturing)
                {
                    _audioLaunchpadCom.CancelShortcutCapture();

                    // Capture never changed the stored key, so it is read back. Storing a non-"_"
                    // string lets the getter read from COM again.
                    uint key = GetShorcutValue();
                    _keyboardshortcut = UIntToKeyboardShortcut(key);
                    KeyboardShortcut = UIntToKeyboardShortcut(key);

                    IsShortcutCapturing = false;
                    IsNeedingConfirmation = false;
                }
            }
            catch(Exception) {}
        }

        /// <summary>
        /// Returns 0 for NONE, for the pad-numbered PlaySoundLaunchpad1–6 values (which fall into
        /// default), and for PlaySoundLaunchpad without a pad.
        /// </summary>
        private uint GetShorcutValue()
        {
            uint key = 0;
            switch (_shortcutType)
            {
                case ShortcutType.ONOFFLaunchpad:
                    _audioLaunchpadCom.GetONOFFShortcut(out key);
                    break;
                case ShortcutType.SwitchConfigLaunchpad:
                    _audioLaunchpadCom.GetSwitchConfigShortcut(out key);
                    break;
                case ShortcutType.PlaySoundLaunchpad:
                    if (_audiopad != null)
                    {
                        // A pad's key is addressed by its config's ID together with its own ID.
                        _audioLaunchpadCom.GetMediaShortcut(_audiopad.Config.ID, _audiopad.ID, out key);
                    }
                    break;
                case ShortcutType.ONOFFSoundTracker:
                    _Cursor2dcontroller.GetStateShortcut(out key);
                    break;
                default:
                    break;
            }
            return key;
        }

        private void SetShorcutValue(uint uShortcut)
        {
            // Mirrors GetShorcutValue case by case, and writes nothing for NONE, for other values,
            // or when no pad is set.
            switch (_shortcutType)
            {
                case ShortcutType.ONOFFLaunchpad:
                    _audioLaunchpadCom.SetONOFFShortcut(uShortcut);
                    break;
                case ShortcutType.SwitchConfigLaunchpad:
                    _audioLaunchpadCom.SetSwitchConfigShortcut(uShortcut);
                    break;
                case ShortcutType.PlaySoundLaunchpad:
                    if (_audiopad != null)
                    {
                        _audioLaunchpadCom.SetMediaShortcut(_audiopad.Config.ID, _audiopad.ID, uShortcut);
                    }
                    break;
                case ShortcutType.ONOFFSoundTracker:
                    _Cursor2dcontroller.SetStateShortcut(uShortcut);
                    break;
                default:
                    break;
            }
        }

        public void SetShortcut(uint uShortcut)
        {
            // Stores the key, refreshes the text, and ends both capture and confirmation. It works
            // whether or not a capture is running.
            SetShorcutValue(uShortcut);

            _keyboardshortcut = UIntToKeyboardShortcut(uShortcut);
            KeyboardShortcut = UIntToKeyboardShortcut(uShortcut);

            IsShortcutCapturing = false;
            IsNeedingConfirmation = false; 
        }

        /// <summary>
        /// With ischecking true, this only flags a clash: it sets IsNeedingConfirmation,
        /// ShorcutToSetIfConfirm and ShortcutTypeAlreadyAssigned, and stores nothing. With false,
        /// every other action holding uShortcut is reset to 0, so the key can then be given to this
        /// control. Pad shortcuts in the active config are checked first for every type, then the
        /// global shortcuts that differ from this control's own type.
        /// </summary>
        public void CheckOrReplaceShortcut(uint uShortcut, bool ischecking)
        {
            Dictionary<uint, Data.AudioPad> soundShortcuts = new Dictionary<uint, Data.AudioPad>();
            uint uConfigID;
            // Pads are listed from the config that is active now, not from _audiopad's config.
            _audioLaunchpadCom.GetConfig(out uConfigID);
            Data.LaunchpadConfig config = new Data.LaunchpadConfig(uConfigID, _audioLaunchpadCom);

            foreach (Data.AudioPad pad in config.PadList)
            {
                uint key = 0;
                _audioLaunchpadCom.GetMediaShortcut(config.ID, pad.ID, out key);
                // 0 means unassigned and is skipped. This control's own pad is left out by
                // comparing pad IDs only. If two pads share a key, the one later in PadList wins
                // the map entry.
                if (key != 0)
                {
                    if (_audiopad != null)
                    {
                        if (_audiopad.ID != pad.ID)
                        {
                            soundShortcuts[key] = pad;
                        }
                    }
                    else
                    {
                        soundShortcuts[key] = pad;
                    }
                }
            }

            if (soundShortcuts.ContainsKey(uShortcut))
            {
                if (ischecking)
                {
                    IsNeedingConfirmation = true;
                    ShorcutToSetIfConfirm = uShortcut;

                    // Pad IDs 0–5 map to PlaySoundLaunchpad1–6, so a clash with pad ID 2 gives
                    // PlaySoundLaunchpad3. A higher ID still demands confirmation but leaves
                    // ShortcutTypeAlreadyAssigned unchanged.
                    switch(soundShortcuts[uShortcut].ID)
                    {
                        case 0:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad1;
                            break;
                        case 1:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad2;
                            break;
                        case 2:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad3;
                            break;
                        case 3:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad4;
                            break;
                        case 4:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad5;
                            break;
                        case 5:
                            ShortcutTypeAlreadyAssigned = ShortcutType.PlaySoundLaunchpad6;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Only the one pad held in the map is cleared.
                    _audioLaunchpadCom.SetMediaShortcut(config.ID, soundShortcuts[uShortcut].ID, 0);
                }
            }
            
            // The three global shortcuts are read once, after any pad clearing above, and compared
            // below.
            uint uSwitchShortcut;
            _audioLaunchpadCom.GetSwitchConfigShortcut(out uSwitchShortcut);

            uint uOnOffShortcut;
            _audioLaunchpadCom.GetONOFFShortcut(out uOnOffShortcut);

            uint uSoundTrackerShortcut;
            _Cursor2dcontroller.GetStateShortcut(out uSoundTrackerShortcut);
            
            // When several owners match while checking, each later assignment overwrites
            // ShortcutTypeAlreadyAssigned, including one set by the pad check, so only the last
            // match is named. When replacing, every match is cleared.
            switch (_shortcutType)
            {
                case ShortcutType.ONOFFLaunchpad:
                    if (uSwitchShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.SwitchConfigLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetSwitchConfigShortcut(0);
                        }
                    }
                    if (uSoundTrackerShortcut == uShortcut)
                    {
                        if(ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFSoundTracker;
                        }
                        else
                        {
                            _Cursor2dcontroller.SetStateShortcut(0);
                        }
                    }
                    break;
                case ShortcutType.SwitchConfigLaunchpad:
                    if (uOnOffShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetONOFFShortcut(0);
                        }
                    }
                    if (uSoundTrackerShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFSoundTracker;
                        }
                        else
                        {
                            _Cursor2dcontroller.SetStateShortcut(0);
                        }
                    }
                    break;
                // A pad's sound is compared against all three global shortcuts, since none of them
                // is its own slot.
                case ShortcutType.PlaySoundLaunchpad:
                    if (uOnOffShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetONOFFShortcut(0);
                        }
                    }
                    if (uSwitchShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.SwitchConfigLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetSwitchConfigShortcut(0);
                        }
                    }
                    if (uSoundTrackerShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFSoundTracker;
                        }
                        else
                        {
                            _Cursor2dcontroller.SetStateShortcut(0);
                        }
                    }
                    break;
                // The sound tracker is compared only with the two launchpad shortcuts.
                case ShortcutType.ONOFFSoundTracker:
                    if (uOnOffShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.ONOFFLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetONOFFShortcut(0);
                        }
                    }
                    if (uSwitchShortcut == uShortcut)
                    {
                        if (ischecking)
                        {
                            IsNeedingConfirmation = true;
                            ShorcutToSetIfConfirm = uShortcut;
                            ShortcutTypeAlreadyAssigned = ShortcutType.SwitchConfigLaunchpad;
                        }
                        else
                        {
                            _audioLaunchpadCom.SetSwitchConfigShortcut(0);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Bytes from high to low are rWindow, rAlt, rCtrl, rShift. For example, key 0x0000A241
        /// gives rCtrl 162 and rShift 65, and becomes the name of virtual key 65 followed by '+'
        /// and the name looked up for 162. A byte whose lookup yields no name adds nothing; if the
        /// lowest byte yields none, the text starts with '+'.
        /// </summary>
        public static string UIntToKeyboardShortcut(uint key)
        {
            byte rWindow = (byte)(key >> 24);
            byte rAlt = (byte)(key >> 16);
            byte rCtrl = (byte)(key >> 8);
            byte rShift = (byte)key;

            string shortcut = "";

            System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
            // The lowest byte is named first and without a separator. Its scan code is shifted
            // into bits 16–23, where GetKeyNameTextW reads it.
            uint lparm = MapVirtualKeyW(rShift, /*MAPVK_VK_TO_VSC*/ 0) << 16;
            if (GetKeyNameTextW(lparm, sb, 512) != 0)
            {
                shortcut += sb.ToString();
            }
            // For the lowest byte only, codes 160–165 replace the looked-up name with a fixed
            // left/right label. The same codes in the other bytes keep whatever name the lookup
            // gives.
            if (rShift == 160)
            {
                shortcut = "LShift";
            }
            else if (rShift == 161)
            {
                shortcut = "RShift";
            }
            else if (rShift == 162)
            {
                shortcut = "LCtrl";
            }
            else if (rShift == 163)
            {
                shortcut = "RCtrl";
            }
            else if (rShift == 164)
            {
                shortcut = "LAlt";
            }
            else if (rShift == 165)
            {
                shortcut = "RAlt";
            }

            // The remaining bytes are appended in the order rCtrl, rAlt, rWindow, reusing the same
            // buffer, which each successful call overwrites.
            lparm = MapVirtualKeyW(rCtrl, /*MAPVK_VK_TO_VSC*/ 0) << 16;
            if (GetKeyNameTextW(lparm, sb, 512) != 0)
            {
                shortcut += '+' + sb.ToString();
            }

            lparm = MapVirtualKeyW(rAlt, /*MAPVK_VK_TO_VSC*/ 0) << 16;
            if (GetKeyNameTextW(lparm, sb, 512) != 0)
            {
                shortcut += '+' + sb.ToString();
            }

            lparm = MapVirtualKeyW(rWindow, /*MAPVK_VK_TO_VSC*/ 0) << 16;
            if (GetKeyNameTextW(lparm, sb, 512) != 0)
            {
                shortcut += '+' + sb.ToString();
            }
            
            return shortcut;
        }

        /// <summary>
        /// Config switches need no action from this control.
        /// </summary>
        public void OnConfigSwitched(uint uConfigIndex)
        {
        }

        /// <summary>
        /// A control with a capture in progress shows the stored key again and clears the flag.
        /// </summary>
        public void OnShortcutCaptureCancelled()
        {
            // Posted to the UI dispatcher at DataBind priority. Only a control with a capture
            // running restores its stored text and clears the flag.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new Action(() =>
                {
                    if (IsShortcutCapturing)
                    {
                        uint key = GetShorcutValue();
                        _keyboardshortcut = UIntToKeyboardShortcut(key);
                        KeyboardShortcut = UIntToKeyboardShortcut(key);

                        IsShortcutCapturing = false;
                    }
                })
            );
        }

        public void OnShortcutCaptureComplete(uint uShortcut)
        {
            // Raised at once on the calling thread, before the dispatched work runs.
            NotifyPropertyChanged("KeyboardShortcut");

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind,
                new Action(() =>
                {
                    if (IsShortcutCapturing)
                    {
                        // If nothing clashes, the key is saved right away. Otherwise the capture
                        // flag stays set and the key waits in ShorcutToSetIfConfirm until the
                        // confirmation is resolved.
                        CheckOrReplaceShortcut(uShortcut, true);
                        if (!IsNeedingConfirmation)
                        {
                            SetShortcut(uShortcut);
                        }
                    }
                    else
                    {
                        // A control that was not capturing only refreshes its text, so that it
                        // shows a stored key another control may have just cleared or changed.
                        NotifyPropertyChanged("KeyboardShortcut");
                    }
                })
            );
        }

        /// <summary>
        /// The sound result has no effect on this control.
        /// </summary>
        public void OnSoundComplete(uint uPadIndex)
        {
        }

        public void OnSoundFailed(uint uPadIndex)
        {
        }

        /// <summary>
        /// State changes have no effect on this control.
        /// </summary>
        public void OnStateChanged(bool bCurrentState)
        {
        }
    }
}
