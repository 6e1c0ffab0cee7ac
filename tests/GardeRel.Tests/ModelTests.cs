/*
 * Drives Model through the application's own detect callbacks in Burn's order: detect begin, one
 * package complete, then detect complete. It then checks the state the model settles on. The
 * bundle data file holds a single package, Driver, and exists only while the callbacks run.
 */
using System.IO;
using BootstrapperApplication;
using BootstrapperApplication.Enums;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace GardeRel.Tests
{
    // Model reads BootstrapperApplicationData.xml beside the assembly, as BundleInfoLoaderTests
    // writes it: the two classes share a collection so they don't run at once.
    [Collection("BootstrapperApplicationData.xml")]
    public class ModelTests
    {
        // The engine's side: the BA's own IBootstrapperApplication callbacks raise the events.
        private static Model Detect(bool installed, PackageState driver, int status)
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplication.BootstrapperApplication).Assembly.Location), "BootstrapperApplicationData.xml");
            File.WriteAllText(path,
                "<BootstrapperApplicationData xmlns=\"http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData\">" +
                "<WixBundleProperties DisplayName=\"Sound Setup\" /><WixPackageProperties Package=\"Driver\" />" +
                "</BootstrapperApplicationData>");
            try
            {
                var ba = new BootstrapperApplication.BootstrapperApplication();
                var model = new Model(ba);
                IBootstrapperApplication engine = ba;
                // Installed flag and a package count of 1, matching the single Driver package in
                // the data file.
                engine.OnDetectBegin(installed, 1);
                engine.OnDetectPackageComplete("Driver", 0, driver);
                engine.OnDetectComplete(status);
                return model;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AChainedPackageAlreadyOnTheMachineLeavesTheBundleNotInstalled()
        {
            // The bundle reports not installed while its Driver package is Present, and State
            // follows the bundle flag: NotPresent.
            var model = Detect(false, PackageState.Present, 0);

            Assert.Equal(BurnInstallationState.NotPresent, model.State);
        }

        [Fact]
        public void AFailedDetectEndsWithItsStatus()
        {
            // A failing status, negative once cast to int, ends detection as Failed even with the
            // bundle installed, and FinalResult keeps that exact value.
            var model = Detect(true, PackageState.Absent, unchecked((int)0x80070005));

            Assert.Equal(BurnInstallationState.Failed, model.State);
            Assert.Equal(unchecked((int)0x80070005), model.FinalResult);
        }
    }
}
