/*
 * Ties a geometry node to a BoundaryApplication that decides where it sits on polylines, and
 * relays that application's events as this node's NodeGeometryChanged. Subclasses pick the
 * application type through constructBoundaryApplication. New nodes build an application, copies
 * clone one or copy into the existing one, and deserialized nodes relink it when the project is a
 * CAD project. Every path that puts a new application instance in place ends in setupListeners. A
 * deletion request from the application removes this node from the stored database.
 */
using System;
using RFCJson;


namespace LORRAVIA {
public abstract class BoundaryApplicationNode : CAD2DGeometryNode, ICloneable	{
	#region Properties
		[RFCJson.Serializable]
		private BoundaryApplication _applicationDefinition;
		public BoundaryApplication ApplicationDefinition { get => _applicationDefinition; private set => _applicationDefinition = value; }


		protected CAD2DDatabase _database;
		#endregion

		#region Abstract Methods
		protected abstract BoundaryApplication constructBoundaryApplication( ICAD2DStagedProject project );
		public abstract object Clone();
		#endregion

		#region Constructors
		public BoundaryApplicationNode( string name, ICAD2DStagedProject project, CAD2DDatabase database ) : base( name, project ) {
			// constructBoundaryApplication is virtual and runs here, before any subclass
			// constructor body, so overrides may only rely on the project argument.
			ApplicationDefinition = constructBoundaryApplication( project );
			_database = database;
			setupListeners();
		}

		/// <summary>
		/// ApplicationDefinition is still null at this point, so CopyFrom takes its clone branch,
		/// which also wires the listeners.
		/// </summary>
		public BoundaryApplicationNode( BoundaryApplicationNode other, CAD2DDatabase database ) : base( other.Name, other._stagedProject ) {
			_database = database;
			CopyFrom( other );
		}

		protected BoundaryApplicationNode() { }
		#endregion

		#region Methods
		public override void CopyAssign( object from ) {
		
			base.CopyAssign( from );

			if ( from is BoundaryApplicationNode other ) {
				CopyFrom( other );
			}
		}

		public override void OnDeserialize( IStagedProject project ) {
			base.OnDeserialize( project );

			if ( project is ICAD2DStagedProject cadProject ) {
				_database = cadProject.Database;
				ApplicationDefinition.RelinkProject( cadProject );
			}

			setupListeners();
		}

		public virtual void CopyFrom( BoundaryApplicationNode other ) {

			// Null only on a fresh copy; otherwise the existing instance is updated in place,
			// keeping the handlers already attached to it.
			if ( ApplicationDefinition == null ) {
				ApplicationDefinition = (BoundaryApplication)other.ApplicationDefinition.Clone();
				setupListeners();
			}
			else {
				ApplicationDefinition.CopyFrom( other.ApplicationDefinition );
			}
		}

		public void SetNewApplicationDefinition( BoundaryApplication newDefinition ) {

			ApplicationDefinition = newDefinition;
			setupListeners();
			NodeGeometryChanged?.Invoke();
		}

		protected void setupListeners() {
			ApplicationDefinition.SetConstructionPointSetListeners( onPointSet, onPointSet );
			ApplicationDefinition.ApplicationGeometryChanged += onApplicationGeometryChanged;
			ApplicationDefinition.ApplicationMustBeDeleted += whenApplicationMustBeDeleted;
		}

		protected void whenApplicationMustBeDeleted() {
			_database.RemoveNode( this, false );
		}

		protected void onPointSet() {
			NodeGeometryChanged?.Invoke();
		}

		protected void onApplicationGeometryChanged() {
			NodeGeometryChanged?.Invoke();
		}

		public override void DisconnectListeners() {
			base.DisconnectListeners();
			ApplicationDefinition.DisconnectListeners();
		}
		#endregion
	}
}
