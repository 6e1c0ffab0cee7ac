/*
 * Shows a live preview of a sound tracker overlay, drawn by the native SoundTrackerDisplay
 * renderer through the client handle made in the constructor, and lets the user drag the tracked
 * zone with the mouse. Loaded calls Initialize, which registers for audio endpoint notifications,
 * subscribes to config and shortcut changes and starts the preview; Unloaded calls Uninitialize,
 * which stops the preview, frees the frame buffer and unregisters the enumerator. While loaded, a
 * DispatcherTimer copies each rendered frame from unmanaged memory into a WriteableBitmap. Mouse
 * handlers turn screen cursor positions into a center-relative position in SoundTrackerConfig, and
 * a Size change in the config clamps that position. The default render device and its
 * compatibility decide ShowAtStartup, and a confirmation popup handles shortcut conflicts.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Convert = System.Convert;
using Point = System.Windows.Point;

using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

using GardeRel.Data;

using Application = System.Windows.Application;
using AudioDeviceManager;
using NahimicSettingsWPFControls;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using AnalyticsService;

namespace GardeRel.SoundTrackerPages
{
    /// <summary>
    /// Interaction logic for SoundTrackerSettings.xaml
    /// </summary>
    public partial class SoundTrackerSettings : UserControl, IMMNotificationClient, INotifyPropertyChanged
    {
        #region Properties, Fields and event

        // Fields
        private const Int32             _positionRefreshMillisecond = 40;

        /// <summary>
        /// Bgra32 preview bitmap sized to the display border; StartSoundTrackerDisplayUpdate
        /// creates it and every timer tick overwrites it with the native frame.
        /// </summary>
        private WriteableBitmap         _displayImage;
        /// <summary>
        /// Set at the end of Initialize and cleared in Uninitialize; it guards Uninitialize and
        /// marks the first open for the ShowAtStartup reset.
        /// </summary>
        private bool                    _isInit;
        /// <summary>
        /// Each StartSoundTrackerDisplayUpdate call creates a new timer.
        /// </summary>
        private DispatcherTimer         _updateSoundTrackerDisplayTimer;

        /// <summary>
        /// Created once in the constructor and kept across load and unload cycles.
        /// </summary>
        private SoundTrackerConfig      _soundTracker;

        /// <summary>
        /// Exists only between Initialize and Uninitialize; this control is registered on it as the
        /// endpoint notification client.
        /// </summary>
        private MMDeviceEnumerator      _mmDeviceEnumerator;

        private AudioDeviceManager.AudioDevice   _RenderDefaultDevice;
        /// <summary>
        /// Backing field that also feeds the ShowAtStartup getter.
        /// </summary>
        private bool                    _isRenderDefaultDeviceCompatible;
        /// <summary>
        /// True while a left-button drag that began inside the display area is active; MouseMove
        /// repositions only while it is set, and button up or mouse leave clears it.
        /// </summary>
        private bool                    _isSelected;

        /// <summary>
        /// Size of the display border in screen pixels, measured in UserControl_SizeChanged. It is
        /// used for hit-testing, clamping and normalizing positions.
        /// </summary>
        private double                  _displayBorderWidth;
        private double                  _displayBorderHeight;

        /// <summary>
        /// One color picker is reused; its Unloaded handler clears this reference.
        /// </summary>
        private ColorPickerWindow       _colorPickerWindow;

        private bool                    _isShortcutConfirmationPopupOpened;

        #region INotify Implementation

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Shortcut Assignment Confirmation
        /// <summary>
        /// ONOffShortcutControl_PropertyChanged sets this to true when a shortcut conflict needs
        /// confirmation; the popup buttons and Uninitialize set it back to false.
        /// </summary>
        public bool ShowConfirmationShortcutPopup
        {
            get { return _isShortcutConfirmationPopupOpened; }
            set
            {
                _isShortcutConfirmationPopupOpened = value;
                NotifyPropertyChanged("ShowConfirmationShortcutPopup");
            }
        }

        /// <summary>
        /// Reset to ShortCutTypeNum whenever the confirmation popup closes or the control unloads.
        /// </summary>
        private ShortcutType _shortcuTypeAssigned;

        /// <summary>
        /// This is the shortcut to SHOW/HIDE overlay
        /// </summary>
        public ShortcutType ShortcutTypeAssigned
        {
            get { return _shortcuTypeAssigned; }
            set
            {
                _shortcuTypeAssigned = value;
                NotifyPropertyChanged("ShortcutTypeAssigned");
            }
        }
        #endregion

        /// <summary>
        /// Read-only; the color picker window receives this instance.
        /// </summary>
        public SoundTrackerConfig SoundTrackerConfig
        {
            get { return _soundTracker; }
        }

        /// <summary>
        /// Native client handle from SoundTrackerDisplay.Init; every SoundTrackerDisplay call takes
        /// it, and the finalizer releases it with Uninit.
        /// </summary>
        IntPtr _pGfxClient = IntPtr.Zero;
        /// <summary>
        /// Frame buffer allocated on the first tick that reports a positive size, reused for later
        /// frames, and freed and zeroed in Uninitialize.
        /// </summary>
        IntPtr _pScreenUnmanagedMemoryPnt = IntPtr.Zero;
        /// <summary>
        /// Time of the last position update, used to throttle MouseMove.
        /// </summary>
        DateTime _dateTimeReference = DateTime.Now;

        #endregion

        #region Constructor
        public SoundTrackerSettings()
        {
            InitializeComponent();

            _soundTracker = new SoundTrackerConfig();
            // The native client is created before any load, so it outlives every Initialize and
            // Uninitialize pair.
            _pGfxClient = SoundTrackerDisplay.Init(true);

            // Reading the device here sets IsRenderDefaultDeviceCompatible, and with it
            // ShowAtStartup, before the control is first loaded.
            UpdateDefaultDevice();
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the control, not on Unloaded.
        /// </summary>
        ~SoundTrackerSettings()
        {
            SoundTrackerDisplay.Uninit(_pGfxClient);
        }

        private void Initialize()
        {
            _mmDeviceEnumerator = new MMDeviceEnumerator();
            // Endpoint events now reach OnDefaultDeviceChanged, which moves the device update onto
            // the UI dispatcher.
            _mmDeviceEnumerator.RegisterEndpointNotificationCallback(this);

            _soundTracker.Initialize();
            // Lets a Size change in the config trigger the position clamping in
            // SoundTracker_PropertyChanged.
            _soundTracker.PropertyChanged += SoundTracker_PropertyChanged;

            // Needs the control to be in a window; otherwise the method finds no HwndSource and
            // returns without starting anything.
            StartSoundTrackerDisplayUpdate();

            //if this is the first time we open the popup, the value must be false because we don't want it to reopen the popup at
            //application launch
            if (ShowAtStartup && _isInit == false)
            {
                AppSettings.ShowSoundTrackerPopUpAtStartup = false;
            }

            // Lets shortcut conflicts reported by the shortcut control open the confirmation
            // popup.
            ONOffShortcutControl.PropertyChanged += ONOffShortcutControl_PropertyChanged;

            _isInit = true;
        }

        private void Uninitialize()
        {
            // Because of this guard, a second Unloaded without a Loaded in between does nothing.
            if (_isInit) 
            {
                if (_pScreenUnmanagedMemoryPnt != IntPtr.Zero) 
                {
                    // Zeroing the pointer makes the first tick after the next load allocate a new
                    // buffer sized to the frame at that time.
                    Marshal.FreeHGlobal(_pScreenUnmanagedMemoryPnt);
                    _pScreenUnmanagedMemoryPnt = IntPtr.Zero;
                }
                if (_mmDeviceEnumerator != null) 
                {
                    _mmDeviceEnumerator.UnregisterEndpointNotificationCallback(this);
                    // Initialize creates a new enumerator on the next load.
                    _mmDeviceEnumerator.Dispose();
                    _mmDeviceEnumerator = null;
                }

                StopSoundTrackerDisplayUpdate();

                TestToggleButton.Stop();

                _isInit = false;
                // Clears any pending confirmation so the popup does not reappear on the next load.
                ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
                ShowConfirmationShortcutPopup = false;


                ONOffShortcutControl.PropertyChanged -= ONOffShortcutControl_PropertyChanged;

                //this window should be closed instead of disposed if there is still a reference to it -- to prevent NPE
                if(_colorPickerWindow != null)
                {
                    _colorPickerWindow.Close();
                }
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// The device where sound tracker will be applied to
        /// You can set a device to not applying it to a device which is not the default one
        /// </summary>
        public AudioDeviceManager.AudioDevice RenderDefaultDevice
        {
            get { return _RenderDefaultDevice; }
            set
            {
                _RenderDefaultDevice = value;
                NotifyPropertyChanged("RenderDefaultDevice");
                // Compatibility is recomputed after every assignment, including an assignment of
                // null.
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }

        public bool IsRenderDefaultDeviceCompatible
        {
            get { return _isRenderDefaultDeviceCompatible; }
            set
            {
                _isRenderDefaultDeviceCompatible = value;
                NotifyPropertyChanged("IsRenderDefaultDeviceCompatible");
                // ShowAtStartup is notified as well because its getter depends on compatibility.
                NotifyPropertyChanged("ShowAtStartup");
            }
        }

        private void UpdateRenderDefaultDeviceCompatibleState()
        {
            // The App decides whether the device is compatible.
            IsRenderDefaultDeviceCompatible = ((App)Application.Current).IsCompatible(RenderDefaultDevice);
        }

        /// <summary>
        /// The getter is true only when the stored setting is true and the device is compatible.
        /// For example, with the setting true and an incompatible device it returns false. The
        /// setter stores the value whatever the compatibility.
        /// </summary>
        public bool ShowAtStartup
        {
            get
            {
                bool res = false;

                if (AppSettings.ShowSoundTrackerPopUpAtStartup == true)
                {
                    res = IsRenderDefaultDeviceCompatible;
                }

                return res;
            }

            set
            {
                AppSettings.ShowSoundTrackerPopUpAtStartup = value;
                NotifyPropertyChanged("ShowAtStartup");
            }
        }

        private void StartSoundTrackerDisplayUpdate()
        {
            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this.SoundTrackerDisplayImage);

            if (hwndSource == null)
                return;

            HwndSource parentHwndSource = (HwndSource)PresentationSource.FromVisual(this.SoundTrackerDisplayBorder);
            // The border's size, truncated to whole units, sets the native render target and the
            // background buffer; the image's window handle is the native target.
            int renderTargetWidth  = (int)SoundTrackerDisplayBorder.ActualWidth;
            int renderTargetHeight = (int)SoundTrackerDisplayBorder.ActualHeight;
            // Four bytes per pixel matches the Bgra32 format of _displayImage and the w * 4 stride
            // used on each tick.
            int BPP = 4; // bytes per pixels

            SoundTrackerDisplay.SetTarget(_pGfxClient, hwndSource.Handle, IntPtr.Zero, renderTargetWidth, renderTargetHeight);

            // background

            int viewSizeByte = 0;
            byte[] bgData;

            try
            {
                // The PNG is decoded at the render target size, so CopyPixels with stride width *
                // 4 fills the buffer. For example, 300x200 gives 240000 bytes with a stride of
                // 1200.
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri("pack://application:,,,/Theme/SoundTrackerScreen.png");
                bitmapImage.DecodePixelWidth = renderTargetWidth;
                bitmapImage.DecodePixelHeight = renderTargetHeight;
                bitmapImage.EndInit();

                bgData = new byte[renderTargetWidth * renderTargetHeight * BPP];
                // Marshal.SizeOf of a byte is 1, so this equals bgData.Length.
                viewSizeByte = Marshal.SizeOf(bgData[0]) * bgData.Length;

                bitmapImage.CopyPixels(bgData, renderTargetWidth * BPP, 0);
            }
            catch (Exception)
            {
                // If loading or copying the PNG throws anything, the background becomes solid red,
                // written byte by byte in B, G, R, A order.
                viewSizeByte = renderTargetWidth * renderTargetHeight * BPP;
                Color backgroundColor = Colors.Red;
                bgData = new byte[viewSizeByte];

                for (int i2 = 0; i2 < viewSizeByte; i2 += BPP)
                {
                    bgData[i2 + 0] = backgroundColor.B;
                    bgData[i2 + 1] = backgroundColor.G;
                    bgData[i2 + 2] = backgroundColor.R;
                    bgData[i2 + 3] = backgroundColor.A;
                }
            }

            // The temporary unmanaged copy lives only for the duration of the SetBackground call.
            IntPtr bgDataPtr = Marshal.AllocHGlobal(viewSizeByte);
            Marshal.Copy(bgData, 0, bgDataPtr, viewSizeByte);
            SoundTrackerDisplay.SetBackground(_pGfxClient, bgDataPtr, renderTargetWidth, renderTargetHeight);
            Marshal.FreeHGlobal(bgDataPtr);
            // Rendering starts only after the target and the background are set.
            SoundTrackerDisplay.Start(_pGfxClient);

            // At 96 DPI, each pixel of the bitmap maps to one device-independent unit of the
            // border.
            _displayImage = new WriteableBitmap((int)SoundTrackerDisplayBorder.ActualWidth, (int)SoundTrackerDisplayBorder.ActualHeight, 96.0, 96.0, PixelFormats.Bgra32, null);
            SoundTrackerDisplayImage.Source = _displayImage;
            SoundTrackerDisplayImage.UpdateLayout();
            SoundTrackerDisplayImage.InvalidateVisual();

            _updateSoundTrackerDisplayTimer = new DispatcherTimer();
            _updateSoundTrackerDisplayTimer.Tick += UpdateSoundTrackerDisplayTimer_Tick;
            _updateSoundTrackerDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 80); // 1000 / 80 ~= 12 fps
            _updateSoundTrackerDisplayTimer.Start();
        }

        private void StopSoundTrackerDisplayUpdate()
        {
            SoundTrackerDisplay.Stop(_pGfxClient);
            _updateSoundTrackerDisplayTimer.Stop();
        }

        /// <summary>
        /// Asks for the frame size first and skips the tick when nothing is ready. It then fetches
        /// the frame into the reused buffer and writes it with stride w * 4; for example, w=300 and
        /// h=200 give a stride of 1200 and 240000 bytes.
        /// </summary>
        private void UpdateSoundTrackerDisplayTimer_Tick(object sender, EventArgs e)
        {
            int actualSize = 0;
            int w = 0;
            int h = 0;

            SoundTrackerDisplay.GetCurrentImageBytes(_pGfxClient, ref actualSize);
            if (actualSize <= 0)
            {
                return;
            }

            // The buffer is sized from the first frame and kept until Uninitialize.
            if (_pScreenUnmanagedMemoryPnt == IntPtr.Zero) // don't allocate memory every frame
            {
                _pScreenUnmanagedMemoryPnt = Marshal.AllocHGlobal(actualSize);
            }

            SoundTrackerDisplay.GetCurrentImage(_pGfxClient, ref w, ref h, _pScreenUnmanagedMemoryPnt);
            // Color byte order in memory: BGRA, WriteableBitmap accept the corresponding color format
            _displayImage.WritePixels(new Int32Rect(0, 0, w, h), _pScreenUnmanagedMemoryPnt, actualSize, w * 4, 0, 0);
            // Assigns the source again so the Image shows the updated bitmap.
            SoundTrackerDisplayImage.Source = _displayImage;
        }

        /// <summary>
        /// Unhooks the previous device, then takes the service's current default and subscribes to
        /// it. Any exception, including the NullReferenceException from subscribing when
        /// DefaultDevice is null, leaves the device set to null.
        /// </summary>
        private void UpdateDefaultDevice()
        {
            CleanDefaultDevice();

            try
            {
                RenderDefaultDevice = App.AudioRenderDevicesService.DefaultDevice;
                RenderDefaultDevice.PropertyChanged += RenderDefaultDevice_PropertyChanged;
            }
            catch
            {
                RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// Unsubscribes before clearing, so an old device no longer triggers compatibility updates.
        /// </summary>
        private void CleanDefaultDevice()
        {
            if (RenderDefaultDevice != null)
            {
                RenderDefaultDevice.PropertyChanged -= RenderDefaultDevice_PropertyChanged;
                RenderDefaultDevice = null;
            }
        }

        /// <summary>
        /// Resets the config at once. After a 300 ms sleep on a worker thread, it raises
        /// KeyboardShortcut on the shortcut control through the UI dispatcher, so the UI thread is
        /// never blocked.
        /// </summary>
        public void Reset()
        {
            _soundTracker.Reset();

            //This delay allow us not to have an exception getting shortcut name from ps because it's not yet ready
            BackgroundWorker loadDataWork = new BackgroundWorker();
            loadDataWork.DoWork += (s, e) =>
            {
                //Delay to me sure ps is available
                Thread.Sleep(300);

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
                {
                    ONOffShortcutControl.NotifyPropertyChanged("KeyboardShortcut");
                }));
            };
            loadDataWork.RunWorkerAsync();
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Dismisses the startup prompt without enabling the tracker and reports 0; OkButton_Click
        /// enables the tracker and reports 1.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ShowAtStartup = false;
            ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ConfirmSoundTrackerActivation, 0);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            SoundTrackerStateCheckBox.IsChecked = true;
            ShowAtStartup = false;
            ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ConfirmSoundTrackerActivation, 1);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninitialize();
        }

        private void SoundTrackerStateCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Reports to analytics only while the control is visible, so state changes while it is
            // hidden are not sent.
            if (IsVisible == true)
            {
                ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateSoundTracker, 1);
            }
        }

        private void SoundTrackerStateCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            TestToggleButton.Stop();

            if (IsVisible == true)
            {
                ((App)Application.Current).AnalyticsTracker.SendAction(Tracker.Action.ActivateSoundTracker, 0);
            }
        }

        #region INotify Implementation
        /// <summary>
        /// Every bound property setter in this control raises its change notification through this
        /// method.
        /// </summary>
        public void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private void SoundTracker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Size")
            {
                // We need to check if the size update made the icon go beyond the area boundaries
                // if so, we change the position to fit in the screen
                double gridLen = GetZoneLength();
                // Position is center-relative in [-1, 1], so half the zone in those units equals
                // gridLen / border size. For example, with a 400x200 border and scale 0.5, gridLen
                // is 100, giving offsets 0.25 and 0.5; a position of (0.9, -0.8) is clamped to
                // (0.75, -0.5).
                double horizontalPosOffset = gridLen / _displayBorderWidth;
                double verticalPosOffset = gridLen / _displayBorderHeight;

                double horizontalPos = _soundTracker.Position.Item1;
                double verticalPos = _soundTracker.Position.Item2;

                if (horizontalPos < 0 && horizontalPos < horizontalPosOffset - 1)
                {
                    horizontalPos = horizontalPosOffset - 1;
                }
                else if (horizontalPos > 0 && horizontalPos > 1 - horizontalPosOffset)
                {
                    horizontalPos = 1 - horizontalPosOffset;
                }

                if (verticalPos < 0 && verticalPos < verticalPosOffset - 1)
                {
                    verticalPos = verticalPosOffset - 1;
                }
                else if (verticalPos > 0 && verticalPos > 1 - verticalPosOffset)
                {
                    verticalPos = 1 - verticalPosOffset;
                }

                _soundTracker.Position = new Tuple<double, double>(horizontalPos, verticalPos);
            }
        }

        public void RenderDefaultDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a "NahimicType" change affects compatibility.
            if (e.PropertyName == "NahimicType")
            {
                UpdateRenderDefaultDeviceCompatibleState();
            }
        }

        /// <summary>
        /// Opens the popup only when the shortcut control reports a type that is already assigned
        /// and asks for confirmation.
        /// </summary>
        private void ONOffShortcutControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ShortcutTypeAlreadyAssigned" &&
                ONOffShortcutControl.IsNeedingConfirmation == true)
            {
                ShortcutTypeAssigned = ONOffShortcutControl.ShortcutTypeAlreadyAssigned;
                ShowConfirmationShortcutPopup = true;
            }
        }
        #endregion

        #region IMMNotificationClient event handler
        /// <summary>
        /// Flow, role and device id are ignored: any default-device change, for capture or render,
        /// makes the control read the render default again.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            //This is needed for IMMNotificationClient
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                lock (this)
                {
                    UpdateDefaultDevice();
                }
            }));
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            // Nothing to do here
        }

        public void OnDeviceRemoved(string deviceId)
        {
            // Nothing to do here
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // Nothing to do here
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Nothing to do here
        }
        #endregion

        /// <summary>
        /// Hands the hyperlink's NavigateUri string to Process.Start.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;

            Process.Start(link.NavigateUri.ToString());
        }

        /// <summary>
        /// For example, a 400x200 border with ControlScale 0.5 gives 100.
        /// </summary>
        private double GetZoneLength()
        {
            // Equals to the length in case shape are squares
            return Math.Min(_displayBorderWidth, _displayBorderHeight) * _soundTracker.ControlScale * 1.0;
        }

        /// <summary>
        /// PointToScreen gives device pixels, the same units GetCursorPos uses, so the values can
        /// differ from ActualWidth under DPI scaling. For example, at 125% a width of 400 measures
        /// 500.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Point absolutePosition = SoundTrackerDisplayBorder.PointToScreen(new Point(0, 0));
            Point absolutePositionEnd = SoundTrackerDisplayBorder.PointToScreen(new Point(SoundTrackerDisplayBorder.ActualWidth, SoundTrackerDisplayBorder.ActualHeight));
            _displayBorderWidth = (absolutePositionEnd.X - absolutePosition.X);
            _displayBorderHeight = (absolutePositionEnd.Y - absolutePosition.Y);
        }

        private void SetPosition(Point currentPoint, Point refPoint)
        {
            // The zone's center is kept between half a zone and the border size minus half a zone,
            // then mapped to [-1, 1] around the middle. For a 400x200 border with a zone of 100, a
            // cursor offset of (30, 120) becomes (50, 120), which maps to (-0.75, 0.2).
            double gridLenDiv2 = GetZoneLength() / 2;

            // First we take the boundaries inside which the position is considered absolute. The zone's center must not go beyond those boundaries.
            double xPos = Math.Min(Math.Max(currentPoint.X - refPoint.X, gridLenDiv2), _displayBorderWidth - gridLenDiv2);
            double yPos = Math.Min(Math.Max(currentPoint.Y - refPoint.Y, gridLenDiv2), _displayBorderHeight - gridLenDiv2);

            double displayBorderWidthDiv2 = _displayBorderWidth /  2;
            double displayBorderHeightDiv2 = _displayBorderHeight / 2;

            // Relative position in [-1, 1] from the center of the display area
            xPos = ((xPos - displayBorderWidthDiv2) / displayBorderWidthDiv2);
            yPos = ((yPos - displayBorderHeightDiv2) / displayBorderHeightDiv2);

            this._soundTracker.Position = new Tuple<double, double>(xPos, yPos);
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_isSelected == false)
            {
                return;
            }
            
            // Moves the zone at most once every 40 ms, about 25 times a second, while a drag is
            // active.
            if(DateTime.Now.Subtract(_dateTimeReference).TotalMilliseconds > _positionRefreshMillisecond)
            {
                POINT lpPoint;
                GetCursorPos(out lpPoint);//We use a different function to get the mouse position otherwise e.GetPosition(this) had a jerky movement

                // The border origin in screen pixels, the same units as the cursor position.
                Point absolute = SoundTrackerDisplayBorder.PointToScreen(new Point(0,0));

                SetPosition(new Point(lpPoint.X, lpPoint.Y), absolute);
                _dateTimeReference = DateTime.Now;
            }
        }

        /// <summary>
        /// The hit test uses strict bounds, so a press exactly on the border edge does not start a
        /// drag. The timestamp is reset in every case, so the first move waits the full throttle
        /// interval.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            POINT lpPoint;
            GetCursorPos(out lpPoint);
            Point absolute = SoundTrackerDisplayBorder.PointToScreen(new Point(0, 0));

            if (lpPoint.X > absolute.X && lpPoint.X < absolute.X + _displayBorderWidth
                && lpPoint.Y > absolute.Y && lpPoint.Y < absolute.Y + _displayBorderHeight)
            {
                _isSelected = true;
                SetPosition(new Point(lpPoint.X, lpPoint.Y), absolute);
            }

            _dateTimeReference = DateTime.Now;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button ends the drag.
            _isSelected = false;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving the control also ends the drag, so a release outside the control leaves no
            // drag active.
            _isSelected = false;
        }

        /// <summary>
        /// Creates the picker once, owned by this control's window, and shows the existing one on
        /// later clicks, restored from minimized and brought to the front.
        /// </summary>
        private void SetColorButton_Click(object sender, RoutedEventArgs e)
        {
            if (_colorPickerWindow == null)
            {
                _colorPickerWindow = new ColorPickerWindow(this.SoundTrackerConfig);
                _colorPickerWindow.Owner = Window.GetWindow(this);
                _colorPickerWindow.Unloaded += _colorPickerWindow_Unloaded;                
            }
            _colorPickerWindow.WindowState = System.Windows.WindowState.Normal;
            _colorPickerWindow.Show();
            _colorPickerWindow.Activate();
        }

        /// <summary>
        /// Clearing the reference makes the next click create a new window.
        /// </summary>
        private void _colorPickerWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            _colorPickerWindow = null;
        }

        /// <summary>
        /// Cancels a capture that is waiting for confirmation, then resets the popup state.
        /// </summary>
        private void CloseShortcutPopup_Click(object sender, RoutedEventArgs e)
        {
            if(ONOffShortcutControl.IsNeedingConfirmation == true)
            {
                ONOffShortcutControl.CancelShortcutCapture();
            }

            ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
            ShowConfirmationShortcutPopup = false;
        }

        /// <summary>
        /// Applies the pending shortcut and passes it to CheckOrReplaceShortcut before closing the
        /// popup.
        /// </summary>
        private void OKShortcutPopup_Click(object sender, RoutedEventArgs e)
        {
            if (ONOffShortcutControl.IsNeedingConfirmation == true)
            {
                ONOffShortcutControl.SetShortcut(ONOffShortcutControl.ShorcutToSetIfConfirm);
                ONOffShortcutControl.CheckOrReplaceShortcut(ONOffShortcutControl.ShorcutToSetIfConfirm, false);
            }            

            ShortcutTypeAssigned = ShortcutType.ShortCutTypeNum;
            ShowConfirmationShortcutPopup = false;
        }

        /// <summary>
        /// Sequential layout with two 32-bit ints matches the Win32 POINT that GetCursorPos fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
            
            /// <summary>
            /// Lets a POINT be used where a WPF Point is expected.
            /// </summary>
            public static implicit operator Point(POINT point)
            {
                return new Point(point.X, point.Y);
            }
        }

        /// <summary>
        /// Returns the cursor position in screen pixel coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(out POINT lpPoint);
    }
}
