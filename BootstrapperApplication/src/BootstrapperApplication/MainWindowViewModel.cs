using System;
using System.Windows.Input;
using BootstrapperApplication.Enums;
using BootstrapperApplication.Helpers;
using BootstrapperApplication.Properties;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperApplication
{
    /// <summary>
    /// What the window shows of the model, and the install, repair, uninstall and cancel commands.
    /// </summary>
    public class MainWindowViewModel : NotifyPropertyChanged
    {
        private readonly Model _model;

        public MainWindowViewModel(Model model)
        {
            _model = model;
            _model.PropertyChanged += Model_PropertyChanged;

            InstallCommand = new RelayCommand(() => Plan(InstallationMode.Install, LaunchAction.Install), () => _model.State == BurnInstallationState.NotPresent);
            RepairCommand = new RelayCommand(() => Plan(InstallationMode.Repair, LaunchAction.Repair), () => _model.State == BurnInstallationState.Present);
            UninstallCommand = new RelayCommand(() => Plan(InstallationMode.Uninstall, LaunchAction.Uninstall), () => _model.State == BurnInstallationState.Present);
            CancelCommand = new RelayCommand(Cancel, () => true);
        }

        public ICommand InstallCommand { get; private set; }
        public ICommand RepairCommand { get; private set; }
        public ICommand UninstallCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        public string Title
        {
            get { return _model.BootstrapperApplication.GetLocString("WindowTitle"); }
        }

        public string EulaPath
        {
            get { return _model.BootstrapperApplication.GetEulaPath(); }
        }

        public int Progress
        {
            get { return _model.Progress; }
        }

        public string Heading
        {
            get
            {
                switch (_model.State)
                {
                    case BurnInstallationState.Applying:
                        return ByMode(Resources.strInstalling, Resources.strRepairing, Resources.strUninstalling, Resources.strCanceling);
                    case BurnInstallationState.Applied:
                        return ByMode(Resources.strInstallComplete, Resources.strRepairComplete, Resources.strUninstallComplete, Resources.strActionCanceled);
                    case BurnInstallationState.Failed:
                        return _model.Mode == InstallationMode.Cancel ? Resources.strActionCanceled : Resources.strInstallationStateUnknown;
                    default:
                        return "";
                }
            }
        }

        public string Message
        {
            get
            {
                switch (_model.State)
                {
                    case BurnInstallationState.Initializing:
                        return Resources.strMessageInitialize;
                    case BurnInstallationState.NotPresent:
                        return Resources.strInstallLicenseTerms;
                    case BurnInstallationState.Applying:
                        return ByMode(Resources.strPleaseWaitWhileInstalling, Resources.strPleaseWaitWhileRepairing, Resources.strPleaseWaitWhileUninstalling, Resources.strPleaseWaitWhileCanceling);
                    case BurnInstallationState.Applied:
                        return ByMode(Resources.strInstallThankyou, Resources.strRepairThankyou, Resources.strUninstallThankyou, "");
                    case BurnInstallationState.Failed:
                        return _model.ErrorMessage;
                    default:
                        return "";
                }
            }
        }

        private string ByMode(string install, string repair, string uninstall, string cancel)
        {
            switch (_model.Mode)
            {
                case InstallationMode.Install:
                    return install;
                case InstallationMode.Repair:
                    return repair;
                case InstallationMode.Uninstall:
                    return uninstall;
                default:
                    return cancel;
            }
        }

        private void Plan(InstallationMode mode, LaunchAction action)
        {
            _model.Mode = mode;
            _model.BootstrapperApplication.Engine.Plan(action);
        }

        /// <summary>
        /// While applying, the next progress callback cancels; otherwise the run ends, as a user
        /// exit unless something was applied.
        /// </summary>
        private void Cancel()
        {
            if (_model.State == BurnInstallationState.Applying)
            {
                _model.Mode = InstallationMode.Cancel;
                return;
            }
            if (_model.State != BurnInstallationState.Applied && _model.State != BurnInstallationState.Failed)
                _model.FinalResult = (int)WixError.InstallUserExit;
            _model.BootstrapperApplication.Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Engine events change the model on the engine's thread; bindings follow by themselves,
        /// the commands are asked again on the UI thread.
        /// </summary>
        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Heading");
            OnPropertyChanged("Message");
            OnPropertyChanged("Progress");
            _model.BootstrapperApplication.Dispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));
            if (e.PropertyName == "State" && _model.BootstrapperApplication.Command.Display == Display.Passive)
                RunPassive();
        }

        /// <summary>
        /// A passive run waits for no click: once detect is done it plans the command's action, and
        /// once the apply ends, or anything fails, the run ends with the model's exit code.
        /// </summary>
        private void RunPassive()
        {
            var action = _model.BootstrapperApplication.Command.Action;
            switch (_model.State)
            {
                case BurnInstallationState.Present:
                case BurnInstallationState.NotPresent:
                    Plan(action == LaunchAction.Uninstall ? InstallationMode.Uninstall : action == LaunchAction.Repair ? InstallationMode.Repair : InstallationMode.Install, action);
                    break;
                case BurnInstallationState.Applied:
                case BurnInstallationState.Failed:
                    _model.BootstrapperApplication.Dispatcher.InvokeShutdown();
                    break;
            }
        }
    }
}
