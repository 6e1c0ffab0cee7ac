// The engine's host (BootstrapperApplicationFactory) finds the class through this attribute.
[assembly: Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication(typeof(BootstrapperApplication.BootstrapperApplication))]
