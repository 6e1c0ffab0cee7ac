/*
 * Each test deletes NahimicApp.pref in AppSettings.tempFolderPath before and after it runs, so
 * AppSettings always starts from a missing file and no value leaks into the next test. With the
 * file missing, both startup pop-up flags read true and the saved profiles read null. Values
 * written afterwards read back, and the last write to a setting wins.
 */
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

                // True, then the profile, then false: the final read must see false, so writing
                // another setting in between keeps the later value.
                AppSettings.ShowSoundTrackerPopUpAtStartup = true;
                AppSettings.SavedGamingProfile = "4e0b0f54-1f3a-4c9b-a4f5-2d5e3c0e1a11";
                AppSettings.ShowSoundTrackerPopUpAtStartup = false;

                Assert.False(AppSettings.ShowSoundTrackerPopUpAtStartup);
                Assert.Equal("4e0b0f54-1f3a-4c9b-a4f5-2d5e3c0e1a11", AppSettings.SavedGamingProfile);
                // This flag is never written here, so it must still read its missing-file default
                // after the other settings are saved.
                Assert.True(AppSettings.ShowLaunchPadPopUpAtStartup);
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }

        [Fact]
        public void AssigningNullClearsAStringSetting()
        {
            File.Delete(SettingsFile);
            try
            {
                AppSettings.SavedMultimediaProfile = "9a1c2d3e-0000-4000-8000-00000000abcd";
                // Null after a real value has to clear the setting, not leave the earlier GUID in
                // place.
                AppSettings.SavedMultimediaProfile = null;

                Assert.Null(AppSettings.SavedMultimediaProfile);

                // Null on a setting that was never written must also read back as null.
                AppSettings.SavedGamingProfile = null;

                Assert.Null(AppSettings.SavedGamingProfile);
            }
            finally
            {
                File.Delete(SettingsFile);
            }
        }
    }
}
