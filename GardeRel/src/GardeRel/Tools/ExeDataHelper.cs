using System.Diagnostics;
using System.IO;

namespace GardeRel.Tools
{
    /// <summary>
    /// Reads what an exe file says about itself in its version info.
    /// </summary>
    public static class ExeDataHelper
    {
        /// <summary>
        /// The file description, else the product name, else the file name.
        /// </summary>
        public static string GetDisplayName(string exePath)
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(exePath);

            if (!string.IsNullOrEmpty(versionInfo.FileDescription))
            {
                return versionInfo.FileDescription;
            }

            if (!string.IsNullOrEmpty(versionInfo.ProductName))
            {
                return versionInfo.ProductName;
            }

            return Path.GetFileName(exePath);
        }
    }
}
