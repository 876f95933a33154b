namespace LORRAVIA.DataModel
{
    /// <summary>
    /// Marks an operation whose parent geometry must be computed at once.
    /// </summary>
    public interface IHaveParentsRequiredImmediately
    {
    }
}
