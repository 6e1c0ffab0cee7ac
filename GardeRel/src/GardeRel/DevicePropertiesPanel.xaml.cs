/*
 * Shows one audio endpoint, chosen by the MMDeviceID dependency property, to data bindings. Each
 * ID change disposes the previous AudioDevice wrapper, builds a new one and its effects
 * controller, sets DataFlow and IsStereo, and raises PropertyChanged for each. Change
 * notifications from the device then keep IsStereo current. When the device's type turns to
 * Microphone, beam forming is switched off.
 */
using NAudio.CoreAudioApi;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for DevicePropertiesPanel.xaml
    /// </summary>
    public partial class DevicePropertiesPanel : UserControl,INotifyPropertyChanged
    {
        #region Dependency properties

        /// <summary>
        /// The callback rebuilds the device on every change of the ID, including a change to null.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), 
            typeof(DevicePropertiesPanel),
            new PropertyMetadata(OnMMDeviceIdPropertyChanged));
        
        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        #endregion

        /// <summary>
        /// Owned by the panel; it is disposed when the ID changes again.
        /// </summary>
        public AudioDeviceManager.AudioDevice Device
        {
            get;
            private set;
        }

        /// <summary>
        /// Built from Device, and null while no device is set.
        /// </summary>
        public AudioDeviceManager.DaltazoFxController RtkFxController
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds the ID last passed to UpdateDevice, and is also overwritten in the Loaded handler.
        /// </summary>
        private string m_MMDeviceID = null;
        /// <summary>
        /// Stays Render until a device supplies its own data flow.
        /// </summary>
        private DataFlow m_currentDataFlow = DataFlow.Render;
        private bool m_isStereo = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public DevicePropertiesPanel()
        {
            this.InitializeComponent();
            // With this handler attached, PropertyChanged is never null, so NotifyPropertyChanged
            // always raises the event.
            this.PropertyChanged += OnPropertyChanged;
            this.Loaded += DevicePropertiesPanel_Loaded;
        }

        /// <summary>
        /// The previous device is unsubscribed and disposed, and both properties are cleared
        /// first. A null id leaves them null but still raises both notifications.
        /// </summary>
        void UpdateDevice(string deviceId)
        {
            // Unsubscribes before Dispose, so later notifications from the old device no longer
            // reach this panel.
            if (Device != null)
            {
                Device.PropertyChanged -= Device_PropertyChanged;
                Device.Dispose();
            }
            Device = null;
            RtkFxController = null;
            m_MMDeviceID = deviceId;
            if(m_MMDeviceID != null)
            {
                Device = new AudioDeviceManager.AudioDevice(m_MMDeviceID);
                // Goes through the property setter so the DataFlow notification is raised.
                DataFlow = Device.DataFlow;
                UpdateStereoState();
                Device.PropertyChanged += Device_PropertyChanged;
                // Built last, after the subscription, from the fully set up device.
                RtkFxController = AudioDeviceManager.DaltazoFxController.BuildController(Device);
            }
            NotifyPropertyChanged("Device");
            NotifyPropertyChanged("RtkFxController");
        }

        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DevicePropertiesPanel panel = (DevicePropertiesPanel)d;
            panel.UpdateDevice(panel.MMDeviceID);
        }

        void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new mixer format may change the channel count, so stereo is recomputed.
            if(e.PropertyName == "MixerFormat")
            {
                UpdateStereoState();
            }
            else if(e.PropertyName == "NahimicType" && Device != null && Device.NahimicType == AudioDeviceManager.EAudioDeviceType.Microphone)
            {
                // Beam forming is switched off only when a controller exists and reports itself
                // valid.
                if (RtkFxController != null && RtkFxController.IsValid == true)
                {
                    RtkFxController.BeamFormingState = false;
                }
            }
        }

        private static void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void UpdateStereoState()
        {
            // Both the mixer and the endpoint volume must have exactly two channels. Two and two
            // gives stereo, while two and six does not.
            bool mixerIsStereo = (Device.MixerFormat.Channels == 2);
            bool endpointIsStereo = (Device.GetMMDevice().AudioEndpointVolume.Channels.Count == 2);
            IsStereo = mixerIsStereo && endpointIsStereo;
        }

        void DevicePropertiesPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the ID without rebuilding the device; only the property callback runs
            // UpdateDevice.
            m_MMDeviceID = MMDeviceID;
        }

        public DataFlow DataFlow
        {
            get
            {
                return m_currentDataFlow;
            }
            set
            {
                m_currentDataFlow = value;
                NotifyPropertyChanged("DataFlow");
            }
        }

        public bool IsStereo
        {
            get
            {
                return m_isStereo;
            }
            set
            {
                m_isStereo = value;
                NotifyPropertyChanged("IsStereo");
            }
        }

        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
