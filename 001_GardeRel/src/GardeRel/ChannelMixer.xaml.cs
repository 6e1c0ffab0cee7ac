/*
 * Drives five channel-level sliders from an AudioDeviceManager.AudioDevice chosen by the
 * MMDeviceID dependency property. A device is built and subscribed both in the property-change
 * callback and in the Loaded handler, each time after CleanDefaultDevice detaches the previous
 * one, so only the most recently built device stays subscribed. A MixerFormat notification
 * re-enables sliders by channel count and copies the current levels into them. A single-level
 * notification refreshes one slider through the UI dispatcher. Scale maps device levels in 0..1
 * onto each slider's Minimum..Maximum range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for ChannelMixer.xaml
    /// </summary>
    public partial class ChannelMixer : UserControl
    {
        /// <summary>
        /// The registered change callback means setting MMDeviceID from XAML, code or a binding
        /// rebuilds the device at once, not only on Loaded.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
            DependencyProperty.Register("MMDeviceID", typeof(string), typeof(ChannelMixer), new PropertyMetadata(OnMMDeviceIdPropertyChanged));

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        /// <summary>
        /// Runs whenever MMDeviceID is set. The previous device is released first. A null ID
        /// disables every slider. A non-null ID only creates and subscribes a device; sliders are
        /// enabled later, when a MixerFormat change arrives.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var channelmixer = (ChannelMixer)d;
            channelmixer.CleanDefaultDevice();
            channelmixer.m_MMDeviceID = channelmixer.MMDeviceID;
            if (channelmixer.m_MMDeviceID != null)
            {
                channelmixer._currentAudioDevice = new AudioDeviceManager.AudioDevice(channelmixer.m_MMDeviceID);
                channelmixer._currentAudioDevice.PropertyChanged += new PropertyChangedEventHandler(channelmixer._currentAudioDevice_PropertyChanged);
            }
            else
            {
                channelmixer.DisableSlider();
            }
        }

        /// <summary>
        /// The last ID that a device was built for; the change callback and the Loaded handler both
        /// copy it from MMDeviceID.
        /// </summary>
        string m_MMDeviceID;
        /// <summary>
        /// Set to true at the end of the constructor.
        /// </summary>
        bool isLoaded;
        /// <summary>
        /// Pointer of the current AudioDevice
        /// </summary>
        AudioDeviceManager.AudioDevice _currentAudioDevice;
        /// <summary>
        /// CTor
        /// </summary>
        public ChannelMixer()
        {
            if (!isLoaded)
            {
                this.InitializeComponent();
                // Because of this subscription, the device is built again on Loaded even if the
                // property callback already built one for the same ID.
                this.Loaded += ChannelMixer_Loaded;
            }
            isLoaded = true;
        }

        /// <summary>
        /// Unsubscribes and disposes the device built for the previous ID or load, so it no
        /// longer updates these sliders.
        /// </summary>
        private void CleanDefaultDevice()
        {
            // The field is null only until the first device is built, for example on a Loaded that
            // comes before any ID is set.
            if (this._currentAudioDevice != null)
            {
                this._currentAudioDevice.PropertyChanged -= _currentAudioDevice_PropertyChanged;
                this._currentAudioDevice.Dispose();
            }
        }

        /// <summary>
        /// Once the control is loaded, it replaces the device with one for the current MMDeviceID
        /// and subscribes to it. Nothing is built if the ID is null.
        /// </summary>
        private void ChannelMixer_Loaded(object sender, RoutedEventArgs e)
        {
            CleanDefaultDevice();
            this.m_MMDeviceID = MMDeviceID;
            if (this.m_MMDeviceID != null)
            {

                this._currentAudioDevice = new AudioDeviceManager.AudioDevice(this.m_MMDeviceID);
                this._currentAudioDevice.PropertyChanged += new PropertyChangedEventHandler(_currentAudioDevice_PropertyChanged);
            }

        }

        private void _currentAudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A MixerFormat change can alter the channel layout, so slider enablement and values
            // are all rebuilt from the new channel count.
            if (e.PropertyName == "MixerFormat")
            {
                UpdateSlider(_currentAudioDevice.MixerFormat.Channels);
            }
            else
            {
                // Only these five level names map to a slider, channel1 to channel5 in this order.
                // Any other property name is ignored.
                List<string> ChannelList = new List<string>() { "FrontLevel", "CenterLevel", "SubwooferLevel", "RearLevel", "SideLevel" };

                if (ChannelList.Contains(e.PropertyName))
                {

                    // The slider is touched only inside Dispatcher.Invoke, which runs the lambda
                    // on the control's UI thread. The short-lived worker thread does the blocking
                    // wait, so the thread that raised the event does not wait for the UI.
                    ThreadStart work = delegate
                        {
                            Dispatcher.Invoke
                                (
                                    DispatcherPriority.DataBind,
                                    new Action
                                        (
                                            () =>
                                            {
                                                double ScaledValue;
                                                float channelvalue = 0;

                                                // The level is read from _currentAudioDevice when
                                                // the lambda runs on the UI thread, not when the
                                                // event fired. A value that changed in between shows
                                                // the newer reading.
                                                switch (e.PropertyName)
                                                {
                                                    case "FrontLevel":
                                                        {
                                                            channelvalue = _currentAudioDevice.FrontLevel;
                                                            // Example: FrontLevel 0.25 on a slider with Minimum
                                                            // 0 and Maximum 100 gives 0.25 * 100 + 0 = 25.
                                                            ScaledValue = Scale(channelvalue, 0, 1, channel1.Minimum, channel1.Maximum);
                                                            channel1.Value = ScaledValue;
                                                            break;
                                                        }
                                                    case "CenterLevel":
                                                        {
                                                            channelvalue = _currentAudioDevice.CenterLevel;
                                                            ScaledValue = Scale(channelvalue, 0, 1, channel2.Minimum, channel2.Maximum);
                                                            channel2.Value = ScaledValue;
                                                            break;
                                                        }
                                                    case "SubwooferLevel":
                                                        {
                                                            channelvalue = _currentAudioDevice.SubwooferLevel;
                                                            ScaledValue = Scale(channelvalue, 0, 1, channel3.Minimum, channel3.Maximum);
                                                            channel3.Value = ScaledValue;
                                                            break;
                                                        }
                                                    case "RearLevel":
                                                        {
                                                            channelvalue = _currentAudioDevice.RearLevel;
                                                            ScaledValue = Scale(channelvalue, 0, 1, channel4.Minimum, channel4.Maximum); ;
                                                            channel4.Value = ScaledValue;
                                                            break;
                                                        }
                                                    case "SideLevel":
                                                        {
                                                            channelvalue = _currentAudioDevice.SideLevel;
                                                            ScaledValue = Scale(channelvalue, 0, 1, channel5.Minimum, channel5.Maximum); ;
                                                            channel5.Value = ScaledValue;
                                                            break;
                                                        }
                                                   
                                                }
                                                    
                                            }
                                        )
                                );
                        };
                    Thread thread = new Thread(work);
                    // Turns off the runtime's eager cleanup of COM wrappers for this worker thread
                    // before it starts.
                    thread.DisableComObjectEagerCleanup();
                    thread.Start();





                }
            }


        }


        /// <summary>
        /// Enables sliders by channel count. Four channels use front and rear (channel1, channel4),
        /// six add center and subwoofer (channel2, channel3), and eight add side (channel5). A
        /// slider gets a new value only when the matching Has check succeeds. Otherwise it is
        /// enabled but keeps its previous value.
        /// </summary>
        private void UpdateSlider(int nbchannels)
        {
            // Starting from all-disabled means a change to fewer channels turns off sliders that
            // the previous layout had enabled, for example channel5 when going from 8 to 6.
            DisableSlider();
            switch (nbchannels)
            {
                case 4:
                    {

                        channel1.IsEnabled = true;
                        channel4.IsEnabled = true;

                        if (_currentAudioDevice.HasFrontLevel())
                            channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                        if (_currentAudioDevice.HasRearLevel())
                            channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                    }
                    break;
                case 6:
                    {
                        channel1.IsEnabled = true;
                        channel2.IsEnabled = true;
                        channel3.IsEnabled = true;
                        channel4.IsEnabled = true;
                        if (_currentAudioDevice.HasFrontLevel())
                            channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                        if (_currentAudioDevice.HasCenterLevel())
                            channel2.Value = Scale(_currentAudioDevice.CenterLevel, 0, 1, channel2.Minimum, channel2.Maximum);
                        if (_currentAudioDevice.HasSubwooferLevel())
                            channel3.Value = Scale(_currentAudioDevice.SubwooferLevel, 0, 1, channel3.Minimum, channel3.Maximum);
                        if (_currentAudioDevice.HasRearLevel())
                            channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                    }

                    break;
                case 8:
                    {
                        channel1.IsEnabled = true;
                        channel2.IsEnabled = true;
                        channel3.IsEnabled = true;
                        channel4.IsEnabled = true;
                        channel5.IsEnabled = true;

                        if (_currentAudioDevice.HasFrontLevel())
                            channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                        if (_currentAudioDevice.HasCenterLevel())
                            channel2.Value = Scale(_currentAudioDevice.CenterLevel, 0, 1, channel2.Minimum, channel2.Maximum);
                        if (_currentAudioDevice.HasSubwooferLevel())
                            channel3.Value = Scale(_currentAudioDevice.SubwooferLevel, 0, 1, channel3.Minimum, channel3.Maximum);
                        if (_currentAudioDevice.HasRearLevel())
                            channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                        if (_currentAudioDevice.HasSideLevel())
                            channel5.Value = Scale(_currentAudioDevice.SideLevel, 0, 1, channel5.Minimum, channel5.Maximum);
                    }
                    break;
                default:
                    // Counts other than 4, 6 or 8, for example 2, leave every slider disabled and
                    // their values unchanged.
                    DisableSlider();
                    break;

            }

        }

        /// <summary>
        /// Linear map from [MinValue, MaxValue] to [MinScaledValue, MaxScaledValue]: the value is
        /// first turned into a fraction, then stretched and shifted. Example: 0.25 from 0..1 onto
        /// -10..10 gives fraction 0.25, then 0.25 * 20 - 10 = -5. Values outside the source range
        /// land outside the target range. Every caller here passes 0 and 1 as the source bounds.
        /// </summary>
        static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            double ScaledValue;

            ScaledValue = (value - MinValue) / (MaxValue - MinValue);
            ScaledValue = (ScaledValue * (MaxScaledValue - MinScaledValue)) + MinScaledValue;

            return ScaledValue;
        }
        /// <summary>
        /// Only enablement changes here. Slider values stay as they were, so a slider that is
        /// enabled again shows its old value until UpdateSlider or a level notification sets it.
        /// </summary>
        private void DisableSlider()
        {
            channel1.IsEnabled = false;
            channel2.IsEnabled = false;
            channel3.IsEnabled = false;
            channel4.IsEnabled = false;
            channel5.IsEnabled = false;
        }


    }
}
