namespace LORRAVIA
{
    /// <summary>
    ///     This interface has two responsibilities: One for the imprinters, and
    /// the other for the imprintables.
    /// </summary>
    public interface IImprintable
    {
        /// <summary>
        ///     This method checks to see if you should actually imprint on a given stage.
        /// There are several considerations:
        /// <li>Would it overlap with another volume imprinter.</li>
        /// <li>Is it supposed to fail at a particular stage. </li>
        /// </summary>
        bool IsImprintable(GeometryNode external, GeometryNode imprinter, Stage targetStage);
    }
}
