/*
 * Checks that when another instance already holds the setup mutex, a full-UI Run makes exactly one
 * engine call, Quit with code 0. The engine is a RealProxy over IBootstrapperEngine that records
 * calls in order. That proxy, wrapped in Burn's Engine, and a Command with Display.Full are put on
 * the application by reflection before Run is invoked.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace GardeRel.Tests
{
    public class BootstrapperApplicationTests
    {
        // The engine's side: records each call Run makes to it, as "Method" or "Quit(code)".
        private class RecordingEngine : RealProxy
        {
            /// <summary>
            /// Names of the calls in the order Run made them, with Quit's exit code in brackets.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Built over the interface type, so GetTransparentProxy yields an object implementing
            /// IBootstrapperEngine that routes every call to Invoke.
            /// </summary>
            public RecordingEngine() : base(typeof(IBootstrapperEngine)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                // Only Quit's argument is recorded, taken as its first in-argument, so the
                // assertion can tell Quit(0) from any other exit code.
                Calls.Add(call.MethodName == "Quit" ? "Quit(" + call.InArgs[0] + ")" : call.MethodName);
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ASecondFullUIInstanceQuitsWithZeroAndShowsNothing()
        {
            // Burn sets Engine and Command through internal setters and fills Command from native
            // memory, so both are set here by reflection.
            var engine = new RecordingEngine();
            var ba = new BootstrapperApplication.BootstrapperApplication();
            // Engine's non-public constructor takes the raw IBootstrapperEngine, and the
            // transparent proxy is passed in its place.
            var wrapper = typeof(Engine).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(IBootstrapperEngine) }, null)
                .Invoke(new[] { engine.GetTransparentProxy() });
            typeof(BootstrapperApplication.BootstrapperApplication).GetProperty("Engine").SetValue(ba, wrapper, BindingFlags.NonPublic | BindingFlags.Instance, null, null, null);
            object command = new Command();
            // Full display is the case under test: the second instance has a UI to show and must
            // still show nothing.
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, Display.Full);
            typeof(BootstrapperApplication.BootstrapperApplication).GetProperty("Command").SetValue(ba, command, BindingFlags.NonPublic | BindingFlags.Instance, null, null, null);

            // The first instance's window holds the mutex.
            using (new Mutex(true, "Bribero_SetupMutex"))
            {
                // Run is called while this thread owns the named mutex, as a first instance's
                // window would.
                typeof(BootstrapperApplication.BootstrapperApplication).GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ba, null);
            }

            // One entry only: Quit(0), with no other engine call before or after it.
            Assert.Equal(new[] { "Quit(0)" }, engine.Calls);
        }
    }
}
