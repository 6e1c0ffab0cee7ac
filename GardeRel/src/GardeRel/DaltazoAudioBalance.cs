/*
 * Turns a WPF Slider into a left/right balance control for one Core Audio endpoint, which the
 * MMDeviceID dependency property selects. A device is bound either from the property callback or
 * at Loaded. Binding releases the previous device, opens the new one, reads its channel and master
 * levels into cached fields, sets Value from them and subscribes to volume notifications. Moving
 * the slider runs CalculateVolumesFromBalanceValue, which writes new channel levels to the device.
 * Device notifications are passed to the UI thread, where they refresh the cache and set Value
 * with isUpdating raised, so that change is not written back.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Windows.Threading;

namespace GardeRel
{
    /// <summary>
    /// The constructor fixes the range to -1..1. Negative values lower the right channel, positive
    /// values lower the left, and zero puts both at master volume.
    /// </summary>
    public class DaltazoAudioBalance : Slider
    {
        
        /// <summary>
        /// Each change of this property runs OnMMDeviceIdPropertyChanged, which rebinds the slider
        /// to the new device.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register("MMDeviceID", typeof(string), typeof(DaltazoAudioBalance), new PropertyMetadata(OnMMDeviceIdPropertyChanged));

        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        /// <summary>
        /// Copy of MMDeviceID taken each time a device is bound.
        /// </summary>
        private string m_MMDeviceID;
        /// <summary>
        /// The device currently bound. ReleaseDevice unsubscribes and disposes it before each
        /// rebind.
        /// </summary>
        private AudioDeviceManager.AudioDevice _currentAudioDevice;

        /// <summary>
        /// Stays null until a device is bound; the ValueChanged handler checks it to skip device
        /// writes before then.
        /// </summary>
        private AudioEndpointVolumeChannel _LeftChannel;
        /// <summary>
        /// Null on single-channel endpoints, so only the left channel is written there.
        /// </summary>
        private AudioEndpointVolumeChannel _RightChannel;

        /// <summary>
        /// Cached levels in the 0..1 scalar range of Core Audio. They are written on the UI thread
        /// and read by the notification callback to tell real changes from echoes.
        /// </summary>
        private float _currentLeftChannelVolume;
        private float _currentRightChannelVolume;
        private float _currentMasterVolume;

        private System.ComponentModel.IContainer components;

        
        /// <summary>
        /// Setting MMDeviceID releases the previous device object, binds the control to a new one
        /// and subscribes to its volume notifications. A null ID leaves everything as it was.
        /// </summary>
        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var currentSlider = (DaltazoAudioBalance)d;
            currentSlider.m_MMDeviceID = currentSlider.MMDeviceID;


            if (currentSlider.m_MMDeviceID != null)
            {
                // Must run before _currentAudioDevice is overwritten, because ReleaseDevice
                // reaches the old device only through that field.
                currentSlider.ReleaseDevice();
                currentSlider._currentAudioDevice = new AudioDeviceManager.AudioDevice(currentSlider.m_MMDeviceID);

                // isUpdating is false here, so the Value set inside SliderInit also runs the
                // ValueChanged handler, which writes the computed levels back to the device.
                currentSlider.SliderInit();

                currentSlider._currentAudioDevice.GetMMDevice().AudioEndpointVolume.OnVolumeNotification += currentSlider._currentAudioDevice_VolumeChanged;
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the device object of the previous setup, so it no longer
        /// moves this slider.
        /// </summary>
        private void ReleaseDevice()
        {
            // Null on the first bind, so there is nothing to release.
            if (_currentAudioDevice != null)
            {
                _currentAudioDevice.GetMMDevice().AudioEndpointVolume.OnVolumeNotification -= _currentAudioDevice_VolumeChanged;
                _currentAudioDevice.Dispose();
            }
        }

        /// <summary>
        /// Reads the left, right (when present) and master scalars into the cache, then derives
        /// Value from them through CalculateBalanceValue.
        /// </summary>
        private void SliderInit()
        {
            // Left Channel
            _LeftChannel = _currentAudioDevice.GetMMDevice().AudioEndpointVolume.Channels[(int)AudioDeviceManager.SPEAKER_POSITION.LEFT];
            _currentLeftChannelVolume = _LeftChannel.VolumeLevelScalar;

            // A single-channel endpoint has no right channel, so the right level copies the left
            // and the two come out equal.
            if (_currentAudioDevice.GetMMDevice().AudioEndpointVolume.Channels.Count > 1)
            {
                // Right Channel
                _RightChannel = _currentAudioDevice.GetMMDevice().AudioEndpointVolume.Channels[(int)AudioDeviceManager.SPEAKER_POSITION.RIGHT];
                _currentRightChannelVolume = _RightChannel.VolumeLevelScalar;
            }
            else
            {
                _RightChannel = null;
                _currentRightChannelVolume = _currentLeftChannelVolume;
            }

            // Master Volume.
            _currentMasterVolume = _currentAudioDevice.GetMMDevice().AudioEndpointVolume.MasterVolumeLevelScalar;

            CalculateBalanceValue();
        }

        /// <summary>
        /// The quieter channel's share of master, minus one, tells how far that side is cut. For
        /// example, L=0.5, R=1.0 and master=1.0 give 0.5/1.0-1 = -0.5; left is quieter, so the sign
        /// flips to Value=0.5. When right is quieter the result stays negative. A master of zero
        /// leaves Value unchanged and avoids dividing by zero.
        /// </summary>
        private void CalculateBalanceValue()
        {
            if (_currentMasterVolume > 0)
            {
                double BalanceValue = Math.Min(_currentLeftChannelVolume, _currentRightChannelVolume) / _currentMasterVolume - 1;

                Value = _currentLeftChannelVolume < _currentRightChannelVolume ? -BalanceValue : BalanceValue;
            }
        }

        /// <summary>
        /// Inverse of CalculateBalanceValue: the louder side gets master volume and the other side
        /// gets master×(1−|Value|). For example, Value=0.5 and master=0.8 give left 0.4 and right
        /// 0.8. The cache is updated before the device is written, so the notification that follows
        /// matches it and is dropped.
        /// </summary>
        private void CalculateVolumesFromBalanceValue()
        {
            // Calculate new volumes.
            float volume = (float)(_currentMasterVolume * (1 - Math.Abs(Value)));

            // Update volume if needed.
            if (Value == 0)
            {
                _currentLeftChannelVolume = _currentMasterVolume;
                _currentRightChannelVolume = _currentMasterVolume;
            }
            else if (Value < 0)
            {
                _currentLeftChannelVolume = _currentMasterVolume;
                _currentRightChannelVolume = volume;
            }
            else
            {
                _currentRightChannelVolume = _currentMasterVolume;
                _currentLeftChannelVolume = volume;
            }

            // The left channel exists whenever a device is bound; the right one only on
            // multi-channel endpoints.
            _LeftChannel.VolumeLevelScalar = _currentLeftChannelVolume;

            if (_RightChannel != null)
            {
                _RightChannel.VolumeLevelScalar = _currentRightChannelVolume;
            }
        }

        // This is true when the balance is being updated, so we don't update audio from user action.
        bool isUpdating;

        /// <summary>
        /// The device is not bound here; the MMDeviceID callback or the Loaded handler binds it
        /// later.
        /// </summary>
        public DaltazoAudioBalance()
        {
            InitializeComponent();


            Minimum = -1;
            Maximum = 1;

            this.TickFrequency = .1;
            this.AutoToolTipPrecision = 1;
            // With snapping on, dragging the thumb moves Value in 0.1 steps across the -1..1
            // range.
            this.IsSnapToTickEnabled = true;

            isUpdating = false;

            this.Loaded += DaltazoAudioBalance_Loaded;
            this.ValueChanged += new RoutedPropertyChangedEventHandler<double>(DaltazoAudioBalance_ValueChanged);

        }

        /// <summary>
        /// Writes to the device only for changes from the user or a binding, once a device is set.
        /// Values set from device notifications are held back by isUpdating.
        /// </summary>
        void DaltazoAudioBalance_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!isUpdating && _LeftChannel != null)
            {
                CalculateVolumesFromBalanceValue();
            }
        }

        void DaltazoAudioBalance_Loaded(object sender, RoutedEventArgs e)
        {
            // Repeats the binding done by the property callback, so an ID set before load is
            // released and bound again here.
            m_MMDeviceID = MMDeviceID;
            if (m_MMDeviceID != null)
            {
                ReleaseDevice();
                _currentAudioDevice = new AudioDeviceManager.AudioDevice(m_MMDeviceID);

                SliderInit();

                _currentAudioDevice.GetMMDevice().AudioEndpointVolume.OnVolumeNotification += _currentAudioDevice_VolumeChanged;
            }
        }

        /// <summary>
        /// NAudio raises this off the UI thread. A notification whose channel levels equal the
        /// cache, such as the echo of this slider's own write, is dropped.
        /// </summary>
        void _currentAudioDevice_VolumeChanged(NAudio.CoreAudioApi.AudioVolumeNotificationData data)
        {
            float L_ChannelVolume = data.ChannelVolume[(int)AudioDeviceManager.SPEAKER_POSITION.LEFT];
            // For single-channel data, right copies left, as in SliderInit.
            float R_ChannelVolume = L_ChannelVolume;
            if (data.ChannelVolume.Length > 1)
            {
                R_ChannelVolume = data.ChannelVolume[(int)AudioDeviceManager.SPEAKER_POSITION.RIGHT];
            }
            if (_currentLeftChannelVolume != L_ChannelVolume || _currentRightChannelVolume != R_ChannelVolume)
            {
                // A separate thread blocks on Dispatcher.Invoke, so the notification thread
                // returns without waiting for the UI thread.
                var workerThread = new System.Threading.Thread(delegate ()
                {
                    // We need Dispatcher Here or apparently this will cause a "InValidOperation Exception" because This is another thread changing the UI Thread!
                    this.Dispatcher.Invoke(DispatcherPriority.DataBind, new Action(delegate ()
                    {
                        _currentLeftChannelVolume = L_ChannelVolume;
                        _currentRightChannelVolume = R_ChannelVolume;
                        _currentMasterVolume = data.MasterVolume;

                        // The ValueChanged handler runs synchronously inside the Value change that
                        // CalculateBalanceValue makes, so this flag makes it skip writing back to
                        // the device.
                        isUpdating = true;
                        CalculateBalanceValue();
                        isUpdating = false;
                    })
                    );
                });

                workerThread.DisableComObjectEagerCleanup();
                workerThread.Start();
            }
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

    }
}
