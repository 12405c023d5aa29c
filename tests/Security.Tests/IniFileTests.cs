/*
 * Checks that IniFile writes values to its default section and to a named one, and reads them
 * back. Each test writes with one instance and reads with a fresh instance on the same path, so
 * the values come back from the file rather than from memory.
 */
using System.IO;
using Launcher.Libs;
using Xunit;

namespace Security.Tests
{
    public class IniFileTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own random file
        /// in the temp folder.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");

        [Fact]
        public void ValuesWrittenToDefaultAndNamedSectionsReadBack()
        {
            var ini = new IniFile(path, "moreViz");
            ini.Write("ServerPort", "8705");
            ini.Write("EnableStereo", "1", "Igloo");

            var reread = new IniFile(path, "moreViz");
            Assert.Equal("8705", reread.Read("ServerPort"));
            Assert.Equal("1", reread.Read("EnableStereo", "Igloo"));
            // The key was written only under "Igloo", so reading it from the default section gives
            // null.
            Assert.Null(reread.Read("EnableStereo"));
            File.Delete(path);
        }

        [Fact]
        public void MissingKeyGivesDefaultAndNamesIgnoreCase()
        {
            var ini = new IniFile(path, "moreViz");
            ini.Write("TileResolution", "1024", "Igloo");

            // The default section name is given here in a different case from the one used when
            // writing.
            var reread = new IniFile(path, "MOREVIZ");
            Assert.False(reread.KeyExists("Absent"));
            // The third argument is what Read returns when the key is absent.
            Assert.Equal("fallback", reread.Read("Absent", null, "fallback"));
            Assert.True(reread.KeyExists("tileresolution", "IGLOO"));
            Assert.Equal("1024", reread.Read("TILERESOLUTION", "igloo"));
            File.Delete(path);
        }
    }
}
