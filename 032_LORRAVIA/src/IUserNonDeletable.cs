namespace LORRAVIA
{
    /// <summary>
    /// Marks a node the user cannot delete with the delete command.
    /// </summary>
    public interface IUserNonDeletable
    {
    }
}
