using System;
using System.Linq;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Example
{
    /// <summary>
    /// Plays the Burn engine's part in a silent run: the factory creates the BA named in App.config,
    /// OnStartup runs it, and the engine answers until the BA calls Quit. The first argument names
    /// the action (install, repair or uninstall; install when none is given); the rest is the
    /// bundle's command line, such as /deletepreferences=1.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var hasAction = args.Length > 0 && !args[0].StartsWith("/");
            var action = hasAction ? (LaunchAction)Enum.Parse(typeof(LaunchAction), args[0], true) : LaunchAction.Install;
            var engine = new ExampleEngine();
            var command = SilentCommand(action, string.Join(" ", args.Skip(hasAction ? 1 : 0)));
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application.OnStartup();
            var exitCode = engine.RunUntilQuit();
            Console.WriteLine("Exit code handed to Quit: " + exitCode);
        }

        /// <summary>
        /// Burn fills Command from native memory; its fields are private, so they are set here by
        /// reflection.
        /// </summary>
        static Command SilentCommand(LaunchAction action, string commandLine)
        {
            object command = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, action);
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, Display.None);
            typeof(Command).GetField("wzCommandLine", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, commandLine);
            return (Command)command;
        }
    }
}
