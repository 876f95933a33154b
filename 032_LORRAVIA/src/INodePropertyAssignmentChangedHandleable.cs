namespace LORRAVIA
{
    /// <summary>
    /// Enable reaction to changes of colors in neighbor nodes' nodal data, <br />
    /// which may include inspector reaction to changes of bolt end coordinates.
    /// </summary>
    public interface INodePropertyAssignmentChangedHandleable
    {
        /// <summary>
        /// target is the node whose assignment went from oldProp to newProp.
        /// </summary>
        void HandlePropertyChanged(ICAD3DProject proj, GeometryNode target, PropertyData newProp, PropertyData oldProp);
    }
}
