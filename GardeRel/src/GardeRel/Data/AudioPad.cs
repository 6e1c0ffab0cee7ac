/*
 * Models one launchpad pad whose file name, colour and keyboard shortcut live in the shared
 * controller, addressed by the owning configuration's ID and this pad's ID. Those properties go
 * through the controller on every access and raise PropertyChanged for WPF bindings. The playing
 * and shortcut-capture flags are kept locally; LaunchpadConfigManager's callbacks clear them when
 * the controller reports the end of a sound or a capture. Helpers pack colours as 32-bit ARGB,
 * turn packed virtual-key bytes into text through two user32 functions, and convert between RGB
 * and HSV.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Media;

using AudioLaunchpadCOMDllLib;

namespace GardeRel.Data
{
    /// <summary>
    /// Describes one pad in the launchpad. Includes all properties and interaction.
    /// </summary>
    public class AudioPad : INotifyPropertyChanged
    {
        #region Virtual keys

        /// <summary>
        /// The left and right modifier keys get fixed short names in ConvertKeyToText; every other
        /// key's name comes from the Windows key-name lookup.
        /// </summary>
        private const byte VK_LSHIFT = 0xA0;
        private const byte VK_RSHIFT = 0xA1;
        private const byte VK_LCONTROL = 0xA2;
        private const byte VK_RCONTROL = 0xA3;
        private const byte VK_LMENU = 0xA4;
        private const byte VK_RMENU = 0xA5;

        #endregion Virtual keys

        private AudioLaunchpadCOM _audioLaunchpadCom;

        #region Event

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the AudioPad class.
        /// </summary>
        public AudioPad(uint id, LaunchpadConfig config, AudioLaunchpadCOM controller)
        {
            // Config and ID are fixed here and together address this pad's settings in the
            // controller.
            _audioLaunchpadCom = controller;
            ID = id;
            Config = config;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets Config.
        /// </summary>
        public LaunchpadConfig Config { get; private set; }

        /// <summary>
        /// Gets ID.
        /// </summary>
        public uint ID { get; private set; }


        /// <summary>
        /// Gets or sets AudioFile.
        /// </summary>
        public String AudioFileName
        {
            get
            {
                string audioName;
                // Each read goes to the controller, so the value reflects changes made there, such
                // as after a controller reset.
                this._audioLaunchpadCom.GetMediaFilename(this.Config.ID, this.ID, out audioName);
                return audioName;
            }
            set
            {
            	this._audioLaunchpadCom.SetMediaFilename(this.Config.ID, this.ID, value);
                this.NotifyPropertyChanged("AudioFileName");
            }
        }

        /// <summary>
        /// Gets or sets ColorPad.
        /// </summary>
        public SolidColorBrush ColorPad
        {
            get
            {
                uint color;
                this._audioLaunchpadCom.GetMediaColor(this.Config.ID, this.ID, out color);
                // A stored colour of zero (fully transparent black) counts as unset and is shown
                // as the PadColor1 application resource instead.
                Color displayedcolor = color == 0 ? (Color)Application.Current.Resources["PadColor1"] : this.UIntToColor(color);
                
                return new SolidColorBrush(displayedcolor);
            }
            set
            {
            	// Sends the brush's colour packed as 0xAARRGGBB; the brush's own Opacity is not
            	// part of it.
            	this._audioLaunchpadCom.SetMediaColor(this.Config.ID, this.ID, this.ColorToUInt(value.Color));
                this.NotifyPropertyChanged("ColorPad");
            }
        }

        /// <summary>
        /// Gets or sets KeyboardShortcut.
        /// </summary>
        public String KeyboardShortcut
        {
            get
            {
            	uint shortcut;
                this._audioLaunchpadCom.GetMediaShortcut(this.Config.ID, this.ID, out shortcut);
                // The stored value packs up to four virtual-key codes, one per byte;
                // UIntToKeyboardShortcut turns them into text.
                return UIntToKeyboardShortcut(shortcut);
            }
            set
            {
                // The assigned value is not stored; setting this property only notifies bindings,
                // which then read the shortcut back from the controller, so the shortcut must
                // first be written with SetMediaShortcut, as OnShortcutCaptureComplete does.
                this.NotifyPropertyChanged("KeyboardShortcut");
            }
        }

        /// <summary>
        /// Gets Name.
        /// </summary>
        public String Name
        {
            get
            {
                // The display name is one-based: ID 0 gives "#1", and ID 5 gives "#6".
                uint number = this.ID + 1;
                return "#" + number;
            }
        }

        /// <summary>
        /// Gets the name of the object in a user readable form.
        /// </summary>
        public override String ToString()
        {
            return this.Name;
        }

        #region Misc

        private bool _isPlaying = false;

        /// <summary>
        /// Gets or sets IsPlaying.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return this._isPlaying;
            }

            set
            {
                // Notifies and logs on every assignment, even when the value does not change.
                this._isPlaying = value;
                this.NotifyPropertyChanged("IsPlaying");

                System.Console.WriteLine("config " + Config.ID.ToString() + " - pad " + ID.ToString() + " : IsPlaying = " + this._isPlaying);
            }
        }

        private bool _isShortcutCapturing = false;

        /// <summary>
        /// Gets or sets shortcut capturing state.
        /// </summary>
        public bool IsShortcutCapturing
        {
            get
            {
                return this._isShortcutCapturing;
            }

            set
            {
                this._isShortcutCapturing = value;
                this.NotifyPropertyChanged("IsShortcutCapturing");
            }
        }

        #endregion Misc

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts playing the pad.
        /// </summary>
        public void Play()
        {
            try
            {
                // The flag is set only after the controller call returns; if the call throws, the
                // exception is swallowed and the pad is marked as not playing.
                this._audioLaunchpadCom.Play(this.Config.ID, this.ID);
                this.IsPlaying = true;
            }
            catch (Exception)
            {
                this.IsPlaying = false;
            }
        }

        /// <summary>
        /// Stops the pad playing.
        /// </summary>
        public void Stop()
        {
            // The controller is asked to stop only while the local flag says playing, so a pad
            // already cleared by a completion callback skips the call.
            if (IsPlaying)
            {
                this._audioLaunchpadCom.Stop(this.Config.ID, this.ID);
                this.IsPlaying = false;
            }
        }

        /// <summary>
        /// Starts keyboard catch.
        /// The pending keyboard shortcut will be in LaunchpadConfigManager.OnShortcutCaptureComplete or canceled in LaunchpadConfigManager.OnShortcutCaptureCancelled.
        /// </summary>
        public void StartShortcutCapture()
        {
            try
            {
                // A second call while this pad is capturing is ignored, so the controller is not
                // asked to start capture twice for it.
                if (!this.IsShortcutCapturing)
                {
                    this._audioLaunchpadCom.StartShortcutCapture();
                    // Set only if the controller call succeeded; LaunchpadConfigManager clears it
                    // when the capture completes or is cancelled.
                    this.IsShortcutCapturing = true;
                }
            }
            catch (System.Exception)
            {
                this.IsShortcutCapturing = false;
            }
        }

        /// <summary>
        /// Cancel keyboard catch.
        /// </summary>
        public void CancelShortcutCapture()
        {
            try
            {
                
                if (this.IsShortcutCapturing)
                {
                    // After cancelling, the stored shortcut is read back and the property
                    // assignment makes bindings show it again; any exception in these steps is
                    // swallowed.
                    this._audioLaunchpadCom.CancelShortcutCapture();
                    uint shortcut;
                    this._audioLaunchpadCom.GetMediaShortcut(this.Config.ID, this.ID, out shortcut);
                    this.KeyboardShortcut = UIntToKeyboardShortcut(shortcut);
                    this.IsShortcutCapturing = false;
                }
            }
            catch (Exception)
            {
            }
        }

        //Notify property changed
        public void NotifyPropertyChanged(String propertyName)
        {
            // Public; Reset and the KeyboardShortcut setter use it to make bindings re-read values
            // from the controller.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Methods

        #region helper

        private Color UIntToColor(uint color)
        {
            // Unpacks 0xAARRGGBB; each byte cast keeps the low eight bits of its shift, so
            // 0xFF336699 gives A=255, R=0x33, G=0x66, B=0x99.
            byte a = (byte)(color >> 24);
            byte r = (byte)(color >> 16);
            byte g = (byte)(color >> 8);
            byte b = (byte)(color >> 0);
            return Color.FromArgb(a, r, g, b);
        }

        private uint ColorToUInt(Color color)
        {
            // Inverse of UIntToColor: A=255, R=0x33, G=0x66, B=0x99 packs to 0xFF336699.
            return (uint)((color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B << 0));
        }


        /// <summary>
        /// Returns false with an empty string when Windows has no name for the key, which tells the
        /// caller to skip that byte.
        /// </summary>
        private static bool ConvertKeyToText(byte key, ref String s)
        {
            switch (key)
            {
                case VK_LSHIFT:
                    s = "LShift";
                    return true;
                case VK_RSHIFT:
                    s = "RShift";
                    return true;
                case VK_LCONTROL:
                    s = "LCtrl";
                    return true;
                case VK_RCONTROL:
                    s = "RCtrl";
                    return true;
                case VK_LMENU:
                    s = "LAlt";
                    return true;
                case VK_RMENU:
                    s = "RAlt";
                    return true;

                default:
                    // Map type 0 translates a virtual key to a scan code, and GetKeyNameText
                    // expects the scan code in bits 16 to 23 of its argument, hence the shift.
                    uint uScanCode = MapVirtualKeyW(key, 0) << 16;
                    StringBuilder sKeyName = new StringBuilder(512);
                    if (GetKeyNameTextW(uScanCode, sKeyName, 512) != 0)
                    {
                        s = sKeyName.ToString();
                        return true;
                    }
                    else
                    {
                        s = "";
                        return false;
                    }
            }
        }

        public static string UIntToKeyboardShortcut(uint key)
        {

            // Byte 0 is the lowest; names are appended in byte order and joined with '+'. A value
            // whose low byte is 0x41 (the A key) and next byte is 0xA2 reads "A+LCtrl" when the
            // two higher bytes produce no name.
            byte[] bKeys = new byte[4];
            bKeys[3]= (byte)(key >> 24);
            bKeys[2]= (byte)(key >> 16);
            bKeys[1]= (byte)(key >> 8);
            bKeys[0]= (byte)(key);

            String result = "";
            for (int i = 0; i < 4; ++i)
            {
                String s = "";
                if (ConvertKeyToText(bKeys[i], ref s))
                {
                    if(result != "")
                        result += '+';
                    result += s;
                }
            }

            return result;
        }


        public static void ColorToHSV(System.Drawing.Color color, out double hue, out double saturation, out double value)
        {
            
            // Hue is GetHue's angle in degrees; saturation and value use the max and min channels.
            // R=255, G=128, B=0 gives saturation 1 and value 1, and black gives 0 for both because
            // of the max check.
            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            hue = color.GetHue();
            saturation = (max == 0) ? 0 : 1d - (1d * min / max);
            value = max / 255d;
        }

        public static System.Drawing.Color ColorFromHSV(double hue, double saturation, double value)
        {
            // hi is the 60-degree sector (0 to 5, with 360 wrapping to 0) and f the position
            // inside it. With hue 90, saturation 1 and value 1: hi 1, f 0.5, v 255, p 0, q 128
            // (Convert.ToInt32 rounds 127.5 to even), giving RGB 128, 255, 0.
            int hi = Convert.ToInt32(Math.Floor(hue / 60)) % 6;
            double f = hue / 60 - Math.Floor(hue / 60);

            value = value * 255;
            int v = Convert.ToInt32(value);
            int p = Convert.ToInt32(value * (1 - saturation));
            int q = Convert.ToInt32(value * (1 - f * saturation));
            int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));

            // Each sector arranges v, p, q and t differently across R, G and B; alpha is always
            // 255.
            if (hi == 0)
                return System.Drawing.Color.FromArgb(255, v, t, p);
            else if (hi == 1)
                return System.Drawing.Color.FromArgb(255, q, v, p);
            else if (hi == 2)
                return System.Drawing.Color.FromArgb(255, p, v, t);
            else if (hi == 3)
                return System.Drawing.Color.FromArgb(255, p, q, v);
            else if (hi == 4)
                return System.Drawing.Color.FromArgb(255, t, p, v);
            else
                return System.Drawing.Color.FromArgb(255, v, p, q);
        }

        #endregion helper

        #region Windows API

        /// <summary>
        /// user32 entry points used only by ConvertKeyToText to turn a virtual key into the name
        /// the current keyboard layout gives it.
        /// </summary>
        [DllImport("user32", SetLastError=true, CharSet=CharSet.Unicode)]
        static extern int GetKeyNameTextW(uint lParam, StringBuilder lpString, int nSize);

        [DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        static extern uint MapVirtualKeyW(uint uCode, uint uMapType);
        
        #endregion Windows API

        /// <summary>
        /// Nothing is changed locally; all five bound properties are announced so the UI re-reads
        /// file, colour and shortcut from the controller after LaunchpadConfigManager resets it,
        /// while the two local flags keep their values.
        /// </summary>
        public void Reset()
        {
            this.NotifyPropertyChanged("ColorPad");
            this.NotifyPropertyChanged("KeyboardShortcut");
            this.NotifyPropertyChanged("AudioFileName");
            this.NotifyPropertyChanged("IsPlaying");
            this.NotifyPropertyChanged("IsShortcutCapturing");
        }
    }
}
