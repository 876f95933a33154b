namespace LORRAVIA
{
    /// <summary>
    /// Decide if a graphics node (GeometryNodeView) is allowed to react to <br />
    /// changes in the rendering properties of the other graphics nodes.
    /// Also, provide a method for the other graphics nodes to notify this object <br />
    /// when such rendering property changes happens.
    /// </summary>
    public interface IGeometryNodeViewPropertyChangedHandleable
    {
        /// <summary>
        /// Indicates whether or not this object is allowed to collect data <br />
        /// from any other graphics nodes, when changes happen in the rendering <br />
        /// properties (state info) of the latter GeometryNodeViews.
        /// </summary>
        /// <param name="sender"> Graphics node whose state info changed </param>
        /// <param name="changedProperty"> Which state info changes </param>
        bool IsGeometryNodeViewPropertyChangeHandleable(GeometryNodeView sender, string changedProperty);

        /// <summary>
        /// Update or react to this graphics node in any way imagineable <br />
        /// so long as the reaction is relevant when a graphics node changes <br />
        /// its rendering properties.
        /// </summary>
        /// <param name="sender"> Graphics node whose state info changed </param>
        /// <param name="changedProperty"> Which state info changed </param>
        void HandleGeometryNodeViewPropertyChanged(GeometryNodeView sender, string changedProperty);
    }
}
