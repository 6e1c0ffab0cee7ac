/*
 * Probes an audio endpoint for the exclusive-mode formats it accepts, then answers queries over
 * that cached set. The constructor turns the requested channel counts, sample rates and bit depths
 * into internal channel and bit-depth variants. It asks the device's AudioClient about every
 * combination once and keeps the accepted formats in _supportedAudioFormats. GetChannelConfigs,
 * GetSampleRates and GetBitRates filter that list, so a choice already made for one value narrows
 * the choices offered for the other two. GetSupportedFormat then picks the concrete format for a
 * final choice, and ConvertWaveFormatExtensible turns it into the interop structure.
 */
using AudioDeviceManagerLib;
using NAudio.CoreAudioApi;
using NAudio.Dmo;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AudioDeviceManager
{
    public class AudioDeviceFormatEnumerator
    {
        AudioDevice _audioDevice;
        /// <summary>
        /// Filled only by InitializeSupportedAudioFormats, nested as channel variant, then sample
        /// rate, then bit-depth variant; when several entries match, the query methods return or
        /// list them in that order.
        /// </summary>
        List<WaveFormatExtensible> _supportedAudioFormats = new List<WaveFormatExtensible>();

        public AudioDeviceFormatEnumerator(AudioDevice device, List<int> requestedChannelConfigs, List<int> requestedSampleRates, List<int> requestedBitRates)
        {
            _audioDevice = device;
            InitializeSupportedAudioFormats(requestedChannelConfigs, requestedSampleRates, requestedBitRates);
        }

        /// <summary>
        /// Bit-depth variants that get probed: a requested 24 becomes both a packed 24-bit sample
        /// and a 24-valid-bit sample in a 32-bit container.
        /// </summary>
        enum EBitRateConfig
        {
            kBitRateConfig_16 = 0,
            kBitRateConfig_24,
            kBitRateConfig_24Over32,
            kBitRateConfig_32
        }

        /// <summary>
        /// Channel layouts that get probed: 6 channels is tried with two different channel masks,
        /// so two stored formats can share one channel count. The request mapping never produces
        /// Unknown.
        /// </summary>
        enum EChannelConfig
        {
            kChannelConfig_20 = 0,
            kChannelConfig_40,
            kChannelConfig_51,
            kChannelConfig_51Side,
            kChannelConfig_71,
            kChannelConfig_Unknown,
        }

        /// <summary>
        /// Clears the cache first, so a second call does not duplicate entries. Request values with
        /// no case below are dropped silently, such as 3 channels or 20 bits, and an empty request
        /// list yields no formats. Example: channels {2,6}, rates {48000} and bits {24} give 3
        /// channel variants × 1 rate × 2 bit variants = 6 probes.
        /// </summary>
        private void InitializeSupportedAudioFormats(List<int> requestedChannelConfigs, List<int> requestedSampleRates, List<int> requestedBitRates)
        {
            _supportedAudioFormats.Clear();

            var channelConfigs = new List<EChannelConfig>();
            var bitRateConfigs = new List<EBitRateConfig>();

            foreach (var channelConfig in requestedChannelConfigs)
            {
                switch (channelConfig)
                {
                    case 2: channelConfigs.Add(EChannelConfig.kChannelConfig_20); break;
                    case 4: channelConfigs.Add(EChannelConfig.kChannelConfig_40); break;
                    case 6:
                        channelConfigs.Add(EChannelConfig.kChannelConfig_51); 
                        channelConfigs.Add(EChannelConfig.kChannelConfig_51Side); break;
                    case 8: channelConfigs.Add(EChannelConfig.kChannelConfig_71); break;
                    default: break;
                }
            }

            foreach (var bitRate in requestedBitRates)
            {
                switch (bitRate)
                {
                    case 16: bitRateConfigs.Add(EBitRateConfig.kBitRateConfig_16); break;
                    case 24:
                        bitRateConfigs.Add(EBitRateConfig.kBitRateConfig_24);
                        bitRateConfigs.Add(EBitRateConfig.kBitRateConfig_24Over32); break;
                    case 32: bitRateConfigs.Add(EBitRateConfig.kBitRateConfig_32); break;
                    default: break;
                }
            }

            // One AudioClient serves every probe; the device is only asked whether a format would
            // open in exclusive mode.
            AudioClient client = _audioDevice.GetMMDevice().AudioClient;

            foreach (var channelConfig in channelConfigs)
            {
                int numberOfChannels = GetChannelCount(channelConfig);
                int channelMask = GetChannelMask(channelConfig);

                foreach (var sampleRate in requestedSampleRates)
                {
                    foreach (var bitRateConfig in bitRateConfigs)
                    {
                        // bitRate is the container size and validBits the meaningful bits; the two
                        // differ only for the 24-in-32 variant.
                        int bitRate = GetBitsPerSample(bitRateConfig);
                        int validBits = GetValidBitsPerSample(bitRateConfig);

                        // Check float format
                        if (validBits == 32)
                        {
                            // Only the plain 32-bit variant gets here. Float is probed first, and
                            // if it is accepted the PCM probe is skipped, so at most one 32-bit
                            // entry is stored per channel variant and rate.
                            var formatFloat = new WaveFormatExtensible(sampleRate, bitRate, validBits, numberOfChannels, channelMask, AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);
                            bool isFormatSupportedFloat = client.IsFormatSupported(AudioClientShareMode.Exclusive, formatFloat);

                            if (isFormatSupportedFloat) { _supportedAudioFormats.Add(formatFloat); continue; }

                            // If not supported by audio interface, just use some PCM value since data is converted internally anyway
                             var formatPCM = new WaveFormatExtensible(sampleRate, bitRate, validBits, numberOfChannels, channelMask, AudioMediaSubtypes.MEDIASUBTYPE_PCM);
                            bool isFormatSupportedPCM = client.IsFormatSupported(AudioClientShareMode.Exclusive, formatPCM);

                            if (isFormatSupportedPCM) { _supportedAudioFormats.Add(formatPCM); }
                            // This continue keeps the 32-bit variant out of the generic probe
                            // below, whether or not PCM was accepted.
                            continue;
                        }

                        // Check PCM format
                        var format = new WaveFormatExtensible(sampleRate, bitRate, validBits, numberOfChannels, channelMask);
                        // Reached for the 16, 24 and 24-in-32 variants; the sample subtype is
                        // whatever the five-argument constructor sets.
                        bool isFormatSupported = client.IsFormatSupported(AudioClientShareMode.Exclusive, format);
                        if (isFormatSupported) { _supportedAudioFormats.Add(format); }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for Unknown; both 6-channel variants report 6.
        /// </summary>
        private static int GetChannelCount(EChannelConfig channelConfig)
        {
            int numberOfChannels = 0;

            switch (channelConfig)
            {
                case EChannelConfig.kChannelConfig_20: numberOfChannels = 2; break;
                case EChannelConfig.kChannelConfig_40: numberOfChannels = 4; break;
                case EChannelConfig.kChannelConfig_51:
                case EChannelConfig.kChannelConfig_51Side: numberOfChannels = 6; break;
                case EChannelConfig.kChannelConfig_71: numberOfChannels = 8; break;
                default: break;
            }

            return numberOfChannels;
        }

        /// <summary>
        /// The mask goes into the probed format unchanged, and the two 6-channel variants differ
        /// only here. Unknown falls back to the same mask as 2 channels.
        /// </summary>
        private static int GetChannelMask(EChannelConfig channelConfig)
        {
            int channelMask = 0;

            switch (channelConfig)
            {
                case EChannelConfig.kChannelConfig_71: channelMask = 1599; break;
                case EChannelConfig.kChannelConfig_51: channelMask = 0x3F; break;
                case EChannelConfig.kChannelConfig_51Side: channelMask = 1551; break;
                case EChannelConfig.kChannelConfig_40: channelMask = 51; break;
                case EChannelConfig.kChannelConfig_20: channelMask = 3; break;
                default: channelMask = 3; break;
            }

            return channelMask;
        }

        /// <summary>
        /// Container size: the 24-in-32 variant reports 32 here and 24 from GetValidBitsPerSample,
        /// and that pair is what identifies it.
        /// </summary>
        private static int GetBitsPerSample(EBitRateConfig bitRate)
        {
            int bitsPerSample = 0;

            switch (bitRate)
            {
                case EBitRateConfig.kBitRateConfig_16: bitsPerSample = 16; break;
                case EBitRateConfig.kBitRateConfig_24: bitsPerSample = 24; break;
                case EBitRateConfig.kBitRateConfig_24Over32:
                case EBitRateConfig.kBitRateConfig_32: bitsPerSample = 32; break;
                default: break;
            }

            return bitsPerSample;
        }

        private static int GetValidBitsPerSample(EBitRateConfig bitRate)
        {
            int validBitsPerSample = 0;

            switch (bitRate)
            {
                case EBitRateConfig.kBitRateConfig_16: validBitsPerSample = 16; break;
                case EBitRateConfig.kBitRateConfig_24:
                case EBitRateConfig.kBitRateConfig_24Over32: validBitsPerSample = 24; break;
                case EBitRateConfig.kBitRateConfig_32: validBitsPerSample = 32; break;
                default: break;
            }

            return validBitsPerSample;
        }

        /// <summary>
        /// Returns the distinct channel counts of cached formats that match the given rate and
        /// depth; a null argument matches anything. Depth is compared with BitsPerSample, so a
        /// 24-in-32 entry matches 32 here, not 24. Because 6 is added once, both 6-channel masks
        /// collapse into one entry.
        /// </summary>
        public List<int> GetChannelConfigs(int? requestedSampleRate, int? requestedBitRate)
        {
            var channelConfigs = new List<int>();

            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                bool isMatchingSampleRate = requestedSampleRate.HasValue ? requestedSampleRate == format.SampleRate : true;
                bool isMatchingBitRate = requestedBitRate.HasValue ? requestedBitRate == format.BitsPerSample : true;
                var formatChannels = format.Channels;

                if (isMatchingSampleRate)
                {
                    if (isMatchingBitRate)
                    {
                        if (!channelConfigs.Contains(formatChannels)) { channelConfigs.Add(formatChannels); }
                    }
                }
            }

            return channelConfigs;
        }

        /// <summary>
        /// Same filtering as GetChannelConfigs, listing the distinct sample rates in the order they
        /// first appear in the cache.
        /// </summary>
        public List<int> GetSampleRates(int? requestedChannelConfig, int? requestedBitRate)
        {
            var sampleRates = new List<int>();

            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                bool isMatchingChannelConfig = requestedChannelConfig.HasValue ? requestedChannelConfig == format.Channels : true;
                bool isMatchingBitRate = requestedBitRate.HasValue ? requestedBitRate == format.BitsPerSample : true;

                if (isMatchingChannelConfig)
                {
                    if (isMatchingBitRate)
                    {
                        if (!sampleRates.Contains(format.SampleRate)) { sampleRates.Add(format.SampleRate); }
                    }
                }
            }

            return sampleRates;
        }

        /// <summary>
        /// Lists 24-in-32 entries as 24, so 24 is offered even when only the 32-bit container form
        /// was accepted. 32 then comes only from entries with 32 valid bits. Contains removes the
        /// duplicate when both 24-bit forms were accepted.
        /// </summary>
        public List<int> GetBitRates(int? requestedChannelConfig, int? requestedSampleRate)
        {
            var bitRates = new List<int>();

            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                bool isMatchingChannelConfig = requestedChannelConfig.HasValue ? requestedChannelConfig == format.Channels : true;
                bool isMatchingSampleRate = requestedSampleRate.HasValue ? requestedSampleRate == format.SampleRate : true;
                int bitsPerSample = format.BitsPerSample;

                // Hack : Audi Engine currently enumerator 32bits/24bits as 32bits only... but does not use the 32bits Over 24
                if (bitsPerSample == 32 && format.ValidBitsPerSample == 24) { bitsPerSample = 24; }

                if (isMatchingChannelConfig)
                {
                    if (isMatchingSampleRate)
                    {
                        if (!bitRates.Contains(bitsPerSample)) { bitRates.Add(bitsPerSample); }
                    }
                }
            }

            return bitRates;
        }

        /// <summary>
        /// Returns the first cached entry with the exact channel count and rate whose depth fits,
        /// or null. For 24, packed entries match directly and 24-in-32 entries match as a fallback;
        /// the cache stores the packed one first for the same layout and rate, so packed wins when
        /// both were accepted. For 32, container and valid bits must be equal, which excludes
        /// 24-in-32.
        /// </summary>
        public WaveFormatExtensible GetSupportedFormat(int channelCount, int sampleRate, int bitRate)
        {
            foreach (WaveFormatExtensible format in _supportedAudioFormats)
            {
                bool isChannelSupported = format.Channels == channelCount;
                bool isSampleRateSupported = format.SampleRate == sampleRate;
                bool isBitRateSupported = format.BitsPerSample == bitRate;

                if (isBitRateSupported == false && bitRate == 24)
                {
                    isBitRateSupported = format.BitsPerSample == 32 && format.ValidBitsPerSample == 24;
                }

                if (isBitRateSupported == true && bitRate == 32)
                {
                    isBitRateSupported = format.BitsPerSample == format.ValidBitsPerSample;
                }

                if (isChannelSupported)
                {
                    if (isSampleRateSupported)
                    {
                        if (isBitRateSupported)
                        {
                            return format;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Copies channel, rate, bit and sample type fields into the interop structure and derives
        /// the block size and byte rate from them.
        /// </summary>
        public static WAVEFORMATEXTENSIBLE ConvertWaveFormatExtensible(WaveFormatExtensible format)
        {
            int nChannels = format.Channels;
            int dwChannelMask = format.ChannelMask;
            int nSamplesPerSec = format.SampleRate;
            int wBitsPerSample = format.BitsPerSample;
            int wValidBitsPerSample = format.ValidBitsPerSample;

            var structure = new WAVEFORMATEXTENSIBLE();

            structure.cbSize = 22;
            structure.wValidBitsPerSample = (UInt16)wValidBitsPerSample;
            structure.wBitsPerSample = (UInt16)wBitsPerSample;
            structure.nSamplesPerSec = (UInt32)nSamplesPerSec;
            structure.nChannels = (UInt16)nChannels;
            structure.dwChannelMask = (UInt32)dwChannelMask;
           
            // Bytes per frame come from the container size: 2 channels × 24 bits / 8 = 6, and at
            // 48000 Hz that gives 288000 bytes per second. A 24-in-32 format uses 32, giving 2 ×
            // 32 / 8 = 8.
            structure.nBlockAlign = (UInt16)(structure.nChannels * structure.wBitsPerSample / 8);
            structure.nAvgBytesPerSec = structure.nSamplesPerSec * structure.nBlockAlign;
            structure.wFormatTag = (UInt16)WaveFormatEncoding.Extensible;

            // With wFormatTag set to Extensible, SubFormat decides whether the samples are float
            // or PCM, and it is carried over unchanged.
            structure.SubFormat = format.SubFormat;

            return structure;
        }
    }
}
