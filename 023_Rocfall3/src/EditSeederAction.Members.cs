using devDept.Eyeshot.Entities;

namespace Rocfall3
{
    public partial class EditSeederAction
    {
        Rocfall3ModelGraph _graph;
        SeederNode _node;
        SeederParameters _oldParams;
        SeederParameters _newParams;
        /// <summary>
        /// The seeder's mesh after the edit and before it.
        /// </summary>
        Entity _meshEntity;
        Entity _oldMeshEntity;
        SeederData _oldData;
        SeederData _newData;
        protected bool _createSubEntities = true;
    }
}
