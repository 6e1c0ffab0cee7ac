using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GardeRel
{
    /// <summary>
    /// Slider over the mic boost (in dB) of the device named by MMDeviceID. Its range and step come
    /// from the device, moving it sets the boost, and a boost changed elsewhere moves it.
    /// </summary>
    public class MicBoostSlider : Slider
    {
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(MicBoostSlider), new PropertyMetadata(OnMMDeviceIdPropertyChanged));

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        private AudioDeviceManager.AudioDevice _currentAudioDevice;

        // True while the slider follows the device, so the value is not written back to it.
        bool isUpdating;

        public MicBoostSlider()
        {
            this.IsSnapToTickEnabled = true;
            this.IsEnabled = false;

            this.ValueChanged += new RoutedPropertyChangedEventHandler<double>(MicBoostSlider_ValueChanged);
        }

        /// <summary>
        /// The previous device is released; a null ID leaves the slider disabled.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var currentSlider = (MicBoostSlider)d;

            if (currentSlider._currentAudioDevice != null)
            {
                currentSlider._currentAudioDevice.PropertyChanged -= currentSlider._currentAudioDevice_PropertyChanged;
                currentSlider._currentAudioDevice.Dispose();
                currentSlider._currentAudioDevice = null;
            }

            if (currentSlider.MMDeviceID != null)
            {
                currentSlider._currentAudioDevice = new AudioDeviceManager.AudioDevice(currentSlider.MMDeviceID);

                currentSlider.SliderInit();

                currentSlider._currentAudioDevice.PropertyChanged += currentSlider._currentAudioDevice_PropertyChanged;
            }

            currentSlider.IsEnabled = currentSlider._currentAudioDevice != null;
        }

        private void SliderInit()
        {
            isUpdating = true;
            Minimum = _currentAudioDevice.MicBoostLevelMin;
            Maximum = _currentAudioDevice.MicBoostLevelMax;
            TickFrequency = _currentAudioDevice.MicBoostLevelStepping;
            SmallChange = _currentAudioDevice.MicBoostLevelStepping;
            Value = _currentAudioDevice.MicBoostLevel;
            isUpdating = false;
        }

        void MicBoostSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isUpdating && _currentAudioDevice != null)
            {
                _currentAudioDevice.MicBoostLevel = (float)Value;
            }
        }

        /// <summary>
        /// The device reports a boost change from the audio thread, so the slider is moved on its
        /// own dispatcher.
        /// </summary>
        void _currentAudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MicBoostLevel")
            {
                AudioDeviceManager.AudioDevice device = (AudioDeviceManager.AudioDevice)sender;
                this.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
                {
                    if (device == _currentAudioDevice)
                    {
                        isUpdating = true;
                        Value = device.MicBoostLevel;
                        isUpdating = false;
                    }
                }));
            }
        }
    }
}
