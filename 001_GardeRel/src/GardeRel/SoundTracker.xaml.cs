/*
 * A WPF control that shows a sound-tracker picture drawn by a native graphics client and lets the
 * user drag a circular zone across it, storing the zone's centre as a normalized position in a
 * SoundTrackerConfig. On Loaded it reads the default render audio device, registers itself for
 * endpoint notifications, initializes the config and starts an 80 ms timer that copies the native
 * frame into a WriteableBitmap; Unloaded stops and releases these. Mouse handlers turn
 * screen-pixel cursor positions into a -1..1 position centred on the display border. Size changes
 * in the config clamp that position so the zone stays inside. Whether the default device is
 * compatible drives the ShowAtStartup binding.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;

using NAudio.CoreAudioApi;
using GardeRel.Data;
using NAudio.CoreAudioApi.Interfaces;

namespace GardeRel
{
    public partial class SoundTracker : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        /// <summary>
        /// Sequential layout matches the native point that GetCursorPos fills: two 32-bit ints, X
        /// then Y, in that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;

            /// <summary>
            /// The implicit conversion lets a raw cursor position be passed straight to methods
            /// taking a WPF Point, as in IsWithinRadarBoundary(lCursorPos).
            /// </summary>
            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }
        /// <summary>
        /// Gives the cursor in screen pixels, which is why the mouse handlers compare it with
        /// PointToScreen results instead of using e.GetPosition.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out POINT lpPoint);


        public event PropertyChangedEventHandler PropertyChanged;

        public const float BUTTON_MARGIN_FACTOR_X = 0.1f;
        public const float BUTTON_MARGIN_FACTOR_Y = 0.14f;
        /// <summary>
        /// Handle returned by SoundTrackerDisplay.Init and passed to every later
        /// SoundTrackerDisplay call.
        /// </summary>
        private IntPtr _pGfxClient;
        private WriteableBitmap _DisplayImage;
        /// <summary>
        /// Set at the end of Initialize and cleared at the end of Uninitialize; while false,
        /// Uninitialize returns at once.
        /// </summary>
        private bool _isInit = false;
        private DispatcherTimer _UpdateSoundTrackerDisplayTimer;

        private MMDeviceEnumerator _mmDeviceEnumerator;

        private AudioDeviceManager.AudioDevice _RenderDefaultDevice = null;
        private bool _isRenderDefaultDeviceCompatible = false;
        /// <summary>
        /// True while the left button is held after pressing on the zone; MouseMove drags only
        /// while it is set, and button up, mouse leave or the cursor leaving the border clear it.
        /// </summary>
        private bool _isSelected = false;
        /// <summary>
        /// Border size in screen pixels, written by UserControl_SizeChanged; the zone size and all
        /// position maths depend on it.
        /// </summary>
        private double _SoundTrackerDisplayBorderWidth;
        private double _SoundTrackerDisplayBorderHeight;

        private GameListWindow _gameListWindow;
        SoundTrackerConfig _soundTracker = new SoundTrackerConfig();
        public SoundTrackerConfig SoundTrackerConfig { get { return _soundTracker; } }

        //for display image
        private IntPtr _screenUnmanagedMemoryPnt = IntPtr.Zero;

        public SoundTracker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default device is read first so compatibility is known before any binding reads
        /// ShowAtStartup. Because _isInit is set only at the end, the startup setting is cleared
        /// only when Initialize runs again while still initialized, that is, a second Loaded with
        /// no Unloaded in between.
        /// </summary>
        private void Initialize()
        {
            UpdateDefaultDevice();

            //Enumerator used to detect when the default device has changed
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            // Registering this control makes OnDefaultDeviceChanged fire; Uninitialize unregisters
            // it before disposing the enumerator.
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            _soundTracker.Initialize();
            // Subscribed so that a Size change re-clamps the zone position.
            _soundTracker.PropertyChanged += SoundTracker_PropertyChanged;

            StartSoundTrackerDisplayUpdate();

            if(this.ShowAtStartup && _isInit == true)
            {
                (AppSettings.ShowSoundTrackerPopUpAtStartup) = false;
            }
            _isInit = true;
        }

        private void Uninitialize()
        {
            if (_isInit == false)
                return;

            // The frame buffer is allocated lazily by the timer tick; zeroing the pointer after
            // freeing makes a later tick allocate a new one.
            if (_screenUnmanagedMemoryPnt != IntPtr.Zero)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(_screenUnmanagedMemoryPnt);
                _screenUnmanagedMemoryPnt = IntPtr.Zero;
            }


            if (_mmDeviceEnumerator != null)
            {
                _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmDeviceEnumerator.Dispose();
            }

            // Unsubscribes from the device and disposes it, and the null assignment notifies
            // bindings.
            CleanDefaultDevice();
            StopSoundTrackerDisplayUpdate();
            TestToggleButton.Stop();
            if (_gameListWindow != null)
                _gameListWindow.Close();
            _isInit = false;
        }

        public AudioDeviceManager.AudioDevice RenderDefaultDevice
        {
            get { return _RenderDefaultDevice; }
            // Every assignment, null included, raises the change and then recomputes
            // compatibility, which in turn refreshes ShowAtStartup.
            set
            {
                _RenderDefaultDevice = value;
                NotifyPropertyChanged("RenderDefaultDevice");
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }

        public bool IsRenderDefaultDeviceCompatible
        {
            get { return _isRenderDefaultDeviceCompatible; }
            // ShowAtStartup is raised as well because its getter reads this value.
            set
            {
                _isRenderDefaultDeviceCompatible = value;
                NotifyPropertyChanged("IsRenderDefaultDeviceCompatible");
                NotifyPropertyChanged("ShowAtStartup");
            }
        }
        private void UpdateRenderDefaultDeviceCompatibleState()
        {
            IsRenderDefaultDeviceCompatible = ((App)App.Current).IsCompatible(RenderDefaultDevice);
        }
        /// <summary>
        /// The getter returns true only when the saved setting is on and the device is compatible,
        /// while the setter writes the setting as given; with the setting true and an incompatible
        /// device, reading back gives false.
        /// </summary>
        public bool ShowAtStartup
        {
            get
            {
                bool lShowAtStartup = false;
                if (AppSettings.ShowSoundTrackerPopUpAtStartup)
                    lShowAtStartup = this.IsRenderDefaultDeviceCompatible;
                return lShowAtStartup;
            }
            set
            {
                AppSettings.ShowSoundTrackerPopUpAtStartup = value;
                NotifyPropertyChanged("ShowAtStartup");
            }
        }

        /// <summary>
        /// Close only clears the startup flag; OK also checks the state checkbox before clearing
        /// it.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ShowAtStartup = false;
        }
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.SoundTrackerStateCheckBox.IsChecked = true;
            this.ShowAtStartup = false;

        }
        /// <summary>
        /// The native client is initialized first. If the image is not yet hosted in an HwndSource,
        /// the method returns right after Init, leaving the bitmap and timer unset.
        /// </summary>
        private void StartSoundTrackerDisplayUpdate()
        {

            _pGfxClient = SoundTrackerDisplay.Init(true);

            HwndSource screenHwnd = (HwndSource)PresentationSource.FromVisual(SoundTrackerDisplayImage);
            if (screenHwnd == null)
                return;

            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(SoundTrackerDisplayBorder);
            Double dpiX = 96;
            Double dpiY = 96;

            // Sizes are the border's ActualWidth and ActualHeight truncated to ints (300.7 gives
            // 300); the background buffer and the WriteableBitmap both use them.
            int width = (int)(SoundTrackerDisplayBorder.ActualWidth);
            int height = (int)(SoundTrackerDisplayBorder.ActualHeight);
            // Four bytes per pixel in B, G, R, A order, so each row is width * 4 bytes long.
            int bpp = 4; //BGRA

            SoundTrackerDisplay.SetTarget(_pGfxClient, screenHwnd.Handle, IntPtr.Zero,
                width, height);

            Byte[] bgrabyte;
            int lSize;
            try
            {
                // The background is decoded at exactly width by height so that CopyPixels fills
                // the buffer with no gaps.
                string uri = String.Format("pack://application:,,,/Themes/{0}/SoundTrackerScreen.png", "ThemeCassini");
                BitmapImage lBitmapImage = new BitmapImage();
                lBitmapImage.BeginInit();
                lBitmapImage.UriSource = new Uri(uri);
                lBitmapImage.DecodePixelWidth = width;
                lBitmapImage.DecodePixelHeight = height;
                lBitmapImage.EndInit();

                bgrabyte = new Byte[width * height * bpp];
                // A byte has size 1, so lSize is the element count; for 300 by 200 it is 300 * 200
                // * 4 = 240000.
                lSize = Marshal.SizeOf(bgrabyte[0]) * bgrabyte.Length;

                lBitmapImage.CopyPixels(bgrabyte, width * bpp, 0);
            }
            catch (Exception ex)
            {
                //if anything goes wrong with image loading just set it in red by default
                lSize = width * height * bpp;
                // The fallback fill writes opaque red as B, G, R, A per pixel, matching the Bgra32
                // layout used elsewhere.
                Color lColor = Colors.Red;
                bgrabyte = new Byte[lSize];
                for (int i = 0; i < lSize; i = i + bpp)
                {
                    bgrabyte[i] = lColor.B;
                    bgrabyte[i + 1] = lColor.G;
                    bgrabyte[i + 2] = lColor.R;
                    bgrabyte[i + 3] = lColor.A;
                }
            }
            {
                // The pixels are copied into unmanaged memory for the native call, and that memory
                // is freed as soon as SetBackground returns.
                IntPtr pbgra = Marshal.AllocHGlobal(lSize);
                Marshal.Copy(bgrabyte, 0, pbgra, lSize);
                SoundTrackerDisplay.SetBackground(_pGfxClient, pbgra, width, height);
                Marshal.FreeHGlobal(pbgra);
            }

            // The native client is started before the timer, so ticks can find a frame; a tick
            // returns early while the reported size is zero or less.
            SoundTrackerDisplay.Start(_pGfxClient);
            // Bgra32 at 96 DPI gives one bitmap pixel per device-independent unit, the same size
            // as the background buffer.
            _DisplayImage = new WriteableBitmap((int)SoundTrackerDisplayBorder.ActualWidth,
                (int)SoundTrackerDisplayBorder.ActualHeight, dpiX, dpiY, System.Windows.Media.PixelFormats.Bgra32, null);

            SoundTrackerDisplayImage.Source = _DisplayImage;
            SoundTrackerDisplayImage.UpdateLayout();
            SoundTrackerDisplayImage.InvalidateVisual();


            _UpdateSoundTrackerDisplayTimer = new DispatcherTimer();
            _UpdateSoundTrackerDisplayTimer.Tick += new EventHandler(UpdateSoundTrackerDisplayTimer_Tick);
            // 80 ms is about 12.5 frames per second.
            _UpdateSoundTrackerDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 80);
            _UpdateSoundTrackerDisplayTimer.Start();
        }

        private void StopSoundTrackerDisplayUpdate()
        {
            SoundTrackerDisplay.Stop(_pGfxClient);

            _UpdateSoundTrackerDisplayTimer.Stop();
        }

        /// <summary>
        /// Asks for the frame size first. The unmanaged buffer is allocated once with the first
        /// size reported and then reused; width and height come back from the native call.
        /// </summary>
        private void UpdateSoundTrackerDisplayTimer_Tick(object sender, EventArgs e)
        {
            int lSize = 0;
            int width = 0;
            int height = 0;

            SoundTrackerDisplay.GetCurrentImageBytes(_pGfxClient, ref lSize);
            if (lSize <= 0)
                return;

            if (_screenUnmanagedMemoryPnt == IntPtr.Zero)
            {
                _screenUnmanagedMemoryPnt = Marshal.AllocHGlobal(lSize);
            }

            SoundTrackerDisplay.GetCurrentImage(_pGfxClient, ref width, ref height, _screenUnmanagedMemoryPnt);
            // The written rectangle is the native-reported size, with a stride of width * 4 bytes.
            _DisplayImage.WritePixels(new Int32Rect(0, 0, width, height), _screenUnmanagedMemoryPnt, lSize, width * 4, 0, 0);
            SoundTrackerDisplayImage.Source = _DisplayImage;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninitialize();
        }
        /// <summary>
        /// Stores the border size in screen pixels, which differ from ActualWidth under DPI
        /// scaling; 300 units at 150% scaling measure 450 pixels.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var lTopLeftOfDisplayBorderInScreenReferential = this.SoundTrackerDisplayBorder.PointToScreen(new Point(0, 0));
            var lBottomRightOfDisplayBorderInScreenReferential = this.SoundTrackerDisplayBorder.PointToScreen(new Point(this.SoundTrackerDisplayBorder.ActualWidth, this.SoundTrackerDisplayBorder.ActualHeight));

            _SoundTrackerDisplayBorderWidth = lBottomRightOfDisplayBorderInScreenReferential.X - lTopLeftOfDisplayBorderInScreenReferential.X;
            _SoundTrackerDisplayBorderHeight = lBottomRightOfDisplayBorderInScreenReferential.Y - lTopLeftOfDisplayBorderInScreenReferential.Y;
        }

        /// <summary>
        /// Unchecking stops TestToggleButton, as Uninitialize also does.
        /// </summary>
        private void SoundTrackerStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
             TestToggleButton.Stop();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // fire event that property has changed. Binding notified.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        ///<summary>
        /// Update the default output audio device by using the current system default audio device 
        /// </summary>
        private void UpdateDefaultDevice()
        {
            // clear the previews default device
            CleanDefaultDevice();

            // If creating the device throws, the catch stores null, and through the setter this
            // marks the device incompatible.
            try
            {
                // create a device manager and get default device
                this.RenderDefaultDevice = new AudioDeviceManager.AudioDevice(DataFlow.Render);
                this.RenderDefaultDevice.PropertyChanged += RenderDefaultDevice_PropertyChanged;
            }
            catch
            {
                this.RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// The handler is removed before Dispose, so the disposed device cannot call back into this
        /// control.
        /// </summary>
        private void CleanDefaultDevice()
        {
            if (this.RenderDefaultDevice != null)
            {
                this.RenderDefaultDevice.PropertyChanged -= RenderDefaultDevice_PropertyChanged;

                this.RenderDefaultDevice.Dispose();
                this.RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// Zone diameter is 0.75 of the smaller border side times ControlScale; a 400 by 300 border
        /// at scale 1 gives 225.
        /// </summary>
        private double GetZoneLength()
        {
            return Math.Min(_SoundTrackerDisplayBorderWidth, _SoundTrackerDisplayBorderHeight) * _soundTracker.ControlScale * 0.75;
        }

        /// <summary>
        /// Maps the normalized centre to the screen as top-left + half size + position * half size;
        /// with width 400 and x = 0.5 that is left + 200 + 100 = left + 300. The hit test is a
        /// strict circle test with radius half the zone length, so points on the edge miss.
        /// </summary>
        private bool IsWithinRadarBoundary(Point pt)
        {
            var lTopLeftOfDisplayBorderInScreenReferential = this.SoundTrackerDisplayBorder.PointToScreen(new Point(0, 0));

            double lZoneLength = GetZoneLength() / 2;

            //position absolutely and according the size
            double lPosx = _soundTracker.Position.Item1;
            double lPosy = _soundTracker.Position.Item2;
            double lXMultiplier = _SoundTrackerDisplayBorderWidth / 2;
            double lYMultiplier = _SoundTrackerDisplayBorderHeight / 2;
            lPosx = lTopLeftOfDisplayBorderInScreenReferential.X + lXMultiplier + (lPosx * lXMultiplier);
            lPosy = lTopLeftOfDisplayBorderInScreenReferential.Y + lYMultiplier + (lPosy * lYMultiplier);
            if ((pt.X - lPosx) * (pt.X - lPosx) + (pt.Y - lPosy) * (pt.Y - lPosy) < lZoneLength * lZoneLength)
                return true;

            return false;
        }

        /// <summary>
        /// While dragging inside the border, the centre is clamped to keep the whole zone inside
        /// and then normalized. With width 400 and zone 225 the radius is 112.5, so a cursor at x =
        /// 20 clamps to 112.5 and becomes (112.5 - 200) / 200 = -0.4375.
        /// </summary>
        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            POINT lCursorPos;
            GetCursorPos(out lCursorPos);
            if (_isSelected)
            {
                var lTopLeftOfDisplayBorderInScreenReferential = this.SoundTrackerDisplayBorder.PointToScreen(new Point(0, 0));

                if (lCursorPos.X > lTopLeftOfDisplayBorderInScreenReferential.X &&
                    lCursorPos.X < lTopLeftOfDisplayBorderInScreenReferential.X + _SoundTrackerDisplayBorderWidth &&
                    lCursorPos.Y > lTopLeftOfDisplayBorderInScreenReferential.Y &&
                    lCursorPos.Y < lTopLeftOfDisplayBorderInScreenReferential.Y + _SoundTrackerDisplayBorderHeight)
                {
                    Cursor = Cursors.Hand;

                    //tmp calculation to get the size of the shape
                    double lZoneLength = GetZoneLength() / 2;

                    //We keep the cursor inside the rectangle
                    double lPosx = Math.Min(Math.Max(lCursorPos.X - lTopLeftOfDisplayBorderInScreenReferential.X, lZoneLength), _SoundTrackerDisplayBorderWidth - lZoneLength);
                    double lPosy = Math.Min(Math.Max(lCursorPos.Y - lTopLeftOfDisplayBorderInScreenReferential.Y, lZoneLength), _SoundTrackerDisplayBorderHeight - lZoneLength);

                    //normalization between -1 and 1. Centered on center
                    double lXMultiplier = _SoundTrackerDisplayBorderWidth / 2;
                    double lYMultiplier = _SoundTrackerDisplayBorderHeight / 2;
                    lPosx = (lPosx - lXMultiplier) / lXMultiplier;
                    lPosy = (lPosy - lYMultiplier) / lYMultiplier;
                    _soundTracker.Position = new Tuple<double, double>(lPosx, lPosy);

                }
                else
                    _isSelected = false;
            }
            // Runs after a drag is dropped in this same call too, so leaving the border during a
            // drag falls through to plain hover feedback.
            if (!_isSelected)
            {
                if (IsWithinRadarBoundary(lCursorPos))
                {
                    Cursor = Cursors.Hand;
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// A press starts a drag only when it lands on the zone.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            POINT lCursorPos;

            GetCursorPos(out lCursorPos);

            if (IsWithinRadarBoundary(lCursorPos))
            {
                _isSelected = true;
            }
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isSelected = false;
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            _isSelected = false;
        }

        public void Reset()
        {
            this._soundTracker.Reset();
        }

        /// <summary>
        /// Only a NahimicType change re-evaluates compatibility; other device property changes are
        /// ignored.
        /// </summary>
        public void RenderDefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NahimicType")
            {
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }
        /// <summary>
        /// In normalized units the half width is 1, so the zone radius is zoneLength / width and
        /// the centre must stay within 1 minus that. With width 400 and zone 225, the limit is
        /// 0.5625 and x = 0.9 becomes 0.4375.
        /// </summary>
        public void SoundTracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Size")
            {
                double lZoneLength = GetZoneLength();
                double lDesiredWidthNormalized = lZoneLength / _SoundTrackerDisplayBorderWidth;
                double lDesiredHeightNormalized = lZoneLength / _SoundTrackerDisplayBorderHeight;
                double lPosx = _soundTracker.Position.Item1;
                double lPosy = _soundTracker.Position.Item2;
                if (lPosx < 0 && lPosx < (lDesiredWidthNormalized - 1))
                    lPosx = (lDesiredWidthNormalized - 1);
                else if (lPosx > 0 && lPosx > (1 - lDesiredWidthNormalized))
                    lPosx = (1 - lDesiredWidthNormalized);
                if (lPosy < 0 && lPosy < (lDesiredHeightNormalized - 1))
                    lPosy = lDesiredHeightNormalized - 1;
                else if (lPosy > 0 && lPosy > (1 - lDesiredHeightNormalized))
                    lPosy = (1 - lDesiredHeightNormalized);
                _soundTracker.Position = new Tuple<double, double>(lPosx, lPosy);
            }
        }

        #region IMMNotificationClient Members
        /// <summary>
        /// Fires for every flow and role and ignores its arguments; the update always reads the
        /// render default. It is posted at DataBind priority and run under a lock on this control.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // post the update to the App (UI) thread, as the callback is hit from another thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.DataBind, new Action(delegate()
                {
                    lock (this)
                    {
                        this.UpdateDefaultDevice();
                    }
                }));
        }

        /// <summary>
        /// The other endpoint notifications need no action here.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
        }
        #endregion

        /// <summary>
        /// Wheel up plays the storyboard back to page 1; wheel down, or a delta of zero, plays the
        /// one to page 2.
        /// </summary>
        private void PagesGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
                this.BeginStoryboard((Storyboard)PagesGrid.Resources["BackToPage1Animation"]);
            else
                this.BeginStoryboard((Storyboard)PagesGrid.Resources["GoToPage2Animation"]);
        }

        /// <summary>
        /// A single window is reused and owned by the host window; its Unloaded handler clears the
        /// field, so the next click builds a new one.
        /// </summary>
        private void GameListButton_Click(object sender, RoutedEventArgs e)
        {
            if (_gameListWindow == null)
            {
                _gameListWindow = new GameListWindow();
                _gameListWindow.Owner = Window.GetWindow(this);
                _gameListWindow.Unloaded += _gameListWindow_Unloaded;
            }

            _gameListWindow.WindowState = WindowState.Normal;
            _gameListWindow.Show();
            _gameListWindow.Activate();

        }

        private void _gameListWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _gameListWindow = null;
        }
    }
}
