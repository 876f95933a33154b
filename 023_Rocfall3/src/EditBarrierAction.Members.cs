using devDept.Eyeshot.Entities;

namespace Rocfall3
{
    public partial class EditBarrierAction
    {
        Rocfall3ModelGraph _graph;
        BarrierNode _node;
        BarrierParameters _oldParams;
        BarrierParameters _newParams;
        BarrierData _oldProperty;
        BarrierData _newProperty;
        /// <summary>
        /// The barrier's mesh after the edit and before it.
        /// </summary>
        Entity _meshEntity;
        Entity _oldMeshEntity;
        protected bool _createSubEntities = true;
    }
}
