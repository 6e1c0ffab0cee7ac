/*
 * Sets up the WPF application process: on startup it reads a command-line flag, allows only one
 * running instance through a named mutex, caps the animation frame rate, and loads UI language and
 * theme resources. On exit it undoes the language setup. Unhandled dispatcher exceptions are
 * appended to a log file under local application data and marked handled. Static and instance
 * helpers start an external control-panel executable and decide whether an audio device qualifies
 * by combining a hardware-ID allow list with a device-type list chosen by data flow.
 */
using LanguageManager;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using GardeRel.Controls;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Win32Helpers;
using Point = System.Windows.Point;
using System.Threading;
using System.Windows.Interop;
using Microsoft.Shell;

namespace GardeRel
{
	public partial class App : Application
    {
        /// <summary>
        /// Set at startup from the first command-line argument; at most one of this and ShowMic
        /// becomes true.
        /// </summary>
        public static bool ShowAudio = false;
        public static bool ShowMic = false;
        /// <summary>
        /// Device types that IsTypeCompatible accepts for capture endpoints.
        /// </summary>
        private static readonly AudioDeviceManager.EAudioDeviceType[] _compatibleCapturetypes = {
            AudioDeviceManager.EAudioDeviceType.Microphone,
            AudioDeviceManager.EAudioDeviceType.InternalMicrophone,
        };
        /// <summary>
        /// Device types that IsTypeCompatible accepts for render endpoints.
        /// </summary>
        private static readonly AudioDeviceManager.EAudioDeviceType[] _compatibleRendertypes = {
            AudioDeviceManager.EAudioDeviceType.Headphones,
            AudioDeviceManager.EAudioDeviceType.Speakers,
            AudioDeviceManager.EAudioDeviceType.InternalSpeakers,
            AudioDeviceManager.EAudioDeviceType.HiFiHeadphones,
            AudioDeviceManager.EAudioDeviceType.HiFiSpeakers,
        };
        
		#region Event handlers

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// Forces software rendering for the whole process, before any window is shown.
			RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("Cyberel.BelleTra");

            // Only the first argument is examined, case-insensitively, so "/SHOW_AUDIO" sets
            // ShowAudio and "/show_mic" sets ShowMic; because of the else-if, the two flags can
            // never both be set.
            if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/show_audio")
            {
                ShowAudio = true;
            }
            else if (e != null && e.Args != null && e.Args.Length > 0 && e.Args[0].ToLower() == "/show_mic")
            {
                ShowMic = true;
            }

            // Shutdown only requests the application to end, so the initialization below still
            // runs in the second instance before it exits.
            if (IsAlreadyRunning()) // Prevent from multiple instance
            {
                Shutdown();
            }

