using AudioLaunchpadCOMDllLib;
using GardeRel.Data;
using Xunit;

namespace GardeRel.Tests
{
    // Through AudioPad and LaunchpadConfig only: LaunchpadConfigManager holds the tab (a WPF
    // UserControl) and does not load under Mono, nor does AudioPad.ColorPad (a SolidColorBrush).
    public class AudioPadTests
    {
        [Fact]
        public void PadFileAndShortcutAreThoseOfItsConfigAndPadInTheService()
        {
            AudioLaunchpadCOM service = new AudioLaunchpadCOMClass();
            LaunchpadConfig config = new LaunchpadConfig(2, service);
            AudioPad pad = config.GetPad(4);

            pad.AudioFileName = "kick.wav";
            service.SetMediaShortcut(2, 4, 0xA5A4A3A2);

            string stored;
            service.GetMediaFilename(2, 4, out stored);
            Assert.Equal("kick.wav", stored);
            Assert.Equal("kick.wav", pad.AudioFileName);
            Assert.Equal("", config.GetPad(3).AudioFileName);
            Assert.Equal("", new LaunchpadConfig(1, service).GetPad(4).AudioFileName);
            // Modifier keys are named by the pad itself, lowest byte first.
            Assert.Equal("LCtrl+RCtrl+LAlt+RAlt", pad.KeyboardShortcut);
        }
    }
}
