namespace RS3
{
    /// <summary>
    /// Marks the strength models that only exist as plastic models (advanced soil and rock
    /// models). Inside a plastic region the compute file may give such materials the default
    /// material instead, when the analysis settings ask for it.
    /// </summary>
    public interface IPlasticStrengthOnly
    {
    }
}
