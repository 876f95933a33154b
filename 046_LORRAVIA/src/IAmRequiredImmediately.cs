namespace LORRAVIA.DataModel
{
    /// <summary>
    /// Marks a geometry node whose geometry must be computed at once, not only when the model
    /// leaves are.
    /// </summary>
    public interface IAmRequiredImmediately
    {
    }
}
