/*
 * Runs FolderIconCreator.Create against a fresh temp tree. A missing icon file, with or without an
 * index, returns false and writes no desktop.ini. An existing icon writes a three-line
 * [.ShellClassInfo] desktop.ini with IconFile and IconIndex (0 when no index is given), and a
 * later Create replaces those lines.
 */
using System.IO;
using FolderIcon;
using Xunit;

namespace GardeRel.Tests
{
    public class FolderIconCreatorTests
    {
        [Fact]
        public void CreateWritesDesktopIniOnlyForAnExistingIconAndASecondCreateUpdatesIt()
        {
            // A random folder under the temp path keeps runs apart and is removed with everything
            // in it afterwards.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(root);
            try
            {
                string firstIcon = Path.Combine(root, "first.ico");
                string secondIcon = Path.Combine(root, "second.dll");
                // Empty files are enough: Create is expected to succeed on the existence of the
                // icon path alone.
                File.WriteAllText(firstIcon, "");
                File.WriteAllText(secondIcon, "");
                // Docs is never created here, so the successful Create must create the folder
                // before writing desktop.ini.
                string folder = Path.Combine(root, "Docs");
                string ini = Path.Combine(folder, "desktop.ini");

                Assert.False(new FolderIconCreator(folder).Create(Path.Combine(root, "missing.ico")));
                Assert.False(new FolderIconCreator(folder).Create(Path.Combine(root, "missing.ico"), 3));
                Assert.False(File.Exists(ini));

                Assert.True(new FolderIconCreator(folder).Create(firstIcon));
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + firstIcon, "IconIndex=0" }, File.ReadAllLines(ini));

                // The second call must replace the file, leaving exactly three lines, not append a
                // second section.
                Assert.True(new FolderIconCreator(folder).Create(secondIcon, 3));
                Assert.Equal(new[] { "[.ShellClassInfo]", "IconFile=" + secondIcon, "IconIndex=3" }, File.ReadAllLines(ini));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
