/*
 * Registers a URL handler under a random protocol name in HKEY_CLASSES_ROOT and checks that its
 * open command puts quotes around both the executable path with spaces and "%1".
 */
using Launcher.Models;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    public class TalsalioRegistryTests
    {
        [Fact]
        public void UrlHandlerCommandQuotesAPathWithSpaces()
        {
            string protocol = "securitytests" + System.Guid.NewGuid().ToString("N");
            TalsalioRegistry.RegisterUrlHandler(protocol, @"C:\Program Files\obtaVio\Launcher.exe");

            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(protocol + @"\shell\Open\command"))
            {
                // The null-conditional call turns a missing key into a failed assert rather than a
                // NullReferenceException.
                Assert.Equal("\"C:\\Program Files\\obtaVio\\Launcher.exe\" \"%1\"", command?.GetValue(""));
            }
            Registry.ClassesRoot.DeleteSubKeyTree(protocol);
        }
    }
}
