/*
 * Shows up to five level sliders for one audio device, chosen by the MMDeviceID dependency
 * property. When the property changes or the control loads, the handler on the previous device is
 * detached, a device is resolved and its PropertyChanged event is subscribed. A MixerFormat
 * notification enables sliders by channel count and sets their positions. A level notification
 * moves the one matching slider through the Dispatcher. Device levels run from 0 to 1 and Scale
 * maps them onto each slider's Minimum..Maximum, while Unloaded detaches the handler.
 */
using AudioDeviceManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GardeRel
{
    public partial class ChannelMixer : UserControl
    {
        /// <summary>
        /// Registering with a change callback means every new value, from a XAML binding or from
        /// code, runs OnMMDeviceIdPropertyChanged, which resolves the device again and
        /// resubscribes.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
                    DependencyProperty.Register("MMDeviceID", typeof(string), typeof(ChannelMixer),
                    new PropertyMetadata(new PropertyChangedCallback(OnMMDeviceIdPropertyChanged)));

        /// <summary>
        /// Copy of MMDeviceID taken in Loaded and in the change callback, just before the device is
        /// resolved.
        /// </summary>
        private string m_MMDeviceID = null;

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        #region Controls constructors and cleanup

        /// <summary>
        /// Set to true once the constructor has loaded the XAML and hooked Loaded and Unloaded.
        /// </summary>
        bool isLoaded = false;

        public ChannelMixer()
        {
            if (!isLoaded)
            {
                InitializeComponent();
                // Subscribing in Loaded and dropping in Unloaded keeps a control that has been
                // removed from the tree from receiving device events.
                this.Loaded += this.ChannelMixer_Loaded;
                this.Unloaded += this.ChannelMixer_Unloaded;
            }
            isLoaded = true;
        }

        /// <summary>
        /// Unsubscribes before dropping the reference; otherwise the old device would keep calling
        /// into this control after a switch. Nulling the field makes a repeated call do nothing.
        /// </summary>
        private void CleanDefaultDevice()
        {
            if (_currentAudioDevice != null)
            {
                _currentAudioDevice.PropertyChanged -= _currentAudioDevice_PropertyChanged;

                _currentAudioDevice = null;
            }
        }

        #endregion

        #region UI

        /// <summary>
        /// Channel count picks the sliders: 4 enables channel1 (front) and channel4 (rear); 6 adds
        /// channel2 (center) and channel3 (subwoofer); 8 adds channel5 (side); any other count
        /// leaves all disabled. A level the device does not report leaves that slider at its
        /// previous value.
        /// </summary>
        private void UpdateSlider(int nbchannels)
        {
            // Starting from all disabled turns off sliders left from a wider format, e.g. going
            // from 8 to 4 channels disables channel2, channel3 and channel5.
            DisableSlider();

            switch (nbchannels)
            {
                case 4:
                    channel1.IsEnabled = true;
                    channel4.IsEnabled = true;

                    channel1.UpdateAudioDevice();
                    channel4.UpdateAudioDevice();

                    // Needs _currentAudioDevice to be non-null; this method is only reached from
                    // that device's PropertyChanged handler.
                    if (_currentAudioDevice.HasFrontLevel())
                    {
                        channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                    }

                    if (_currentAudioDevice.HasRearLevel())
                    {
                        channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                    }
                    break;
                case 6:
                    channel1.IsEnabled = true;
                    channel2.IsEnabled = true;
                    channel3.IsEnabled = true;
                    channel4.IsEnabled = true;

                    channel1.UpdateAudioDevice();
                    channel2.UpdateAudioDevice();
                    channel3.UpdateAudioDevice();
                    channel4.UpdateAudioDevice();

                    if (_currentAudioDevice.HasFrontLevel())
                    {
                        channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                    }
                    if (_currentAudioDevice.HasCenterLevel())
                    {
                        channel2.Value = Scale(_currentAudioDevice.CenterLevel, 0, 1, channel2.Minimum, channel2.Maximum);
                    }
                    if (_currentAudioDevice.HasSubwooferLevel())
                    {
                        channel3.Value = Scale(_currentAudioDevice.SubwooferLevel, 0, 1, channel3.Minimum, channel3.Maximum);
                    }
                    if (_currentAudioDevice.HasRearLevel())
                    {
                        channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                    }
                    break;
                case 8:
                    channel1.IsEnabled = true;
                    channel2.IsEnabled = true;
                    channel3.IsEnabled = true;
                    channel4.IsEnabled = true;
                    channel5.IsEnabled = true;

                    channel1.UpdateAudioDevice();
                    channel2.UpdateAudioDevice();
                    channel3.UpdateAudioDevice();
                    channel4.UpdateAudioDevice();
                    channel5.UpdateAudioDevice();

                    if (_currentAudioDevice.HasFrontLevel())
                    {
                        channel1.Value = Scale(_currentAudioDevice.FrontLevel, 0, 1, channel1.Minimum, channel1.Maximum);
                    }
                    if (_currentAudioDevice.HasCenterLevel())
                    {
                        channel2.Value = Scale(_currentAudioDevice.CenterLevel, 0, 1, channel2.Minimum, channel2.Maximum);
                    }
                    if (_currentAudioDevice.HasSubwooferLevel())
                    {
                        channel3.Value = Scale(_currentAudioDevice.SubwooferLevel, 0, 1, channel3.Minimum, channel3.Maximum);
                    }
                    if (_currentAudioDevice.HasRearLevel())
                    {
                        channel4.Value = Scale(_currentAudioDevice.RearLevel, 0, 1, channel4.Minimum, channel4.Maximum);
                    }
                    if (_currentAudioDevice.HasSideLevel())
                    {
                        channel5.Value = Scale(_currentAudioDevice.SideLevel, 0, 1, channel5.Minimum, channel5.Maximum);
                    }
                    break;

                default:
                    DisableSlider();
                    break;
            }
        }

        /// <summary>
        /// Linear map from MinValue..MaxValue onto MinScaledValue..MaxScaledValue. Example: 0.25 on
        /// 0..1 into a 0..100 slider gives (0.25-0)/(1-0)=0.25, then 0.25*100+0=25. Inputs outside
        /// the source range extrapolate past the target range. Every caller passes 0 and 1 as the
        /// source range.
        /// </summary>
        static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            Double scaledValue = (value - MinValue) / (MaxValue - MinValue);
            return scaledValue * (MaxScaledValue - MinScaledValue) + MinScaledValue;
        }

        /// <summary>
        /// Only disables the sliders; their values stay as they were.
        /// </summary>
        private void DisableSlider()
        {
            channel1.IsEnabled = false;
            channel2.IsEnabled = false;
            channel3.IsEnabled = false;
            channel4.IsEnabled = false;
            channel5.IsEnabled = false;
        }

        #endregion

        #region Property Change Property

        // Retrieve the matching device to the string id:
        // the default capture device if it matches, otherwise the default render device
        private AudioDeviceManager.AudioDevice _currentAudioDevice;
        /// <summary>
        /// Only the default capture device is compared. Any other ID, including that of a capture
        /// device that is not the default, resolves to the default render device.
        /// </summary>
        static private AudioDeviceManager.AudioDevice GetAudioDevice(string MMDeviceID)
        {
            // if it exists and is the default device return it
            if (App.AudioCaptureDevicesService.DefaultDevice != null &&
                App.AudioCaptureDevicesService.DefaultDevice.ID == MMDeviceID)
            {
                return App.AudioCaptureDevicesService.DefaultDevice;

            }


            // if non existing returns the default device
            return App.AudioRenderDevicesService.DefaultDevice;
        }

        /// <summary>
        /// MMDeviceID may be set before loading, and Unloaded drops the subscription, so resolving
        /// again here restores it when the control returns to the tree.
        /// </summary>
        private void ChannelMixer_Loaded(object sender, RoutedEventArgs e)
        {
            CleanDefaultDevice();

            m_MMDeviceID = MMDeviceID;

            if (m_MMDeviceID != null)
            {
                _currentAudioDevice = GetAudioDevice(m_MMDeviceID);

                _currentAudioDevice.PropertyChanged += _currentAudioDevice_PropertyChanged;
            }
        }

        /// <summary>
        /// Keeps the device reference; the next Loaded calls CleanDefaultDevice, which unsubscribes
        /// again harmlessly and clears it before resolving anew.
        /// </summary>
        void ChannelMixer_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_currentAudioDevice != null)
            {
                _currentAudioDevice.PropertyChanged -= _currentAudioDevice_PropertyChanged;
            }
        }

        /// <summary>
        /// Unlike Loaded, a null ID here also disables all sliders. A new device does not enable
        /// any slider yet; that waits for its next MixerFormat notification.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChannelMixer channelMixerUserControl = (ChannelMixer)d;

            channelMixerUserControl.CleanDefaultDevice();

            channelMixerUserControl.m_MMDeviceID = channelMixerUserControl.MMDeviceID;

            if (channelMixerUserControl.m_MMDeviceID != null)
            {
                channelMixerUserControl._currentAudioDevice = GetAudioDevice(channelMixerUserControl.m_MMDeviceID);

                channelMixerUserControl._currentAudioDevice.PropertyChanged += channelMixerUserControl._currentAudioDevice_PropertyChanged;
            }
            else
            {
                channelMixerUserControl.DisableSlider();
            }
        }

        void _currentAudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The format change updates the sliders directly in this handler, without the
            // Dispatcher hop used for level changes.
            if (e.PropertyName == "MixerFormat")
            {
                UpdateSlider(_currentAudioDevice.MixerFormat.Channels);
                return;
            }

            // The five names map one to one onto channel1 to channel5; any other property name is
            // ignored.
            List<string> propertiesToUpdate = new List<string> { "FrontLevel", "CenterLevel", "SubwooferLevel", "RearLevel", "SideLevel" };
            if (propertiesToUpdate.Contains(e.PropertyName))
            {
                // A separate thread blocks on Dispatcher.Invoke so the thread raising the event
                // does not wait for the UI, while the slider itself is still changed on the UI
                // thread.
                ThreadStart updateUI = delegate
                {
                this.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(
                () =>
                {
                    // The level is read when the dispatched callback runs, not when the event
                    // fired, so the slider shows the device's value at that moment. A device
                    // cleared in between leaves the sliders as they are.
                    if (_currentAudioDevice == null) { return; }
                    float value = 0;
                    double volume;

                // Update the UI
                switch (e.PropertyName)
                    {
                        case "FrontLevel":
                            value = _currentAudioDevice.FrontLevel;
                            volume = Scale(value, 0, 1, channel1.Minimum, channel1.Maximum);
                            channel1.Value = volume;
                            break;
                        case "CenterLevel":
                            value = _currentAudioDevice.CenterLevel;
                            volume = Scale(value, 0, 1, channel2.Minimum, channel2.Maximum);
                            channel2.Value = volume;
                            break;
                        case "SubwooferLevel":
                            value = _currentAudioDevice.SubwooferLevel;
                            volume = Scale(value, 0, 1, channel3.Minimum, channel3.Maximum);
                            channel3.Value = volume;
                            break;
                        case "RearLevel":
                            value = _currentAudioDevice.RearLevel;
                            volume = Scale(value, 0, 1, channel4.Minimum, channel4.Maximum);
                            channel4.Value = volume;
                            break;
                        case "SideLevel":
                            value = _currentAudioDevice.SideLevel;
                            volume = Scale(value, 0, 1, channel5.Minimum, channel5.Maximum);
                            channel5.Value = volume;
                            break;

                        default:
                            break;
                    }
                }));
                };

                // Each level notification starts its own thread, so a burst of notifications
                // queues several Dispatcher calls, each reading the level current when it runs.
                Thread updateUIThread = new Thread(updateUI);
                updateUIThread.DisableComObjectEagerCleanup();
                updateUIThread.Start();
            }
        }
        #endregion
    }
}