			/// Translation initialization
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 20 });
			// Kept in a field so Application_Exit can uninitialize it.
			appLanguageManager = new Manager();
			appLanguageManager.InitializeUILanguage(Resources);

			/// Theme initialization
			ThemeLoader.LoadAssociatedTheme(Resources);
		}

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The log folder path is built by string concatenation, and the folder is created on
            // first use.
            var specialFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            var logfolder = specialFolder + "\\BelleTra1.1.6";
            if (!Directory.Exists(logfolder))
            {
                Directory.CreateDirectory(logfolder);
            }

            var logFile = logfolder + "/UnhandledException.log";
            // AppendText creates the file if it is missing, so each exception adds a timestamp
            // line, the full exception text with stack trace, and a blank separator line.
            using (System.IO.StreamWriter file = System.IO.File.AppendText(logFile))
            {
                file.WriteLine(DateTime.Now);
                file.WriteLine(e.Exception.ToString());
                file.WriteLine();
            }

            // Marking the exception handled stops the dispatcher from terminating the app, so the
            // UI keeps running after any UI-thread exception.
            e.Handled = true;
        }

        bool IsAlreadyRunning()
        {
            const string Unique = "BriberoDell-BelleTra";
            bool createdNew;
            // Creating the named mutex with initial ownership reports through createdNew whether
            // another process already holds the name. Storing it in the field keeps it reachable
            // while this instance runs.
            srMutex = new System.Threading.Mutex(true, Unique, out createdNew);

            // A second instance drops its reference because it does not own the name.
            if (createdNew == false)
                srMutex = null;

            return createdNew == false;
        }

        void StopIfSecondOne()
        {
            Process currentProcess = Process.GetCurrentProcess();
            // Counts processes named after the entry assembly's file; more than one means another
            // copy is running.
            Process[] process = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
            if (process.Count() > 1)
            {
                Shutdown();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
		{
			// Null when startup ended before the manager was created.
			if (appLanguageManager != null)
				appLanguageManager.UninitializeUILanguage();
		}

        #endregion

        public Manager appLanguageManager;
        /// <summary>
        /// If both flags are true, the CM path wins because it is assigned last; if neither flag is
        /// set, file stays null.
        /// </summary>
        public static void LaunchExternalUI(bool LaunchRTKUI, bool LaunchCMUI)
        {
            string file = null;
            // ProgramW6432 resolves to the native Program Files folder even from a 32-bit process,
            // so the 64-bit executables are looked up there.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (LaunchRTKUI)
                {
                    file = Environment.GetEnvironmentVariable("ProgramW6432") + "\\Daltazo\\Audio\\HDA\\RtkNGUI64.exe";
                }
                if (LaunchCMUI)
                {
                    file = Environment.GetEnvironmentVariable("ProgramW6432") + "\\Xtreme Audio DAC\\CPL\\Xtreme Audio DAC_x64.exe";
                }
            }
            else
            {
                if (LaunchRTKUI)
                {
                    file = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Daltazo\\Audio\\HDA\\RtkNGUI.exe";
                }
                if (LaunchCMUI)
                {
                    file = Environment.GetEnvironmentVariable("ProgramFiles") + "\\Xtreme Audio DAC\\CPL\\Xtreme Audio DAC.exe";
                }
            }

            
            // File.Exists returns false for null, so with no flag set the message below shows the
            // prefix with no path.
            if (File.Exists(file))
            {
                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                cmd.StartInfo.FileName = file;
                cmd.Start();
                // Dispose releases only this Process object's handle; the started program keeps
                // running.
                cmd.Dispose();
            }
            else
            {
                System.Windows.MessageBox.Show("External UI not found: " + file);

            }
        }

        /// <summary>
        /// A null device is never compatible; otherwise both the hardware ID and the device type
        /// must pass.
        /// </summary>
        public bool IsCompatible(AudioDeviceManager.AudioDevice DefaultDevice)
        {
            if (DefaultDevice == null)
            {
                return false;
            }

            return IsHwidCompatible(DefaultDevice.Hwid) && IsTypeCompatible(DefaultDevice.NahimicType, DefaultDevice.DataFlow);
        }

        private bool IsTypeCompatible(AudioDeviceManager.EAudioDeviceType type, DataFlow dataflow)
        {
            bool isMatched = false;

            // DataFlow.All and any other value match nothing, so only a render or capture endpoint
            // can qualify.
            switch (dataflow)
            {
                case DataFlow.Render:
                    isMatched = _compatibleRendertypes.Contains(type);
                    break;

                case DataFlow.Capture:
                    isMatched = _compatibleCapturetypes.Contains(type);
                    break;

                case DataFlow.All:
                default:
                    isMatched = false;
                    break;
            }

            return isMatched;
        }

        private bool IsHwidCompatible(string hwid)
        {
            bool isMatched = false;

            string hwidAllowList = @"VEN_10EC&DEV_0298&SUBSYS_1028076D|VEN_10EC&DEV_0298&SUBSYS_1028076E|VEN_10EC&DEV_0298&SUBSYS_1028076F|VEN_10EC&DEV_0298&SUBSYS_10280770|" +
                @"VEN_10EC&DEV_0298&SUBSYS_10280771|VEN_10EC&DEV_0298&SUBSYS_10280772|VEN_10EC&DEV_0298&SUBSYS_10280773|VEN_10EC&DEV_0298&SUBSYS_10280774|" +
                @"VEN_10EC&DEV_0298&SUBSYS_10280775|VEN_10EC&DEV_0298&SUBSYS_10280776|VEN_10EC&DEV_0298&SUBSYS_10280777|VEN_10EC&DEV_0298&SUBSYS_10280778|" +
                @"VEN_10EC&DEV_0900&SUBSYS_1458A0B2|VEN_10EC&DEV_0900&SUBSYS_104386AE|VEN_10EC&DEV_0900&SUBSYS_1043859D|VEN_10EC&DEV_0900&SUBSYS_10438602|" +
                @"VEN_10EC&DEV_0293&SUBSYS_102806DD|VEN_10EC&DEV_0900&SUBSYS_10438601|VEN_10EC&DEV_0900&SUBSYS_1462D917|VEN_10EC&DEV_0293&SUBSYS_102806DE|" +
                @"VEN_10EC&DEV_0255&SUBSYS_102806A3|VEN_10EC&DEV_0283&SUBSYS_17AA3807|VEN_10EC&DEV_0892&SUBSYS_14621138|VEN_10EC&DEV_0899&SUBSYS_1462116D|" +
                @"subsys_102806DF|VEN_10EC&DEV_0900&SUBSYS_1462DA12|VEN_10EC&DEV_1220&SUBSYS_1462DA63";

            // Splitting on '|' gives one allowed ID fragment per entry.
            string[] allowedHwid = hwidAllowList.Split('|');

            foreach (string s in allowedHwid)
            {
                // The test is a case-insensitive substring match, so a device ID that contains any
                // entry anywhere passes, and a shorter entry matches more IDs. hwid must not be
                // null, since ToLower is called on it.
                if (hwid.ToLower().Contains(s.ToLower()))
                {
                    isMatched = true;
                    break;
                }
            }

            return isMatched;
        }
        /// <summary>
        /// Holds the single-instance mutex; null in a process that found another instance already
        /// running.
        /// </summary>
        private Mutex srMutex;
	}
}
