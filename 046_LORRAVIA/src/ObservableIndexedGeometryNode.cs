/*
 * Wraps either a GeometryNode or a standalone Entity as an observable indexed item. Assigning Node
 * raises a change notification that carries the old and new values. Entity reads through the
 * node's CleanEntity whenever a node is set, and otherwise returns the entity given to the
 * constructor.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace LORRAVIA
{
    /// <summary>
    /// Provides a utility for selecting an <see cref="Entity"/> or <see cref="GeometryNode"/>.
    /// </summary>
    public class ObservableIndexedGeometryNode : ObservableIndexedItem
    {
        private GeometryNode _node = null;
        private Entity _entity = null;

        public ObservableIndexedGeometryNode() {}

        public ObservableIndexedGeometryNode(GeometryNode node) : this()
        {
            if (node != null)
                Node = node;
        }

        public ObservableIndexedGeometryNode(Entity entity) : this()
        {
            if (entity != null)
                _entity = entity;
        }

        public GeometryNode Node
        {
            get => _node;
            set {
                if (_node != value)
                {
                    var tmp = _node;
                    _node = value;
                    RaisePropertyChanged("Node", tmp, value);
                }
            }
        }

        public Entity Entity
        {
            // A non-null Node takes precedence, so an entity passed to the constructor is hidden
            // once Node is assigned.
            get => _node == null ? _entity : _node.CleanEntity;
            private set => _entity = value;
        }
    }
}
