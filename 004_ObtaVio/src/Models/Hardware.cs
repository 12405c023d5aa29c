/*
 * Holds, per product id, the hardware labels the demo form offers as checkboxes. The Guid.Empty
 * entry is the fallback for any product without an entry of its own and lists ten labels; the
 * other four keys hold nine, six, four and five.
 */
using System;
using System.Collections.Generic;

namespace ObtaVio.Models
{
    public static class Hardware
    {
        /// <summary>
        /// DemoForm assigns these list objects directly and compares them by reference, so each key
        /// needs its own list instance. Example: switching between the C81854F3 and 4D01B181
        /// products clears the ticked boxes, even though both lists share three labels. An empty
        /// list here would make the form send a single "None".
        /// </summary>
        public static Dictionary<Guid, List<string>> Values = new()
        {
            {
                Guid.Empty, new List<string>
                {
                    "Pimax HMD",
                    "Varjo HMD",
                    "Meta Quest 1/2/3",
                    "HP Reverb G1/G2",
                    "Valve Index",
                    "HTC Vive Pro 1/2",
                    "HTC Cosmos / Focus",
                    "CAVE",
                    "Powerwall", "Dome",
                }
            },
            {
                Guid.Parse("5015A5CF-0A42-4839-BD6C-D9CA8D454B0C"), new List<string>()
                {
                    "Anaglyph Monitor / Projector",
                    "3D Monitor Active (Shutter)",
                    "3D Monitor Passive (Polarization)",
                    "3D Monitor Glasses Free",
                    "3D TV SideBySide",
                    "3D Projector Active (Shutter)",
                    "3D Projector Passive (Polarization)",
                    "3D Projector Passive (Infitec)",
                    "3D Projector SideBySide",
                }
            },
            {
                Guid.Parse("D5907430-B382-4F62-9209-F87A7C24CF9C"), new List<string>()
                {
                    "ZView 28\"",
                    "ZView 65\"",
                    "Dimenco Simulated Reality",
                    "Space Mouse",
                    "Space Mouse Pro",
                    "Gamepad",
                }
            },
            {
                Guid.Parse("C81854F3-A918-450B-B194-634050C840F8"),
                new List<string>()
                {
                    "ZView 28\"",
                    "ZView 65\"",
                    "Dimenco Simulated Reality",
                    "Gamepad",
                }
            },
            {
                Guid.Parse("4D01B181-4152-4F78-874D-35257B56B484"),
                new List<string>()
                {
                    "ZView 28\"",
                    "ZView 65\"",
                    "Dimenco Simulated Reality",
                    "Space Mouse",
                    "Space Mouse Pro",
                }
            },
        };
    }
}
