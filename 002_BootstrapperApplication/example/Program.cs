using System;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Example
{
    /// <summary>
    /// Plays the Burn engine's part in a silent install: the factory creates the BA named in
    /// App.config, OnStartup runs it, and the engine answers until the BA calls Quit.
    /// </summary>
    class Program
    {
        static void Main()
        {
            var engine = new ExampleEngine();
            var command = SilentCommand(LaunchAction.Install);
            engine.Application = new BootstrapperApplicationFactory().Create(engine, ref command);
            engine.Application.OnStartup();
            var exitCode = engine.RunUntilQuit();
            Console.WriteLine("Exit code handed to Quit: " + exitCode);
        }

        /// <summary>
        /// Burn fills Command from native memory; its fields are private, so they are set here by
        /// reflection.
        /// </summary>
        static Command SilentCommand(LaunchAction action)
        {
            object command = new Command();
            typeof(Command).GetField("action", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, action);
            typeof(Command).GetField("display", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, Display.None);
            return (Command)command;
        }
    }
}
