namespace LORRAVIA
{
    /// <summary>
    /// Decide if a project node (GeometryNode) is allowed to react to <br />
    /// changes in the properties of the other project nodes.
    /// Also, provide a method for the other project nodes to notify this object <br />
    /// when such property changes happens.
    /// </summary>
    public interface IGeometryNodePropertyChangedHandleable
    {
        /// <summary>
        /// Indicates whether or not this object is allowed to collect data <br />
        /// from any other project nodes, when changes happen in the data property of the latter GeometryNodes.
        /// </summary>
        /// <param name="sender"> Project node whose data property changed </param>
        /// <param name="args"> Extended arguments </param>
        bool IsGeometryNodePropertyChangeHandleable(GeometryNode sender,PropertyChangedExtendedEventArgs args);

        /// <summary>
        /// Update or react to this project node in any way imagineable <br />
        /// so long as the reaction is relevant when a project node changes its data property.
        /// </summary>
        /// <param name="sender"> Project node whose data property changed </param>
        /// <param name="args"> Extended arguments </param>
        void HandleGeometryNodePropertyChanged(GeometryNode sender,PropertyChangedExtendedEventArgs args);
    }
}
