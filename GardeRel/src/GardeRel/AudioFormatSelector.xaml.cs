/*
 * Lets the user pick the channel layout, sample rate and bit depth of one audio device's mixer
 * format through combo boxes, and writes the choice back to the device. Setting MMDeviceID
 * resolves the device, stores its data flow and mixer format, builds a format enumerator over the
 * fixed candidate value lists and subscribes to the device's property changes. UpdateFormat then
 * probes each candidate value against the enumerator, holding the other two settings at the
 * mixer's current values, and syncs the bound collections and their selections; capture devices
 * also get a combined list of every channel, depth and rate combination. A selection handler
 * builds a Format from the pick plus the current mixer values and passes it to SetAudioFormat,
 * which applies it through a COM device manager, while a MixerFormat change reported by the device
 * re-syncs the lists.
 */
using AudioDeviceManager;

using NAudio.Wave;
using NAudio.CoreAudioApi;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;


using LanguageManagerCOMLib;

using System.Collections.ObjectModel;
using AudioDeviceManagerLib;
using WaveFormatExtensible = AudioDeviceManager.WaveFormatExtensible;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for AudioFormatSelector.xaml
    /// 
    /// How to use
    /// 
    /// 1) audioFormatSelector.MMDeviceID = m_currentDevice.ID; after initializingComponent() and that we have a valid device. In settingspage
    /// </summary>
    public partial class AudioFormatSelector : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// The change callback runs on every new value, including the first one set by the host
        /// page. It detaches from the previous device, and a null value empties all four lists.
        /// </summary>
        public static readonly DependencyProperty MMDeviceIDProperty = DependencyProperty.Register(
            "MMDeviceID", typeof(string), typeof(AudioFormatSelector), new PropertyMetadata(OnMMDeviceIdPropertyChanged));

        /// <summary>
        /// Copy of MMDeviceID, taken when the device is resolved in the change callback and again
        /// on the first Loaded event.
        /// </summary>
        private string m_MMDeviceID;

        /// <summary>
        /// Reads and writes go through the dependency property, so setting a new value runs
        /// OnMMDeviceIdPropertyChanged and the wrapper needs no logic of its own.
        /// </summary>
        public string MMDeviceID
        {
            get { return (string)GetValue(MMDeviceIDProperty); }
            set { SetValue(MMDeviceIDProperty, value); }
        }

        /// <summary>
        /// Wraps a channel count. Equals compares counts, so Contains and Remove on the lists match
        /// a fresh instance built from the mixer format against the entries already listed.
        /// </summary>
        public class ChannelConfig
        {
            public int ChannelCount { get; set; }
            public ChannelConfig(int channelCount)
            {
                ChannelCount = channelCount;
            }

            /// <summary>
            /// Maps the four candidate counts to layout names, for example 6 gives "5.1", while any
            /// other count such as 1 or 3 gives "Unknown".
            /// </summary>
            public override string ToString()
            {
                if (ChannelCount == 2)
                {
                    return "Stereo";
                }
                else if (ChannelCount == 4)
                {
                    return "4.0";
                }
                else if (ChannelCount == 6)
                {
                    return "5.1";
                }
                else if (ChannelCount == 8)
                {
                    return "7.1";
                }
                else
                {
                    return "Unknown";
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is ChannelConfig config)
                {
                    return config.ChannelCount == this.ChannelCount;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Wraps a rate in hertz, compared by value in Equals in the same way as ChannelConfig.
        /// </summary>
        public class SampleRate
        {
            public int Rate { get; set; }
            public SampleRate(int rate)
            {
                Rate = rate;
            }

            /// <summary>
            /// Only the seven candidate rates have labels, e.g. 88200 gives "88.2 kHz"; any other
            /// rate, such as 32000, gives "Unknown".
            /// </summary>
            public override string ToString()
            {
                if (Rate == 44100)
                {
                    return "44.1 kHz";
                }
                else if (Rate == 48000)
                {
                    return "48 kHz";
                }
                else if (Rate == 88200)
                {
                    return "88.2 kHz";
                }
                else if (Rate == 96000)
                {
                    return "96 kHz";
                }
                else if (Rate == 176400)
                {
                    return "176.4 kHz";
                }
                else if (Rate == 192000)
                {
                    return "192 kHz";
                }
                else if (Rate == 384000)
                {
                    return "384 kHz";
                }
                else
                {
                    return "Unknown";
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is SampleRate rate)
                {
                    return rate.Rate == this.Rate;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Wraps a bit depth; the selector fills it with ValidBitsPerSample when the mixer format
        /// is a WaveFormatExtensible, otherwise with BitsPerSample.
        /// </summary>
        public class BitDepth
        {
            public int Depth { get; set; }

            public BitDepth(int depth)
            {
                Depth = depth;
            }

            /// <summary>
            /// Only 16, 24 and 32 are labelled; any other depth, such as 20, reads "Unknown".
            /// </summary>
            public override string ToString()
            {
                if (Depth == 16)
                {
                    return "16 bits";
                }
                else if (Depth == 24)
                {
                    return "24 bits";
                }
                else if (Depth == 32)
                {
                    return "32 bits";
                }
                else
                {
                    return "Unknown";
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is BitDepth)
                {
                    BitDepth bitDepth = (BitDepth)obj;
                    return bitDepth.Depth == this.Depth;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// One complete channel, rate and depth choice. The capture list holds these, and each
        /// selection handler builds one to pass to SetAudioFormat.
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

            /// <summary>
            /// Joins the parts in channel, depth, rate order, so 6 channels, 24 bits and 48000 Hz
            /// read "5.1, 24 bits, 48 kHz". All three parts must be non-null.
            /// </summary>
            public override string ToString()
            {
                return ChannelFormat.ToString() + ", " + BitDepthFormat.ToString() + ", " + SampleRateFormat.ToString();
            }

            /// <summary>
            /// Two formats are equal when all three numbers match, which lets a new Format built
            /// from the mixer format select the matching capture list entry.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is Format format)
                {
                    return format.ChannelFormat.ChannelCount == this.ChannelFormat.ChannelCount &&
                        format.SampleRateFormat.Rate == this.SampleRateFormat.Rate &&
                            format.BitDepthFormat.Depth == this.BitDepthFormat.Depth;
                }
                else
                {
                    return false;
                }
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Device whose format is shown; null after a null ID. Its PropertyChanged event is the
        /// only outside source of list refreshes.
        /// </summary>
        private AudioDeviceManager.AudioDevice _currentAudioDevice;
        /// <summary>
        /// Probes the device for a channel, rate and depth triple; every caller treats a null
        /// result as unsupported. It is built over the three candidate lists below.
        /// </summary>
        private AudioDeviceManager.AudioDeviceFormatEnumerator _audioFormatEnumerator;

        /// <summary>
        /// Backing field of CurrentDataMixer; every probe and every change comparison reads the
        /// device's format from it.
        /// </summary>
        private WaveFormat m_MMDeviceMixerFormat;

        // These lists define the values that can be set
        private List<String> s_channelStringList = new List<string>() { "Stereo", "4.0", "5.1", "7.1" };
        /// <summary>
        /// Candidate values probed by the Update methods and handed to the enumerator; only these
        /// values can appear in the lists or be chosen.
        /// </summary>
        private List<int> s_channelList = new List<int>() { 2, 4, 6, 8 };
        private List<int> s_sampleRateList = new List<int>() { 44100, 48000, 88200, 96000, 176400, 192000, 384000 };
        private List<int> s_bitDepthList = new List<int>() { 16, 24, 32 };

        /// <summary>
        /// Bound collections, created once in the constructor and afterwards only edited in place,
        /// so the getters always hand out the same instances.
        /// </summary>
        private ObservableCollection<ChannelConfig> _channelList;
        private ObservableCollection<SampleRate> _sampleRateList;
        private ObservableCollection<BitDepth> _bitDepthList;
        private ObservableCollection<Format> _channelCaptureList;

        /// <summary>
        /// Last mixer format read from the device; it must be non-null before any Update method or
        /// selection handler runs. The setter raises PropertyChanged on every assignment, even of
        /// the same object.
        /// </summary>
        public WaveFormat CurrentDataMixer
        {
            get
            {
                return m_MMDeviceMixerFormat;
            }
            set
            {
                m_MMDeviceMixerFormat = value;
                NotifyPropertyChanged("CurrentDataMixer");
            }
        }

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

        /// <summary>
        /// The collections are created here, before any device is set, so the null-ID branch and
        /// the Update methods can use them at once.
        /// </summary>
        public AudioFormatSelector()
        {
            InitializeComponent();

            _sampleRateList = new ObservableCollection<SampleRate>();
            _channelList = new ObservableCollection<ChannelConfig>();
            _bitDepthList = new ObservableCollection<BitDepth>();
            _channelCaptureList = new ObservableCollection<Format>();
        }

        /// <summary>
        /// Both flags must be true before a selection handler writes a format. isLoaded is set by
        /// the first Loaded event. isDeviceLoaded is set only after the first device's UpdateFormat, so
        /// the SelectedValue assignments made while filling the lists the first time do not push a
        /// format back to the device.
        /// </summary>
        private bool isLoaded = false;
        private bool isDeviceLoaded = false;

        private DataFlow m_currentDataFlow;
        /// <summary>
        /// Data flow of the current device; UpdateFormat fills the combined capture list only when
        /// it is Capture.
        /// </summary>
        public DataFlow CurrentDataFlow
        {
            get
            {
                return m_currentDataFlow;
            }
            set
            {
                m_currentDataFlow = value;
                NotifyPropertyChanged("CurrentDataFlow");
            }
        }

        #region supported audio format

        // Retrieve the channel config from the current audio device (speaker, microphone)
        private void UpdateChannelList()
        {
            List<ChannelConfig> channelConfigs = new List<ChannelConfig>();
            // Each candidate count is probed with the mixer's own rate and depth, valid bits
            // preferred; with a 48000 Hz, 24-valid-bit mixer the calls are (2,48000,24),
            // (4,48000,24), (6,48000,24) and (8,48000,24), and each non-null result adds an entry.
            for (int c = 0; c < s_channelList.Count; ++c)
            {
                WaveFormatExtensible audioFormat = _audioFormatEnumerator.GetSupportedFormat(
                   s_channelList[c], CurrentDataMixer.SampleRate,
                   (CurrentDataMixer is WaveFormatExtensible me) ? me.ValidBitsPerSample : CurrentDataMixer.BitsPerSample
                );

                if (audioFormat != null)
                {
                    channelConfigs.Add(new ChannelConfig(s_channelList[c]));
                }
            }

            // Add the missing item
            foreach (ChannelConfig item in channelConfigs)
            {
                // Items are added and removed one by one instead of clearing the collection, so
                // entries still supported stay in place; a newly supported value is appended, e.g.
                // [Stereo, 7.1] gaining 5.1 becomes [Stereo, 7.1, 5.1].
                if (!_channelList.Contains(item))
                {
                    _channelList.Add(item);
                }
            }

            // Remove the extra item
            int n = _channelList.Count();
            // Removals are collected first and made afterwards, so the index loop never runs over
            // a collection that shrinks under it.
            List<ChannelConfig> itemToDelete = new List<ChannelConfig>();
            for (int i = 0; i < n; ++i)
            {
                if (!channelConfigs.Contains(_channelList[i]))
                {
                    itemToDelete.Add(_channelList[i]);
                }
            }
            foreach (ChannelConfig item in itemToDelete)
            {
                _channelList.Remove(item);
            }

            // Selects the mixer's current count through the value-based Equals, after the list has
            // been synced.
            PART_ChannelComboBox.SelectedValue = new ChannelConfig(CurrentDataMixer.Channels);
        }

        // Retrieve the sample rate from the current audio device (speaker, microphone)
        private void UpdateSampleRateList()
        {
            List<SampleRate> sampleRates = new List<SampleRate>();
            // Rates are probed with the mixer's channel count and depth held fixed, as channels
            // are in UpdateChannelList.
            for (int c = 0; c < s_sampleRateList.Count; ++c)
            {
                WaveFormatExtensible audioFormat = _audioFormatEnumerator.GetSupportedFormat(
                    CurrentDataMixer.Channels, s_sampleRateList[c],
                    (CurrentDataMixer is WaveFormatExtensible me) ? me.ValidBitsPerSample : CurrentDataMixer.BitsPerSample
                );

                if (audioFormat != null)
                {
                    sampleRates.Add(new SampleRate(s_sampleRateList[c]));
                }
            }

            // Add the missing item
            foreach (SampleRate item in sampleRates)
            {
                if (!_sampleRateList.Contains(item))
                {
                    _sampleRateList.Add(item);
                }
            }

            // Remove the extra item
            int n = _sampleRateList.Count();
            List<SampleRate> itemToDelete = new List<SampleRate>();
            for (int i = 0; i < n; ++i)
            {
                if (!sampleRates.Contains(_sampleRateList[i]))
                {
                    itemToDelete.Add(_sampleRateList[i]);
                }
            }
            foreach (SampleRate item in itemToDelete)
            {
                _sampleRateList.Remove(item);
            }

            PART_SampleRateComboBox.SelectedValue = new SampleRate(CurrentDataMixer.SampleRate);
        }

        // Retrieve the bit depth from the current audio device (speaker, microphone)
        private void UpdateBitDepthList()
        {
            List<BitDepth> bitDepths = new List<BitDepth>();
            for (int c = 0; c < s_bitDepthList.Count; ++c)
            {
                // Depth probes pass the candidate depth itself, with the mixer's channel count and
                // rate held fixed.
                WaveFormatExtensible audioFormat = _audioFormatEnumerator.GetSupportedFormat(
                    CurrentDataMixer.Channels, CurrentDataMixer.SampleRate, s_bitDepthList[c]
                );

                if (audioFormat != null)
                {
                    bitDepths.Add(new BitDepth(s_bitDepthList[c]));
                }
            }

            // Add the missing item
            foreach (BitDepth item in bitDepths)
            {
                if (!_bitDepthList.Contains(item))
                {
                    _bitDepthList.Add(item);
                }
            }

            // Remove the extra item
            int n = _bitDepthList.Count();
            List<BitDepth> itemToDelete = new List<BitDepth>();
            for (int i = 0; i < n; ++i)
            {
                if (!bitDepths.Contains(_bitDepthList[i]))
                {
                    itemToDelete.Add(_bitDepthList[i]);
                }
            }
            foreach (BitDepth item in itemToDelete)
            {
                _bitDepthList.Remove(item);
            }

            // A mixer format that is not a WaveFormatExtensible makes the cast throw, and the
            // catch falls back to BitsPerSample.
            try
            {
                PART_BitDepthComboBox.SelectedValue = new BitDepth(((WaveFormatExtensible)CurrentDataMixer).ValidBitsPerSample);
            }
            catch
            {
                PART_BitDepthComboBox.SelectedValue = new BitDepth(CurrentDataMixer.BitsPerSample);
            }
        }

        // Update the capture format list
        private void UpdateChannelCaptureList()
        {
            // The capture list is rebuilt from scratch as every combination of the three synced
            // lists, in channel, depth, rate order; 1 channel entry, 2 depths and 3 rates give 6
            // entries. Combinations are not probed as a whole here; SetAudioFormat probes the
            // chosen one before applying it.
            _channelCaptureList.Clear();

            foreach (ChannelConfig c in _channelList)
            {
                foreach (BitDepth b in _bitDepthList)
                {
                    foreach (SampleRate s in _sampleRateList)
                    {
                        Format f = new Format(c, s, b);
                        _channelCaptureList.Add(f);
                    }
                }
            }

            // Same cast fallback as in UpdateBitDepthList, so the selected entry uses valid bits
            // when the mixer format is extensible.
            BitDepth bitDepth;
            try
            {
                bitDepth = new BitDepth(((WaveFormatExtensible)CurrentDataMixer).ValidBitsPerSample);
            }
            catch
            {
                bitDepth = new BitDepth(CurrentDataMixer.BitsPerSample);
            }

            Format format = new Format(new ChannelConfig(CurrentDataMixer.Channels),
                    new SampleRate(CurrentDataMixer.SampleRate), bitDepth);
            PART_ChannelComboBoxCapture.SelectedValue = format;
        }

        /// <summary>
        /// Runs channel, then rate, then depth; each step reads CurrentDataMixer, so it must be
        /// current first. Each step assigns SelectedValue, which can raise the selection handlers
        /// once both load flags are true.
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

        /// <summary>
        /// Returns true only when the device manager call succeeded. It returns false when the
        /// enumerator is missing, the format is unsupported, the format matches the current mixer
        /// format, or the call throws. CurrentDataMixer must be non-null. An unsupported or refused
        /// format brings no MixerFormat change, so the lists are refreshed here to show the
        /// device's format again.
        /// </summary>
        private bool SetAudioFormat(Format Format)
        {
            // Probes the full triple; a missing enumerator also yields null and takes the same
            // failure path.
            WaveFormatExtensible audioFormat = (_audioFormatEnumerator != null) ? _audioFormatEnumerator.GetSupportedFormat(Format.ChannelFormat.ChannelCount,
                                                            Format.SampleRateFormat.Rate,
                                                            Format.BitDepthFormat.Depth) : null;

            if (audioFormat == null)
            {
                Console.WriteLine(string.Format("Error: null audio format for channels '{0}' sample rate '{1}' bit rate '{2}'", Format.ChannelFormat.ChannelCount, Format.SampleRateFormat.Rate, Format.BitDepthFormat.Depth));
                if (_audioFormatEnumerator != null)
                {
                    UpdateFormat();
                }
                return false;
            }

            // Converts to the native struct whose fields are compared with the mixer format and
            // then passed by ref to the COM call.
            WAVEFORMATEXTENSIBLE f = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(audioFormat);
            
            WaveFormatExtensible m = CurrentDataMixer is WaveFormatExtensible ? (WaveFormatExtensible)CurrentDataMixer : null;

            // Container size, valid bits, channels and rate are compared separately; valid bits
            // only when the mixer format is extensible, so a plain WaveFormat mixer is compared on
            // container size alone.
            bool bitDepthChanged = CurrentDataMixer.BitsPerSample != f.wBitsPerSample;
            bool validBitDepthChanged = m != null && m.ValidBitsPerSample != f.wValidBitsPerSample;
            bool channelConfigChanged = CurrentDataMixer.Channels != f.nChannels;
            bool sampleRateChange = CurrentDataMixer.SampleRate != f.nSamplesPerSec;

            // A new COM device manager object is created for each change and applies the format to
            // the device by its ID.
            if (bitDepthChanged || validBitDepthChanged || channelConfigChanged || sampleRateChange)
            {
                // Create the audio device manager
                IAudioDeviceManagerCOM audioDeviceManager = new AudioDeviceManagerCOMClass();

                // Set the audio format
                try
                {
                    // On success nothing is refreshed here; the lists follow when the device
                    // raises a MixerFormat change, which _currentAudioDevice_PropertyChanged
                    // handles.
                    audioDeviceManager.SetAudioFormat(_currentAudioDevice.ID, ref f);
                    return true;
                }
                catch
                {
                    Console.WriteLine("Cannot set the audio format " + f);
                    UpdateFormat();
                }
            }

            // Reached when no field differs, or after the COM call threw and the lists were
            // re-synced to the device's format.
            return false;
        }

        #endregion

        /// <summary>
        /// Shuts all four drop-downs, including the capture one that UpdateFormat fills only for
        /// capture devices.
        /// </summary>
        public void CloseAllCombobox()
        {
            PART_SampleRateComboBox.IsDropDownOpen = false;
            PART_BitDepthComboBox.IsDropDownOpen = false;
            PART_ChannelComboBox.IsDropDownOpen = false;
            PART_ChannelComboBoxCapture.IsDropDownOpen = false;
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the default capture device when its ID equals the given one; any other ID yields
        /// the default render device without its ID being compared.
        /// </summary>
        private static AudioDeviceManager.AudioDevice GetAudioDevice(string MMDeviceID)
        {
            if ((App.AudioCaptureDevicesService.DefaultDevice != null) && (App.AudioCaptureDevicesService.DefaultDevice.ID == MMDeviceID))
            {
                return App.AudioCaptureDevicesService.DefaultDevice;
            }
            else
            {
                return App.AudioRenderDevicesService.DefaultDevice;
            }
        }

        private static void OnMMDeviceIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AudioFormatSelector _this = (AudioFormatSelector)d;

            // Detaching first keeps the old device from refreshing this control after the switch.
            if (_this._currentAudioDevice != null)
            {
                _this._currentAudioDevice.PropertyChanged -= _this._currentAudioDevice_PropertyChanged;
            }

            _this.m_MMDeviceID = _this.MMDeviceID;
            if (_this.m_MMDeviceID != null)
            {
                _this._currentAudioDevice = GetAudioDevice(_this.m_MMDeviceID);

                // Data flow and mixer format are taken from the resolved device before the
                // enumerator and UpdateFormat, which read them.
                _this.CurrentDataFlow = _this._currentAudioDevice.DataFlow;
                _this.CurrentDataMixer = _this._currentAudioDevice.MixerFormat;
                _this._audioFormatEnumerator = new AudioDeviceManager.AudioDeviceFormatEnumerator(_this._currentAudioDevice, _this.s_channelList, _this.s_sampleRateList, _this.s_bitDepthList);

                // The handler is attached to the device of each non-null ID.
                _this._currentAudioDevice.PropertyChanged += _this._currentAudioDevice_PropertyChanged;

                _this.UpdateFormat();
                // Once set, this flag is never reset, so on later device switches the handlers
                // already accept the selections made while UpdateFormat runs.
                _this.isDeviceLoaded = true;
            }
            else
            {
                // The collections are cleared rather than replaced, so anything bound to them sees
                // them empty.
                _this._currentAudioDevice = null;
                _this.ChannelList.Clear();
                _this.SampleRateList.Clear();
                _this.BitDepthList.Clear();
                _this.ChannelCaptureList.Clear();
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only MixerFormat changes matter; the new format is read first because UpdateFormat
        /// probes with it. Other property names are ignored.
        /// </summary>
        private void _currentAudioDevice_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MixerFormat")
            {
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
                
                UpdateFormat();
            }
        }

        /// <summary>
        /// Acts only on the first Loaded event; later loads do nothing. If no device is set by
        /// then, only isLoaded is set and the ID callback does the work when an ID arrives.
        /// </summary>
        private void AudioFormatSelector_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded)
            {
                if (_currentAudioDevice != null)
                {
                    m_MMDeviceID = MMDeviceID;

                    // The enumerator is created here only when the ID callback has not created
                    // one.
                    if(_audioFormatEnumerator == null)
                    {
                        _audioFormatEnumerator = new AudioDeviceManager.AudioDeviceFormatEnumerator(_currentAudioDevice, s_channelList, s_sampleRateList, s_bitDepthList);
                    }

                    // The ID's change callback has attached it already; it is attached only once.
                    _currentAudioDevice.PropertyChanged -= _currentAudioDevice_PropertyChanged;
                    _currentAudioDevice.PropertyChanged += _currentAudioDevice_PropertyChanged;

                    UpdateFormat();
                }
                isLoaded = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void ChannelComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Empty AddedItems, as when a selection is cleared, needs no format change.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            // Selections made before loading or before the first device update only display values
            // and change nothing on the device.
            if (isLoaded && isDeviceLoaded)
            {
                ChannelConfig item = (ChannelConfig)e.AddedItems[0];
                // Only the channel count comes from the pick; rate and depth come from the mixer
                // format, valid bits preferred, so one setting changes at a time.
                Format format = new Format(item,
                    new SampleRate(CurrentDataMixer.SampleRate), new BitDepth(CurrentDataMixer is WaveFormatExtensible me ? me.ValidBitsPerSample : CurrentDataMixer.BitsPerSample));
                SetAudioFormat(format);

                // The mixer format is read back whatever SetAudioFormat returned, so
                // CurrentDataMixer follows the device rather than the pick.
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
                // The picked rate is combined with the mixer's channel count and depth, valid bits
                // preferred.
                Format format = new Format(new ChannelConfig(CurrentDataMixer.Channels),
                    item, new BitDepth(CurrentDataMixer is WaveFormatExtensible me ? me.ValidBitsPerSample : CurrentDataMixer.BitsPerSample));
                SetAudioFormat(format);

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
                // The picked depth is combined with the mixer's channel count and rate.
                Format format = new Format(new ChannelConfig(CurrentDataMixer.Channels),
                    new SampleRate(CurrentDataMixer.SampleRate), item);
                SetAudioFormat(format);

                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }

        private void ChannelCaptureComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(e.AddedItems.Count == 0)
            {
                return;
            }

            if (isLoaded && isDeviceLoaded)
            {
                // A capture entry already holds all three values and goes to SetAudioFormat
                // unchanged.
                Format item = (Format)e.AddedItems[0];

                SetAudioFormat(item);

                // As in the other handlers, the device's format is read back whether or not the
                // change succeeded.
                CurrentDataMixer = _currentAudioDevice.MixerFormat;
            }
        }
    }
}
