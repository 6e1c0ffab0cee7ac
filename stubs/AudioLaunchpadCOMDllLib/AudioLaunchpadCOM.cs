// Stand-in for the audio driver's launchpad service (a COM library of the driver, not rebuilt here).
// Plain in-memory: one service per machine, so every instance shares the same three configs of six
// pads (file, colour, shortcut), the on/off and switch-config shortcuts, the state and the selected
// config, and calls every registered observer when these change. Play plays the pad's file through
// NAudio (OnSoundComplete at its end, OnSoundFailed when the file is missing or unreadable) and Stop
// stops it. A shortcut capture takes the next key pressed in the program's windows with the
// modifiers held (OnShortcutCaptureComplete), or ends when cancelled. Reset restores the defaults:
// the callers do not show the format of the XML file they name.
using System.Collections.Generic;
using System.Windows.Input;
using NAudio.Wave;

namespace AudioLaunchpadCOMDllLib
{
    public interface IObserver
    {
        void OnSoundComplete(uint uPadIndex);
        void OnSoundFailed(uint uPadIndex);
        void OnShortcutCaptureComplete(uint uShortcut);
        void OnShortcutCaptureCancelled();
        void OnStateChanged(bool bCurrentState);
        void OnConfigSwitched(uint uConfigIndex);
    }

    public interface IAudioLaunchpadCOM
    {
        void GetConfig(out uint uConfigIndex);
        void SetConfig(uint uConfigIndex);
        void GetState(out bool bState);
        void SetState(bool bState);
        void Reset(string xmlFile);
        void RegisterObserver(ref IObserver observer);
        void UnregisterObserver(ref IObserver observer);
        void Play(uint uConfigIndex, uint uPadIndex);
        void Stop(uint uConfigIndex, uint uPadIndex);
        void GetMediaFilename(uint uConfigIndex, uint uPadIndex, out string fileName);
        void SetMediaFilename(uint uConfigIndex, uint uPadIndex, string fileName);
        void GetMediaColor(uint uConfigIndex, uint uPadIndex, out uint color);
        void SetMediaColor(uint uConfigIndex, uint uPadIndex, uint color);
        void GetMediaShortcut(uint uConfigIndex, uint uPadIndex, out uint uShortcut);
        void SetMediaShortcut(uint uConfigIndex, uint uPadIndex, uint uShortcut);
        void GetONOFFShortcut(out uint uShortcut);
        void SetONOFFShortcut(uint uShortcut);
        void GetSwitchConfigShortcut(out uint uShortcut);
        void SetSwitchConfigShortcut(uint uShortcut);
        void StartShortcutCapture();
        void CancelShortcutCapture();
    }

    public interface AudioLaunchpadCOM : IAudioLaunchpadCOM { }

    public class AudioLaunchpadCOMClass : AudioLaunchpadCOM
    {
        const int ConfigCount = 3;
        const int PadCount = 6;

        static readonly List<IObserver> s_observers = new List<IObserver>();
        static readonly string[,] s_fileNames = new string[ConfigCount, PadCount];
        static readonly uint[,] s_colors = new uint[ConfigCount, PadCount];
        static readonly uint[,] s_shortcuts = new uint[ConfigCount, PadCount];
        static uint s_onOffShortcut;
        static uint s_switchConfigShortcut;
        static uint s_config;
        static bool s_state;
        static bool s_capturing;
        static readonly WaveOutEvent[,] s_players = new WaveOutEvent[ConfigCount, PadCount];

        static AudioLaunchpadCOMClass()
        {
            ClearPads();
        }

        static void ClearPads()
        {
            for (int i = 0; i < ConfigCount; i++)
                for (int j = 0; j < PadCount; j++)
                {
                    s_fileNames[i, j] = "";
                    s_colors[i, j] = 0;
                    s_shortcuts[i, j] = 0;
                }
        }

        // A COM server ignores a sink that fails, so one observer's exception does not reach the caller.
        static void Notify(System.Action<IObserver> call)
        {
            IObserver[] observers;
            lock (s_observers)
                observers = s_observers.ToArray();
            foreach (IObserver observer in observers)
            {
                try { call(observer); }
                catch (System.Exception) { }
            }
        }

        public void GetConfig(out uint uConfigIndex) { uConfigIndex = s_config; }

        public void SetConfig(uint uConfigIndex)
        {
            if (uConfigIndex >= ConfigCount)
                throw new System.ArgumentOutOfRangeException("uConfigIndex");
            if (s_config == uConfigIndex)
                return;
            s_config = uConfigIndex;
            Notify(o => o.OnConfigSwitched(uConfigIndex));
        }

        public void GetState(out bool bState) { bState = s_state; }

        public void SetState(bool bState)
        {
            if (s_state == bState)
                return;
            s_state = bState;
            Notify(o => o.OnStateChanged(bState));
        }

        public void Reset(string xmlFile)
        {
            ClearPads();
            s_onOffShortcut = 0;
            s_switchConfigShortcut = 0;
            SetState(false);
            SetConfig(0);
        }

        public void RegisterObserver(ref IObserver observer)
        {
            lock (s_observers)
                if (!s_observers.Contains(observer))
                    s_observers.Add(observer);
        }

        public void UnregisterObserver(ref IObserver observer)
        {
            lock (s_observers)
                s_observers.Remove(observer);
        }

