// Stand-in for the audio driver's game list client (a COM library that talks to the driver's service over a pipe, not rebuilt here).
// Plain in-memory: one list for the whole process of the applications the user added or enabled, by
// exe name or uninstall id. The driver's list of certified games is not here: Certified starts empty.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GfxHookAppListPipeComDllLib
{
    public interface IAppListClientPipeControl
    {
        void GetUserApplications(out Array applications);
        void GetDisplayName(string exeName, out string displayName);
        void GetUninstallId(string exeName, out string uninstallId);
        void IsCertified(string name, out bool certified);
        void IsUserEnabled(string name, out bool enabled);
        void SetUserEnabled(string name, bool enabled);
        void AddUpdateApplication(string exeName, uint flags, string uninstallId, string displayName);
    }

    public interface AppListClientPipeControl : IAppListClientPipeControl { }

    public class AppListClientPipeControlClass : AppListClientPipeControl
    {
        public static readonly HashSet<string> Certified = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        class Entry
        {
            public string UninstallId = "";
            public string DisplayName = "";
            public bool Enabled;
        }

        static readonly Dictionary<string, Entry> s_applications = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

        static Entry Find(string name)
        {
            Entry app;
            s_applications.TryGetValue(name, out app);
            return app;
        }

        public void GetUserApplications(out Array applications) { applications = s_applications.Keys.ToArray(); }

        public void GetDisplayName(string exeName, out string displayName)
        {
            Entry app = Find(exeName);
            displayName = app != null ? app.DisplayName : "";
        }

        public void GetUninstallId(string exeName, out string uninstallId)
        {
            Entry app = Find(exeName);
            uninstallId = app != null ? app.UninstallId : "";
        }

        public void IsCertified(string name, out bool certified) { certified = Certified.Contains(name); }

        public void IsUserEnabled(string name, out bool enabled)
        {
            Entry app = Find(name);
            enabled = app != null && app.Enabled;
        }

        public void SetUserEnabled(string name, bool enabled)
        {
            Entry app = Find(name);
            if (app == null)
                s_applications[name] = app = new Entry();
            app.Enabled = enabled;
        }

        public void AddUpdateApplication(string exeName, uint flags, string uninstallId, string displayName)
        {
            Entry app = Find(exeName);
            if (app == null)
                s_applications[exeName] = app = new Entry();
            app.UninstallId = uninstallId ?? "";
            app.DisplayName = displayName ?? "";
        }
    }
}
