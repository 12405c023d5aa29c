/*
 * Maps product ids to the software labels the demo form offers. Guid.Empty holds the fallback list
 * of eight, one key holds seven, and two keys hold empty lists.
 */
using System;
using System.Collections.Generic;

namespace ObtaVio.Models
{
    class Software
    {
        /// <summary>
        /// An empty list makes the demo form send "None" as the software. A product absent here,
        /// such as D5907430 from Hardware, gets the fallback list instead.
        /// </summary>
        public static Dictionary<Guid, List<string>> Values = new()
        {
            {
                Guid.Empty, new List<string>
                {
                    "NX",
                    "Solid Edge",
                    "Plant Simulation",
                    "JT2Go / TcVis",
                    "Catia / Delmia",
                    "SolidWorks",
                    "PTC Creo",
                    "Ansys",
                }
            },
            {
                Guid.Parse("5015A5CF-0A42-4839-BD6C-D9CA8D454B0C"), new List<string>
                {
                    "NX",
                    "Plant Simulation",
                    "JT2Go / TcVis",
                    "Catia / Delmia",
                    "PTC Creo",
                    "SolidWorks",
                    "Ansys",
                }
            },
            {
                Guid.Parse("C81854F3-A918-450B-B194-634050C840F8"),
                new List<string>()
            },
            {
                Guid.Parse("4D01B181-4152-4F78-874D-35257B56B484"),
                new List<string>()
            },
        };
    }
}
