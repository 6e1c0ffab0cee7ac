/*
 * Lists applications the user can manage by merging entries reported by a shared external
 * controller with visible entries from the Windows uninstall registry keys, and lets the user add
 * an executable by browsing for it. Loading starts a retry timer that probes the controller until
 * a call succeeds and then fills AppList; unloading stops the timer and clears the connection
 * flag. Every helper that calls the controller returns a default and clears that flag when a call
 * throws. Property changes are raised so XAML bindings refresh the list and the two error popups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Timers;
using System.Collections;
using Microsoft.Win32;
using Analytics = AnalyticsService.Tracker;

namespace GardeRel.SoundTrackerPages
{
    /// <summary>
    /// Interaction logic for AppManager.xaml
    /// </summary>
    public partial class AppManager : UserControl, INotifyPropertyChanged
    {
        #region Constructor
        public AppManager()
        {
            InitializeComponent();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The timer is enabled before the immediate attempt because a successful attempt disables
        /// it, while a failed one leaves it running for the retries.
        /// </summary>
        private void Initialize()
        {
            if (_timer == null)
            {
                _timer = new Timer();
                _timer.Elapsed += OnAppListControllerTimedEvent;
                // Retries the connection every 5000 ms until InitializeAppListController succeeds
                // and turns it off. It is created once, so repeated Loaded events reuse it and
                // turn it on again after Unloaded turned it off.
                _timer.Interval = 5000;
            }
            _timer.Enabled = true;
            InitializeAppListController();
        }

        private void Uninitialize()
        {
            // Clearing the shared flag forces the next Initialize to probe the controller again
            // instead of trusting a connection from an earlier load.
            _timer.Enabled = false;
            controllerConnected = false;
        }

        private void InitializeAppListController()
        {
            if (!controllerConnected)
            {
                try
                {
                    bool b;
                    // The call with a placeholder id serves only as a probe: if it throws, the
                    // empty catch leaves controllerConnected false and the timer enabled, so the
                    // next tick tries again.
                    controller.IsCertified("test", out b);
                    // The flag must be set before GetInstalledApplications, which returns an empty
                    // list whenever it is false.
                    controllerConnected = true;
                    // Assigning a new collection through the property raises PropertyChanged, so
                    // bindings switch to the new list.
                    AppList = new ObservableCollection<AppData>(GetInstalledApplications());
                    _timer.Enabled = false;
                }
                catch { }
            }
        }

        /// <summary>
        /// Reorders in place by DisplayName with Move, so the same bound instance stays and
        /// observers get move notifications. Example: [C, A, B] sorts to [A, B, C]; i = 0 moves A
        /// from 1 to 0 giving [A, C, B], i = 1 moves B from 2 to 1 giving [A, B, C], i = 2 leaves C
        /// where it is. IndexOf finds each item through AppData equality.
        /// </summary>
        public static void SortAppDataObservableCollection(ObservableCollection<AppData> collection)
        {
            List<AppData> sorted = new List<AppData>(collection);
            sorted.Sort(delegate (AppData x, AppData y) { return String.Compare(x.DisplayName, y.DisplayName); });
            for (int i = 0; i < sorted.Count; i++)
            {
                collection.Move(collection.IndexOf(sorted[i]), i);
            }
        }

        /// <summary>
        /// Entries named by the controller come first, each detail fetched by its own call;
        /// registry entries from the 32- and 64-bit views of both the machine and user hives then
        /// fill in what the controller did not report. The merged list is sorted with
        /// String.Compare, which places null names first.
        /// </summary>
        public static List<AppData> GetInstalledApplications()
        {
            List<AppData> installed = new List<AppData>();
            HashSet<string> uninstallIdSet = new HashSet<string>();
            HashSet<string> displayNameSet = new HashSet<string>();

            installed.AddRange(GetInstalledApplications(RegistryView.Registry32, RegistryHive.LocalMachine));
            installed.AddRange(GetInstalledApplications(RegistryView.Registry64, RegistryHive.LocalMachine));
            installed.AddRange(GetInstalledApplications(RegistryView.Registry32, RegistryHive.CurrentUser));
            installed.AddRange(GetInstalledApplications(RegistryView.Registry64, RegistryHive.CurrentUser));

            List<AppData> result = new List<AppData>();
           
            Array returningSA = Array.CreateInstance(typeof(string), 512,512);
            // Without a connection the result is empty, even though the registry has already been
            // read.
            if (controllerConnected)
            {
                // The out parameter replaces the array created above with whatever the controller
                // returns; each element is treated as an executable name.
                controller.GetUserApplications(out returningSA);
            }
            else
            {
                return result;
            }
            
            foreach (string app in returningSA)
            {
                AppData data = new AppData();
                
                // If one lookup throws, the flag is cleared and every later lookup, for this and
                // the following entries, returns its default ("Error" or false) without calling
                // the controller.
                data.UninstallId = GetUninstallId(app);
                
                data.DisplayName = GetDisplayName(app);
                data.ExeName = app;
                data.Compatibility = IsCompatibleApplication(data.ExeName);
                data.State = IsAuthorisedApplication(data.ExeName);
                data._Init = false;
                result.Add(data);
                // Only non-empty ids and names go into the sets that drop duplicate registry
                // entries below.
                if (data.UninstallId != "")
                {
                    uninstallIdSet.Add(data.UninstallId);
                }
                if (data.DisplayName != "")
                {
                    displayNameSet.Add(data.DisplayName);
                }
            }

            foreach (var item in installed)
            {
                // User applications take precedence: an installed entry is dropped when its
                // uninstall id or display name already came from the service or from an earlier
                // view, and only certified ones are kept. A failed lookup gives "Error", which is
                // non-empty and so enters the sets too.
                if (!uninstallIdSet.Contains(item.UninstallId) && !displayNameSet.Contains(item.DisplayName) && IsCompatibleApplication(item.UninstallId))
                {
                    result.Add(item);
                    uninstallIdSet.Add(item.UninstallId);
                    displayNameSet.Add(item.DisplayName);
                }
            }

            
            result.Sort(delegate (AppData x, AppData y) { return String.Compare(x.DisplayName, y.DisplayName); });
            return result;
        }

        /// <summary>
        /// Reads every subkey under the uninstall key for one hive and view; a missing key yields
        /// an empty list. A visible entry takes its uninstall id from the last segment of the
        /// subkey's full name, e.g. a name ending in "Uninstall\Foo" gives "Foo", and the
        /// controller is asked for its certified and enabled state by that id.
        /// </summary>
        private static IEnumerable<AppData> GetInstalledApplications(RegistryView registryView, RegistryHive keyregistry)
        {
            List<AppData> result = new List<AppData>();

            // search in: CurrentUser or LocalMachine
            using (RegistryKey key = RegistryKey.OpenBaseKey(keyregistry, registryView).OpenSubKey(registryKey))
            {
                if (key != null)
                {
                    foreach (string subkey_name in key.GetSubKeyNames())
                    {
                        using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                        {
                            if (IsVisibleApplication(subkey))
                            {
                                AppData data = new AppData();
                                data.UninstallId = subkey.Name.Substring(subkey.Name.LastIndexOf("\\") + 1);
                                data.DisplayName = (string)subkey.GetValue("DisplayName");
                                data.Compatibility = IsCompatibleApplication(data.UninstallId);
                                data.State = IsAuthorisedApplication(data.UninstallId);
                                data._Init = false;

                                result.Add(data);
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// An entry counts only with a non-empty DisplayName and InstallLocation and no
        /// ReleaseType, ParentDisplayName or SystemComponent; any SystemComponent value, 0
        /// included, excludes it.
        /// </summary>
        private static bool IsVisibleApplication(RegistryKey subkey)
        {
            var displayName = (string)subkey.GetValue("DisplayName");
            var releaseType = (string)subkey.GetValue("ReleaseType");
            var systemComponentValue = subkey.GetValue("SystemComponent");
            var parentDisplayName = (string)subkey.GetValue("ParentDisplayName");
            var installLocation = (string)subkey.GetValue("InstallLocation");

            return (!string.IsNullOrEmpty(displayName)) && (!String.IsNullOrEmpty(installLocation)) &&
                   (string.IsNullOrEmpty(releaseType)) &&
                   (string.IsNullOrEmpty(parentDisplayName)) &&
                   (systemComponentValue == null);
                   
        }

        /// <summary>
        /// Returns "Error" when not connected or when the call throws; a throw also clears the
        /// shared flag so later helper calls skip the controller.
        /// </summary>
        private static string GetDisplayName(string ExeName)
        {
            string Value = "Error";
            try
            {
                if (controllerConnected)
                {
                    controller.GetDisplayName(ExeName, out Value);
                }
            }
            catch
            {
                controllerConnected = false;
            }
            return Value;
        }
        
        /// <summary>
        /// Same pattern as GetDisplayName, with "Error" as the default.
        /// </summary>
        private static string GetUninstallId(string ExeName)
        {
            string Value = "Error";
            try
            {
                if (controllerConnected)
                {
                    controller.GetUninstallId(ExeName, out Value);
                }
            }
            catch
            {
                controllerConnected = false;
            }
            return Value;
        }

        /// <summary>
        /// Returns false when not connected or on a throw. Callers pass either an uninstall id or
        /// an executable name.
        /// </summary>
        private static bool IsCompatibleApplication(string uninstallId)
        {
            bool Value = false;
            try
            {
                if (controllerConnected)
                {
                    controller.IsCertified(uninstallId, out Value);
                }
            }
            catch
            {
                controllerConnected = false;
            }
            return Value;
        }

        /// <summary>
        /// Same default-false pattern, asking the controller whether the entry is enabled for the
        /// user.
        /// </summary>
        private static bool IsAuthorisedApplication(string uninstallId)
        {
            bool Value = false;
            try
            {
                if (controllerConnected)
                {
                    controller.IsUserEnabled(uninstallId, out Value);
                }
            }
            catch
            {
                controllerConnected = false;
            }
            return Value;
        }

        private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            System.Diagnostics.Process.Start(link.NavigateUri.ToString());
        }
        #endregion

        #region Attributes
        private const string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        
        private ObservableCollection<AppData> _appList = new ObservableCollection<AppData>();
        public ObservableCollection<AppData> AppList
        {
            get 
            {
                return _appList;
            }
            set
            {
                _appList = value;
                NotifyPropertyChanged("AppList");
            }
        }
        
        private bool _showBrowserErrorPopup;
        /// <summary>
        /// Bound to the popup shown when a browsed executable is already in the list.
        /// </summary>
        public bool ShowBrowseErrorPopup
        {
            get
            {
                return _showBrowserErrorPopup;
            }
            set
            {
                _showBrowserErrorPopup = value;
                NotifyPropertyChanged("ShowBrowseErrorPopup");
            }
        }
        
        private bool _showNotSupportedBrowserErrorPopup;
        /// <summary>
        /// Bound to the popup shown when the browsed file name is in BlackListExes.
        /// </summary>
        public bool ShowNotSupportedBrowseErrorPopup
        {
            get
            {
                return _showNotSupportedBrowserErrorPopup;
            }
            set
            {
                _showNotSupportedBrowserErrorPopup = value;
                NotifyPropertyChanged("ShowNotSupportedBrowseErrorPopup");
            }
        }
        
        /// <summary>
        /// Supplies the first choice of display name for a browsed executable.
        /// </summary>
        private ApplicationScanningCOMDllLib.ApplicationScanningCOM _appScan = new ApplicationScanningCOMDllLib.ApplicationScanningCOMClass();

        /// <summary>
        /// Compared with the chosen file's name exactly, case included, by List.Contains.
        /// </summary>
        private List<string> BlackListExes = new List<string>() { "TslGame.exe" };
      
        /// <summary>
        /// Static, so every AppManager instance shares one controller and one connection flag;
        /// Unloaded on any instance clears the flag for all.
        /// </summary>
        public static GfxHookAppListPipeComDllLib.AppListClientPipeControl controller = new GfxHookAppListPipeComDllLib.AppListClientPipeControlClass();
        public static bool controllerConnected = false;
    
        private Timer _timer = null;
        
        #endregion

        #region Private Methods

        private void CloseBrowseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            ShowBrowseErrorPopup = false;
        }

        private void OKBrowseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            ShowBrowseErrorPopup = false;
        }

        private void CloseNotSupportedBrowseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            ShowNotSupportedBrowseErrorPopup = false;
        }

        private void OKNotSupportedBrowseErrorPopup_Click(object sender, RoutedEventArgs e)
        {
            ShowNotSupportedBrowseErrorPopup = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninitialize();
        }

        /// <summary>
        /// The display name comes from _appScan, then, only when that gives null, from
        /// ExeDataHelper, and if still empty or null from the file name; e.g. an empty string from
        /// _appScan skips ExeDataHelper and uses the file name.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            // Configure open file dialog box
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Select a .exe to add";
            dlg.Filter = "exe file (.exe)|*.exe";

            bool? result = dlg.ShowDialog();
            
            if (result == true)
            {
                string fileName = dlg.FileName;
                string SafeFileName = dlg.SafeFileName;
                string appName;

                _appScan.GetApplicationName(fileName, out appName);
                if (appName == null)
                {
                    appName = GardeRel.Tools.ExeDataHelper.GetDisplayName(fileName);
                }
                if(appName == "" || null == appName)
                {
                    appName = SafeFileName;               
                }

                AppData app = new AppData();
                app.ExeName = SafeFileName;
                app.DisplayName = appName;
                app.Compatibility = IsCompatibleApplication(app.ExeName);
                app._Init = false;

                // This check and installed.Contains below use AppData's Equals, so what counts as
                // a duplicate depends on that type.
                if (!_appList.Contains(app))
                {
                    if (BlackListExes.Contains(app.ExeName))
                    {
                        ShowNotSupportedBrowseErrorPopup = true;
                    }
                    else
                    {
                        // Check if standard install apps
                        List<AppData> installed = GetInstalledApplications();

                        if (!installed.Contains(app))
                        {
                            try
                            {
                                if (controllerConnected)
                                {

                                    // Certified executables are only switched on for the user;
                                    // others are registered with the controller under their
                                    // display name. Either way the entry is added and re-sorted
                                    // only when connected and no call threw; otherwise nothing is
                                    // added and no popup appears.
                                    if (app.Compatibility)
                                    {
                                        controller.SetUserEnabled(app.ExeName, true);
                                    }
                                    else
                                    {
                                        // Store uninstalled exe in persistence storage
                                        controller.AddUpdateApplication(app.ExeName, 0x11, "", app.DisplayName);
                                    }
                                    _appList.Add(app);

                                    SortAppDataObservableCollection(_appList);
                                }
                            }
                            catch
                            {
                                controllerConnected = false;
                            }
                        }
                        else
                        {
                            // An entry matched by Equals is looked up again by DisplayName and
                            // given the browsed file name before being added.
                            AppData tmpApp = installed.FirstOrDefault(installedapp => installedapp.DisplayName == app.DisplayName);
                            tmpApp.ExeName = app.ExeName;
                            _appList.Add(tmpApp);
                            SortAppDataObservableCollection(_appList);
                        }
                    }
                }
                else
                {
                    ShowBrowseErrorPopup = true;
                }
            }
        }
        #endregion

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
	    /// <summary>
	    /// Raises PropertyChanged with the given name so bindings on that property re-read it; with
	    /// no subscribers nothing happens.
	    /// </summary>
	    private void NotifyPropertyChanged(String propertyName)
	    {
		    if ( null != PropertyChanged )
		    {
				PropertyChanged( this, new PropertyChangedEventArgs(propertyName) );
		    }
	    }

        /// <summary>
        /// Runs on each timer tick; once connected, InitializeAppListController does nothing until
        /// the flag is cleared.
        /// </summary>
        private void OnAppListControllerTimedEvent(Object source, ElapsedEventArgs args)
        {
            InitializeAppListController();
        }
        #endregion
    }
}
