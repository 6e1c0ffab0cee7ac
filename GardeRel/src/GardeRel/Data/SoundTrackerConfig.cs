using System.ComponentModel;

using RadarControlLib;

namespace GardeRel.Data
{
    /// <summary>
    /// Describes the sound tracker overlay, its status, its settings...
    /// </summary>
    public class SoundTrackerConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Bounds of the overlay's scale factor. Size maps its 0 to 100 range linearly onto this.
        /// </summary>
        private const float SCALE_FACTOR_MIN = 0.12f;
        private const float SCALE_FACTOR_MAX = 0.28f;

        private RadarControl _controller = new RadarControl();

        /// <summary>
        /// Where the overlay sits on the screen: one of the four edges, or a custom place.
        /// </summary>
        public enum SoundTrackerPosition
        {
            Left,
            Top,
            Right,
            Bottom,
            Custom
        }

        #region Events
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion Events

        #region Methods

        /// <summary>
        /// Notify the changed property.
        /// </summary>
        /// <param name="propertyName">property changed</param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Reset SoundTracker setting to default value.
        /// </summary>
        public void Reset()
        {
            // The defaults file is resolved from the executable's folder, one level up, like the
            // launchpad defaults.
            string configXmlFile = System.IO.Path.Combine(new string[]{
                System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath),
                @"..",
                "UserInterface",
                "Resources",
                "DataSystemProfiles",
                "SonicMapper.xml"});
                
            this._controller.Reset(configXmlFile);
            // All four properties read the controller, so notifying makes bindings fetch the reset
            // values.
            this.NotifyPropertyChanged("State");
            this.NotifyPropertyChanged("Transparency");
            this.NotifyPropertyChanged("Size");
            this.NotifyPropertyChanged("Position");
        }

        public void Initialize()
        {
            // Root HotKey
            this._controller.SetStateShortcut(5480610u);
            // Self-assignment reads the controller's position and writes it back, which also
            // raises the Position notification.
            this.Position = this.Position;
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating status of the overlay : on or off.
        /// </summary>
        public bool State
        {
            get
            {
                bool state = true;
                this._controller.GetState(out state);
                return state;
            }

            set
            {
                this._controller.SetState(value);
                this.NotifyPropertyChanged("State");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating transparency level of the overlay in percent : 0%=opaque
        /// </summary>
        public float Transparency
        {
            get
            {
                float alpha;
                this._controller.GetBackgroundAlpha(out alpha);
                // Alpha runs 0 to 1 with 1 opaque. For example, alpha 0.75 reads as 25 percent,
                // and 40 percent writes alpha 0.6.
                return (1 - alpha) * 100;
            }

            set
            {
                float alpha = 1 - (value / 100);
                this._controller.SetBackgroundAlpha(alpha);
                this.NotifyPropertyChanged("Transparency");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating Size.<br></br>
        /// value range : [0~100]<br></br>
        /// real value range : SonicMapper control scale factor range [0.12 ~ 0.28]<br></br>
        /// </summary>
        public float Size
        {
            get
            {
                float scale;
                this._controller.GetScale(out scale);
                // An out-of-range scale is written back clamped, so reading Size can change the
                // stored value.
                if (scale > SCALE_FACTOR_MAX)
                {
                    this._controller.SetScale(SCALE_FACTOR_MAX);
                    return 100f;
                }
                
                if (scale < SCALE_FACTOR_MIN)
                {
                    this._controller.SetScale(SCALE_FACTOR_MIN);
                    return 0f;
                }

                // For example, scale 0.20 gives (0.20 - 0.12) / 0.16 * 100 = 50.
                return (scale - SCALE_FACTOR_MIN) / (SCALE_FACTOR_MAX - SCALE_FACTOR_MIN) * 100f;
            }

            set
            {
                // Convert value to real scale
                float scale = value / 100f * (SCALE_FACTOR_MAX - SCALE_FACTOR_MIN) + SCALE_FACTOR_MIN;
                // The value is not clamped here. For example, 50 gives 0.20 and 100 gives 0.28,
                // and the getter clamps anything outside on its next read.
                this._controller.SetScale(scale);
                this.NotifyPropertyChanged("Size");
            }
        }

        /// <summary>
        /// Gets a value indicating the control scale factor.<br></br>
        /// value range : [0.12~0.28]<br></br>
        /// </summary>
        public float ControlScale
        {
            // Same clamp-and-write-back as Size, but this returns the raw factor.
            get
            {
                float scale;
                this._controller.GetScale(out scale);
                if (scale > SCALE_FACTOR_MAX)
                {
                    this._controller.SetScale(SCALE_FACTOR_MAX);
                    return SCALE_FACTOR_MAX;
                }
                
                if (scale < SCALE_FACTOR_MIN)
                {
                    this._controller.SetScale(SCALE_FACTOR_MIN);
                    return SCALE_FACTOR_MIN;
                }

                return scale;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating sonic mapper position.
        /// </summary>
        public System.Tuple<double, double> Position
        {
            get
            {
                float x, y;
                this._controller.GetPosition(out x, out y);
                return new System.Tuple<double, double>(x, y);
            }

            set
            {
                // The controller stores floats, so the doubles are narrowed on write.
                this._controller.SetPosition((float)value.Item1, (float)value.Item2);
                this.NotifyPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Gets or sets the colour of the overlay's cursor. The controller stores it as 0xAARRGGBB.
        /// </summary>
        public System.Windows.Media.SolidColorBrush CursorColor
        {
            get
            {
                uint argb;
                this._controller.GetCursorColor(out argb);
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }

            set
            {
                System.Windows.Media.Color color = value.Color;
                this._controller.SetCursorColor(((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B);
                this.NotifyPropertyChanged("CursorColor");
            }
        }
        #endregion Properties
    }
}
