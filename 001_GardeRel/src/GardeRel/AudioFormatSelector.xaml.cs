/*
 * A WPF control that lists the channel counts, sample rates and bit depths an audio endpoint
 * accepts, and applies the user's pick as the device's mixer format. Setting MMDeviceID opens an
 * AudioDevice and builds a format enumerator. UpdateFormat then tests each candidate value with
 * the other two held at the current mixer format, and syncs the bound collections with the
 * results. Capture devices also get one combined list of every combination. Combo box handlers
 * build a Format and pass it to SetAudioFormat, which writes it through the COM device manager
 * only when it differs from the mixer. A MixerFormat change reported by the device rebuilds the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using NAudio.Wave;
using System.Collections.ObjectModel;
using NAudio.CoreAudioApi;
using AudioDeviceManagerLib;
using AudioDeviceManager;
using System.ComponentModel;
using System.Windows.Threading;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for AudioFormatSelector.xaml
    /// </summary>
    public partial class AudioFormatSelector : UserControl, INotifyPropertyChanged
    {
        private String m_MMDeviceID;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Device opened from MMDeviceID. It stays null until a non-null ID is set, and its
        /// MixerFormat notifications drive list refreshes.
        /// </summary>
        AudioDevice _currentAudioDevice;
        /// <summary>
        /// Tests channel/rate/depth triples against the device. SetAudioFormat checks it for null
        /// because it only exists after a device was set.
        /// </summary>
        AudioDeviceFormatEnumerator _audioFormatEnumerator;
        /// <summary>
        /// Backing field for CurrentDataMixer, the format that every test and comparison holds
        /// fixed.
        /// </summary>
        WaveFormat m_MMDeviceMixerFormat;
        private ObservableCollection<ChannelConfig> _channelList;
        private ObservableCollection<SampleRate> _sampleRateList;
        private ObservableCollection<BitDepth> _bitDepthList;
        private ObservableCollection<Format> _channelCaptureList;
        /// <summary>
        /// Set by the first Loaded event. Selection handlers write to the device only when this and
        /// isDeviceLoaded are both true.
        /// </summary>
        private bool isLoaded = false;
        /// <summary>
        /// Set after the first device has been set up. It is never cleared, not even when
        /// MMDeviceID goes back to null.
        /// </summary>
        private bool isDeviceLoaded = false;
        private DataFlow m_currentDataFlow;
        /// <summary>
        /// Registered with a change callback, so every new value, null included, runs
        /// OnMMDeviceIdPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty =
              DependencyProperty.Register("MMDeviceID", typeof(String), typeof(AudioFormatSelector), new PropertyMetadata(OnMMDeviceIdPropertyChanged));

        /// <summary>
        /// Labels in the same order as s_channelList; ChannelConfig.ToString produces the same text
        /// for these counts.
        /// </summary>
        private List<string> s_channelStringList = new List<string>
        {
            "Stereo",
            "4.0",
            "5.1",
            "7.1"
        };

        /// <summary>
        /// Candidate channel counts, tested in this order. They are also passed to the enumerator.
        /// </summary>
        private List<int> s_channelList = new List<int>
        {
            2,
            4,
            6,
            8
        };

        /// <summary>
        /// Candidate sample rates in Hz, tested in this order.
        /// </summary>
        private List<int> s_sampleRateList = new List<int>
        {
            44100,
            48000,
            88200,
            96000,
            176400,
            192000
        };

        /// <summary>
        /// Candidate bit depths. Only 16 and 24 are tested, although BitDepth.ToString also has a
        /// label for 32.
        /// </summary>
        private List<int> s_bitDepthList = new List<int>
        {
            16,
            24
        };

        public String MMDeviceID
        {
            get { return (String)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AudioFormatSelector selector = (AudioFormatSelector)d;
            // Copies the new value by reading it back through the CLR wrapper.
            selector.m_MMDeviceID = selector.MMDeviceID;
            if (selector.m_MMDeviceID != null)
            {
                selector._currentAudioDevice = new AudioDevice(selector.m_MMDeviceID);
                // Data flow is captured here because UpdateFormat uses it to decide whether to
                // build the capture list.
                selector.CurrentDataFlow = selector._currentAudioDevice.DataFlow;
                selector.CurrentDataMixer = selector._currentAudioDevice.MixerFormat;
                // The enumerator gets the same candidate lists that the Update methods index, so
                // every test uses a value it was built with.
                selector._audioFormatEnumerator = new AudioDeviceFormatEnumerator(selector._currentAudioDevice, selector.s_channelList, selector.s_sampleRateList, selector.s_bitDepthList);
                selector._currentAudioDevice.PropertyChanged += selector._currentAudioDevice_PropertyChanged;
                // For the first device, isDeviceLoaded is still false here, so the selections made
                // by UpdateFormat do not reach SetAudioFormat. For later devices the flag is
                // already true; SetAudioFormat then writes only if the enumerator's format differs
                // from the mixer's.
                selector.UpdateFormat();
                selector.isDeviceLoaded = true;
            }
            else
            {
                // A null ID empties the bound lists, but the device and enumerator fields keep
                // their previous objects.
                selector.ChannelList.Clear();
                selector.SampleRateList.Clear();
                selector.BitDepthList.Clear();
                selector.ChannelCaptureList.Clear();
            }
        }
        //-----------------------------------------------------

        #region Getter_Setter

        public DataFlow CurrentDataFlow
        {
            get
            {
                return m_currentDataFlow;
            }
            set
            {
                // Raises PropertyChanged so bindings on the data flow refresh.
                this.m_currentDataFlow = value;
                NotifyPropertyChanged("CurrentDataFlow");
            }
        }

        /// <summary>
        /// The device's current mixer format. Setting it notifies bindings but does not rebuild the
        /// lists; UpdateFormat must be called for that.
        /// </summary>
        public WaveFormat CurrentDataMixer
        {
            get
            {
                return m_MMDeviceMixerFormat;
            }
            set
            {
                this.m_MMDeviceMixerFormat = value;
                NotifyPropertyChanged("CurrentDataMixer");
            }
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The four collections are created once in the constructor and only changed in place, so
        /// bindings keep the same instance.
        /// </summary>
        public ObservableCollection<ChannelConfig> ChannelList
        {
            get { return _channelList; }
        }

        public ObservableCollection<SampleRate> SampleRateList
        {
            get { return _sampleRateList; }
        }

        public ObservableCollection<BitDepth> BitDepthList
        {
            get { return _bitDepthList; }
        }

        public ObservableCollection<Format> ChannelCaptureList
        {
            get { return _channelCaptureList; }
        }

        #endregion

        public AudioFormatSelector()
        {
            InitializeComponent();
            _sampleRateList = new ObservableCollection<SampleRate>();
            _channelList = new ObservableCollection<ChannelConfig>();
            _bitDepthList = new ObservableCollection<BitDepth>();
            _channelCaptureList = new ObservableCollection<Format>();
            // Device setup can run before or after Loaded, because MMDeviceID may be set before
            // the control joins a tree.
            Loaded += new RoutedEventHandler(AudioFormatSelector_Loaded);
        }

        private void AudioFormatSelector_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first Loaded event does work. Later ones, such as after re-adding the
            // control to a tree, are ignored.
            if (!isLoaded)
            {
                if (_currentAudioDevice != null)
                {
                    m_MMDeviceID = MMDeviceID;
                    // Normally the ID callback has already built the enumerator; this builds it
                    // only if it is missing.
                    if (_audioFormatEnumerator == null)
                    {
                        _audioFormatEnumerator = new AudioDeviceFormatEnumerator(_currentAudioDevice, s_channelList, s_sampleRateList, s_bitDepthList);
                    }
                    _currentAudioDevice.PropertyChanged += _currentAudioDevice_PropertyChanged;
                    UpdateFormat();
                }
                isLoaded = true;
            }
        }

        void _currentAudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names from the device are ignored.
            if (e.PropertyName == "MixerFormat")
            {
                // Assigned before UpdateFormat because every test and selection in it reads
                // CurrentDataMixer.
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
                UpdateFormat();
            }
        }

        /// <summary>
        /// Update the channel list component
        /// </summary>
        private void UpdateChannelList()
        {
            // Tests each channel count at the mixer's current rate and bits. For example, if only
            // 2 and 6 give a non-null format at 48000 Hz and 24 bits, the list ends as Stereo and
            // 5.1.
            List<ChannelConfig> platformAuthorizedChannelList = new List<ChannelConfig>();

            //get platform authorized channel
            for (int channelIndex = 0; channelIndex < s_channelList.Count; channelIndex++)
            {
                WaveFormatExtensible format = _audioFormatEnumerator.GetSupportedFormat(s_channelList[channelIndex], CurrentDataMixer.SampleRate, CurrentDataMixer.BitsPerSample);
                if (format != null)
                {
                    platformAuthorizedChannelList.Add(new ChannelConfig(s_channelList[channelIndex]));
                }
            }

            //add missing channels
            foreach (ChannelConfig channelConfig in platformAuthorizedChannelList)
            {
                // Contains uses ChannelConfig.Equals, which compares by count, so entries already
                // shown stay as the same objects.
                if (!_channelList.Contains(channelConfig))
                {
                    // New entries are appended at the end. A list holding [6] that gains 2 becomes
                    // [6, 2], not the order of s_channelList.
                    _channelList.Add(channelConfig);
                }
            }


            //remove unused channels
            int listSize = _channelList.Count();
            {
                // Entries are collected first and removed afterwards, so the collection is not
                // shrunk while the index loop reads it.
                var toRemove = new List<ChannelConfig>();
                for (int listIndex = 0; listIndex < listSize; listIndex++)
                {
                    if (!platformAuthorizedChannelList.Contains(_channelList[listIndex]))
                    {
                        toRemove.Add(_channelList[listIndex]);
                    }
                }

                foreach (var channel in toRemove)
                {
                    _channelList.Remove(channel);
                }
            }

            // A fresh instance is set as SelectedValue; the combo box matches it to the list entry
            // through Equals on the count.
            PART_ChannelComboBox.SelectedValue = new ChannelConfig(CurrentDataMixer.Channels);
        }

        private void UpdateSampleRateList()
        {
            List<SampleRate> platformAuthorizedSampleRateList = new List<SampleRate>();

            for (int sampleRateIndex = 0; sampleRateIndex < s_sampleRateList.Count; sampleRateIndex++)
            {
                // Same test as the channel list, but varies the rate while channels and bits stay
                // at the mixer's values.
                WaveFormatExtensible format = _audioFormatEnumerator.GetSupportedFormat(CurrentDataMixer.Channels, s_sampleRateList[sampleRateIndex], CurrentDataMixer.BitsPerSample);
                if (format != null)
                {
                    platformAuthorizedSampleRateList.Add(new SampleRate(s_sampleRateList[sampleRateIndex]));
                }
            }

            //add missing sample rates
            foreach (SampleRate sampleRate in platformAuthorizedSampleRateList)
            {
                if (!_sampleRateList.Contains(sampleRate))
                {
                    _sampleRateList.Add(sampleRate);
                }
            }


            //remove unused sample rates
            int listSize = _sampleRateList.Count();
            {
                var toRemove = new List<SampleRate>();

                for (int listIndex = 0; listIndex < listSize; listIndex++)
                {
                    if (!platformAuthorizedSampleRateList.Contains(_sampleRateList[listIndex]))
                    {
                        toRemove.Add(_sampleRateList[listIndex]);
                    }
                }

                foreach (var sampleRate in toRemove)
                {
                    _sampleRateList.Remove(sampleRate);
                }
            }

            // Selects the mixer's current rate by value equality.
            PART_SampleRateComboBox.SelectedValue = new SampleRate(CurrentDataMixer.SampleRate);
        }

        private void UpdateBitDepthList()
        {
            List<BitDepth> platformAuthorizedBitDepthList = new List<BitDepth>();

            for (int bitDepthIndex = 0; bitDepthIndex < s_bitDepthList.Count; bitDepthIndex++)
            {
                // Varies the depth while channels and rate stay at the mixer's values.
                WaveFormatExtensible format = _audioFormatEnumerator.GetSupportedFormat(CurrentDataMixer.Channels, CurrentDataMixer.SampleRate, s_bitDepthList[bitDepthIndex]);
                if (format != null)
                {
                    platformAuthorizedBitDepthList.Add(new BitDepth(s_bitDepthList[bitDepthIndex]));
                }
            }

            //add missing bit depths
            foreach (BitDepth bitDepth in platformAuthorizedBitDepthList)
            {
                if (!_bitDepthList.Contains(bitDepth))
                {
                    _bitDepthList.Add(bitDepth);
                }
            }


            //remove unused bit depths
            int listSize = _bitDepthList.Count();
            {
                var toRemove = new List<BitDepth>();

                for (int listIndex = 0; listIndex < listSize; listIndex++)
                {
                    if (!platformAuthorizedBitDepthList.Contains(_bitDepthList[listIndex]))
                    {
                        toRemove.Add(_bitDepthList[listIndex]);
                    }
                }

                foreach (var bitDepth in toRemove)
                {
                    _bitDepthList.Remove(bitDepth);
                }
            }

            // The cast throws when the mixer format is a plain WaveFormat. In that case the catch
            // selects by container size. For an extensible 24-valid-bit format in 32-bit
            // containers, the try selects 24.
            try
            {
                PART_BitDepthComboBox.SelectedValue = new BitDepth(((WaveFormatExtensible)CurrentDataMixer).ValidBitsPerSample);
            }
            catch
            {
                PART_BitDepthComboBox.SelectedValue = new BitDepth(CurrentDataMixer.BitsPerSample);
            }
        }

        private void UpdateChannelCaptureList()
        {
            // The capture list is rebuilt from scratch as the cross product of the three lists.
            // For example, 2 channel counts × 2 depths × 3 rates gives 12 entries, grouped by
            // channels, then depth, then rate.
            _channelCaptureList.Clear();
            foreach (ChannelConfig channels in _channelList)
            {
                foreach (BitDepth bitDepth in _bitDepthList)
                {
                    foreach (SampleRate sr in _sampleRateList)
                    {
                        Format format = new Format(channels, sr, bitDepth);
                        _channelCaptureList.Add(format);
                    }
                }
            }

            BitDepth currentBitDepth;
            try
            {
                // Same valid-bits choice with fallback as in UpdateBitDepthList, so the selected
                // combination matches the bit depth shown there.
                currentBitDepth = new BitDepth(((WaveFormatExtensible)CurrentDataMixer).ValidBitsPerSample);
            }
            catch
            {
                currentBitDepth = new BitDepth(CurrentDataMixer.BitsPerSample);
            }
            Format currentFormat = new Format(new ChannelConfig(CurrentDataMixer.Channels), new SampleRate(CurrentDataMixer.SampleRate), currentBitDepth);
            PART_ChannelComboBoxCapture.SelectedValue = currentFormat;
        }

        /// <summary>
        /// The three single lists are updated first because the capture list is built from their
        /// contents.
        /// </summary>
        private void UpdateFormat()
        {
            UpdateChannelList();
            UpdateSampleRateList();
            UpdateBitDepthList();

            if (CurrentDataFlow == DataFlow.Capture)
            {
                UpdateChannelCaptureList();
            }
        }

        private void ChannelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, for example when the selected
            // entry is removed from its list.
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            // Both flags must be set, so selections made during the first population never write
            // to the device.
            if (isLoaded && isDeviceLoaded)
            {
                ChannelConfig item = (ChannelConfig)e.AddedItems[0];
                // Changes only the channel count; rate and bit depth come from the current mixer
                // format.
                SetAudioFormat(new Format(item, new SampleRate(CurrentDataMixer.SampleRate), new BitDepth(CurrentDataMixer.BitsPerSample)));
                // Reads back whatever format the device now reports, whether or not the write
                // succeeded.
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }

        private void SampleRateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            if (isLoaded && isDeviceLoaded)
            {
                SampleRate item = (SampleRate)e.AddedItems[0];
                // Changes only the rate; channels and bits are kept from the mixer.
                SetAudioFormat(new Format(new ChannelConfig(CurrentDataMixer.Channels), item, new BitDepth(CurrentDataMixer.BitsPerSample)));
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }

        private void BitDepthComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            if (isLoaded && isDeviceLoaded)
            {
                BitDepth item = (BitDepth)e.AddedItems[0];
                // Changes only the depth; channels and rate are kept from the mixer.
                SetAudioFormat(new Format(new ChannelConfig(CurrentDataMixer.Channels), new SampleRate(CurrentDataMixer.SampleRate), item));
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }

        private void ChannelCaptureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0)
            {
                return;
            }
            if (isLoaded && isDeviceLoaded)
            {
                // A capture entry carries all three values, so it is applied as a whole.
                Format item = (Format)e.AddedItems[0];
                SetAudioFormat(item);
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }

        /// <summary>
        /// Close all opened ComboBox
        /// </summary>
        public void CloseAllCombobox()
        {
            // Collapses every drop-down, including the capture one, which may be hidden for render
            // devices.
            PART_SampleRateComboBox.IsDropDownOpen = false;
            PART_BitDepthComboBox.IsDropDownOpen = false;
            PART_ChannelComboBox.IsDropDownOpen = false;
            PART_ChannelComboBoxCapture.IsDropDownOpen = false;
        }

        /// <summary>
        /// Returns true only when a COM write completed. It returns false when there is no
        /// enumerator, no supported format, no difference from the mixer, or when the COM call
        /// throws.
        /// </summary>
        private bool SetAudioFormat(Format Format)
        {
            // The enumerator turns the requested triple into a concrete format, or null if the
            // device does not support it.
            WaveFormatExtensible format = _audioFormatEnumerator != null ?
                    _audioFormatEnumerator.GetSupportedFormat(Format.ChannelFormat.ChannelCount, Format.SampleRateFormat.Rate, Format.BitDepthFormat.Depth) : null;
            if (format == null)
            {
                Console.WriteLine("Error: null audio format for channels '{0}' sample rate '{1}' bit rate '{2}'", Format.ChannelFormat.ChannelCount, Format.SampleRateFormat.Rate, Format.BitDepthFormat.Depth);
                return false;
            }
	        // Converted to the native struct that the COM call takes by reference.
	        WAVEFORMATEXTENSIBLE waveFormatExtensible = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(format);

            // For a plain WaveFormat this is null, so the valid-bits test is false and only the
            // other three fields decide.
            var currentFormatExtensible = CurrentDataMixer as WaveFormatExtensible;
            // Each of these flags is true when that field differs, despite the "compare" names.
            bool compareChannelCount = CurrentDataMixer.Channels != waveFormatExtensible.nChannels;
            bool compareSampleRate = CurrentDataMixer.SampleRate != waveFormatExtensible.nSamplesPerSec;
            bool compareBitsPerSample = CurrentDataMixer.BitsPerSample != waveFormatExtensible.wBitsPerSample;
            bool compareValidBitsPerSample = currentFormatExtensible != null && currentFormatExtensible.ValidBitsPerSample != waveFormatExtensible.wValidBitsPerSample;

            // set the mixer device audio format
            if (compareBitsPerSample || compareValidBitsPerSample || compareChannelCount || compareSampleRate)
            {
                // A new COM object is created for each write attempt.
                var audioDeviceManager = new AudioDeviceManagerCOMClass();
                try
                {
                    audioDeviceManager.SetAudioFormat(_currentAudioDevice.ID, ref waveFormatExtensible);
                    return true;
                }
                catch
                {
                    // The failure is logged, and the method falls through to return false.
                    Console.WriteLine("Cannot set the audio format " + waveFormatExtensible);
                    // Once the handler has read the device's format back, the lists select it
                    // again instead of the rejected one.
                    Dispatcher.BeginInvoke(new Action(UpdateFormat));
                }
            }

            return false;
        }

        /// <summary>
        /// A channel-count value type for the combo boxes. Equals compares counts only, which is
        /// what Contains, Remove and SelectedValue matching rely on.
        /// </summary>
        public class ChannelConfig
        {
            public int ChannelCount { get; set; }

            public ChannelConfig(int channelCount)
            {
                ChannelCount = channelCount;
            }

            public override string ToString()
            {
                // Labels match s_channelStringList; any other count shows "Unknown".
                if (ChannelCount == 2) { return "Stereo"; }
                else if (ChannelCount == 4) { return "4.0"; }
                else if (ChannelCount == 6) { return "5.1"; }
                else if (ChannelCount == 8) { return "7.1"; }
                else { return "Unknown"; }
            }

            public override bool Equals(object obj)
            {
                if (obj is ChannelConfig)
                {
                    ChannelConfig temp = (ChannelConfig)obj;
                    return temp.ChannelCount == ChannelCount;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// A sample rate in Hz, compared by Rate; labels exist only for the six candidate rates.
        /// </summary>
        public class SampleRate
        {
            public int Rate { get; set; }

            public SampleRate(int rate)
            {
                Rate = rate;
            }

            public override string ToString()
            {
                if (Rate == 44100) { return "44.1 kHz"; }
                else if (Rate == 48000) { return "48 kHz"; }
                else if (Rate == 88200) { return "88.2 kHz"; }
                else if (Rate == 96000) { return "96 kHz"; }
                else if (Rate == 176400) { return "176.4 kHz"; }
                else if (Rate == 192000) { return "192 kHz"; }
                else { return "Unknown"; }
            }

            public override bool Equals(object obj)
            {
                if (obj is SampleRate)
                {
                    SampleRate temp = (SampleRate)obj;
                    return temp.Rate == Rate;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// A bit depth compared by Depth; the same value is used for both container and valid bits
        /// in the matching above.
        /// </summary>
        public class BitDepth
        {
            public int Depth { get; set; }

            public BitDepth(int depth)
            {
                Depth = depth;
            }

            public override string ToString()
            {
                if (Depth == 16) { return "16 bits"; }
                else if (Depth == 24) { return "24 bits"; }
                else if (Depth == 32) { return "32 bits"; }
                else { return "Unknown"; }
            }

            public override bool Equals(object obj)
            {
                if (obj is BitDepth)
                {
                    BitDepth temp = (BitDepth)obj;
                    return temp.Depth == Depth;
                }
                return false;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// One capture combo box entry combining all three parts. Two entries are equal when all
        /// three values match.
        /// </summary>
        public class Format
        {
            public ChannelConfig ChannelFormat { get; set; }
            public SampleRate SampleRateFormat { get; set; }
            public BitDepth BitDepthFormat { get; set; }

            public Format(ChannelConfig c, SampleRate s, BitDepth bd)
            {
                ChannelFormat = c;
                SampleRateFormat = s;
                BitDepthFormat = bd;
            }

            public override string ToString()
            {
                // Labels read channels, depth, then rate, for example "5.1, 24 bits, 48 kHz".
                return ChannelFormat.ToString() + ", " + BitDepthFormat.ToString() + ", " + SampleRateFormat.ToString();
            }

            public override bool Equals(object obj)
            {
                if (obj is Format)
                {
                    Format temp = (Format)obj;
                    return ((temp.ChannelFormat.ChannelCount == ChannelFormat.ChannelCount) && (temp.SampleRateFormat.Rate == SampleRateFormat.Rate) && (temp.BitDepthFormat.Depth == BitDepthFormat.Depth));
                }
                return false;
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }
    }
}
