using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace Rocfall3
{
    public partial class AddSeederAction
    {
        Rocfall3ModelGraph _graph;
        string _seederName;
        SeederParameters _spParams;
        /// <summary>
        /// Property applied to the new seeder.
        /// </summary>
        PropertyData _appliedProperty;
        public string _role;
        /// <summary>
        /// The other properties given with the seeder.
        /// </summary>
        List<PropertyData> _otherProps;
        Entity _meshEntity;
        protected bool _createSubEntities = true;

        /// <summary>
        /// The seeder node the first Do created; redo adds this same node back.
        /// </summary>
        public SeederNode NewNode { get; private set; }
    }
}