        // Plays the pad again from the start if it is playing. The player reports the end on the
        // thread that called Play where that thread has a synchronization context.
        public void Play(uint uConfigIndex, uint uPadIndex)
        {
            Stop(uConfigIndex, uPadIndex);
            MediaFoundationReader reader = null;
            WaveOutEvent player = null;
            try
            {
                reader = new MediaFoundationReader(s_fileNames[uConfigIndex, uPadIndex]);
                player = new WaveOutEvent();
                player.Init(reader);
            }
            catch (System.Exception)
            {
                player?.Dispose();
                reader?.Dispose();
                Notify(o => o.OnSoundFailed(uPadIndex));
                return;
            }
            player.PlaybackStopped += (s, e) =>
            {
                bool ended;
                lock (s_players)
                {
                    // A stopped pad's player is no longer in its slot, and reports nothing.
                    ended = s_players[uConfigIndex, uPadIndex] == player;
                    if (ended)
                        s_players[uConfigIndex, uPadIndex] = null;
                }
                player.Dispose();
                reader.Dispose();
                if (ended && e.Exception == null)
                    Notify(o => o.OnSoundComplete(uPadIndex));
                else if (ended)
                    Notify(o => o.OnSoundFailed(uPadIndex));
            };
            lock (s_players)
                s_players[uConfigIndex, uPadIndex] = player;
            player.Play();
        }

        public void Stop(uint uConfigIndex, uint uPadIndex)
        {
            WaveOutEvent player;
            lock (s_players)
            {
                player = s_players[uConfigIndex, uPadIndex];
                s_players[uConfigIndex, uPadIndex] = null;
            }
            player?.Stop();
        }

        public void GetMediaFilename(uint uConfigIndex, uint uPadIndex, out string fileName) { fileName = s_fileNames[uConfigIndex, uPadIndex]; }

        public void SetMediaFilename(uint uConfigIndex, uint uPadIndex, string fileName) { s_fileNames[uConfigIndex, uPadIndex] = fileName ?? ""; }

        public void GetMediaColor(uint uConfigIndex, uint uPadIndex, out uint color) { color = s_colors[uConfigIndex, uPadIndex]; }

        public void SetMediaColor(uint uConfigIndex, uint uPadIndex, uint color) { s_colors[uConfigIndex, uPadIndex] = color; }

        public void GetMediaShortcut(uint uConfigIndex, uint uPadIndex, out uint uShortcut) { uShortcut = s_shortcuts[uConfigIndex, uPadIndex]; }

        public void SetMediaShortcut(uint uConfigIndex, uint uPadIndex, uint uShortcut) { s_shortcuts[uConfigIndex, uPadIndex] = uShortcut; }

        public void GetONOFFShortcut(out uint uShortcut) { uShortcut = s_onOffShortcut; }

        public void SetONOFFShortcut(uint uShortcut) { s_onOffShortcut = uShortcut; }

        public void GetSwitchConfigShortcut(out uint uShortcut) { uShortcut = s_switchConfigShortcut; }

        public void SetSwitchConfigShortcut(uint uShortcut) { s_switchConfigShortcut = uShortcut; }

        // Call on the thread of the program's windows: their keyboard input is watched.
        public void StartShortcutCapture()
        {
            if (!s_capturing)
                KeyboardCapture.Start(uShortcut =>
                {
                    s_capturing = false;
                    Notify(o => o.OnShortcutCaptureComplete(uShortcut));
                });
            s_capturing = true;
        }

        public void CancelShortcutCapture()
        {
            if (!s_capturing)
                return;
            s_capturing = false;
            KeyboardCapture.Stop();
            Notify(o => o.OnShortcutCaptureCancelled());
        }
    }

    // Watches the WPF keyboard input of the calling thread for one key that is not a modifier. The
    // shortcut packs one virtual-key code a byte from the lowest: the Ctrl, Shift and Alt held (left
    // or right, as pressed), then the key; left Ctrl, left Shift and S give 0x53A0A2.
    static class KeyboardCapture
    {
        static readonly Key[] s_modifiers = { Key.LeftCtrl, Key.RightCtrl, Key.LeftShift, Key.RightShift, Key.LeftAlt, Key.RightAlt };
        static System.Action<uint> s_captured;

        public static void Start(System.Action<uint> captured)
        {
            s_captured = captured;
            InputManager.Current.PreProcessInput += OnPreProcessInput;
        }

        public static void Stop()
        {
            InputManager.Current.PreProcessInput -= OnPreProcessInput;
        }

        static void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            KeyEventArgs args = e.StagingItem.Input as KeyEventArgs;
            if (args == null || args.RoutedEvent != Keyboard.PreviewKeyDownEvent)
                return;
            Key key = args.Key == Key.System ? args.SystemKey : args.Key;
            if (System.Array.IndexOf(s_modifiers, key) >= 0)
                return;
            uint shortcut = 0;
            int shift = 0;
            for (int i = 0; i < s_modifiers.Length; i += 2)
            {
                Key held = args.KeyboardDevice.IsKeyDown(s_modifiers[i]) ? s_modifiers[i]
                    : args.KeyboardDevice.IsKeyDown(s_modifiers[i + 1]) ? s_modifiers[i + 1] : Key.None;
                if (held != Key.None)
                {
                    shortcut |= (uint)KeyInterop.VirtualKeyFromKey(held) << shift;
                    shift += 8;
                }
            }
            shortcut |= (uint)KeyInterop.VirtualKeyFromKey(key) << shift;
            // The captured key does not reach the program's controls.
            e.Cancel();
            Stop();
            s_captured(shortcut);
        }
    }
}
