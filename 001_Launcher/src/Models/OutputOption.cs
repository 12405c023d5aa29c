/*
 * Wraps output modes as selectable entries with a user-facing name, a tooltip, a mode number in
 * Index and a licensing Attribute. Two factories build fixed lists, one full and one cut down to
 * three entries. Each factory then stamps DisplayOrderIndex with the entry's list position, so
 * menu order and mode number are independent. Mode numbers are neither sorted nor contiguous in
 * the lists, and several entries share one Attribute, so an Attribute does not identify a single
 * mode.
 */
using System.Collections.Generic;
using Obtavio.Licensing;

namespace Launcher.Models
{
    /// <summary>
    /// Container for ClientOutputMode, to have a good text for users to select.
    /// </summary>
    public class OutputOption
    {
        /// <summary>
        /// The mode number the entry stands for; it is not the entry's position in any list.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// List position, assigned by the factory methods after construction.
        /// </summary>
        public int DisplayOrderIndex { get; set; }
        public string Name { get; set; }
        public string Tooltip { get; set; }
        /// <summary>
        /// Neither factory sets this, so it stays false until a caller marks the entry available.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Can only be set through the constructor.
        /// </summary>
        public Attribute Attribute { get; private set; }

        /// <summary>
        /// Index defaults to 0 when omitted, which is the mode number the SteamVR entry uses in the
        /// quick list.
        /// </summary>
        public OutputOption(string name, string tooltip, Attribute attribute, int index = 0)
        {
            Name = name;
            Tooltip = tooltip;
            Index = index;
            Attribute = attribute;
        }


        /// <summary>
        /// Default options
        /// </summary>
        // When you add a new output type, make sure the attribute is set.
        public static List<OutputOption> CreateAvailableOptions()
        {
            // List order is menu order. The XCave entry, mode 21, sits between modes 8 and 9, and
            // modes 0 and 12 do not appear in this list.
            var availableOutputOptions = new List<OutputOption>
            {
                new OutputOption(name: "OpenXR (HMD) ", tooltip: "For direct output into any OpenXR compatible HMDs, like Windows Mixed Reality, HP Reverb, Meta Quest, etc", Attributes.HMD, index: 1),
                new OutputOption(name: "Cave (Quad buffer)", tooltip: "Output for 3D TV and 3D Projector with Nvidia Quadro or AMD FirePro Graphics cards", attribute: Attributes.QuadBuffer, index: 2),
                new OutputOption(name: "Cave (Anaglyph)", tooltip: "Output for 3D TV and 3D Projector using 3D red-cyan glasses. Usually used for testing", attribute: Attributes.AnaglyphCyanRed, index: 3),
                new OutputOption(name: "Cave (Vioso)", tooltip: "Output for a CAVE setup using the Vioso configuration", attribute: Attributes.ViosoQuadBuffer, index: 4),
                new OutputOption(name: "Cave (SBS half)", tooltip: "Horizontally aligned Output for 3D TV and 3D Projector with any graphics card at half resolution", attribute: Attributes.SBSA, index: 5),
                new OutputOption(name: "Cave (SBS full)", tooltip: "Horizontally aligned Output for 3D TV and 3D Projector with any graphics card", attribute: Attributes.SBS, index: 6),
                new OutputOption(name: "Cave (TD half)", tooltip: "Vertically aligned Output for 3D TV and 3D Projector with any graphics card at half resolution", attribute: Attributes.TDHalf, index: 7),
                new OutputOption(name: "Cave (TD full)", tooltip: "Vertically aligned Output for 3D TV and 3D Projector with any graphics card", attribute: Attributes.TDFull, index: 8),
                new OutputOption(name: "XCave Tripple Point", tooltip: "CAVE Multiviewer System with different 3D-Perspectives for each observer", attribute: Attributes.SBS, index: 21), //XCAVE
                new OutputOption(name: "Dome (Vioso)", tooltip: "Warped and Blended output for one eye with the Vioso Anyblend software for 3D Projectors for Domes with Nvidia Mosaic", attribute: Attributes.ViosoDome, index: 9),
                new OutputOption(name: "Dome Master", tooltip: "For 3D Projectors for Domes with Nvidia Mosaic", Attributes.DomeMaster, index: 10),
                new OutputOption(name: "Mono Client", tooltip: "Renders the scene without 3D (only one eye)", attribute: Attributes.Mono, index: 11), //MONO
                new OutputOption(name: "Simulated Reality VR", tooltip: "Output for autostereoscopoic devices supporting Simulated Reality mode", attribute: Attributes.DimencoSR, index: 13), //QuadBuffer + OpenVR
                new OutputOption(name: "Simulated Reality Stereo", tooltip: "Output for autostereoscopoic devices supporting Simulated Reality mode", attribute: Attributes.DimencoSR, index: 20), //Separate
                new OutputOption(name: "Stereo (SBS half)", tooltip: "Untracked stereoscopic 3D output mode in SBS half", attribute: Attributes.UntrackedStereo, index: 14),
                new OutputOption(name: "Stereo (SBS full)", tooltip: "Untracked stereoscopic 3D output mode in SBS full", attribute: Attributes.UntrackedStereo, index: 15),
                new OutputOption(name: "Stereo (TD half)", tooltip: "Untracked stereoscopic 3D output mode in TD half", attribute: Attributes.UntrackedStereo, index: 16),
                new OutputOption(name: "Stereo (TD full)", tooltip: "Untracked stereoscopic 3D output mode in TD full", attribute: Attributes.UntrackedStereo, index: 17),
                new OutputOption(name: "Stereo (Quad buffer)", tooltip: "Untracked stereoscopic 3D output mode in Quad buffer", attribute: Attributes.UntrackedStereo, index: 18),
                new OutputOption(name: "Stereo (Anaglyph)", tooltip: "Untracked stereoscopic 3D output mode in Anaglyph", attribute: Attributes.UntrackedStereo, index: 19),
                new OutputOption(name: "Igloo ", tooltip: "Tracking for Igloo stereo", attribute: Attributes.UntrackedStereo, index: 22)

            };

            // List positions become DisplayOrderIndex, so the XCave entry gets 8 while its Index
            // stays 21.
            for (int i = 0; i < availableOutputOptions.Count; i++)
                availableOutputOptions[i].DisplayOrderIndex = i;

            // Each call builds new objects, so setting IsAvailable on one result does not affect
            // another.
            return availableOutputOptions;
        }

        /// <summary>
        /// For the quickconfig, users just shouln't have access to those two options.
        /// </summary>
        public static List<OutputOption> CreateQuickOutputTypeConfigOptions()
        {
            // Holds SteamVR (mode 0), OpenXR (mode 1) and Mono (mode 11), which get display
            // positions 0, 1 and 2. Both headset entries share the HMD attribute.
            var availableOutputOptions = new List<OutputOption>
            {
                new OutputOption(name: "SteamVR (HMD)", tooltip: "For output to HMDs like Oculus, HTC Vive and Valve Index", Attributes.HMD, index: 0),
                new OutputOption(name: "OpenXR (HMD) ", tooltip: "For direct output into any OpenXR compatible HMDs, like Windows Mixed Reality, HP Reverb, Meta Quest, etc", Attributes.HMD, index: 1),
                new OutputOption(name: "Mono Client", tooltip: "Renders the scene without 3D (only one eye)", attribute: Attributes.Mono, index: 11),
            };

            for (int i = 0; i < availableOutputOptions.Count; i++)
                availableOutputOptions[i].DisplayOrderIndex = i;

            return availableOutputOptions;
        }
    }
}
