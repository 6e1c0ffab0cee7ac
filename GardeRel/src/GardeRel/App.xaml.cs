/*
 * Sets up the application's process-wide state and answers whether an audio device is supported.
 * At startup it reads the first command-line argument into two static flags and keeps only one
 * running instance by means of a named mutex. It then lowers animation cost, loads the UI language
 * and reports the language and an open action to the analytics tracker. On exit it releases the
 * language resources and the two shared device services that were created when the class was
 * loaded. Errors that nothing else catches are appended to a log file under local application
 * data, and the app keeps running. Device support needs both a matching hardware-id fragment and a
 * device type allowed for the device's data flow.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;


namespace GardeRel
{
    public partial class App : Application
    {
        /// <summary>
        /// Static flags, so other code can read them without an App instance; at most one of this
        /// and ShowMic is set, since startup tests "/show_mic" only after "/show_audio" has failed.
        /// </summary>
        public static bool ShowAudio = false;
        public static bool ShowMic = false;
        /// <summary>
        /// Render and capture device services are built when the class loads and are disposed in
        /// Application_Exit.
        /// </summary>
        public static Tools.AudioDevicesService AudioRenderDevicesService = new Tools.AudioDevicesService(NAudio.CoreAudioApi.DataFlow.Render);
        public static Tools.AudioDevicesService AudioCaptureDevicesService = new Tools.AudioDevicesService(NAudio.CoreAudioApi.DataFlow.Capture);
        public LanguageManager.Manager appLanguageManager;
        public AnalyticsService.Tracker AnalyticsTracker = new AnalyticsService.Tracker();
        /// <summary>
        /// Holds the single-instance mutex for this process's lifetime; it stays null in a second
        /// instance.
        /// </summary>
        Mutex srMutex = null;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Forces software rendering for the whole process, so WPF does no GPU drawing.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
            Win32Helpers.Shell.SetCurrentProcessExplicitAppUserModelID("Obnenex.Bribero");
            // Only the first argument is read and it is compared case-insensitively, so
            // "/SHOW_AUDIO" also works; extra arguments are ignored.
            if (e != null
                && e.Args != null
                && e.Args.Length > 0
                && e.Args[0].ToLower() == "/show_audio")
            {
                ShowAudio = true;
            }
            else if (e != null
                    && e.Args != null
                    && e.Args.Length > 0
                    && e.Args[0].ToLower() == "/show_mic")
            {
                ShowMic = true;
            }

            // Shutdown() only queues the exit, so a second instance returns at once and sets up
            // nothing more.
            if (IsAlreadyRunning())
            {
                Shutdown();
                return;
            }

            // Changes the default frame rate of every Timeline to 20, so animations that set no
            // rate of their own redraw less often.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                    typeof(Timeline),
                    new FrameworkPropertyMetadata { DefaultValue = 20 });

            // The language manager has to be initialised with the application resources before the
            // language can be queried from it.
            appLanguageManager = new LanguageManager.Manager();
            appLanguageManager.InitializeUILanguage(Resources);
            LanguageManagerCOMLib.ENhLanguage enuResult = appLanguageManager.GetNhLanguage();
            // The language enum is wrapped in a Language object to get the code name that the
            // tracker takes.
            LanguageManager.Language _language = new LanguageManager.Language();
            _language.ELang = enuResult;
            AnalyticsTracker.SetLanguage(_language.CodeName);
            AnalyticsTracker.SendAction(AnalyticsService.Tracker.Action.OpenObnenex, -1);

        }
        /// <summary>
        /// Appends a timestamp, the full exception text and a blank line to the log for each error,
        /// creating the folder if it is missing.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            string LocalFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Bribero2.5.30";

            if (!System.IO.Directory.Exists(LocalFolder))
            {
                System.IO.Directory.CreateDirectory(LocalFolder);
            }

            string UnhandledException = LocalFolder + @"/UnhandledException.log";
            using (StreamWriter ExceptionFile = System.IO.File.AppendText(UnhandledException))
            {
                ExceptionFile.WriteLine(DateTime.Now);
                ExceptionFile.WriteLine(e.Exception.ToString());
                ExceptionFile.WriteLine();
            }

            // Marking the exception as handled stops WPF from ending the process.
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when another process already holds the named mutex; the name is
        /// machine-wide within the session, so it works whatever the executable is called.
        /// </summary>
        private bool IsAlreadyRunning()
        {
            string strLoc = "GardeRel-Bribero";
            bool bIsFirstIstance;
            // With initiallyOwned set to true, the first instance both creates and owns the mutex,
            // and the out flag reports whether it was newly created.
            this.srMutex = new Mutex(true, strLoc, out bIsFirstIstance);
            if (!bIsFirstIstance)
            {
                srMutex = null;
            }

            return (!bIsFirstIstance);
        }

        /// <summary>
        /// Compares how many running processes share the entry assembly's file name and shuts down
        /// when there is more than one.
        /// </summary>
        private void StopIfSecondOne()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location));
            if (processes.Count() > 1)
            {
                Shutdown();
            }
        }

        /// <summary>
        /// This also runs after a second instance calls Shutdown, where appLanguageManager was
        /// never assigned, so the null check is needed.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (appLanguageManager != null)
            {
                appLanguageManager.UninitializeUILanguage();
            }

            AudioDeviceManager.LoopBackCheckBox.ReleaseOnExit();
            AudioRenderDevicesService.Dispose();
            AudioCaptureDevicesService.Dispose();

        }

        /// <summary>
        /// Chooses the path of an external control panel by OS bitness and flags; when both flags
        /// are true, the LaunchCMUI path is assigned last and wins.
        /// </summary>
        public static void LaunchExternalUI(bool LaunchRTKUI, bool LaunchCMUI)
        {
            string ExternalUIPath = null;

            // On 64-bit Windows, ProgramW6432 points to the native Program Files folder, even from
            // a 32-bit process.
            if (Environment.Is64BitOperatingSystem)
            {
                if (LaunchRTKUI)
                {
                    ExternalUIPath = Environment.GetEnvironmentVariable("ProgramW6432") + @"\Daltazo\Audio\HDA\RtkNGUI64.exe";
                }
                if (LaunchCMUI)
                {
                    ExternalUIPath = Environment.GetEnvironmentVariable("ProgramW6432") + @"\Xtreme Audio DAC\CPL\Xtreme Audio DAC_x64.exe";
                }
            }
            else
            {
                if (LaunchRTKUI)
                {
                    ExternalUIPath = Environment.GetEnvironmentVariable("ProgramFiles") + @"\Daltazo\Audio\HDA\RtkNGUI.exe";
                }
                if (LaunchCMUI)
                {
                    ExternalUIPath = Environment.GetEnvironmentVariable("ProgramFiles") + @"\Xtreme Audio DAC\CPL\Xtreme Audio DAC.exe";
                }
            }

            // If neither flag is set the path stays null, File.Exists returns false, and the
            // message shows no path.
            if (File.Exists(ExternalUIPath))
            {
                // Disposing releases this process's handle; the launched program keeps running.
                using (Process Proc = new Process
                {
                    StartInfo =
                    {
                        FileName = ExternalUIPath
                    }
                })
                {
                    Proc.Start();
                }
            }
            else
            {
                MessageBox.Show("External UI not found: " + ExternalUIPath);
            }
        }

        #region Device Compatibility Features 
        /// <summary>
        /// Device types allowed for capture endpoints, used by IsTypeCompatible.
        /// </summary>
        private static readonly AudioDeviceManager.EAudioDeviceType[] _compatibleCapturetypes = new[]{
                AudioDeviceManager.EAudioDeviceType.Microphone,
                AudioDeviceManager.EAudioDeviceType.InternalMicrophone,
            };

        /// <summary>
        /// Device types allowed for render endpoints; a Headphones type passes only when the flow
        /// is Render.
        /// </summary>
        private static readonly AudioDeviceManager.EAudioDeviceType[] _compatibleRendertypes = new[]{
                AudioDeviceManager.EAudioDeviceType.Headphones,
                AudioDeviceManager.EAudioDeviceType.Speakers,
                AudioDeviceManager.EAudioDeviceType.InternalSpeakers,
                AudioDeviceManager.EAudioDeviceType.HiFiHeadphones,
                AudioDeviceManager.EAudioDeviceType.HiFiSpeakers,
                AudioDeviceManager.EAudioDeviceType.SPDIF
        };

        /// <summary>
        /// A device is compatible only when both its hardware id and its type pass; a null device
        /// is rejected at once.
        /// </summary>
        public bool IsCompatible(AudioDeviceManager.AudioDevice DefaultDevice)
        {
            if (DefaultDevice == null)
            {
                return false;
            }

            return IsHwidCompatible(DefaultDevice.Hwid) && IsTypeCompatible(DefaultDevice.NahimicType, DefaultDevice.DataFlow);
        }
        /// <summary>
        /// Chooses the allowed list by data flow. For example, Render with Speakers gives true,
        /// while Capture with Speakers gives false because only the capture list is checked. Any
        /// other flow value gives false.
        /// </summary>
        private bool IsTypeCompatible(AudioDeviceManager.EAudioDeviceType type, NAudio.CoreAudioApi.DataFlow dataflow)
        {
            var compat = false;
            switch (dataflow)
            {
                case NAudio.CoreAudioApi.DataFlow.Render:
                    compat = _compatibleRendertypes.Contains(type);
                    break;
                case NAudio.CoreAudioApi.DataFlow.Capture:
                    compat = _compatibleCapturetypes.Contains(type);
                    break;
                default:
                    compat = false;
                    break;
            }
            return compat;
        }
        /// <summary>
        /// Tests whether the hardware id contains any entry of the list as a substring, with no
        /// anchoring, so a longer id that embeds an entry also matches.
        /// </summary>
        private bool IsHwidCompatible(string hwid)
        {
            var compat = false;
            const string validHwids = "subsys_1462115A|subsys_14621125|subsys_1462114B|subsys_1462114D|subsys_14621158|subsys_1462116B|subsys_14621139|subsys_1462D883|subsys_1462D968|" +
                "subsys_1462D976|subsys_1462D977|subsys_1462D978|subsys_1462DA11|subsys_1462DA12|subsys_14621164|" +
                "subsys_14621155|subsys_14621180|subsys_1462116A|subsys_1462B089|subsys_1462B090|subsys_1462B106|" +
                "subsys_1462B127|subsys_1462AEA1|vid_1462&pid_D966|" +
                "vid_0D8C&pid_5200|subsys_1462AF1C|vid_1462&pid_AF1C|subsys_1462116D|subsys_1462116C|subsys_1462115B|" +
                "subsys_14621171|vid_1462&pid_1171|subsys_14621143|subsys_1462116E|subsys_14621190|subsys_1462119A|" +
                "subsys_1462114F|subsys_1462115E|subsys_1462AEA2|subsys_1462AF19|subsys_1462111B|subsys_14621148|" +
                "subsys_1462115C|subsys_1462114A|subsys_14621138|subsys_1462114C|subsys_14621149|subsys_1462115D|" +
                "subsys_14621118|subsys_14621134|subsys_14621123|subsys_1462ACB7|subsys_1462AE6B|subsys_1462AE6C|" +
                "subsys_1462AE6F|subsys_1462AF18|subsys_14621192|subsys_1462B901|subsys_1462B902|" +
                "subsys_1462DA16|subsys_1462DA20|subsys_1462DA21|subsys_1462119B|subsys_1462B903|subsys_1462119C|" +
                "subsys_146211AF|subsys_1462D992|subsys_146211AC|subsys_146211AD|subsys_146211BC|" +
                "subsys_146211AE|subsys_146211B1|subsys_146211C6|subsys_146211C8|subsys_146211D8|subsys_146211C9|" +
                "subsys_146211CA|subsys_146211D5|subsys_146211D6|" +
                "subsys_146211D7|subsys_146211C0|subsys_1462B906|subsys_1462B907|subsys_1462B908|subsys_146211C9|" +
                "subsys_146211D8|subsys_146211D6|subsys_146211C8|subsys_146211E5|subsys_146211E7|subsys_1462B909|" +
                "subsys_1462DA58|subsys_1462DA57|subsys_1462DA78|subsys_1462DA62|subsys_1462DA59|subsys_1462DA63|" +
                "subsys_1462DA64|subsys_1462DA65|subsys_1462DA66|subsys_1462DA68|subsys_1462DA69|subsys_1462B912|" +
                "subsys_146211DC|subsys_146211E8|subsys_146211DD|subsys_146211DE|subsys_146211F3|subsys_146211E9|" +
                "subsys_146211F2|subsys_1462DA31|subsys_1462DA35|subsys_1462DA32|subsys_1462DB00|subsys_1462DA33|" +
                "subsys_1462DA34|subsys_146211F7|" +
                "subsys_146211F9|subsys_14621202|subsys_14621205|subsys_1462DA40|subsys_1462DB08|subsys_146211FB|" +
                "subsys_14621201|subsys_1462120B|subsys_1462120C|subsys_1462120D|subsys_1462120E|subsys_14621207|" +
                "subsys_1462FA70|subsys_1462FA82|subsys_146211C7|subsys_1462CA90|subsys_1462CA95|subsys_1462CB05|" +
                "subsys_1462DB36|subsys_1462CA91|subsys_1462CA92|subsys_1462CB06|subsys_1462B917|subsys_1462CB09|" +
                "subsys_1462CA98|subsys_1462CB43|subsys_1462CB45|subsys_1462CB46|subsys_1462CB58|subsys_1462EB44|" +
                "subsys_1462B918|subsys_1462B919|subsys_1462CB54|subsys_1462B920|subsys_1462DA74|subsys_1462CB10|" +
                "subsys_1462CB12|subsys_1462CB16|subsys_1462CB17|subsys_1462CB19|subsys_1462CB21|subsys_1462CB22|" +
                "subsys_1462CB23|subsys_1462CB24|subsys_1462CB28|" +
                "subsys_1462CB31|subsys_1462CB50|subsys_1462CB77|subsys_1462CB78|subsys_1462CB79|subsys_1462CB85|" +
                "subsys_1462CB86|subsys_1462CB87|subsys_1462CB89|subsys_1462CB90|subsys_1462CB91";

            // Splitting on '|' gives one fragment per entry. Repeated entries in the list only
            // cost extra comparisons.
            string[] HwidSubstrings = validHwids.Split('|');
            foreach (string subS in HwidSubstrings)
            {
                // Both sides are lower-cased, so the match ignores case; the id is lower-cased
                // again for each fragment. The loop stops at the first match.
                if (hwid.ToLower().Contains(subS.ToLower()))
                {
                    compat = true;
                    break;
                }
            }
            return compat;
        }
        #endregion
    }
}
