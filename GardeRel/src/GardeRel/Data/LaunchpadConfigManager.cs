/*
 * Holds three launchpad configurations of six audio pads each, all sharing one COM controller, and
 * relays the controller's observer callbacks to the HD audio tab. Initialize registers the manager
 * as the controller's observer and Uninitialize removes it, so the callbacks are expected only
 * between those two calls. Every callback posts its UI work to the WPF dispatcher at DataBind
 * priority. The shortcut and reset paths first wait on a BackgroundWorker thread. The selected
 * configuration is not stored here; it is read from the controller on each access.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using AudioLaunchpadCOMDllLib;

namespace GardeRel.Data
{
    public class LaunchpadConfig
    {
        /// <summary>
        /// Builds pads numbered 0 to 5 in order, so each pad's number equals its index in PadList.
        /// </summary>
        public LaunchpadConfig(uint id, AudioLaunchpadCOM controller)
        {
            ID = id;
            PadList = new List<AudioPad>();
            for (uint uj = 0; uj < AudioPadCount; uj++)
                PadList.Add(new AudioPad(uj, this, controller));
        }

        public uint ID { get; private set; }

        public List<AudioPad> PadList { get; set; }

        public override string ToString()
        {
            return "Config " + ID;
        }

        /// <summary>
        /// Indexes the list directly, so an id outside the list's range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public AudioPad GetPad(int id)
        {
            return PadList[id];
        }
        const uint AudioPadCount = 6;

        /// <summary>
        /// A config's position in LaunchpadConfigManager.ConfigList, which equals its ID.
        /// </summary>
        public enum LaunchpadConfigID
        {
            Config1,
            Config2,
            Config3
        }
    }

    public class LaunchpadConfigManager : AudioLaunchpadCOMDllLib.IObserver
    {
        const uint uConfigCount = 3;
        private HDAudioControlTab _tabhdaudio;
        private AudioLaunchpadCOM _controller;

        /// <summary>
        /// Creates the controller first so all three configs and their eighteen pads receive the
        /// same instance. Configs get IDs 0, 1 and 2, matching their positions in ConfigList.
        /// </summary>
        public LaunchpadConfigManager(HDAudioControlTab hdaudiorecordertab)
        {
           
            _controller = new AudioLaunchpadCOMClass();
            _tabhdaudio = hdaudiorecordertab;
            ConfigList = new List<LaunchpadConfig>();
            for (uint uj = 0; uj < uConfigCount; uj++)
                ConfigList.Add(new LaunchpadConfig(uj, _controller));
        }

        public void Initialize()
        {
            AudioLaunchpadCOMDllLib.IObserver observer = this;
            _controller.RegisterObserver(ref observer);
        }

        public void Uninitialize()
        {
            AudioLaunchpadCOMDllLib.IObserver observer = this;
            _controller.UnregisterObserver(ref observer);
        }

        public List<LaunchpadConfig> ConfigList { get; set; }

        /// <summary>
        /// The getter asks the controller for its current index each time; for example, a reported
        /// 2 returns ConfigList[2]. The setter sends only value.ID, so it depends on each ID
        /// matching the config's list position.
        /// </summary>
        public LaunchpadConfig SelectedConfig
        {
            get
            {
                uint uconfig = 0;
                _controller.GetConfig(out uconfig);
                return ConfigList[(int)uconfig];
            }
            set
            {
                _controller.SetConfig(value.ID);
            }
        }

        #region Sound
        public void OnSoundComplete(uint padIndex)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnSoundComplete " + padIndex);
            // The pad is resolved when the posted action runs, against whichever config the
            // controller reports as selected at that moment.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
            {
                AudioPad sPad = SelectedConfig.PadList[(int)padIndex];
                sPad.IsPlaying = false;
            }));

        }

        public void OnSoundFailed(uint padIndex)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnSoundFailed " + padIndex);
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
            {
                AudioPad sPad = SelectedConfig.PadList[(int)padIndex];
                sPad.IsPlaying = false;
            }));
        }
        #endregion

        #region Shortcuts
        public void OnShortcutCaptureComplete(uint uShortcut)
        {
            // Pauses 100 ms on a worker thread, then on the UI thread tells both shortcut controls
            // that KeyboardShortcut changed, so their bindings read it again.
            BackgroundWorker bgworker = new BackgroundWorker();
            bgworker.DoWork += (s, o) =>
            {
                Thread.Sleep(100);

                System.Console.WriteLine("LaunchpadConfigManager OnStateChanged");
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
                {
                    _tabhdaudio.SwitchConfigShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                    _tabhdaudio.ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                }));
            
            };
            bgworker.RunWorkerAsync();
        }

        public void OnShortcutCaptureCancelled()
        {
        }

        #endregion

        #region Sound Launcher Initialize

        public void OnStateChanged(bool currentstate)
        {
            System.Console.WriteLine("LaunchpadConfigManager OnStateChanged");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
            {
                // Mirrors the controller's on/off state onto the tab's checkbox.
                _tabhdaudio.LaunchpadStateCheckBox.IsChecked = currentstate;
            }));
        }

        public void OnConfigSwitched(uint uConfigIndex)
        {
            

            System.Console.WriteLine("LaunchpadConfigManager OnStateChanged");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
            {
                // For example, a uConfigIndex of 1 selects ConfigList[1], whose ID 1 checks
                // Config2. An index outside the list throws here, before the switch runs.
                _tabhdaudio.CurrentConfig = ConfigList[(int)uConfigIndex];
                switch (_tabhdaudio.CurrentConfig.ID)
                {
                    case 0:
                        _tabhdaudio.Config1.IsChecked = true;
                        break;
                    case 1:
                        _tabhdaudio.Config2.IsChecked = true;
                        break;
                    case 2:
                        _tabhdaudio.Config3.IsChecked = true;
                        break;
                }
            }));
        }
        public void Reset()
        {
            // Builds the profile path from the executable's folder: up one level, then
            // UserInterface/Resources/DataSystemProfiles/AudioLaunchpad.xml.
            string strResourceFilePath = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "..", "UserInterface", "Resources", "DataSystemProfiles", "AudioLaunchpad.xml");
            // The controller reset runs synchronously on the calling thread, while the UI refresh
            // below is deferred.
            _controller.Reset(strResourceFilePath);
            BackgroundWorker bgworker = new BackgroundWorker();
            bgworker.DoWork += (src, evnt) =>
            {
                // After 300 ms on the worker thread, the UI thread resets every pad of every
                // config. It then raises change notifications for CurrentConfig and both shortcut
                // controls.
                Thread.Sleep(300);
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new System.Action(() =>
                        {
                            foreach (LaunchpadConfig config in ConfigList)
                                foreach (AudioPad pad in config.PadList)
                                    pad.Reset();
                            _tabhdaudio.NotifyPropertyChanged("CurrentConfig");
                            _tabhdaudio.ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                            _tabhdaudio.SwitchConfigShortcutControl.NotifyPropertyChanged("KeyboardShortcut");

                }));
            };
                bgworker.RunWorkerAsync();
        }
        #endregion
    }
}
