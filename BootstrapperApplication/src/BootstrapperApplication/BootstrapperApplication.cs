using System;
using System.Collections;
using System.IO.Packaging;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperApplication
{
    /// <summary>
    /// Burn-hosted front end. Full or Passive display gets a WPF window; every other display mode
    /// drives detect, plan and apply itself from engine events.
    /// </summary>
    public class BootstrapperApplication : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication, IDisposable
    {
        private Application _application;
        private int _silentResult;
        private Model _model;
        private Mutex _setupMutex;
        public Dispatcher Dispatcher { get; private set; }
        /// <summary>
        /// Any display mode other than Full or Passive counts as silent, so those modes take the
        /// event-driven path in Run.
        /// </summary>
        public virtual bool RunningSilent
        {
            get { return Command.Display != Display.Full && Command.Display != Display.Passive; }
        }

        bool _abortAction;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool managed)
        {
        }

        /// <summary>
        /// Both paths block in Dispatcher.Run until something calls InvokeShutdown, then hand an
        /// exit code to Engine.Quit. A second UI instance quits at once.
        /// </summary>
        protected override void Run()
        {
            var args = Environment.GetCommandLineArgs();
            if (!RunningSilent)
            {
                var isnew = false;
                // Only UI runs take this named mutex, held in a field for the whole run. A second UI
                // instance asks the engine to quit with 0 and returns, while silent runs can start
                // beside an open window.
                _setupMutex = new Mutex(true, "Bribero_SetupMutex", out isnew);
                if (!isnew)
                {
                    Engine.Quit(0);
                    return;
                }
            }

            foreach (var arg in args)
            {
                // The match is exact apart from case; any other spelling or value leaves
                // DELETEPREFERENCES untouched here.
                if (arg.ToLower().Equals("/deletepreferences=1"))
                {
                    Engine.StringVariables["DELETEPREFERENCES"] = "1";
                }
            }

            Engine.CloseSplashScreen(); // remove splash screen added for the install

            Dispatcher = Dispatcher.CurrentDispatcher;

            if (!RunningSilent)
            {
                _application = new Application();

                // Localization is merged en-us first, then the current culture. The later merged
                // dictionary wins on a shared key, so untranslated keys fall back to English.
                SetupPackUri();

                // Load the default resources - as a fallback
                LoadResources(new System.Globalization.CultureInfo("en-us"));
                // Load the best resources based on the current culture
                LoadResources(null);

                // UI runs always set DELETEPREFERENCES to 1, so only silent runs depend on the
                // command-line switch.
                Engine.StringVariables["DELETEPREFERENCES"] = "1";

                // The model must exist before GetLocString is used, because ReplaceProductKey
                // reads its BundleInfo.
                _model = new Model(this);
                var viewModel = new MainWindowViewModel(_model);
                var mainWindow = new MainWindow(viewModel);

                Engine.Detect();

                Engine.Log(LogLevel.Verbose, "Creating UI");

                mainWindow.Show();

                Dispatcher.Run();

                // Closing the window causes the engine to quit, so when we get here
                // we're waiting for the engine thread to quit so we can return our
                // proper exit code.
                Engine.Quit(_model.FinalResult);
            }
            else
            {
                // when we're running silent we need to drive the engine.
                PlanComplete += BootstrapperApplicationSilent_PlanComplete;
                ApplyComplete += BootstrapperApplicationSilent_ApplyComplete;
                DetectComplete += BootstrapperApplicationSilent_DetectComplete;
                DetectRelatedBundle += BootstrapperApplication_DetectRelatedBundle;
                // The handlers are attached before Detect starts, so no completion event can
                // arrive unhandled.
                Engine.Detect();

                Dispatcher.Run();

                // Stays 0 if the dispatcher shuts down without an ApplyComplete.
                Engine.Quit(_silentResult);
            }
        }

        /// <summary>
        /// Any exception while starting or waiting yields 0, the same value as a clean exit.
        /// </summary>
        private static int ProcessStartAndWaitForExit(string filename, string arguments = "")
        {
            var exitcode = 0;
            try
            {
                using (var process = new System.Diagnostics.Process())
                {
                    process.StartInfo.FileName = filename;
                    process.StartInfo.Arguments = arguments;
                    process.Start();
                    process.WaitForExit();
                    exitcode = process.ExitCode;
                    process.Close();
                }
            }
            catch (System.Exception)
            {
            }
            return exitcode;
        }

        /// <summary>
        /// Missing keys and non-string values, such as DWORDs, both give defaultvalue.
        /// </summary>
        private static string GetHKLMRegistryKey(string path, string key, string defaultvalue)
        {
            var v = GetHKLMRegistryKey(path, key, (object)defaultvalue);
            if (v is string)
                return (string)v;
            return defaultvalue;
        }

        /// <summary>
        /// Registry errors are swallowed and give defaultvalue.
        /// </summary>
        private static object GetHKLMRegistryKey(string path, string key, object defaultvalue)
        {
            var ret = defaultvalue;
            try
            {
                var ckey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (ckey != null)
                {
                    var v = ckey.GetValue(key);
                    if (v != null)
                    {
                        ret = v;
                    }
                    ckey.Close();
                }
            }
            catch
            {
                // ignored
            }
            return ret;
        }

        private static bool SplitParams(string originalstr, out string exestr, out string paramstr)
        {
            exestr = "";
            paramstr = "";
            try
            {
                var result = System.Text.RegularExpressions.Regex.Split(originalstr, "(?<=^[^\"]*(?:\"[^\"]*\"[^\"]*)*) (?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                exestr = result[0];
                paramstr = string.Join(" ", result.Skip(1));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the WOW6432Node key first, then the native one. A missing or empty
        /// QuietUninstallString counts as success, and only a negative exit code returns false.
        /// </summary>
        public static bool UninstallPackage(string packageid)
        {
            //HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall
            //HKLM\Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall

            var path64 = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + packageid;
            var path = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\" + packageid;

            var uninstallstr = GetHKLMRegistryKey(path, "QuietUninstallString", "");
            if (uninstallstr == "")
                uninstallstr = GetHKLMRegistryKey(path64, "QuietUninstallString", "");
            string exestr;
            string paramstr;
            if (uninstallstr != "" && SplitParams(uninstallstr, out exestr, out paramstr))
            {
                if (ProcessStartAndWaitForExit(exestr, paramstr) < 0)
                    return false;
            }
            return true;
        }


        private void BootstrapperApplication_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
        }

        /// <summary>
        /// When _abortAction is set, Apply runs without a Plan step; otherwise the command-line
        /// action is planned.
        /// </summary>
        void BootstrapperApplicationSilent_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (_abortAction)
            {
                Engine.Apply(IntPtr.Zero);
            }
            else
            {
                Engine.Plan(Command.Action);
            }
        }

        void BootstrapperApplicationSilent_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            // Apply always follows planning, whatever e.Status reports. The null handle means no
            // parent window.
            Engine.Apply(IntPtr.Zero);
        }

        void BootstrapperApplicationSilent_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            _silentResult = e.Status;

            // Only this status relaunches the same executable with the same arguments, and not
            // when the run resumed after an unexpected stop. The new process starts before this
            // one shuts down.
            if (_silentResult == -2147024664)
            {
                // relaunch
                if (Command.Resume != ResumeType.Interrupted)
                {
                    var args = Environment.GetCommandLineArgs();
                    var exe = args[0];
                    // An argument with a space, such as a log file path, is quoted again.
                    var param = string.Join(" ", args.Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
                    System.Diagnostics.Process.Start(exe, param);
                }
            }

            // We could just call Dispatcher.InvokeShutdown whenever we get this event
            // but what if we had more work to do?  It's more flexible to manage the
            // shutdown here since we can redirect this to a different state if desired.
            Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// The key must name a string resource. FindResource throws when the key is absent from
        /// every merged dictionary.
        /// </summary>
        public string GetLocString(string key)
        {
            var raw = _application.FindResource(key) as string;
            return ReplaceProductKey(raw);
        }

        private string ReplaceProductKey(string rawLoc)
        {
            // Case-sensitive, every occurrence: "Install PRODUCTNAME" becomes "Install " plus the
            // bundle's DisplayName.
            return rawLoc.Replace("PRODUCTNAME", _model.BundleInfo.BundleAttributes.DisplayName);
        }

        /// <summary>
        /// Returns the first file in this assembly's folder whose name starts with the language
        /// part, whatever its extension, then en-us.rtf, else null. For example, "de-DE" searches
        /// "de*", a neutral "de" too; the invariant culture searches nothing.
        /// </summary>
        public string GetEulaPath()
        {
            var ci = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            string partialCi = (ci.Contains("-") ? ci.Substring(0, ci.LastIndexOf("-")) : ci) + "*";

            var d = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(typeof(BootstrapperApplication).Assembly.Location));
            var files = ci.Length > 0 ? d.GetFiles(partialCi) : new System.IO.FileInfo[0];
            foreach (var fileInfo in files)
            {
                var p = fileInfo.FullName;
                if (System.IO.File.Exists(p))
                {
                    return p;
                }
            }
            var defaultEulaPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(BootstrapperApplication).Assembly.Location), "en-us.rtf");
            if (System.IO.File.Exists(defaultEulaPath))
            {
                return defaultEulaPath;
            }
            return null;
        }

        /// <summary>
        /// A null culture means the current UI culture. A missing dictionary throws when Source is
        /// set, which sends control to the scan of compiled resource names.
        /// </summary>
        public void LoadResources(System.Globalization.CultureInfo ci)
        {
            if (ci == null)
            {
                // compute current ui culture - we can only show 
                // languages we localized too....
                ci = System.Globalization.CultureInfo.CurrentUICulture;
            }

            try
            {
                LoadLocalizationResources(ci.Name);
            }
            catch
            {
                // grab all the resource file names - this seems a bit hackish
                // as perhaps we should have asked the assembly
                var resourceNames = GetResourceNames();

                // locate the best try of lanuage
                var strCi = ci.TwoLetterISOLanguageName;
                var locPrefix = "localization/localization.";

                // search for a two character code first
                foreach (string s in resourceNames)
                {
                    if (s.StartsWith(locPrefix))
                    {
                        var rest = s.Substring(locPrefix.Length, s.Length - locPrefix.Length);
                        // A key like "localization/localization.fr-fr.baml" gives "fr-fr". The
                        // first name starting with the two-letter code wins, and zh-cn is never
                        // chosen here.
                        var strStrip = rest.Substring(0, rest.IndexOf("."));
                        if (strStrip.StartsWith(strCi) &&  !strStrip.StartsWith("zh-cn"))
                        {
                            LoadLocalizationResources(strStrip);
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Loads the localization resources for a culture
        /// </summary>
        private void LoadLocalizationResources(string cultureName)
        {
            // load the bound resources so the rest of the UI can come up
            var resources = new ResourceDictionary();
            var uriPath = @"Localization\Localization." + cultureName + ".xaml";
            var uriString = @"pack://application:,,,/" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ";component/" + uriPath;

            var thisExeuri = new Uri(uriString);

            // Setting Source loads the XAML immediately; a missing file throws here.
            resources.Source = thisExeuri;

            // add it to our application as a merged resource for binding purposes.
            _application.Resources.MergedDictionaries.Add(resources);
        }

        // code to grab resource names - since we don't know what cultures
        // we have avaliable this stuff is a bit wonky.
        private static string[] GetResourceNames()
        {
            // WPF stores compiled XAML in "<assembly>.g.resources", with lower-cased keys ending
            // in .baml.
            var assm = System.Reflection.Assembly.GetExecutingAssembly();
            var resName = assm.GetName().Name + ".g.resources";
            using (var stream = assm.GetManifestResourceStream(resName))
            using (var reader = new System.Resources.ResourceReader(stream))
            {
                return reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();
            }
        }

        /// <summary>
        /// Reading PackUriHelper.UriSchemePack runs its static initialisation, which registers the
        /// pack scheme that LoadLocalizationResources relies on.
        /// </summary>
        private void SetupPackUri()
        {
            // don't create multiple URI prefixes (which seems to be possible)
            // let's just hope in a custom application this never shows up...
            var prefix = PackUriHelper.UriSchemePack;
        }
    }
}
