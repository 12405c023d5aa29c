// Stand-in for the maker's licensing library: licence attributes. The Ids are this stand-in's own,
// since the real ones come from the licence server.
using System;

namespace Obtavio.Licensing
{
    /// <summary>A feature that a licence grants, as the licence server describes it in JSON.</summary>
    public class Attribute
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The attributes that the output modes ask for.</summary>
    public static class Attributes
    {
        public static readonly Attribute HMD = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d01", "HMD");
        public static readonly Attribute QuadBuffer = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d02", "QuadBuffer");
        public static readonly Attribute AnaglyphCyanRed = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d03", "AnaglyphCyanRed");
        public static readonly Attribute ViosoQuadBuffer = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d04", "ViosoQuadBuffer");
        public static readonly Attribute SBSA = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d05", "SBSA");
        public static readonly Attribute SBS = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d06", "SBS");
        public static readonly Attribute TDHalf = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d07", "TDHalf");
        public static readonly Attribute TDFull = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d08", "TDFull");
        public static readonly Attribute ViosoDome = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d09", "ViosoDome");
        public static readonly Attribute DomeMaster = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d0a", "DomeMaster");
        public static readonly Attribute Mono = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d0b", "Mono");
        public static readonly Attribute DimencoSR = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d0c", "DimencoSR");
        public static readonly Attribute UntrackedStereo = Create("8d5f2c4e-3b1a-4f6e-9c2d-1a7b3e5f9d0d", "UntrackedStereo");

        private static Attribute Create(string id, string name) => new Attribute { Id = Guid.Parse(id), Name = name };
    }
}
