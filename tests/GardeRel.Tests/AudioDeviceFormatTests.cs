/*
 * Converts a 48 kHz, 32-bit, two-channel float WaveFormatExtensible to the WAVEFORMATEXTENSIBLE
 * structure and checks that the float subformat, the valid bits and the block align survive the
 * conversion.
 */
using AudioDeviceManager;
using AudioDeviceManagerLib;
using NAudio.Dmo;
using Xunit;

namespace GardeRel.Tests
{
    public class AudioDeviceFormatTests
    {
        [Fact]
        public void AFloatFormatTheDeviceAcceptedIsHandedOnAsFloat()
        {
            var accepted = new WaveFormatExtensible(48000, 32, 32, 2, 3, AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT);

            WAVEFORMATEXTENSIBLE structure = AudioDeviceFormatEnumerator.ConvertWaveFormatExtensible(accepted);

            Assert.Equal(AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT, structure.SubFormat);
            Assert.Equal(32, structure.wValidBitsPerSample);
            // Block align is 2 channels × 4 bytes per 32-bit sample = 8.
            Assert.Equal(8, structure.nBlockAlign);
        }
    }
}
