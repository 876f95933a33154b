namespace LORRAVIA
{
    /// <summary>
    /// Marks a geometry node whose faces are extra constraints of the mesh (joints, persistent
    /// joint surfaces) rather than parts of the model volumes.
    /// </summary>
    public interface IAdditionalFaceConstraint
    {
    }
}
