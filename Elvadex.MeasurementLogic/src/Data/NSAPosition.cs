namespace Elvadex.MeasurementLogic.Data
{
    #region NSA*Position
     /// <summary>
     /// Member names group by site type in the comments below; H and V prefixes separate horizontal
     /// from vertical polarization.
     /// </summary>
     public enum NSAFARPositions
    {
        // OATS/FAR*
        Direct,
        HLC,
        HMC,
        HUC,
        VLC,
        VMC,
        VUC,

        // SAC(FF)*
        HLF,
        HMF,
        HUF,
        VLF,
        VMF,
        VUF,

        // SAC(NF9[post2012])*
        HLR,
        HMR,
        HUR,
        VLR,
        VMR,
        VUR,

        // SAC(NF2) LUB and EC*
        HLL,
        HML,
        HUL,
        VLL,
        VML,
        VUL,

        // BLUB Medium Turntable
        HLB,
        HMB,
        HUB,
        VLB,
        VMB,
        VUB
     }

    #endregion // NSA*Position

    #region NSAXYZLoopPosition

    /// <summary>
    /// Loop positions; each letter group comes in X, Y and Z variants, after Direct.
    /// </summary>
    public enum NSAXYZLoopPositions
    {
        Direct,
        CX,
        CY,
        CZ,
        FX,
        FY,
        FZ,
        RX,
        RY,
        RZ,
        LX,
        LY,
        LZ,
        BX,
        BY,
        BZ
    }

    #endregion // NSAXYZLoopPositions

    #region SiteVSWRPositions

    /// <summary>
    /// Per-position comments give the antenna height; the group comments give the separation.
    /// </summary>
    public enum SiteVSWRPositions
    {
        // with one antenna at 1m
        HLC, //Horiz Centre 1m
        VLC, //Vertical Centre 1m

        // with antennas at 2m
        HLF, //Horiz Front 1m
        HUF, //Horiz Front 1/2 m,
        VLF, //Vertical Front 1m
        VUF, //Vertical Front 1/2m

        // with antennas at 3m
        HLR, //Horiz Rear 1m
        VLR, //Vertical Rear 1m

        // with antenna at 4m
        HLL, // Horiz Left 1m
        VLL  // Vertical Left 1m
    }

    #endregion // SiteVSWRPositions

    #region NSASACPositions
    /// <summary>
    /// The same scheme as NSAFARPositions without the M (middle) variants.
    /// </summary>
    public enum NSASACPositions
    {
        // SAC*
        Direct,
        HLC,
        HUC,
        VLC,
        VUC,

        // SAC(FF)*
        HLF,
        HUF,
        VLF,
        VUF,

        // SAC(NF9[post2012])*
        HLR,
        HUR,
        VLR,
        VUR,

        // SAC(NF2) LUB and EC*
        HLL,
        HUL,
        VLL,
        VUL,

        // BLUB Medium Turntable
        HLB,
        HUB,
        VLB,
        VUB
     }

    #endregion // NSASACPositions
}
