namespace LORRAVIA
{
    /// <summary>
    /// Interface for Nodes containing bolts which are grouted and therefore
    /// have stagable bond lengths.
    /// </summary>
    public interface IBoltStagableBondLength
    {
        /// <summary>
        /// The secondary bond settings take effect when IsSecondaryBondLength is true.
        /// </summary>
        bool IsSecondaryBondLength { get; set; }

        /// <summary>
        /// SecondaryBondType and Installation are plain ints and not enum types.
        /// </summary>
        int SecondaryBondType { get; set; }

        double SecondaryPercentLength { get; set; }

        double SecondaryLength { get; set; }

        int Installation { get; set; }

        /// <summary>
        /// Bond lengths are derived from the given bolt length, with SecondaryPercentLength as a
        /// percentage of it.
        /// </summary>
        double GetPrimaryBondLength(double boltLength);

        double GetSecondaryBondLength(double boltLength);

    }
}
