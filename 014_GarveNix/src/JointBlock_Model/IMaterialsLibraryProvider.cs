using System.ComponentModel;

namespace JointBlock_Model
{
    /// <summary>
    /// Gives the view of the project's materials.
    /// </summary>
    public interface IMaterialsLibraryProvider
    {
        ICollectionView MaterialsLibrary { get; }
    }
}
