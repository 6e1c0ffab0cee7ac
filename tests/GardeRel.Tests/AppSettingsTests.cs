using System.IO;
using GardeRel;
using Xunit;

namespace GardeRel.Tests
{
    public class AppSettingsTests
    {
        static string SettingsFile => Path.Combine(AppSettings.tempFolderPath, "NahimicApp.pref");

        [Fact]
        public void MissingFileGivesDefaultsAndWrittenValuesReadBack()
        {
            File.Delete(SettingsFile);
            try
            {
                Assert.True(AppSettings.ShowSoundTrackerPopUpAtStartup);
                Assert.Null(AppSettings.SavedGamingProfile);

                AppSettings.ShowSoundTrackerPopUpAtStartup = true;
                AppSettings.SavedGamingProfile = "4e0b0f54-1f3a-4c9b-a4f5-2d5e3c0e1a11";
                AppSettings.ShowSoundTrackerPopUpAtStartup = false;

                Assert.False(AppSettings.ShowSoundTrackerPopUpAtStartup);
                Assert.Equal("4e0b0f54-1f3a-4c9b-a4f5-2d5e3c0e1a11", AppSettings.SavedGamingProfile);
                Assert.True(AppSettings.ShowLaunchPadPopUpAtStartup);
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }
    }
}
