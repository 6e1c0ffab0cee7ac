/*
 * Writes a BootstrapperApplicationData.xml beside the BootstrapperApplication assembly and checks
 * that BundleInfoLoader.Load reads the bundle attributes, the packages in file order and the
 * feature entries. The file is deleted afterwards.
 */
using System.IO;
using System.Linq;
using BootstrapperApplication.Utilities;
using Xunit;

namespace GardeRel.Tests
{
    /// <summary>
    /// ModelTests writes the same file. xUnit does not run test classes in one collection in
    /// parallel, so the two never overwrite each other's file.
    /// </summary>
    [Collection("BootstrapperApplicationData.xml")]
    public class BundleInfoLoaderTests
    {
        [Fact]
        public void Load_ReadsBundleNameAndPackagesBesideTheAssembly()
        {
            // Load takes no path, so the file has to sit in the assembly's own folder.
            var path = Path.Combine(Path.GetDirectoryName(typeof(BootstrapperApplication.BootstrapperApplication).Assembly.Location), "BootstrapperApplicationData.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<BootstrapperApplicationData xmlns=\"http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData\">\n" +
                "  <WixBundleProperties DisplayName=\"Sound Setup\" DisableModify=\"yes\" DisableRepair=\"no\" Compressed=\"yes\" />\n" +
                "  <WixPackageProperties Package=\"Driver\" DisplayName=\"Driver\" Description=\"The driver\" DisplayInternalUI=\"no\" Vital=\"yes\" />\n" +
                "  <WixPackageProperties Package=\"App\" DisplayName=\"App\" InstallCondition=\"VersionNT64\" />\n" +
                "  <WixPackageFeatureInfo Package=\"App\" Feature=\"Main\" />\n" +
                "</BootstrapperApplicationData>\n");
            try
            {
                var info = BundleInfoLoader.Load();

                Assert.Equal("Sound Setup", info.BundleAttributes.DisplayName);
                // The attribute stays the raw string "yes"; it is not turned into a bool.
                Assert.Equal("yes", info.BundleAttributes.DisableModify);
                // Packages come in document order: Driver, then App.
                Assert.Equal(new[] { "Driver", "App" }, info.Packages.Select(p => p.Id));
                Assert.Equal("The driver", info.Packages[0].Description);
                // Only the second package has an InstallCondition, so this also shows each
                // package's attributes are read from its own element.
                Assert.Equal("VersionNT64", info.Packages[1].InstallCondition);
                // The single WixPackageFeatureInfo gives one feature whose Id is "App", its
                // Package attribute, not "Main".
                Assert.Equal("App", info.Features.Single().Id);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
