using System;
using System.Linq;
using BootstrapperApplication.Enums;
using BootstrapperApplication.Helpers;
using BootstrapperApplication.Utilities;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperApplication
{
    /// <summary>
    /// Full UI state: listens to the engine's events, which arrive on the engine's thread, and
    /// applies once planning succeeds.
    /// </summary>
    public class Model : NotifyPropertyChanged
    {
        private BurnInstallationState _state;
        private InstallationMode _mode;
        private int _progress;
        private string _errorMessage;
        private bool _installed;

        public Model(BootstrapperApplication bootstrapper)
        {
            BootstrapperApplication = bootstrapper;
            BundleInfo = BundleInfoLoader.Load();

            bootstrapper.DetectBegin += OnDetectBegin;
            bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
            bootstrapper.DetectComplete += OnDetectComplete;
            bootstrapper.PlanComplete += OnPlanComplete;
            bootstrapper.Progress += OnProgress;
            bootstrapper.ApplyComplete += OnApplyComplete;
            bootstrapper.Error += OnError;
        }

        public BootstrapperApplication BootstrapperApplication { get; private set; }

        public BundleInfo BundleInfo { get; private set; }

        /// <summary>
        /// The exit code Run hands to Engine.Quit.
        /// </summary>
        public int FinalResult { get; set; }

        public BurnInstallationState State
        {
            get { return _state; }
            set { _state = value; OnPropertyChanged("State"); }
        }

        /// <summary>
        /// The action asked for; Cancel makes the next progress callback cancel the apply.
        /// </summary>
        public InstallationMode Mode
        {
            get { return _mode; }
            set { _mode = value; OnPropertyChanged("Mode"); }
        }

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; OnPropertyChanged("Progress"); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; OnPropertyChanged("ErrorMessage"); }
        }

        /// <summary>
        /// The engine reports here whether the bundle itself is installed.
        /// </summary>
        private void OnDetectBegin(object sender, DetectBeginEventArgs e)
        {
            _installed = e.Installed;
        }

        private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            var package = BundleInfo.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            if (package != null)
            {
                package.CurrentState = e.State;
            }
        }

        private void OnDetectComplete(object sender, DetectCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                FinalResult = e.Status;
                State = BurnInstallationState.Failed;
            }
            else if (_installed)
                State = BurnInstallationState.Present;
            else
                State = BurnInstallationState.NotPresent;
        }

        private void OnPlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                FinalResult = e.Status;
                State = BurnInstallationState.Failed;
                return;
            }
            State = BurnInstallationState.Applying;
            BootstrapperApplication.Engine.Apply(IntPtr.Zero);
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            Progress = e.OverallPercentage;
            if (Mode == InstallationMode.Cancel)
                e.Result = Result.Cancel;
        }

        private void OnApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            FinalResult = e.Status;
            State = e.Status < 0 ? BurnInstallationState.Failed : BurnInstallationState.Applied;
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            ErrorMessage = e.ErrorMessage;
        }
    }
}
