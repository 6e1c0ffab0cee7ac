/*
 * Keeps three launchpad configurations of six pads each, all sharing one AudioLaunchpadCOM
 * controller that holds the real settings, and acts as that controller's observer. Initialize
 * registers the observer and Uninitialize removes it. Each callback logs to the console and then
 * posts its work to the WPF dispatcher at DataBind priority, so pad flags and tab controls change
 * on the UI thread. The selected configuration is not cached: it is read from and written to the
 * controller on each access. Reset reloads defaults from an XML profile and then makes every pad
 * re-announce its bound properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using AudioLaunchpadCOMDllLib;

namespace GardeRel.Data
{
    public class LaunchpadConfigManager: IObserver
    {        
        /// <summary>
        /// Number of configurations built in the constructor; OnConfigSwitched maps only IDs 0, 1
        /// and 2 to the tab's radio buttons.
        /// </summary>
        private const uint uConfigCount = 3;

        private HDAudioControlTab _tabhdaudio;
        /// <summary>
        /// Created in the constructor and handed to every configuration and pad, so all of them
        /// read and write the same controller state.
        /// </summary>
        private AudioLaunchpadCOM _controller;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LaunchpadConfigManager(HDAudioControlTab hdaudiorecordertab)
        {
            _controller = new AudioLaunchpadCOM();
            _tabhdaudio = hdaudiorecordertab;

            ConfigList = new List<LaunchpadConfig>();
            for (uint i = 0; i < uConfigCount; ++i)
            {
                // The list position equals the config ID (0, 1, 2), which SelectedConfig and
                // OnConfigSwitched rely on when they index ConfigList with a controller index.
                ConfigList.Add(new LaunchpadConfig(i, _controller));
            }
            if (ConfigList.Count == 0)
            {
                foreach (LaunchpadConfig config in ConfigList)
                {
                    foreach (AudioPad pad in config.PadList)
                    {
                        if (pad.IsPlaying)
                        {
                            pad.IsPlaying = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Must run before callbacks can reach this manager; the controller takes the observer by
        /// reference, so it is passed through a local variable.
        /// </summary>
        public void Initialize()
        {
            IObserver observer = this;
            this._controller.RegisterObserver(ref observer);
        }

        /// <summary>
        /// Unregisters the same instance that Initialize registered, again through a local variable
        /// because the parameter is by reference.
        /// </summary>
        public void Uninitialize()
        {
            IObserver observer = this;
            this._controller.UnregisterObserver(ref observer);
        }

        /// <summary>
        /// Gets or sets ConfigList.
        /// </summary>
        public List<LaunchpadConfig> ConfigList { get; set; }

        /// <summary>
        /// Gets or sets SelectedConfig.
        /// </summary>
        public LaunchpadConfig SelectedConfig
        {
            get
            {
                // Zero is only the value passed in; the controller writes the real index into it.
                uint selectedConfigIndex = 0;
                this._controller.GetConfig(ref selectedConfigIndex);
                // The controller's index must be 0 to 2, otherwise the list indexer throws.
                return ConfigList[(int)selectedConfigIndex];
            }
            set
            {
                // Only the ID is sent; the getter reads the selection back from the controller
                // rather than from a field.
                this._controller.SetConfig(value.ID);
            }
        }

        #region IObserver Members

        /// <summary>
        /// whenever a Pad completes playing a file, this is called
        /// </summary>
        /// <param name="padIndex">the id of pad that finished</param>
        public void OnSoundComplete(uint padIndex)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnSoundComplete " + padIndex);
            // Pad indices are shared across configurations, so the pad at this index is marked
            // stopped in all three; the index must be below six, the pad count of each
            // configuration.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                AudioPad pad;
                foreach (LaunchpadConfig config in this.ConfigList)
                {
                    pad = config.PadList[(int)padIndex];
                    pad.IsPlaying = false;
                }
            })); 
        }

        /// <summary>
        /// whenever a Pad fails playing a file, this is called
        /// </summary>
        /// <param name="padIndex">the id of pad that failed</param>
        public void OnSoundFailed(uint padIndex)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnSoundFailed " + padIndex);
            // Handled like a completed sound: a failure also just clears the playing flag for that
            // pad index in every configuration.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                AudioPad pad;
                foreach (LaunchpadConfig config in this.ConfigList)
                {
                    pad = config.PadList[(int)padIndex];
                    pad.IsPlaying = false;
                }
            })); 
        }

        /// <summary>
        /// Called when the user has successfully input a keyboard shortcut
        /// </summary>
        /// <param name="uShortcut">keyboard shortcut msg</param>
        public void OnShortcutCaptureComplete(uint uShortcut)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnShortcutCaptureComplete " + uShortcut);

            // Finds the pad waiting for a shortcut in the selected configuration, stores the
            // captured shortcut on it, and makes that shortcut unique within the configuration.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                AudioPad selectedPad = null;
                Dictionary<uint, AudioPad> shortcutMap = new Dictionary<uint, AudioPad>();

                LaunchpadConfig current = this.SelectedConfig;
                foreach (AudioPad pad in current.PadList)
                {
                    if (pad.IsShortcutCapturing)
                    {
                        selectedPad = pad;

                        // The KeyboardShortcut setter only raises a change notification; the value
                        // that is kept is the one sent to the controller on the next line.
                        selectedPad.KeyboardShortcut = AudioPad.UIntToKeyboardShortcut(uShortcut);
                        this._controller.SetMediaShortcut(current.ID, selectedPad.ID, uShortcut);
                        selectedPad.IsShortcutCapturing = false;
                    }
                    else
                    {
                        uint oldShortcut = 0;
                        // Collects the shortcuts already assigned to the other pads; zero means
                        // none and stays out of the map. If two other pads share a value, the
                        // later pad wins.
                        this._controller.GetMediaShortcut(current.ID, pad.ID, out oldShortcut);
                        if (oldShortcut != 0)
                        {
                            shortcutMap[oldShortcut] = pad;
                        }
                    }
                }

                // search shortcut unique
                if (selectedPad != null && shortcutMap.ContainsKey(uShortcut))
                {
                    // Runs only when a pad was capturing and another pad already held the same
                    // shortcut; that pad's shortcut is set to zero in the controller. For example,
                    // if pad #2 was just given the shortcut pad #5 held, pad #5 is cleared.
                    this._controller.SetMediaShortcut(this.SelectedConfig.ID, shortcutMap[uShortcut].ID, 0);
                    // Assigning the empty string only fires the notification, so the cleared pad's
                    // text is re-read from the controller.
                    shortcutMap[uShortcut].KeyboardShortcut = "";
                }
            }));
        }

        /// <summary>
        /// Called when the user has pressed Escape
        /// </summary>
        public void OnShortcutCaptureCancelled()
        {
            System.Console.WriteLine("LaunchpadConfigManager OnShortcutCaptureCancelled");
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                LaunchpadConfig current = this.SelectedConfig;
                // Only the first capturing pad found is cleared, after which the loop stops; the
                // controller is not called here.
                foreach (AudioPad pad in current.PadList)
                {
                    if (pad.IsShortcutCapturing)
                    {
                        pad.IsShortcutCapturing = false;
                        break;
                    }
                }
            }));
        }

        /// <summary>
        /// Notify currentstate changes
        /// </summary>
        /// <param name="currentstate">current Launchpad is enabled or disabled(True : enabled; False : Disabled)</param>
        public void OnStateChanged(bool currentstate)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnStateChanged");
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                // Mirrors the controller's enabled state on the tab's checkbox.
                this._tabhdaudio.LaunchpadStateCheckBox.IsChecked = currentstate;
            }));
        }

        /// <summary>
        /// Notify the config index is changed from UIM.
        /// </summary>
        /// <param name="uConfigIndex">the latest config index</param>
        public void OnConfigSwitched(uint uConfigIndex)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnConfigSwitched");
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                // The index comes from the controller and must be 0 to 2; the matching radio
                // button is then checked, and any other ID leaves the buttons unchanged.
                this._tabhdaudio.CurrentConfig = this.ConfigList[(int)uConfigIndex];
                switch (this._tabhdaudio.CurrentConfig.ID)
                {
                    case 0:
                        this._tabhdaudio.Config1.IsChecked = true;
                        break;
                    case 1:
                        this._tabhdaudio.Config2.IsChecked = true;
                        break;
                    case 2:
                        this._tabhdaudio.Config3.IsChecked = true;
                        break;
                    default:
                        break;
                }
            }));
        }
        #endregion

        public void Reset()
        {
            // The profile path is built relative to the executable: its folder, one level up, then
            // UserInterface/Resources/DataSystemProfiles/AudioLaunchpad.xml.
            string configXmlFile = Path.Combine(new string[]{
                Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath),
                @"..",
                "UserInterface",
                "Resources",
                "DataSystemProfiles",
                "AudioLaunchpad.xml"});
                
            this._controller.Reset(configXmlFile);
            // The controller now holds the defaults, so each pad raises change notifications for
            // its bound properties to make the UI re-read them.
            foreach (LaunchpadConfig config in this.ConfigList)
            {
                foreach (AudioPad pad in config.PadList)
                {
                    pad.Reset();
                }
            }
        }
    }
}
