/*
 * Profiles go to and from .npx files. ExportAudioProfile opens the profile's settings store and
 * writes one float per ENahimicSetting. ImportAudioProfile first reads the whole file into a name,
 * an icon and a value table, and only then duplicates the default profile and applies the values,
 * so a file that fails to parse creates no profile. Files of custom profiles are found by their
 * ID; SetIconIndex saves an icon by rewriting that whole file, and GetIconCustomProfile reads it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;
using NahimicSettingsWPFControls.ProfileControls;

namespace GardeRel.Data
{
    /// <summary>
    /// Profile files (.npx), plain XML:
    /// &lt;AudioProfile Name=".." Icon=".."&gt;&lt;Setting Name=".." Value=".." /&gt;...&lt;/AudioProfile&gt;.
    /// Each custom profile keeps one in AppSettings.tempProfileFolderPath, named by its ID.
    /// </summary>
    public static class Storage
    {
        /// <summary>
        /// Writes the profile's name, icon and the value of every setting of its store.
        /// </summary>
        public static void ExportAudioProfile(AudioProfile audioProfile, string path)
        {
            INSStore store;
            audioProfile.NSAudioProfile.INSProfile.OpenStore(out store);

            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("AudioProfile");
            root.SetAttribute("Name", audioProfile.Name);
            root.SetAttribute("Icon", audioProfile.IconIndex.ToString());
            doc.AppendChild(root);
            foreach (ENahimicSetting eSetting in Enum.GetValues(typeof(ENahimicSetting)))
            {
                INSSetting setting;
                float value;
                store.OpenSetting(eSetting, out setting);
                setting.GetFloatSetting(out value);
                XmlElement element = doc.CreateElement("Setting");
                element.SetAttribute("Name", eSetting.ToString());
                // The "R" format with the invariant culture writes a float that parses back to the
                // same value and always uses '.' as the decimal point. The file therefore reads
                // back the same on a machine whose locale writes decimals as "0,1".
                element.SetAttribute("Value", value.ToString("R", CultureInfo.InvariantCulture));
                root.AppendChild(element);
            }
            doc.Save(path);
        }

        /// <summary>
        /// Makes a new custom profile from a file: a duplicate of the default profile given the
        /// file's name, icon and values. Returns null, and adds no profile, when the file does not
        /// parse.
        /// </summary>
        public static AudioProfile ImportAudioProfile(string path)
        {
            string name;
            EAudioProfileIcon icon;
            Dictionary<ENahimicSetting, float> values = new Dictionary<ENahimicSetting, float>();
            try
            {
                // LoadProfile raises XmlException both for malformed XML and for a document whose
                // root is not AudioProfile, so the catch below handles both.
                XmlElement root = LoadProfile(path);
                name = root.GetAttribute("Name");
                icon = ParseIcon(root);
                foreach (XmlElement element in root.GetElementsByTagName("Setting"))
                {
                    // Enum.Parse throws ArgumentException for an empty or unknown name. A Setting
                    // name given twice keeps its last value, because the dictionary is written by
                    // index.
                    ENahimicSetting eSetting = (ENahimicSetting)Enum.Parse(typeof(ENahimicSetting), element.GetAttribute("Name"));
                    // A missing Value attribute reads as an empty string, which float.Parse
                    // rejects with a FormatException.
                    values[eSetting] = float.Parse(element.GetAttribute("Value"), CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is XmlException || e is ArgumentException || e is FormatException || e is OverflowException)
            {
                return null;
            }

            INSProfile defaultProfile;
            INSProfile nsp;
            // The new profile starts as a copy of the default profile, so any setting the file
            // does not list keeps the default's value.
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out defaultProfile);
            NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(new NSProfile(defaultProfile).ID, out nsp);
            nsp.SetName(name);
            INSStore store;
            nsp.OpenStore(out store);
            foreach (KeyValuePair<ENahimicSetting, float> pair in values)
            {
                INSSetting setting;
                store.OpenSetting(pair.Key, out setting);
                setting.SetFloatSetting(pair.Value);
            }
            return new AudioProfile(new NSProfile(nsp), icon, true);
        }

        public static void DeleteCustomProfileFile(AudioProfile audioProfile)
        {
            File.Delete(GetProfileFilePath(audioProfile.NSAudioProfile.ID));
        }

        /// <summary>
        /// Rewrites the profile's stored file, which records its current icon.
        /// </summary>
        public static void SetIconIndex(AudioProfile audioProfile)
        {
            ExportAudioProfile(audioProfile, GetProfileFilePath(audioProfile.NSAudioProfile.ID));
        }

        /// <summary>
        /// The icon in the profile's stored file; EAudioProfileIcon_enum_count when there is none.
        /// </summary>
        public static EAudioProfileIcon GetIconCustomProfile(Guid id)
        {
            try
            {
                // A missing file raises an IOException, bad XML or a wrong root raises
                // XmlException, and an absent or unknown Icon raises ArgumentException. Each of
                // these ends in the "no icon" value.
                return ParseIcon(LoadProfile(GetProfileFilePath(id)));
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is ArgumentException)
            {
                return EAudioProfileIcon.EAudioProfileIcon_enum_count;
            }
        }

        public static DateTime GetCreationTime(Guid id)
        {
            // For a file that does not exist, File.GetCreationTime returns a fixed default time
            // instead of throwing.
            return File.GetCreationTime(GetProfileFilePath(id));
        }

        private static string GetProfileFilePath(Guid id)
        {
            // Concatenation writes the Guid in its default hyphenated form, so the file is named
            // "<ID>.npx" inside the temp profile folder.
            return AppSettings.tempProfileFolderPath + "\\" + id + ".npx";
        }

        private static XmlElement LoadProfile(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            if (doc.DocumentElement.Name != "AudioProfile")
            {
                throw new XmlException("Not an audio profile: " + path);
            }
            return doc.DocumentElement;
        }

        private static EAudioProfileIcon ParseIcon(XmlElement root)
        {
            // Enum.Parse accepts either a member name or a numeric string, so the attribute reads
            // in whichever form IconIndex.ToString() wrote it.
            return (EAudioProfileIcon)Enum.Parse(typeof(EAudioProfileIcon), root.GetAttribute("Icon"));
        }
    }
}
