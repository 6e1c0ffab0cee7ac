/*
 * Exercises Storage against the process-wide settings engine
 * NahimicSettingsControl.s_NahimicSettings. The helpers make a custom profile by duplicating the
 * engine's default profile and renaming it, and they reach single settings through the profile's
 * store. The tests check three things: export followed by import gives a new profile with the same
 * name, icon and values; files that are not profiles import as null and add no profile; and the
 * .npx file named by the profile ID keeps its icon until it is deleted.
 */
using System.IO;
using GardeRel.Data;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;
using Xunit;

namespace GardeRel.Tests
{
    public class AudioProfileStorageTests
    {
        static INSControl Engine => NahimicSettingsControl.s_NahimicSettings;

        /// <summary>
        /// Duplicating the default profile gives the new one the default values, and it gets its
        /// own ID before it is renamed and wrapped with the icon.
        /// </summary>
        static AudioProfile NewCustomProfile(string name, EAudioProfileIcon icon)
        {
            INSProfile defaultProfile, nsp;
            Engine.OpenDefaultProfile(out defaultProfile);
            Engine.DuplicateProfile(new NSProfile(defaultProfile).ID, out nsp);
            nsp.SetName(name);
            return new AudioProfile(new NSProfile(nsp), icon, true);
        }

        /// <summary>
        /// Opens the profile's store first and then the setting by its id, afresh on each call, so
        /// a write and a later read reach the same engine setting.
        /// </summary>
        static INSSetting Setting(AudioProfile profile, ENahimicSetting eSetting)
        {
            INSStore store;
            INSSetting setting;
            profile.NSAudioProfile.INSProfile.OpenStore(out store);
            store.OpenSetting(eSetting, out setting);
            return setting;
        }

        /// <summary>
        /// Bool settings are read as floats too: the boost setting set true reads back as 1f.
        /// </summary>
        static float Value(AudioProfile profile, ENahimicSetting eSetting)
        {
            float value;
            Setting(profile, eSetting).GetFloatSetting(out value);
            return value;
        }

        static int ProfileCount()
        {
            int count;
            Engine.GetProfileCount(out count);
            return count;
        }

        [Fact]
        public void ExportThenImportGivesANewCustomProfileWithTheSameNameIconAndValues()
        {
            AudioProfile source = NewCustomProfile("Night", EAudioProfileIcon.Custom3);
            // Both values differ from the defaults, so a match after import shows they came from
            // the file.
            Setting(source, ENahimicSetting.eSetting_EqualizerBand3LevelDb).SetFloatSetting(-4.7f);
            Setting(source, ENahimicSetting.NS_ST_SOUND_BOOST_ID).SetBoolSetting(true);
            string file = Path.GetTempFileName();
            try
            {
                Storage.ExportAudioProfile(source, file);
                AudioProfile imported = Storage.ImportAudioProfile(file);

                // Import adds a profile rather than overwriting the source, so the IDs must
                // differ.
                Assert.NotEqual(source.NSAudioProfile.ID, imported.NSAudioProfile.ID);
                Assert.True(imported.IsCustom);
                Assert.Equal("Night", imported.Name);
                Assert.Equal(EAudioProfileIcon.Custom3, imported.IconIndex);
                Assert.Equal(-4.7f, Value(imported, ENahimicSetting.eSetting_EqualizerBand3LevelDb));
                Assert.Equal(1f, Value(imported, ENahimicSetting.NS_ST_SOUND_BOOST_ID));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ImportOfAFileThatIsNotAProfileReturnsNullAndAddsNoProfile()
        {
            string file = Path.GetTempFileName();
            try
            {
                // The count is taken first so the test can show that none of the three failed
                // imports left a profile behind.
                int count = ProfileCount();
                // Three bad inputs, each importing as null: plain text, XML whose root is not
                // AudioProfile, and an AudioProfile root whose setting value "loud" is not a
                // number.
                File.WriteAllText(file, "not a profile");
                Assert.Null(Storage.ImportAudioProfile(file));
                File.WriteAllText(file, "<Settings><Setting Name=\"NS_ST_LIB_ID\" Value=\"1\" /></Settings>");
                Assert.Null(Storage.ImportAudioProfile(file));
                File.WriteAllText(file, "<AudioProfile Name=\"A\" Icon=\"Music\"><Setting Name=\"NS_ST_LIB_ID\" Value=\"loud\" /></AudioProfile>");
                Assert.Null(Storage.ImportAudioProfile(file));
                Assert.Equal(count, ProfileCount());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StoredFileRecordsTheIconUntilDeleted()
        {
            AudioProfile profile = NewCustomProfile("Walk", EAudioProfileIcon.Music);
            // GetIconCustomProfile looks the icon up by profile ID, so the export goes to
            // tempProfileFolderPath\ID.npx.
            string stored = AppSettings.tempProfileFolderPath + "\\" + profile.NSAudioProfile.ID + ".npx";
            Storage.ExportAudioProfile(profile, stored);
            Assert.Equal(EAudioProfileIcon.Music, Storage.GetIconCustomProfile(profile.NSAudioProfile.ID));

            profile.IconIndex = EAudioProfileIcon.Custom5;
            // SetIconIndex has to write the changed icon into the stored file, since the next
            // lookup goes by ID.
            Storage.SetIconIndex(profile);
            Assert.Equal(EAudioProfileIcon.Custom5, Storage.GetIconCustomProfile(profile.NSAudioProfile.ID));

            Storage.DeleteCustomProfileFile(profile);
            Assert.False(File.Exists(stored));
            // With the file gone, the lookup returns EAudioProfileIcon_enum_count, a value past
            // every real icon.
            Assert.Equal(EAudioProfileIcon.EAudioProfileIcon_enum_count, Storage.GetIconCustomProfile(profile.NSAudioProfile.ID));
        }
    }
}
