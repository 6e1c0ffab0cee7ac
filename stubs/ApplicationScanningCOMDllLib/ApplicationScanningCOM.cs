// Stand-in for the audio driver's application scanner (a COM library of the driver, not rebuilt here).
// Plain in-memory: it names the exe files listed in KnownApplications (by file name) and gives null for
// any other, as the driver does for a file it does not know. The driver's own list is not here: it starts empty.
using System;
using System.Collections.Generic;
using System.IO;

namespace ApplicationScanningCOMDllLib
{
    public interface IApplicationScanningCOM
    {
        void GetApplicationName(string exePath, out string applicationName);
    }

    public interface ApplicationScanningCOM : IApplicationScanningCOM { }

    public class ApplicationScanningCOMClass : ApplicationScanningCOM
    {
        public static readonly Dictionary<string, string> KnownApplications = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void GetApplicationName(string exePath, out string applicationName)
        {
            KnownApplications.TryGetValue(Path.GetFileName(exePath), out applicationName);
        }
    }
}
