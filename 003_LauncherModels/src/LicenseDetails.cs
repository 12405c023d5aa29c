/*
 * Describes a license as a reseller number and a set of output kinds, plus the name and size of
 * the shared memory block used for license data.
 */
using System;

namespace Launcher.Models
{
    /// <summary>
    /// Each member is a separate bit, so licenses combine with | and are tested with &amp; or
    /// HasFlag.
    /// </summary>
    [Flags]
    public enum OutputLicense
    {
        None             = 0,
        Cave             = 1 << 0,
        Oculus           = 1 << 1,
        Vive             = 1 << 2,
        SBSHalf          = 1 << 3,
        SBSFull          = 1 << 4,
        ViosoQuadBuffer  = 1 << 5,
        ViosoDome        = 1 << 6,
        DomeMaster       = 1 << 7,
        CaveAnaglyph     = 1 << 8,
        TDHalf           = 1 << 9,
        TDFull           = 1 << 10,
        Mono             = 1 << 11,
        SR               = 1 << 12,
        GlobalASD        = 1 << 13,
        UntrackedStereo  = 1 << 14,
    }
    
    public class LicenseDetails
    {
        public static string LicenseSharedMemName = "moreViz_shared_mem";
        public static int LicenseSharedMemSize = 8;
        public int Reseller { get; set; }
        public OutputLicense OutputLicense { get; set; }
    }
}
