namespace RF3_Managed
{
    /// <summary>
    /// The columns of the barrier table (rocfall_barriers.csv), in the order they stand in the file.
    /// </summary>
    public enum barrier_cols
    {
        NAME = 0,
        MANUFACTURER,
        CERTIFICATION,
        NOM_ENERGY,
        MEL,
        MEL_ELON,
        MEL_RES,
        SEL,
        SEL_ELON,
        SEL_RES,
        MIN_HEIGHT,
        MAX_HEIGHT,
        IMAGE,
        REFERENCE,
        CROSS,
        ID,
        DEPRECATED,
    }
}
