/*
 * Adds a serialized load definition to a boundary application node; every copy path clones the
 * definition, so two nodes never share one.
 */
using System;
using RFCJson;


namespace LORRAVIA
{
	public abstract class LoadNode : BoundaryApplicationNode
	{
		#region Properties
		[RFCJson.Serializable]
		private LoadDefinition _definition;
		public LoadDefinition Definition { get => _definition; private set => _definition = value; }
		#endregion

		#region Constructors
		public LoadNode( LoadDefinition definition, string name, ICAD2DStagedProject stagedProject, CAD2DDatabase database ) : base(name, stagedProject, database) {
			Definition = definition;
		}

		public LoadNode( LoadNode other, CAD2DDatabase database ) : base( other, database ) {
			Definition = (LoadDefinition)other.Definition.Clone();
		}

		protected LoadNode() { }
        #endregion

        #region Methods
        public override void CopyFrom( BoundaryApplicationNode other ) {
			base.CopyFrom( other );

			// Only a LoadNode source carries a definition; any other source leaves this one
			// unchanged.
			if ( other is LoadNode loadNode ) {
				Definition = (LoadDefinition)loadNode.Definition.Clone();
			}
		}
        #endregion
    }
}
