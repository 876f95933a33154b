using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Rocfall3
{
    public partial class AddRocfallSlopeAction
    {
        Rocfall3ModelGraph _graph;
        string _slopeName;
        Entity _originalEntity;
        Entity _cleanEntity;
        protected bool _createSubEntities = true;

        /// <summary>
        /// The slope node the first Do created; redo adds this same node back.
        /// </summary>
        public RocfallSlopeNode NewNode { get; private set; }
    }
}
