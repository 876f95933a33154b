/*
 * Load node placed at a single point through a PointBoundaryApplication, with a magnitude
 * definition; besides the usual copy, it can build a copy attached to a given polyline node and
 * index.
 */
using System;

using RFCJson;


namespace LORRAVIA
{
    public class LineLoadNode : LoadNode
    {
        #region Properties
        public PointBoundaryApplication PointApplicationDefinition => (PointBoundaryApplication)ApplicationDefinition;

        public MagnitudeLoadDefinition MagnitudeDefinition => (MagnitudeLoadDefinition)Definition;
        #endregion

        #region Constructors
        public LineLoadNode( MagnitudeLoadDefinition definition, string name, ICAD2DStagedProject stagedProject, CAD2DDatabase database ) : base( definition, name, stagedProject, database ) { }

        public LineLoadNode( LineLoadNode other, CAD2DDatabase database ) : base( other, database ) { }

        public LineLoadNode( LineLoadNode other, Tuple<Polyline2DNode, int> vertexToAttach, CAD2DDatabase database ) : this( other, database ) {
            // Runs after the copy constructor, so it moves the cloned point application and leaves
            // the source node's application where it was.
            PointApplicationDefinition.AttachToVertex( vertexToAttach );
        }

        protected LineLoadNode() { }
        #endregion

        #region Methods
        protected override BoundaryApplication constructBoundaryApplication( ICAD2DStagedProject project ) {
            return new PointBoundaryApplication( project );
        }

        public override object Clone() => new LineLoadNode( this, _database );
        #endregion
    }
}
