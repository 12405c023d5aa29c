/*
 * Model enumerations for hand controller colour, connection status and output mode. Output_Type
 * numbers are explicit because stored integer output modes are cast to it, so renumbering would
 * change what saved settings mean.
 */
namespace Launcher.Models
{
    public enum HandController
    {
        White,
        Black
    }

    public enum ConnectionStatus
    {
        Online,
        Offline
    }

    public enum Output_Type
    {
        HMD_STEAMVR = 0,
        HMD_OPENXR = 1,
        CAVE_QB = 2,
        CAVE_ANAGLYPH = 3,
        CAVE_VIOSO = 4,
        CAVE_SBS_HALF = 5,
        CAVE_SBS_FULL = 6,
        CAVE_TD_HALF = 7,
        CAVE_TD_FULL = 8,
        DOME_VIOSO = 9,
        DOME_MASTER = 10,
        MONO = 11,
        GLOBAL_ASD = 12,
        SMR = 13,
        /// <summary>
        /// Values 14 to 20 form the stereo block that TranslatorSettings.Save checks when deciding
        /// to turn composition off.
        /// </summary>
        STEREO_SBS_HALF = 14,
        STEREO_SBS_FULL = 15,
        STEREO_TD_HALF = 16,
        STEREO_TD_FULL = 17,
        STEREO_QB = 18,
        STEREO_ANAGLYPH = 19,
        STEREO_SMR = 20,
        XCave = 21,
        IglooStereo = 22,

        // Names that the master-node rules use for existing values.
        TWODEVICES = HMD_STEAMVR,
        CAVETEST = DOME_MASTER,
        STEREO = STEREO_SBS_HALF,
        RIGHT = STEREO_SMR
    }
}
