using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class BeamGeometryNode : BoundaryApplicationGeometryNode
    {
        //attributes
        private BeamApplicationProperties _beamAppProps;

        //accessors
        public BeamData BeamProperty
        {
            // Null when the parent is not a BeamOperationNode or when its applied property is not
            // BeamData.
            get { return (ParentOperation as BeamOperationNode)?.AppliedProperty as BeamData; }
        }
        public BoundaryApplicationDuration Duration
        {
            get { return (ParentOperation as PropertyApplicatorNode)?.Duration; }
        }
        public BeamApplicationProperties BeamAppProps
        {
            get
            {
                return _beamAppProps;
            }
            set
            {
                // Compared by reference, so changing the contents of the same instance raises no
                // notification here.
                if (_beamAppProps != value)
                {
                    BeamApplicationProperties oldBeamAppProps = _beamAppProps;
                    _beamAppProps = value;
                    RaisePropertyChanged("BeamAppProps", oldBeamAppProps, value);
                }
            }
        }

        //methods
        /// <summary>
        /// The constructor of the BeamGeometryNode.
        /// </summary>
        /// <param name="uid"> The unique id of the class </param>
        /// <param name="name"> The name of the class.</param>
        /// <param name="parent"> The parent operation of this class.</param>
        /// <param name="applied_geometry"> The actual geometry.</param>
        /// <param name="beamAppProps"> The beam application properties.</param>
        /// <param name="initializeLater"> True or false.</param>
        public BeamGeometryNode(string uid, string name, PropertyApplicatorNode parent, Tuple<Entity, EntityLevel, List<int>> applied_geometry, BeamApplicationProperties beamAppProps, bool initializeLater)
            : base(uid, name, parent, applied_geometry, false, initializeLater)
        {
            FileLabel = "BeamGeometryNode";
            BeamAppProps = beamAppProps;
            // This node is marked with the graph's beam role.
            Role = CAD3DGraph.BEAM_ROLE;
        }

        /// <summary>
        /// The constructor of the BeamGeometryNode.
        /// </summary>
        /// <param name="uid"> The unique id of the class </param>
        /// <param name="name"> The name of the class.</param>
        /// <param name="origEntity"> The original entity of this class.</param>
        /// <param name="cleanEntity"> The cleaned entity of this class.</param>
        /// <param name="applied_on"> The actual entity.</param>
        /// <param name="idx"> The index list of the entity.</param>
        /// <param name="label"> The label of the entity.</param>
        /// <param name="graph"> The graph in which this operation is in.</param>
        /// <param name="parent"> The parent operation of this class.</param>
        /// <param name="initializeLater"> True or false.</param>
        public BeamGeometryNode(string uid, string name, Entity origEntity, Entity cleanEntity, EntityLevel applied_on, List<int> idx, LabelModel label, CAD3DGraph graph, OperationNode parent, BeamApplicationProperties beamAppProps, bool initializeLater)
            : base(uid, name, origEntity, cleanEntity, applied_on, idx, label, graph, false, initializeLater, parent)
        {
            FileLabel = "BeamGeometryNode";
            BeamAppProps = beamAppProps;

        }
    }
}
