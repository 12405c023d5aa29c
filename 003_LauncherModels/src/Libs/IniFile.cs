using Launcher.Models;

namespace Launcher.Libs
{
    /// <summary>
    /// An INI file on disk with a default section. Every write saves the whole file.
    /// </summary>
    public class IniFile
    {
        private readonly string path;
        private readonly string defaultSection;
        private readonly WinIniFile ini;

        /// <summary>
        /// exeName names the section used when a call passes no section.
        /// </summary>
        public IniFile(string path, string exeName)
        {
            this.path = path;
            defaultSection = exeName;
            ini = WinIniFile.Load(path);
        }

        public string Read(string key, string section = null, string defaultValue = null)
            => ini.GetValue(section ?? defaultSection, key, defaultValue);

        public bool KeyExists(string key, string section = null) => Read(key, section) != null;

        public void Write(string key, string value, string section = null)
        {
            ini.SetValue(section ?? defaultSection, key, value);
            ini.Save(path);
        }
    }
}
