namespace RS3
{
    /// <summary>
    /// Marks an undoable action whose work replaces the finite element mesh, so that what was
    /// built on the previous mesh no longer applies once it has run.
    /// </summary>
    public interface IMeshInvalidateAction
    {
    }
}
