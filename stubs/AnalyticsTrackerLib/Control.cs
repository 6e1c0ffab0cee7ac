// Stand-in for the audio driver's analytics service (a COM library of the driver, not rebuilt here).
// It sends nothing anywhere: like the machine-wide service it stands for, it keeps in memory (one
// record a process) what it was given, so a test can read it.
using System.Collections.Generic;

namespace AnalyticsTrackerLib
{
    public interface IControl
    {
        void RegisterAction(string action, string category, string[] tags, bool newSession);
        void UnregisterAction(string action);
        void SendAction(string action, int value);
        void SetLanguage(string codeName);
        void IsEnabled(out bool enabled);
        void Enable();
        void Disable();
    }

    public interface Control : IControl { }

    public class ControlClass : Control
    {
        public static bool Enabled = true;
        public static readonly Dictionary<string, string> Registered = new Dictionary<string, string>();
        public static readonly List<KeyValuePair<string, int>> Sent = new List<KeyValuePair<string, int>>();
        public static string Language;

        public void RegisterAction(string action, string category, string[] tags, bool newSession) { Registered[action] = category; }
        public void UnregisterAction(string action) { Registered.Remove(action); }
        public void SendAction(string action, int value) { Sent.Add(new KeyValuePair<string, int>(action, value)); }
        public void SetLanguage(string codeName) { Language = codeName; }
        public void IsEnabled(out bool enabled) { enabled = Enabled; }
        public void Enable() { Enabled = true; }
        public void Disable() { Enabled = false; }
    }
}
