using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for Projects exposing Anchor PropertyData
    /// </summary>
    public interface IBoltsPropLibrary
    {
        /// <summary>
        /// View of the anchor properties, suited to WPF binding.
        /// </summary>
        ICollectionView BoltPropsLibrary { get; }
    }
}
