namespace AudioVisualizer
{
    using AudioVisualizerCOMDllLib;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Media;
    
    
    /// <summary>
    /// Image whose source is a D3DImage backed by a surface from the native component; once a
    /// device ID is set, it is redrawn on every WPF frame; an unload pauses the drawing until the
    /// next load.
    /// </summary>
    public class AudioVisualizerImage : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register(
            "MMDeviceID", 
            typeof(string), 
            typeof(AudioVisualizerImage), 
            new FrameworkPropertyMetadata(null, OnMMDeviceIDChanged));

        private System.Windows.Interop.D3DImage m_d3DImage;
        private AudioVisualizerCOMDllLib.AudioVisualizerCOM m_AudioVisualizerCOM;
        /// <summary>
        /// Set while the current ID has a surface to draw on, so a reload starts drawing again.
        /// </summary>
        private bool m_isDrawing;

        public System.String MMDeviceID
        {
            get { return (System.String)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        private static void OnMMDeviceIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            System.Console.WriteLine("OnMMDeviceIDChanged");
            AudioVisualizerImage avi = (AudioVisualizerImage) d;

            string newMMDeviceID = (string)e.NewValue;

            // Drawing for the previous ID stops, so a new ID never adds a second handler.
            CompositionTarget.Rendering -= avi.CompositionTarget_Rendering;
            avi.m_isDrawing = false;

            System.Console.WriteLine("MMDeviceID = [" + newMMDeviceID + "]");
            // The default null ID creates nothing and starts no drawing.
            if (newMMDeviceID != null)
            {
                // The previous ID's native visualizer is released before it is replaced.
                if (avi.m_AudioVisualizerCOM != null && System.Runtime.InteropServices.Marshal.IsComObject(avi.m_AudioVisualizerCOM))
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(avi.m_AudioVisualizerCOM);
                }
                avi.m_AudioVisualizerCOM = new AudioVisualizerCOMDllLib.AudioVisualizerCOMClass();

                System.Console.WriteLine("MMDeviceID = [" + newMMDeviceID + "]");
                if (avi.m_AudioVisualizerCOM == null)
                {
                    avi.m_AudioVisualizerCOM = new AudioVisualizerCOMDllLib.AudioVisualizerCOMClass();
                }

                if (newMMDeviceID != null)
                {
                    avi.m_AudioVisualizerCOM.SetMMDevice(newMMDeviceID);
                }

                int surfacePtr = 0;
                
                System.Console.WriteLine("W = [" + avi.Width + "]");
                System.Console.WriteLine("H = [" + avi.Height + "]");
                // The surface is sized from the explicit Width and Height, not the layout size, so
                // both must be set before the device ID.
                avi.m_AudioVisualizerCOM.GetRenderTarget((int)avi.Width, (int)avi.Height, out surfacePtr);

                // A zero pointer means no surface, so no back buffer is attached and no per-frame
                // drawing starts.
                if (surfacePtr != 0)
                {
                    System.IntPtr pSurface = (System.IntPtr)surfacePtr;

                    // D3DImage only accepts a back buffer while locked.
                    avi.m_d3DImage.Lock();
                    avi.m_d3DImage.SetBackBuffer(System.Windows.Interop.D3DResourceType.IDirect3DSurface9, pSurface);
                    avi.m_d3DImage.Unlock();

                    CompositionTarget.Rendering += avi.CompositionTarget_Rendering;
                    avi.m_isDrawing = true;
                }
            }
        }

        public AudioVisualizerImage()
        {
            m_d3DImage = new System.Windows.Interop.D3DImage();
            this.Source = m_d3DImage;
            this.Loaded += d3dScene_Loaded;
            this.Unloaded += d3dScene_Unloaded;
        }

        private void d3dScene_Loaded(object sender, RoutedEventArgs eventArgs)
        {
            System.Console.WriteLine("Loaded");
            // Drawing that Unloaded stopped starts again, once.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            if (m_isDrawing)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
        }

        /// <summary>
        /// The static Rendering event would otherwise keep an unloaded control alive and drawing.
        /// </summary>
        private void d3dScene_Unloaded(object sender, RoutedEventArgs eventArgs)
        {
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
        }

        private void InvalidateD3DImage()
        {
            m_d3DImage.Lock();

            // Marks the whole back buffer dirty, using the surface's pixel size.
            System.Windows.Int32Rect lockRect = new System.Windows.Int32Rect { X = 0, Y = 0, Height = m_d3DImage.PixelHeight, Width = m_d3DImage.PixelWidth };
            m_d3DImage.AddDirtyRect(lockRect);
            m_d3DImage.Unlock();
        }

        private void CompositionTarget_Rendering(object sender, System.EventArgs e)
        {
            // The native component draws first, so the dirty rect makes WPF copy the finished
            // frame.
            m_AudioVisualizerCOM.Render();
            InvalidateD3DImage();
        }

        private static int s_CallCounter = 0;
    }
}
