/*
 * Distributed load node typed to a TriangularLoadDefinition, using the linear boundary application
 * it inherits.
 */
using RFCJson;


namespace LORRAVIA
{
	public class TriangularLoadNode : DistributedLoadNode
    {
        #region Properties
        /// <summary>
        /// Direct cast, so it throws InvalidCastException if Definition holds another type.
        /// </summary>
        public TriangularLoadDefinition TriangularDefinition => (TriangularLoadDefinition)Definition;
        #endregion

        #region Constructors
        public TriangularLoadNode( TriangularLoadDefinition definition, string name, ICAD2DStagedProject stagedProject, CAD2DDatabase database ) : base( definition, name, stagedProject, database )
        { }

        public TriangularLoadNode( TriangularLoadNode other, CAD2DDatabase database ) : base( other, database )
        { }

        protected TriangularLoadNode() { }
        #endregion

        #region Methods
        /// <summary>
        /// Clones into the same database and keeps the TriangularLoadNode type.
        /// </summary>
        public override object Clone() => new TriangularLoadNode( this, _database );
        #endregion
    }
}
