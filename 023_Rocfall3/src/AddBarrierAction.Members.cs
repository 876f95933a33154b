using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Rocfall3
{
    public partial class AddBarrierAction
    {
        Rocfall3ModelGraph _graph;
        string _barrierName;
        BarrierParameters _spParams;
        /// <summary>
        /// Property applied to the new barrier.
        /// </summary>
        PropertyData _appliedProperty;
        public string _role;
        Entity _meshEntity;
        protected bool _createSubEntities = true;

        /// <summary>
        /// The barrier node the first Do created; redo adds this same node back.
        /// </summary>
        public BarrierNode NewNode { get; private set; }
    }
}
