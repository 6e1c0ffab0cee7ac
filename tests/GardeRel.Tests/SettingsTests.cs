using System.IO;
using FolderIcon;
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

                AppSettings.ShowSoundTrackerPopUpAtStartup = false;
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

    public class FolderIconCreatorTests
    {
        [Fact]
        public void CreateWritesDesktopIniAndASecondCreateUpdatesIt()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                string firstIcon = Path.Combine(root, "first.ico");
                string secondIcon = Path.Combine(root, "second.dll");
                File.WriteAllText(firstIcon, "");
                File.WriteAllText(secondIcon, "");
                string folder = Path.Combine(root, "Docs");

                Assert.True(new FolderIconCreator(folder).Create(firstIcon));
                string ini = Path.Combine(folder, "desktop.ini");
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + firstIcon, "IconIndex=0" }, File.ReadAllLines(ini));

                Assert.True(new FolderIconCreator(folder).Create(secondIcon, 3));
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + secondIcon, "IconIndex=3" }, File.ReadAllLines(ini));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
