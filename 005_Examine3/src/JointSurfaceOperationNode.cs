/*
 * Turns the first parent of a geometry-graph operation node into a joint. Each perform run clears
 * earlier children and checks that the first parent is a geometry node whose cloned cleaned entity
 * is an open surface. It then adds one JointNode carrying the stored name, edge conditions and
 * property, with that property applied to all stages.
 */
using System.Linq;
using LORRAVIA;

namespace Examine3
{
    public class JointSurfaceOperationNode : OperationNode
	{
		public string NewJointName;

		private eJointEdgeConditions _newJointEdgeConditions;

		private PropertyData _jointProperty;

		public string Log;

		public eJointEdgeConditions NewJointEdgeConditions
		{
			get { return _newJointEdgeConditions; }
			set
			{
				if (_newJointEdgeConditions != value)
				{
					_newJointEdgeConditions = value;
					RaisePropertyChanged("NewJointEdgeConditions");
				}
			}
		}

		public PropertyData JointProperty
		{
			get { return _jointProperty; }
			set
			{
				if (value != _jointProperty)
				{
					_jointProperty = value;
					RaisePropertyChanged("JointProperty");
				}
			}
		}

		public bool IsParentDeletable { get; protected set; }

		#region Public Constructors

		/// <summary>
		/// Generates a fresh GUID as the node's ID and attaches the given surface as its parent, so
		/// perform can run straight away.
		/// </summary>
		public JointSurfaceOperationNode(string newJointName, GeometryNode surface, PropertyData property, CAD3DGraph graph, bool isParentDeletable, eJointEdgeConditions jointEdgeConditions = eJointEdgeConditions.CLOSED)
			: base(System.Guid.NewGuid().ToString(), "<joint surface>", graph)
		{
			FileLabel = "JointSurfaceOperationNode";
			addParent(surface);
			IsParentDeletable = isParentDeletable;
			_jointProperty = property;
			NewJointName = newJointName;
			_newJointEdgeConditions = jointEdgeConditions;
		}

		/// <summary>
		/// Adds no parent, so perform returns false until a geometry node is attached as the first
		/// parent.
		/// </summary>
		public JointSurfaceOperationNode(string UID, string newJointName, PropertyData property, CAD3DGraph graph,
			bool isParentDeletable, eJointEdgeConditions jointEdgeConditions = eJointEdgeConditions.CLOSED)
			: base(UID, "<joint surface>", graph)
		{
			FileLabel = "JointSurfaceOperationNode";
			IsParentDeletable = isParentDeletable;
			_jointProperty = property;
			NewJointName = newJointName;
			_newJointEdgeConditions = jointEdgeConditions;
		}


		#endregion

		#region Public Methods

		#region Perform

		public override bool perform()
		{
			// Clearing first means a repeated perform replaces the previous joint instead of
			// adding a second one. On any false return the node is left with no children.
			this.clearChildren();

			if (!Parents.Any() || !(Parents.First() is GeometryNode))
			{
				return false;
			}

			var tempSurface = (Parents.First() as GeometryNode).CleanEntity.Clone() as devDept.Eyeshot.Entities.Entity;

			// A closed surface produces no joint and makes perform return false.
			if (Geometer.IsOpenSurface(tempSurface))
			{
				{
					var jointNode = new JointNode(System.Guid.NewGuid().ToString(), NewJointName, null, tempSurface, this, GeomGraph, false)
					{
						JointEdgeConditions = _newJointEdgeConditions
					};
					jointNode.ApplyPropertyForAllStages(_jointProperty);
					this.addChild(jointNode);
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#endregion
	}
}
