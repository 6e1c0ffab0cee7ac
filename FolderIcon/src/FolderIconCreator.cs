/*
 * Gives a folder a custom icon by making sure the folder exists, writing IconFile and IconIndex
 * under .ShellClassInfo in its desktop.ini, marking that ini Hidden and System, and then marking
 * the folder System. Both Create overloads run these steps in this order and stop at the first one
 * that returns false. The FolderPath setter makes the path end in a backslash, and the later steps
 * depend on that when they append the ini file name directly.
 */
using System;
using System.IO;

namespace FolderIcon
{
    public class FolderIconCreator
    {
        private static string INI_FILE_NAME = "desktop.ini";

        private string _folderPath = "";
        public FolderIconCreator(string folderPath)
        {
            FolderPath = folderPath;
        }

        public string FolderPath
        {
            get
            {
                return _folderPath;
            }
            set
            {
                // The trailing backslash is added only when missing, so "C:\Photos" becomes
                // "C:\Photos\" and a path that already ends in one is kept as is.
                _folderPath = value;
                if (!_folderPath.EndsWith(@"\"))
                {
                    _folderPath += @"\";
                }
            }
        }

        public bool Create(string iconFilePath)
        {
            // The ini file is written before its attributes are set, because GetAttributes needs
            // the file to exist. A step that fails ends Create with false.
            if (CreateFolder(FolderPath))
            {
                return CreateDesktopIniFile(FolderPath, iconFilePath)
                    && SetIniFileAttributes(FolderPath)
                    && SetFolderAttributes(FolderPath);
            }
            return false;
        }

        /// <summary>
        /// This overload passes getIconFromDll as true, so the caller's iconIndex is written; the
        /// other overload always writes 0.
        /// </summary>
        public bool Create(string iconFilePath, int iconIndex)
        {
            if (CreateFolder(FolderPath))
            {
                return CreateDesktopIniFile(FolderPath, iconFilePath, true, iconIndex)
                    && SetIniFileAttributes(FolderPath)
                    && SetFolderAttributes(FolderPath);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the folder already exists or is created; any exception from
        /// CreateDirectory becomes false rather than escaping Create.
        /// </summary>
        private bool CreateFolder(string folderPath)
        {
            if (folderPath.Length == 0)
            {
                return false;
            }
            if (Directory.Exists(folderPath))
            {
                return true;
            }

            try
            {
                Directory.CreateDirectory(folderPath);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private bool CreateDesktopIniFile(string folderPath, string iconFilePath,
            bool getIconFromDll = false, int iconIndex = 0)
        {
            if (!Directory.Exists(folderPath))
            {
                return false;
            }

            if (!File.Exists(iconFilePath))
            {
                return false;
            }

            // Without the flag, any index is replaced by 0, so Create(iconFilePath) always writes
            // IconIndex=0.
            if (!getIconFromDll)
            {
                iconIndex = 0;
            }

            // For example, "C:\Photos\" plus the file name gives "C:\Photos\desktop.ini".
            string iniFilePath = folderPath + INI_FILE_NAME;
            IniWriter.WriteValue(".ShellClassInfo", "IconFile", iconFilePath, iniFilePath);
            IniWriter.WriteValue(".ShellClassInfo", "IconIndex", iconIndex.ToString(), iniFilePath);

            return true;
        }

        private bool SetIniFileAttributes(string folderPath)
        {

            try
            {
                string iniFilePath = folderPath + INI_FILE_NAME;

                // Each flag is OR-ed onto the current attributes, so bits already set are kept.
                // Attributes are read again before the System step so the Hidden bit just set is
                // not dropped.
                FileAttributes attributes = File.GetAttributes(iniFilePath);
                if ((attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                {
                    File.SetAttributes(iniFilePath, attributes | FileAttributes.Hidden);
                }

                attributes = File.GetAttributes(iniFilePath);
                if ((attributes & FileAttributes.System) != FileAttributes.System)
                {
                    File.SetAttributes(iniFilePath, attributes | FileAttributes.System);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Adds System to the folder's existing attributes and returns true whenever the calls
        /// complete.
        /// </summary>
        private bool SetFolderAttributes(string folderPath) {
            if ((File.GetAttributes(folderPath) & FileAttributes.System) != FileAttributes.System) {
                File.SetAttributes(folderPath, File.GetAttributes(folderPath) | FileAttributes.System);
            }
            return true;
        }
    }
}
