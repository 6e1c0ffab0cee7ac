/*
 * Reports usage events to an analytics COM component. Each event carries a name and a category,
 * and the number of events sent is capped. The constructor creates the COM controller and
 * registers actions; the session-opening action is tagged with language, OEM and OS details read
 * from the culture and the registry. It then copies the machine's tracking state into
 * AnalyticsEnabled. SendAction checks a global budget, a per-action budget and AnalyticsEnabled
 * before each call, while Enable and Disable update both the COM side and the local flag. Every
 * COM call sits in an empty catch, so COM failures never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows;
using GardeRel;

// COM
using AnalyticsTrackerLib;

namespace AnalyticsService
{
    public class Tracker
    {
        private Control _controller;
        /// <summary>
        /// Total events this instance may send across all actions. It is decremented only after a
        /// successful SendAction, and once it reaches 0 nothing more is sent, even for actions
        /// whose own limit is uint.MaxValue.
        /// </summary>
        private uint _requestGlobalLimit = 50;
        /// <summary>
        /// Local gate checked by SendAction; it starts true, but the constructor overwrites it with
        /// the result of IsEnabled.
        /// </summary>
        private bool _analyticsEnabled = true;

        public bool AnalyticsEnabled
        {
            get
            {
                return _analyticsEnabled;
            }
            set
            {
                _analyticsEnabled = value;
            }
        }

		public Tracker()
		{
			// Instantiate COM class
			_controller = new ControlClass();

			// The dictionaries read by RegisterAction are field initializers, so they are already
			// filled when these calls run in the constructor body. Only this action starts a new
			// session and carries the user-info tags.
			RegisterAction(Action.OpenObnenex, GetUserInfo(), true);
			RegisterAction(Action.ActivateAudioEffects, new [] { "state" });
			RegisterAction(Action.SelectAudioProfile, new [] { "profile" });
			RegisterAction(Action.OpenHDAudioRecorder);
			RegisterAction(Action.ActivateHDAudioRecorder, new [] { "state" });
			RegisterAction(Action.PlayLaunchpadSound, new [] { "pad" });
			RegisterAction(Action.SelectLaunchpadConfig, new [] { "config" });
			RegisterAction(Action.ActivateMicroEffects, new [] { "state" });
			RegisterAction(Action.OpenPreferences);
            RegisterAction(Action.OpenSoundTracker);
            RegisterAction(Action.ConfirmSoundTrackerActivation, new[] { "state" });
            RegisterAction(Action.ActivateSoundTracker, new[] { "state" });
            RegisterAction(Action.ActivateAnalytics, new [] { "state" });
            RegisterAction(Action.OpenAppManager);
            RegisterAction(Action.ConfirmLaunchPadActivation, new[] { "state" });
			// OpenAudio and OpenMicro have names, categories and limits but are not registered
			// here.
			RegisterAction(Action.OpenEq);

            // If the COM query throws, IsEnabled returns false, so local analytics starts off.
            if (IsEnabled())
                AnalyticsEnabled = true;
            else
                AnalyticsEnabled = false;
		}

        public enum Action
        {
            OpenObnenex = 0,
            OpenAudio = 1,
            ActivateAudioEffects = 2,
            SelectAudioProfile = 3,
            OpenHDAudioRecorder = 4,
            ActivateHDAudioRecorder = 5,
            PlayLaunchpadSound = 6,
            SelectLaunchpadConfig = 7,
            OpenMicro = 8,
            ActivateMicroEffects = 9,
            OpenPreferences = 10,
            ActivateAnalytics = 11,
            OpenSoundTracker = 12,
            ConfirmSoundTrackerActivation = 13,
            ActivateSoundTracker = 14,
            OpenAppManager = 15,
            ConfirmLaunchPadActivation = 16,
            OpenEq = 17
        };

        /// <summary>
        /// Name string for each action, used as the key when registering, unregistering and sending
        /// through the COM controller.
        /// </summary>
        private Dictionary<Action, string> _actions = new Dictionary<Action, string>() {
			{ Action.OpenObnenex, "open obnenex" },
			{ Action.OpenAudio, "open audio" },
			{ Action.ActivateAudioEffects, "activate audio effects" },
			{ Action.SelectAudioProfile, "select audio profile" },
			{ Action.OpenHDAudioRecorder, "open hd audio recorder" },
			{ Action.ActivateHDAudioRecorder, "activate hd audio recorder" },
			{ Action.PlayLaunchpadSound, "play launchpad sound" },
			{ Action.SelectLaunchpadConfig, "select launchpad config" },
			{ Action.OpenMicro, "open micro" },
			{ Action.ActivateMicroEffects, "activate micro effects" },
			{ Action.OpenPreferences, "open preferences" },
            { Action.ActivateAnalytics, "activate analytics" },
            { Action.OpenSoundTracker, "open sound tracker" },
            { Action.ConfirmSoundTrackerActivation, "confirm sound tracker activation" },
            { Action.ActivateSoundTracker, "activate sound tracker" },
            { Action.OpenAppManager, "open app manager" },
            { Action.ConfirmLaunchPadActivation, "confirm launchpad activation" },
            { Action.OpenEq, "open eq"}
		};

        /// <summary>
        /// Category passed with the name at registration; several actions share one, e.g. "audio"
        /// covers four actions.
        /// </summary>
        private Dictionary<Action, string> _categories = new Dictionary<Action, string>() {
			{ Action.OpenObnenex, "session" },
			{ Action.OpenAudio, "audio" },
			{ Action.ActivateAudioEffects, "audio" },
			{ Action.SelectAudioProfile, "audio" },
			{ Action.OpenHDAudioRecorder, "hd audio recorder" },
			{ Action.ActivateHDAudioRecorder, "hd audio recorder" },
			{ Action.PlayLaunchpadSound, "launchpad" },
			{ Action.SelectLaunchpadConfig, "launchpad" },
			{ Action.OpenMicro, "micro" },
			{ Action.ActivateMicroEffects, "micro" },
			{ Action.OpenPreferences, "preferences" },
            { Action.ActivateAnalytics, "preferences" },
            { Action.OpenSoundTracker, "sound tracker" },
            { Action.ConfirmSoundTrackerActivation, "sound tracker" },
            { Action.ActivateSoundTracker, "sound tracker" },
            { Action.OpenAppManager, "app manager" },
            { Action.ConfirmLaunchPadActivation, "launchpad" },
            { Action.OpenEq, "audio" }
		};

		/// <summary>
		/// Remaining sends allowed per action, decremented by SendAction; uint.MaxValue leaves the
		/// global budget of 50 as the only cap. Example: SelectLaunchpadConfig starts at 1, so its
		/// second SendAction is dropped.
		/// </summary>
		private Dictionary<Action, uint> _limits = new Dictionary<Action, uint>() {
			{ Action.OpenObnenex, uint.MaxValue },
			{ Action.OpenAudio, uint.MaxValue },
			{ Action.ActivateAudioEffects, 3 },
			{ Action.SelectAudioProfile, 3 },
			{ Action.OpenHDAudioRecorder, uint.MaxValue },
			{ Action.ActivateHDAudioRecorder, 3 },
			{ Action.PlayLaunchpadSound, 3 },
			{ Action.SelectLaunchpadConfig, 1 },
			{ Action.OpenMicro, uint.MaxValue },
			{ Action.ActivateMicroEffects, 3 },
			{ Action.OpenPreferences, 1 },
			{ Action.ActivateAnalytics, 3},
            { Action.OpenSoundTracker, uint.MaxValue },
            { Action.ConfirmSoundTrackerActivation, uint.MaxValue },
            { Action.ActivateSoundTracker, 3 },
            { Action.OpenAppManager, 1 },
            { Action.ConfirmLaunchPadActivation, uint.MaxValue },
            { Action.OpenEq, uint.MaxValue }
       };

        /// <summary>
        /// The dictionary lookups run inside the try, so an Action value missing from them is
        /// swallowed just like a COM failure.
        /// </summary>
        public void RegisterAction(Action action, string[] tags = null, bool isNewSession = false)
        {
            try
            {
                _controller.RegisterAction(_actions[action], _categories[action], tags, isNewSession);
            }
            catch
            { }
        }

        public void UnregisterAction(Action action)
        {
            try
            {
                _controller.UnregisterAction(_actions[action]);
            }
            catch
            { }
        }

        public void SetLanguage(string CodeName)
        {
            try
            {
                _controller.SetLanguage(CodeName);
            }
            catch
            { }
        }
        

        public void SendAction(Action action, int iValue = -1)
        {
            // The _limits lookup is outside any try, so an Action value not in that table throws
            // KeyNotFoundException to the caller. While analytics is disabled, nothing is sent and
            // no budget is used.
            if (_requestGlobalLimit > 0 && _limits[action] > 0 && AnalyticsEnabled)
            {
                try
                {
                    _controller.SendAction(_actions[action], iValue);
                    // Both budgets drop only after the COM call returns; if it throws, the catch
                    // skips them and the attempt costs nothing. Example: three successful
                    // ActivateAudioEffects sends take its limit from 3 to 0 and the global budget
                    // from 50 to 47, so a fourth is dropped.
                    _requestGlobalLimit--;
                    _limits[action]--;
                }
                catch
                { }
            }
        }

        // returns the analytics tracking state of the computer
        public bool IsEnabled()
        {
            bool state = false;
            try
            {
                // state stays false when the call throws, so false also covers an unreachable
                // controller.
                _controller.IsEnabled(out state);
            }
            catch
            { }
            return state;
        }

        // Enables analytics tracking
        public void Enable()
        {
            try
            {
                _controller.Enable();
            }
            catch
            { }

            // Set after the try, so the local flag changes even if the COM call failed, and the
            // two states can then differ.
            AnalyticsEnabled = true;
        }

        // Disables analytics tracking
        public void Disable()
        {
            try
            {
                _controller.Disable();
            }
            catch
            { }

            // As in Enable, the local flag is cleared even when the COM call threw.
            AnalyticsEnabled = false;
        }

		// Returns an array of tags with { language, OEM, operating system } information
		private String[] GetUserInfo()
		{
			String userOsName = GetUserOs();
			// InstalledUICulture.Name is the culture name of the OS install language, such as
			// "en-US", not the current thread's culture.
			String userLanguageAlpha2 = CultureInfo.InstalledUICulture.Name;
			String userOemName = null;

			// Get OEM system name from registry
			RegistryKey oemVersionProductNameKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\BIOS");
			// OpenSubKey returns null for an absent key, leaving the OEM name null.
			if (oemVersionProductNameKey != null)
			{
				try
				{
					// GetValue returns null for a missing value; a non-string value makes the cast
					// throw, which the empty catch absorbs, also leaving null.
					userOemName = (String)oemVersionProductNameKey.GetValue("SystemProductName");
				}
				catch { }
				oemVersionProductNameKey.Close();
			}

			// With an OEM name, all three tags are lowercased, e.g. "en-US" becomes "en-us". The
			// fallback returns the language unchanged and drops the OS tag.
			if (userOemName != null)
			{
				return (new String[] { userLanguageAlpha2.ToLower(), userOemName.ToLower(), userOsName.ToLower() });
			}
			else
			{
				// If OEM isn't found, return language tag only;
				return (new String[] { userLanguageAlpha2 });
			}
		}
		/// <summary>
		/// Returns String.Empty when the key cannot be opened; otherwise win7, win8, win81, win10
		/// or invalidOs, derived from the CurrentVersion string.
		/// </summary>
		private String GetUserOs()
		{
			String userOperatingSystem = String.Empty;
			String OsVersion = String.Empty;

			// Get OS product version from registry
			RegistryKey versionKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
			if (versionKey != null)
			{
				try
				{
					OsVersion = (String)versionKey.GetValue("CurrentVersion");
				}
				catch { }
				versionKey.Close();

				// Maps Windows Versions product Id to a string
				switch (OsVersion)
				{
					case "6.1":
						{
							userOperatingSystem = "win7";
							break;
						}
					case "6.2":
						{
							userOperatingSystem = "win8";
							break;
						}
					// A CurrentVersion of "6.3" alone does not separate win81 from win10 here, so
					// CurrentMajorVersionNumber decides.
					case "6.3":
						{
							int OsMajorVersion = 0;
							RegistryKey majorVersionKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
							if (majorVersionKey != null)
							{
								try
								{
									// If the value is missing, GetValue returns null and ToString
									// throws; the catch leaves 0, which yields "win81".
									OsMajorVersion = int.Parse(majorVersionKey.GetValue("CurrentMajorVersionNumber").ToString());
								}
								catch { }
								majorVersionKey.Close();
							}

							if (OsMajorVersion == 10)
							{ userOperatingSystem = "win10"; }

							else
							{ userOperatingSystem = "win81"; }
							break;
						}
					// Default case is win10, if win10 version is higher, no effects occur in result
					default:
						{
							// Example: "10.0" splits to "10", giving win10. An empty OsVersion
							// (value missing or not a string) splits into one empty element,
							// giving "invalidOs", which GetUserInfo lowercases to "invalidos".
							String[] VersionSplits = OsVersion.Split('.');
							if (VersionSplits[0] == "10")
							{
								userOperatingSystem = "win10";
							}
							else
							{
								userOperatingSystem = "invalidOs";
							}
							break;
						}
				}
			}

			return userOperatingSystem;
		}
	}
}
