/*
 * Offers three smart-loudness presets (Loud, Normal and Quiet) in a combo box, where each preset
 * is one row of nine float values, one per setting id. On load, the control reads the current
 * settings, finds the preset whose row matches all of them and selects it, falling back to Normal.
 * Choosing an item writes that preset's row, setting only the values that differ. Notify re-reads
 * the settings and reselects the matching preset, or clears the selection when none matches.
 */
using System;
using System.Collections.ObjectModel;


using System.Windows;
using System.Windows.Controls;

using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;

namespace GardeRel
{
    [TemplatePart(Name = "_SmartLoudnessComboBox", Type = typeof(ComboBox))] 
    
    public partial class SmartLoudnessComboBox: SettingsUserControl
    {
        /// <summary>
        /// Values serve both as combo item indices and as row numbers in _NSValues; COUNT is the
        /// bound that signals no preset was found.
        /// </summary>
        private enum MODE
        {
            LOUD = 0,
            NORMAL = 1,
            QUIET = 2,
            COUNT = 3
        };

        private String[] _modeNames = { "Loud", "Normal", "Quiet"};
        private ObservableCollection<String> _modes;
        ENahimicSetting[] _NSIds = { 
                                        ENahimicSetting.AudioSmartLoudness_OnOff, 
                                        ENahimicSetting.AudioSmartLoudness_Step_1_LUFS,
                                        ENahimicSetting.AudioSmartLoudness_Step_1_Gain_dB,
                                        ENahimicSetting.AudioSmartLoudness_Step_1_AttackTime_s,
                                        ENahimicSetting.AudioSmartLoudness_Step_1_ReleaseTime_s,
                                        ENahimicSetting.AudioSmartLoudness_Step_2_LUFS,
                                        ENahimicSetting.AudioSmartLoudness_Step_2_Gain_dB,
                                        ENahimicSetting.AudioSmartLoudness_Step_2_AttackTime_s,
                                        ENahimicSetting.AudioSmartLoudness_Step_2_ReleaseTime_s,
                                    };

        /// <summary>
        /// Row-major table: the value for mode m and id position i sits at m * _NSIds.Length + i,
        /// so its length must be COUNT times the id count (3 × 9 = 27). Only the gain entries
        /// differ between rows.
        /// </summary>
        float[] _NSValues = 
        {
            200f, -36f, -9f, 0.0f, 0.15f, -36f, -9f, 0.0f, 0.05f,//loud
            200f, -36f, -18f, 0.0f, 0.15f, -36f, -18f, 0.0f, 0.05f,//normal
            200f, -36f, -27f, 0.0f, 0.15f, -36f, -27f, 0.0f, 0.05f//quiet
        };

        public SmartLoudnessComboBox()
        {
            this.InitializeComponent();
        }

        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Items are added in enum order so that a combo index equals a MODE value.
            _modes = new ObservableCollection<string>();
            _modes.Add(_modeNames[(int)MODE.LOUD]);
            _modes.Add(_modeNames[(int)MODE.NORMAL]);
            _modes.Add(_modeNames[(int)MODE.QUIET]);
            _SmartLoudnessComboBox.ItemsSource = _modes;

            int currentMode = GetCurrentMode();

            //Fix for the bad out of the box state.            
            if (currentMode != -1)
                _SmartLoudnessComboBox.SelectedIndex = currentMode;
            else
                _SmartLoudnessComboBox.SelectedIndex = (int)MODE.NORMAL;
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template holds a ComboBox of this name it replaces the field; otherwise the
            // existing field is kept.
            System.Windows.Controls.ComboBox _smartLoudnessComboBox = GetTemplateChild("_SmartLoudnessComboBox") as System.Windows.Controls.ComboBox;
            if (_smartLoudnessComboBox != null)
            {
                _SmartLoudnessComboBox = _smartLoudnessComboBox;
            }
        }
 
        //return mode if matches a mode in the array of settings. Otherwise return -1.
        private int GetCurrentMode()
        {
            // Walks the modes in order, comparing every id against that mode's row; a mismatch
            // restarts the id scan at the next mode, so the first fully matching preset wins. For
            // example, settings equal to row 1 fail row 0 at its gain (i = 2), then match all nine
            // entries of row 1, returning 1. The comparison is exact float equality.
            int mode = 0;
            int i = 0;

            while(i < _NSIds.Length && mode < (int)MODE.COUNT)
            {
                NSetting = _NSIds[i];

                float val;
                SettingsHandler.NSSetting.GetFloatSetting(out val);

                // For mode 1 and i = 2 this is 1 * 9 + 2 = 11, the Normal gain of -18.
                int valueIdx = mode * _NSIds.Length + i; 

                if(val != _NSValues[valueIdx])
                {
                    i = 0; //reset loop if the value of a setting is not the value corresponding to that setting and mode.
                    mode++;
                }
                else
                {
                    i++;
                }
            }  

            if (mode >= (int)MODE.COUNT)
                return -1;
            else
                return mode;

        }

        private void SmartLoudnessComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            // An index of -1, as set by UpdateComboBox when no preset matches, writes nothing.
            if (combo.SelectedIndex < 0)
                return;

            for (int i = 0; i < _NSIds.Length; ++i)
            {
                NSetting = _NSIds[i];

                float val;
                SettingsHandler.NSSetting.GetFloatSetting(out val);

                int valueIdx = combo.SelectedIndex * _NSIds.Length + i;

                // Only differing values are written, so reselecting the active preset causes no
                // writes.
                if (val != _NSValues[valueIdx])
                {
                    SettingsHandler.NSSetting.SetFloatSetting(_NSValues[valueIdx]);
                }
            }
        }

        public override void Notify(ENahimicSetting eSetting)
        {
            UpdateComboBox();
        }

        private void UpdateComboBox()
        {
            int selectedIdx = _SmartLoudnessComboBox.SelectedIndex;
            int currentMode = GetCurrentMode();

            // Should the selection handler run on this change, the new index is the matching
            // preset, so it finds every value equal and writes nothing.
            if(selectedIdx != currentMode)
            {
               _SmartLoudnessComboBox.SelectedIndex = currentMode;
            }
        }
    }
}
