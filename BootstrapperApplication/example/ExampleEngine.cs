using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Example
{
    /// <summary>
    /// The engine side of a silent run: as in Burn, Detect, Plan and Apply only post work, and the
    /// completion callbacks come from the engine's own thread (the one in RunUntilQuit).
    /// </summary>
    class ExampleEngine : IBootstrapperEngine
    {
        private readonly BlockingCollection<Action> _messages = new BlockingCollection<Action>();
        private readonly ConcurrentDictionary<string, string> _variables = new ConcurrentDictionary<string, string>();
        private int _exitCode;

        public IBootstrapperApplication Application { get; set; }

        public int RunUntilQuit()
        {
            foreach (var message in _messages.GetConsumingEnumerable())
            {
                message();
            }
            return _exitCode;
        }

        public void Detect(IntPtr hwndParent)
        {
            _messages.Add(() =>
            {
                Console.WriteLine("engine: detect complete");
                Application.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            _messages.Add(() =>
            {
                Console.WriteLine("engine: plan " + action + " complete");
                Application.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            _messages.Add(() =>
            {
                Console.WriteLine("engine: apply complete");
                Application.OnApplyComplete(0, ApplyRestart.None);
                // Mono's Dispatcher.InvokeShutdown only sets a flag; an empty operation lets the
                // BA's Dispatcher.Run see it (WPF needs none).
                ((BootstrapperApplication.BootstrapperApplication)Application).Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => { }));
            });
        }

        public void Quit(int dwExitCode)
        {
            _exitCode = dwExitCode;
            _messages.CompleteAdding();
        }

        public void Log(LogLevel level, string wzMessage)
        {
            Console.WriteLine("log " + level + ": " + wzMessage);
        }

        public void CloseSplashScreen()
        {
        }

        public void SetVariableString(string wzVariable, IntPtr wzValue)
        {
            var value = Marshal.PtrToStringUni(wzValue);
            _variables[wzVariable] = value;
            Console.WriteLine("engine: set " + wzVariable + "=" + value);
        }

        public int Elevate(IntPtr hwndParent) { throw new NotImplementedException(); }
        public int EscapeString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
        public void EvaluateCondition(string wzCondition, out bool pf) { throw new NotImplementedException(); }
        public int FormatString(string wzIn, StringBuilder wzOut, ref int pcchOut) { throw new NotImplementedException(); }
        public void GetPackageCount(out int pcPackages) { throw new NotImplementedException(); }
        public int GetVariableNumeric(string wzVariable, out long pllValue) { throw new NotImplementedException(); }
        public int GetVariableString(string wzVariable, IntPtr wzValue, ref int pcchValue) { throw new NotImplementedException(); }
        public int GetVariableVersion(string wzVariable, out long pqwValue) { throw new NotImplementedException(); }
        public void LaunchApprovedExe(IntPtr hwndParent, string wzApprovedExeForElevationId, string wzArguments, int dwWaitForInputIdleTimeout) { throw new NotImplementedException(); }
        public void SendEmbeddedError(int dwErrorCode, string wzMessage, int dwUIHint, out int pnResult) { throw new NotImplementedException(); }
        public void SendEmbeddedProgress(int dwProgressPercentage, int dwOverallProgressPercentage, out int pnResult) { throw new NotImplementedException(); }
        public void SetDownloadSource(string wzPackageOrContainerId, string wzPayloadId, string wzUrl, string wzUser, string wzPassword) { throw new NotImplementedException(); }
        public void SetLocalSource(string wzPackageOrContainerId, string wzPayloadId, string wzPath) { throw new NotImplementedException(); }
        public void SetUpdate(string wzLocalSource, string wzDownloadSource, long qwValue, UpdateHashType hashType, byte[] rgbHash, int cbHash) { throw new NotImplementedException(); }
        public void SetVariableNumeric(string wzVariable, long llValue) { throw new NotImplementedException(); }
        public void SetVariableVersion(string wzVariable, long qwValue) { throw new NotImplementedException(); }
    }
}
