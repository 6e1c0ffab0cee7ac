/*
 * Tests SoundTrackerConfig against the RadarControl overlay, and tests
 * ExeDataHelper.GetDisplayName. The overlay keeps its settings in static fields for the whole
 * process, so a RadarControl created separately reads what the config wrote. Size 50 reaches the
 * overlay as scale 0.20, and 150 is clamped to 100, which is scale 0.28. Reset restores the
 * defaults and notifies each property once. GetDisplayName reads a file's version info and falls
 * back to the file name.
 */
using System;
using System.IO;
using GardeRel.Data;
using GardeRel.Tools;
using RadarControlLib;
using Xunit;

namespace GardeRel.Tests
{
    public class SoundTrackerConfigTests
    {
        [Fact]
        public void PositionSizeAndStateReachTheOverlayAndReadBack()
        {
            var config = new SoundTrackerConfig();
            // The CoClass attribute lets `new RadarControl()` build a RadarControlClass, and its
            // static fields are the ones the config writes to.
            RadarControl overlay = new RadarControl();

            config.Position = new Tuple<double, double>(0.5, -0.25);
            config.Size = 50;
            config.State = true;

            float x, y, scale;
            bool state;
            overlay.GetPosition(out x, out y);
            overlay.GetScale(out scale);
            overlay.GetState(out state);
            Assert.Equal(0.5f, x);
            Assert.Equal(-0.25f, y);
            // Size 50 maps to scale 0.20; the float comparison holds to five decimals.
            Assert.Equal(0.20f, scale, 5);
            Assert.True(state);

            // Reading back goes from the overlay through the config's conversion, so each value
            // must survive the round trip.
            Assert.Equal(new Tuple<double, double>(0.5, -0.25), config.Position);
            Assert.Equal(50f, config.Size, 3);
            Assert.True(config.State);
        }

        [Fact]
        public void ResetRestoresTheDefaultsAndNotifiesEachProperty()
        {
            var config = new SoundTrackerConfig();
            config.State = true;
            config.Size = 100;
            config.Transparency = 40;
            config.Position = new Tuple<double, double>(-0.5, 0.5);
            var changed = new System.Collections.Generic.List<string>();
            // The handler is attached after the setup writes, so only Reset's notifications are
            // recorded.
            config.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            config.Reset();

            // One notification per property, in exactly this order.
            Assert.Equal(new[] { "State", "Transparency", "Size", "Position" }, changed);
            Assert.False(config.State);
            Assert.Equal(0f, config.Transparency, 3);
            // Size 50 is the value that maps to scale 0.20, the overlay's default scale.
            Assert.Equal(50f, config.Size, 3);
            Assert.Equal(new Tuple<double, double>(0, 0), config.Position);
        }

        [Fact]
        public void SizeBeyondTheRangeIsClampedAndWrittenBack()
        {
            var config = new SoundTrackerConfig();
            RadarControl overlay = new RadarControl();

            config.Size = 150;

            // 150 is past the top of the range, so it is clamped to 100 and that clamped value is
            // what reads back.
            Assert.Equal(100f, config.Size);
            float scale;
            overlay.GetScale(out scale);
            // Size 100 sends the overlay's top scale, 0.28.
            Assert.Equal(0.28f, scale);
        }
    }

    public class ExeDataHelperTests
    {
        [Fact]
        public void GetDisplayNameReadsTheVersionInfo()
        {
            // The GardeRel assembly's version info names it "GardeRel".
            Assert.Equal("GardeRel", ExeDataHelper.GetDisplayName(typeof(ExeDataHelper).Assembly.Location));
        }

        [Fact]
        public void GetDisplayNameFallsBackToTheFileName()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string exe = Path.Combine(folder, "Game.exe");
                // A text file has no version info, so the name falls back to the file name with
                // its extension.
                File.WriteAllText(exe, "not a program");

                Assert.Equal("Game.exe", ExeDataHelper.GetDisplayName(exe));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
