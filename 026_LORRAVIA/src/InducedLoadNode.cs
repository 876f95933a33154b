/*
 * Distributed load node typed to an InducedLoadDefinition, keeping the linear boundary application
 * it inherits.
 */
using RFCJson;


namespace LORRAVIA
{
	public class InducedLoadNode: DistributedLoadNode
	{
		#region Properties
		public InducedLoadDefinition InducedDefinition => (InducedLoadDefinition)Definition;
		#endregion

		#region Constructors
		public InducedLoadNode( InducedLoadDefinition definition, string name, ICAD2DStagedProject stagedProject, CAD2DDatabase database ) : base( definition, name, stagedProject, database )
		{ }

		public InducedLoadNode( InducedLoadNode other, CAD2DDatabase database ) : base( other, database )
		{ }

		protected InducedLoadNode() { }
		#endregion

		#region Methods
		/// <summary>
		/// Without this override, Clone would return a plain DistributedLoadNode.
		/// </summary>
		public override object Clone() => new InducedLoadNode( this, _database );
		#endregion
	}
}
