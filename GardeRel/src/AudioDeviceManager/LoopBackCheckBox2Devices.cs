/*
 * Turns a checkbox into a switch for the capture loopback state of up to two audio endpoints,
 * named by the MMDeviceId1 and MMDeviceId2 dependency properties. All instances share one static
 * device manager. The shown state is read from the devices on Loaded and whenever either ID
 * changes, and it is checked when either device reports loopback on. Checking or unchecking writes
 * that state to each ID that is not null.
 */
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManagerLib;


namespace AudioDeviceManager
{
    public class LoopBackCheckBox2Devices : System.Windows.Controls.CheckBox
    {
        /// <summary>
        /// Created once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly AudioDeviceManagerCOM _sDevManager;

        public LoopBackCheckBox2Devices()
        {
            this.Loaded += new RoutedEventHandler(LoopBackCheckBox2Devices_Loaded);

            this.Checked += new RoutedEventHandler(LoopBackCheckBox2Devices_Checked);
            this.Unchecked += new RoutedEventHandler(LoopBackCheckBox2Devices_Unchecked);

            this.IsEnabled = true;
        }

        static LoopBackCheckBox2Devices()
        {
            _sDevManager = new AudioDeviceManagerCOMClass();
            // Both properties use the same callback, so a change to either ID re-reads the state
            // of both devices.
            MMDeviceId1Property = DependencyProperty.Register("MMDeviceId1", typeof(string), typeof(LoopBackCheckBox2Devices), new PropertyMetadata(OnMMDeviceIdChanged));
            MMDeviceId2Property = DependencyProperty.Register("MMDeviceId2", typeof(string), typeof(LoopBackCheckBox2Devices), new PropertyMetadata(OnMMDeviceIdChanged));
        }
        public static readonly DependencyProperty MMDeviceId1Property;
        public static readonly DependencyProperty MMDeviceId2Property;

        public string MMDeviceId1
        {
            get { return (string)GetValue(MMDeviceId1Property); }
            set { SetValue(MMDeviceId1Property, value); }
        }

        public string MMDeviceId2
        {
            get { return (string)GetValue(MMDeviceId2Property); }
            set { SetValue(MMDeviceId2Property, value); }
        }

        private static void OnMMDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LoopBackCheckBox2Devices checkBox = (LoopBackCheckBox2Devices)d;
            checkBox.UpdateState();
        }

        void LoopBackCheckBox2Devices_Unchecked(object sender, RoutedEventArgs e)
        {
            // With neither ID set, a toggle writes nothing to any device.
            if(MMDeviceId1 == null && MMDeviceId2 == null)
            {
                return;
            }

            if(MMDeviceId1 != null)
            {
                // Each non-null ID is written on its own, so a single set ID still gets updated.
                _sDevManager.SetCaptureLoopbackState(MMDeviceId1, false);
            }
            if(MMDeviceId2 != null)
            {
                _sDevManager.SetCaptureLoopbackState(MMDeviceId2, false);
            }
        }

        void LoopBackCheckBox2Devices_Checked(object sender, RoutedEventArgs e)
        {
            if (MMDeviceId1 == null && MMDeviceId2 == null)
            {
                return;
            }

            if (MMDeviceId1 != null)
            {
                _sDevManager.SetCaptureLoopbackState(MMDeviceId1, true);
            }
            if (MMDeviceId2 != null)
            {
                _sDevManager.SetCaptureLoopbackState(MMDeviceId2, true);
            }
        }

        void LoopBackCheckBox2Devices_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateState();
        }

        /// <summary>
        /// Derives IsChecked from the devices. For example, device 1 off and device 2 on gives
        /// true.
        /// </summary>
        void UpdateState()
        {
            if (MMDeviceId1 == null && MMDeviceId2 == null)
            {
                // This can raise Unchecked, whose handler returns at once because both IDs are
                // null.
                this.IsChecked = false;
                return;
            }

            bool loopback1 = false;
            bool loopback2 = false;
            if (MMDeviceId1 != null)
            {
                _sDevManager.GetCaptureLoopbackState(MMDeviceId1, out loopback1);
            }
            if (MMDeviceId2 != null)
            {
                _sDevManager.GetCaptureLoopbackState(MMDeviceId2, out loopback2);
            }
            // A change here raises Checked or Unchecked, which writes the value back to every set
            // ID. With device 1 off and device 2 on, the box becomes checked and loopback is
            // turned on for both devices.
            this.IsChecked = loopback1 || loopback2;
        }
    }
}
