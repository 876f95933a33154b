/*
 * Load node whose boundary application is a LinearBoundaryApplication, with typed views of its
 * definition and application; Clone copies it into the same database.
 */
using RFCJson;


namespace LORRAVIA
{
	public class DistributedLoadNode : LoadNode
    {
        #region Properties
        /// <summary>
        /// Both views are direct casts, so they throw InvalidCastException if the stored object is
        /// of another type.
        /// </summary>
        public DistributedLoadDefinition DistributedDefinition => (DistributedLoadDefinition)Definition;

        public LinearBoundaryApplication LinearApplicationDefinition => (LinearBoundaryApplication)ApplicationDefinition;
        #endregion

        #region Constructors
        public DistributedLoadNode( DistributedLoadDefinition definition, string name, ICAD2DStagedProject stagedProject, CAD2DDatabase database ) : base( definition, name, stagedProject, database )
        { }

        public DistributedLoadNode( DistributedLoadNode other, CAD2DDatabase database ) : base( other, database )
        { }

        protected DistributedLoadNode() { }
        #endregion

        #region Methods
        /// <summary>
        /// Subclasses override Clone so that a copy keeps their own type.
        /// </summary>
        public override object Clone() => new DistributedLoadNode( this, _database );

        protected override BoundaryApplication constructBoundaryApplication( ICAD2DStagedProject project )
        {
            return new LinearBoundaryApplication( project );
        }
        #endregion
    }
}
