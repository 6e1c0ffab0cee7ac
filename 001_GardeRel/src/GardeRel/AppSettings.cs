/*
 * Keeps user settings as child elements of a Settings root in one XML file under the common
 * application data folder, with each value stored in a Value attribute. The typed properties call
 * the generic read and write helpers, and a shared lock serializes every file access within the
 * process. Reads stream through the file until the first element with the wanted name, convert its
 * Value with Parse, and fall back to the caller's default on any failure. Writes load the whole
 * document, update or append the element, and save it back. EQ preset entries are nested under a
 * SavedEQPreset element.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace GardeRel
{
    class AppSettings
    {
        #region Constants

        /// <summary>
        /// Runs in the static initializer, so the folder is created before any setting is touched.
        /// CreateDirectory returns the existing folder if it is already there, and the version is
        /// part of the name, so each version gets its own settings file.
        /// </summary>
        public static string tempFolderPath = System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\BelleTra" + AboutManager.Version).FullName;
        private static string settingsFileName = "NahimicApp.pref";
        private static string settingsFilePath = tempFolderPath + "\\" + settingsFileName;
        /// <summary>
        /// Every reader and writer locks this one object, so a read never sees a file that another
        /// thread is halfway through saving.
        /// </summary>
        private static object mutex = new object();

        #endregion

        #region properties

        /// <summary>
        /// Every get reopens and scans the file, because nothing is cached. The default is null
        /// when the element is absent.
        /// </summary>
        public static string SavedGamingProfile
        {
            set { writeXmlData<String>("SavedGamingProfile", value); }
            get { return readXmlData<String>("SavedGamingProfile", null); }
        }

        public static string SavedMultimediaProfile
        {
            set { writeXmlData<String>("SavedMultimediaProfile", value); }
            get { return readXmlData<String>("SavedMultimediaProfile", null); }
        }

        public static bool ShowSoundTrackerPopUpAtStartup
        {
            set { writeXmlData<bool>("ShowSoundTrackerPopUpAtStartup", value); }
            get { return readXmlData<bool>("ShowSoundTrackerPopUpAtStartup", true); }
        }

    	public static bool RtkNoiseSuppressionState
    	{
			set { writeXmlData<bool>("RtkNoiseSuppressionState", value); }
			get { return readXmlData<bool>("RtkNoiseSuppressionState", true); }
    	}

  
    #endregion

        #region methods

        static private string ProfileIDPrefix = "ProfileID_";

        /// <summary>
        /// Returns defaultValue when the file is missing or unreadable or has no such element. When
        /// the element exists but its Value can't be converted, Parse returns default(T) instead,
        /// so an unparsable bool such as "yes" reads as false even where the default is true.
        /// </summary>
        static private T readXmlData<T>(string name, T defaultValue)
        {
            T result = defaultValue;
            //use a lock for read/writing file
            lock (mutex)
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(settingsFilePath);
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // Any node whose name matches stops the scan, including nested ones, so
                        // the first element with this name anywhere in the file wins.
                        reader.MoveToElement();
                        if (reader.Name.Equals(name))
                        {
                            result = Parse<T>(reader.GetAttribute("Value"));
                            break;
                        }
                    }
                }
                catch (Exception)
                { }
                finally
                {
                    // Closed on every path, so a malformed file leaves no handle open.
                    if (reader != null)
                        reader.Close();
                }
                return result;
            }
        }

        //same as readXmlData, but for EQ preset
        static public T readXmlEQPresetData<T>(string id, T defaultValue)
        {
            // The prefix makes the id a valid XML element name even when it starts with a digit.
            id = ProfileIDPrefix + id;
            T result = defaultValue;
            //use a lock for read/writing file
            lock (mutex)
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(settingsFilePath);
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        reader.MoveToElement();
                        if (reader.Name.Equals(id))
                        {
                            result = Parse<T>(reader.GetAttribute("Value"));
                            break;
                        }
                    }
                }
                catch (Exception)
                { }
                finally
                {
                    // Closed on every path, so a malformed file leaves no handle open.
                    if (reader != null)
                        reader.Close();
                }
                return result;
            }
        }

        /// <summary>
        /// This is a read-modify-write of the whole file done under one lock. If the file is
        /// missing or malformed, Load fails and a fresh Settings document replaces it, so any
        /// earlier content is lost on the next save.
        /// </summary>
        static private void writeXmlData<T>(string name, T value)
        {
            //use a lock for read/writing file
            lock (mutex)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;

                try
                {
                    document.Load(settingsFilePath);
                }
                catch
                {
                    XmlElement root = document.CreateElement("Settings");
                    document.AppendChild(root);
                }

                XmlNode settingsNode = document.DocumentElement;
                // The name is used as an XPath step relative to the root, so only direct children
                // of Settings are matched.
                XmlNode attribute = settingsNode.SelectSingleNode(name);
                if (attribute != null)
                {
                    // ToString writes bool values as True or False, which the invariant-culture
                    // converter in Parse reads back.
                    attribute.Attributes["Value"].Value = value.ToString();
                }
                else
                {
                    XmlElement newData = document.CreateElement(name);
                    newData.SetAttribute("Value", value.ToString());
                    settingsNode.AppendChild(newData);
                }

                try
                {
                    document.Save(settingsFilePath);
                }
                catch (Exception)
                { }
            }
        }

        //same as writeXmlData, but for EQ preset
        static public void writeXmlEQPresetData<T>(string id, T value)
        {
            string elem = "SavedEQPreset";
            id = ProfileIDPrefix + id;
            //use a lock for read/writing file
            lock (mutex)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;

                try
                {
                    document.Load(settingsFilePath);
                }
                catch
                {
                    XmlElement root = document.CreateElement("Settings");
                    document.AppendChild(root);
                }

                XmlNode settingsNode = document.DocumentElement;
                // The SavedEQPreset container is created on the first preset write and reused
                // after that.
                XmlNode eqPresetsNode = settingsNode.SelectSingleNode(elem);
                if (eqPresetsNode != null)
                {
                    XmlNode attribute = eqPresetsNode.SelectSingleNode(id);
                    if (attribute != null)
                    {
                        attribute.Attributes["Value"].Value = value.ToString();
                    }
                    else
                    {
                        XmlElement newData = document.CreateElement(id);
                        newData.SetAttribute("Value", value.ToString());
                        eqPresetsNode.AppendChild(newData);
                    }
                }
                else
                {
                    XmlElement eqPresetsX = document.CreateElement(elem);
                    settingsNode.AppendChild(eqPresetsX);
                    XmlElement newData = document.CreateElement(id);
                    newData.SetAttribute("Value", value.ToString());
                    eqPresetsX.AppendChild(newData);
                }

                try
                {
                    document.Save(settingsFilePath);
                }
                catch (Exception)
                { }
            }
        }
        #endregion

        #region utils
        /// <summary>
        /// Uses the type's TypeDescriptor converter with the invariant culture, so numbers are
        /// written and read the same way whatever the user's locale is.
        /// </summary>
        static public T Parse<T>(string value) //used to parse XML values. Returns the default value instead of throwing exception when impossible.
        {
            try
            {
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(T));
                var obj = converter.ConvertFromString(null, CultureInfo.InvariantCulture, value);
                return (T)obj;
            }
            catch (Exception)
            { }
            return default(T);
        }
        #endregion
    }
}
