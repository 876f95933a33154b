namespace LORRAVIA
{
    /// <summary>
    /// Used to specify the force orientation of the boltdata
    /// </summary>
    public enum BoltForceOrientation
    {
        /// <summary>
        /// Values start at 1 and skip 4 and 5, so the numbers cannot be used as contiguous indices.
        /// </summary>
        [DescriptionWithFileLabel("Parallel to Reinforcement", "ParallelToReinforcement")]
        PARALLEL = 1,
        [DescriptionWithFileLabel("Tangent to Slip Surface", "TangentToSlipSurface")]
        TANGENT = 2,
        [DescriptionWithFileLabel("Bisector of Parallel and Tangent", "Bisector")]
        BISECTOR = 3,
        /// <summary>
        /// PERPENDICULAR is 6, not 4. Stored numbers rely on these explicit values.
        /// </summary>
        [DescriptionWithFileLabel("Perpendicular to Support", "PerpendiculartoSupport")]
        PERPENDICULAR = 6
    }
}
