using System;

namespace Launcher.Models {

    /// <summary>
    /// Every member is a settable string or value, filled in by SystemInfo from WMI.
    /// </summary>
    public class GPUInformation
    {
        /// <summary>
        /// The complete product name. Maximum length of the string is 64.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// SystemInfo never assigns Memory or InstalledDisplayDrivers, so they stay null.
        /// </summary>
        public string Memory { get; set; }
        /// <summary>
        /// Maximum length of the string is 255.
        /// </summary>
        public string InstalledDisplayDrivers { get; set; }

        public string DriverVersion { get; set; }
        public VideoArchitecture VideoArchitecture { get; set; }
        public DateTime DriverDate { get; set; }
    }
}
