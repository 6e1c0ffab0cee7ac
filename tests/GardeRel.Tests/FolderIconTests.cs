using System.IO;
using FolderIcon;
using Xunit;

namespace GardeRel.Tests
{
    public class FolderIconCreatorTests
    {
        [Fact]
        public void CreateWritesDesktopIniAndASecondCreateUpdatesIt()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                string firstIcon = Path.Combine(root, "first.ico");
                string secondIcon = Path.Combine(root, "second.dll");
                File.WriteAllText(firstIcon, "");
                File.WriteAllText(secondIcon, "");
                string folder = Path.Combine(root, "Docs");

                Assert.True(new FolderIconCreator(folder).Create(firstIcon));
                string ini = Path.Combine(folder, "desktop.ini");
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + firstIcon, "IconIndex=0" }, File.ReadAllLines(ini));

                Assert.True(new FolderIconCreator(folder).Create(secondIcon, 3));
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + secondIcon, "IconIndex=3" }, File.ReadAllLines(ini));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CreateWithAMissingIconFileFailsAndWritesNoDesktopIni()
        {
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                string missingIcon = Path.Combine(root, "missing.ico");
                string folder = Path.Combine(root, "Docs");

                Assert.False(new FolderIconCreator(folder).Create(missingIcon));
                Assert.False(new FolderIconCreator(folder).Create(missingIcon, 3));
                Assert.False(File.Exists(Path.Combine(folder, "desktop.ini")));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
