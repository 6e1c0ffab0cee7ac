/*
 * Keeps the app's preferences as XML elements that each carry a Value attribute, in a file inside
 * a shared application-data folder that the static initializers create along with a profiles
 * folder. Each typed property passes an element name and a default to readXmlData or writeXmlData.
 * A read scans for the first element with that name and converts its Value through Parse. A write
 * loads the file or starts a new Settings root, then updates, adds or removes the element and
 * saves the whole file. Both hold one lock, so reads and writes in this process run one at a time.
 */
using FolderIcon;
using System;
using System.IO;
using Forms = System.Windows.Forms;
using System.Xml;
using System.ComponentModel;
using System.Globalization;

namespace GardeRel
{
    class AppSettings
    {
        #region "TempFolders"
        /// <summary>
        /// Static initializers create these folders the first time the class is used, and an
        /// existing folder is reused. No separator is added, so the name is "Bribero2.5.30".
        /// </summary>
        public static string tempFolderPath = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Bribero" + "2.5.30").FullName;
        /// <summary>
        /// Built the same way as tempFolderPath and created at the same moment, with "Profiles"
        /// appended after the app name.
        /// </summary>
        public static string tempProfileFolderPath = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "Bribero" + "Profiles").FullName;
        /// <summary>
        /// Stays empty until CreateDocNahimicFolder runs.
        /// </summary>
        public static string MyDocNahimicFolderPath = string.Empty;

        /// <summary>
        /// Stores the folder path under the user's Documents folder before calling Create, so the
        /// field is set even when Create returns false or throws; the result is whatever
        /// FolderIconCreator.Create reports.
        /// </summary>
        public static bool CreateDocNahimicFolder()
        {
            MyDocNahimicFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + "Bribero";
            FolderIcon.FolderIconCreator folderIconCreator = new FolderIcon.FolderIconCreator(MyDocNahimicFolderPath);
            return folderIconCreator.Create(GetIconPath());
        }

        /// <summary>
        /// Goes up one level from the executable's folder, so an executable in C:\App\bin gives
        /// C:\App\Resources\icon.ico.
        /// </summary>
        private static string GetIconPath()
        {
            string exeFolderPath = Path.GetDirectoryName(Forms.Application.ExecutablePath);
            string iconFilePath = Path.GetDirectoryName(exeFolderPath) + "\\Resources\\icon.ico";
            return iconFilePath;
        }
        #endregion

        #region "Settings"
        /// <summary>
        /// With a null default, a missing element reads as null, and assigning null removes the
        /// element.
        /// </summary>
        public static string SavedGamingProfile
        {
            get
            {
                return readXmlData<string>("SavedGamingProfile", null);
            }
            set
            {
                writeXmlData<string>("SavedGamingProfile", value);
            }
        }

        public static string SavedMultimediaProfile
        {
            get
            {
                return readXmlData<string>("SavedMultimediaProfile", null);
            }
            set
            {
                writeXmlData<string>("SavedMultimediaProfile", value);
            }
        }

        /// <summary>
        /// A missing file or element reads as true, but a Value that fails to convert reads as
        /// false, because Parse returns default(bool) rather than the given default.
        /// </summary>
        public static bool ShowSoundTrackerPopUpAtStartup
        {
            get
            {
                return readXmlData<bool>("ShowSoundTrackerPopUpAtStartup", true);
            }
            set
            {
                writeXmlData<bool>("ShowSoundTrackerPopUpAtStartup", value);
            }
        }

        public static bool ShowLaunchPadPopUpAtStartup
        {
            get
            {
                return readXmlData<bool>("ShowLaunchPadPopUpAtStartup", true);
            }
            set
            {
                writeXmlData<bool>("ShowLaunchPadPopUpAtStartup", value);
            }
        }

        public static bool RtkNoiseSuppressionState
        {
            get
            {
                return readXmlData<bool>("RtkNoiseSuppressionState", true);
            }
            set
            {
                writeXmlData<bool>("RtkNoiseSuppressionState", value);
            }
        }

        public static bool ShowAudioCaptureNotificationPopup
        {
            get
            {
                return readXmlData<bool>("ShowAudioCaptureNotificationPopup", true);
            }
            set
            {
                writeXmlData<bool>("ShowAudioCaptureNotificationPopup", value);
            }
        }

        static string settingsFileName = "NahimicApp.pref";
        /// <summary>
        /// Built from tempFolderPath, so the folder already exists when this path is first used.
        /// </summary>
        static string settingsFilePath = tempFolderPath + @"\" + settingsFileName;
        /// <summary>
        /// Shared by reads and writes so one never runs while the other holds the file.
        /// </summary>
        static Object mutex = new Object();
        /// <summary>
        /// The first node whose name matches wins; any exception, such as a missing file, leaves
        /// the value found so far, which is the default unless a match was already parsed.
        /// </summary>
        private static T readXmlData<T>(string name, T defaultValue)
        {
            T value = defaultValue;
            lock (mutex)
            {
                XmlTextReader reader = null;
                try
                {
                    reader = new XmlTextReader(settingsFilePath);
                    // A null resolver keeps the reader from fetching external DTDs or entities.
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        // Moves back from an attribute to its owning element, so Name is always
                        // checked on an element-level node.
                        reader.MoveToElement();
                        if (reader.Name.Equals(name))
                        {
                            value = Parse<T>(reader.GetAttribute("Value"));
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    // Closed even when a malformed file throws partway, so the file is not held.
                    if (reader != null) { reader.Close(); }
                }
                return value;
            }
        }

        /// <summary>
        /// Rewrites the whole file on every call, so settings not named here are kept only if the
        /// file loaded.
        /// </summary>
        private static void writeXmlData<T>(string name, T value)
        {
            lock (mutex)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                try
                {
                    // A missing or malformed file lands in the catch, so a malformed file's
                    // content is replaced by a new empty Settings root.
                    doc.Load(settingsFilePath);
                }
                catch
                {
                    // Doc file is not exists.
                    XmlElement settingsElement = doc.CreateElement("Settings");
                    doc.AppendChild(settingsElement);
                }

                XmlNode root = doc.DocumentElement;

                // The name is used as an XPath relative to the root, so it matches a direct child
                // element of that name.
                XmlNode node = root.SelectSingleNode(name);
                if (value == null)
                {
                    // Null clears the setting, so a read gives its default again.
                    if (node != null) { root.RemoveChild(node); }
                }
                else if (node != null)
                {
                    // Written with ToString, so a bool is saved as "True" or "False", which the
                    // bool converter in Parse reads back case-insensitively.
                    node.Attributes["Value"].Value = value.ToString();
                }
                else
                {
                    XmlElement settingElement = doc.CreateElement(name);
                    settingElement.SetAttribute("Value", value.ToString());
                    root.AppendChild(settingElement);
                }

                try
                {
                    // A failed save is ignored, so the change is lost with no error reported to
                    // the setter.
                    doc.Save(settingsFilePath);
                }
                catch (Exception ex)
                {
                }
            }
        }
        #endregion

        #region "Common Functions"
        /// <summary>
        /// Uses the type's TypeConverter with the invariant culture; any failure gives default(T),
        /// so Parse&lt;bool&gt;("yes") returns false and Parse&lt;int&gt;("x") returns 0.
        /// </summary>
        public static T Parse<T>(string value)
        {
            try
            {
                TypeConverter tc = TypeDescriptor.GetConverter(typeof(T));
                object val = tc.ConvertFromString(null, CultureInfo.InvariantCulture, value);
                return (T)val;
            }
            catch (Exception ex)
            {
            }
            return default(T);
        }
        #endregion
    }
}
