/*
 * Lets the user pick a cursor colour by pressing and dragging over a palette image, sampling the
 * pixel under the pointer and handing the result back to a SoundTrackerConfig. Mouse down sets a
 * flag and samples once, mouse move samples again while the flag is set, and mouse up clears it.
 * Each sample moves the cursor ellipse and, when the colour differs, rebuilds SelectedColorBrush
 * and raises change notifications for binding. Save writes the brush into the config, and every
 * close, including Save's, fades the window out first.
 */
namespace GardeRel
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using GardeRel.Data;


    /// <summary>
    /// Interaction logic for ColorPickerWindow.xaml
    /// </summary>
    public partial class ColorPickerWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set between a palette mouse-down and mouse-up; MouseMove only samples colours while it
        /// is true.
        /// </summary>
        private bool _isMouseDown = false;
        private SoundTrackerConfig _soundtrackerconfig = null;
        public Color SelectedColor
        {
            get
            {
                return _selectedColor;
            }
            // Only a real change does work: an equal colour skips the new brush, the overview
            // refresh and both notifications.
            private set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;

                    SelectedColorBrush = new SolidColorBrush(_selectedColor);

                    UpdateOverview();
                    NotifyPropertyChanged("SelectedColor");
                }
            }
        }
        private Color _selectedColor = Colors.Magenta;

        private SolidColorBrush _selectedColorBrush = new SolidColorBrush(Colors.Magenta);
        public SolidColorBrush SelectedColorBrush
        {
            get
            {
                return _selectedColorBrush;
            }

            private set
            {
                if (_selectedColorBrush != value)
                {
                    _selectedColorBrush = value;
                    NotifyPropertyChanged("SelectedColorBrush");
                }

            }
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
        /// The brush starts as the config's CursorColor, while the SelectedColor field keeps its
        /// own initial value until the first sample.
        /// </summary>
        public ColorPickerWindow(SoundTrackerConfig stconfig)
        {
            InitializeComponent();
            _soundtrackerconfig = stconfig;
            SelectedColorBrush = _soundtrackerconfig.CursorColor; 
        }

        private void UpdateColor()
        {
            var location = Mouse.GetPosition(PaletteCanvas);

            // Positions are truncated to whole pixels, so a pointer at (10.7, 3.2) samples pixel
            // (10, 3).
            int x = (int)location.X;
            int y = (int)Mouse.GetPosition(PaletteCanvas).Y;

            // Points outside the image return early, leaving colour and cursor unchanged, so the
            // 1x1 crop rectangle stays within the image's Width and Height.
            if (x < 0 || y < 0 || x > PaletteImage.Width - 1 || y > PaletteImage.Height - 1)
            {
                return;
            }

            var cb = new System.Windows.Media.Imaging.CroppedBitmap(PaletteImage.Source as System.Windows.Media.Imaging.BitmapSource, new Int32Rect(x, y, 1, 1));
            var pixels = new byte[4];
            // Copies the single pixel into four bytes with a stride of four; the colour below
            // reads them as blue, green, red and ignores the fourth byte.
            cb.CopyPixels(pixels, 4, 0);

            UpdateCursor();

            SelectedColor = Color.FromRgb(pixels[2], pixels[1], pixels[0]);

        }

        private void UpdateCursor()
        {

            // Offsets by half the ellipse's Width on both axes so the ellipse is drawn around the
            // pointer rather than from its top-left corner.
            CursorEllipse.SetValue(Canvas.LeftProperty, Mouse.GetPosition(PaletteCanvas).X - (CursorEllipse.Width / 2));
            CursorEllipse.SetValue(Canvas.TopProperty, Mouse.GetPosition(PaletteCanvas).Y - (CursorEllipse.Width / 2));
            PaletteCanvas.InvalidateVisual();
        }


        private void UpdateOverview()
        {
            ArrowBorder.Background = (DrawingBrush)this.FindResource("ArrowBrush");
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            UpdateOverview();
        }

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unsubscribing first lets the Close called after the fade go through instead of being
            // cancelled and animated again.
            Closing -= Window_Closing;
            e.Cancel = true;

            var ani = new DoubleAnimation(0, TimeSpan.FromSeconds(0.2));
            ani.Completed += (s, _) => this.Close();
            this.BeginAnimation(UIElement.OpacityProperty, ani);

        }

        private void PaletteCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = true;
            UpdateColor();
        }

        private void PaletteCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isMouseDown = false;
        }

        private void PaletteCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isMouseDown)
            {
                UpdateColor();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Only Save writes back to the config; closing any other way leaves its CursorColor as
            // it was.
            _soundtrackerconfig.CursorColor = SelectedColorBrush;
            this.Close();
        }
    }
}
