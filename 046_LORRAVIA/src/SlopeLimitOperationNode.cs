/*
 * Turns a slope-limit property applied to a surface into one child geometry node when perform
 * runs. perform first discards earlier children and takes the clean entity of the first parent. It
 * then picks the child type from the entity's shape and from the property's plan_projection and
 * z_limits flags. The new child is linked back to this node, given its role, has its original
 * entity updated from the clean one, receives the property for all stages, and is added as a
 * child.
 */
using System;
using EntityOperators.Map;
using RFCCollections;
using devDept.Eyeshot.Entities;
using System.Linq;
using LORRAVIA.StageFactors;

namespace LORRAVIA {
	[Serializable()]
	public class SlopeLimitOperationNode : OperationNode {

		public const String FILE_LABEL = "SlopeLimitOperationNode";
		private PropertyData _slopeLimitProperty;
		public string Log;

		/// <summary>
		/// Adds the surface as the first parent, which perform requires.
		/// </summary>
		public SlopeLimitOperationNode(string uid, string name, GeometryNode surface, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
		: base(uid, name, graph) {
			FileLabel = FILE_LABEL;
			this.addParent(surface);
			this._slopeLimitProperty = property;
			this.IsParentDeletable = isParentDeletable;
		}

		/// <summary>
		/// Adds no parent, so perform returns false until a GeometryNode parent is added.
		/// </summary>
		public SlopeLimitOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph, bool isParentDeletable)
		: base(uid, name, graph) {
			FileLabel = FILE_LABEL;
			this._slopeLimitProperty = property;
			this.IsParentDeletable = isParentDeletable;
		}

		public override bool perform() {
			// Children are cleared first, so even a false return leaves the node with no children.
			clearChildren();

			// Need Geometry Parent with a clean entity.
			if (!Parents.Any() || !(Parents.First() is GeometryNode)) {
				return false;
			}

			Entity surface = (Parents.First() as GeometryNode).CleanEntity;

			// SLOPE LIMITS FOR OPEN SURFACES (GRIDSURFACE) Apply Z Limits (Projection) - Slope Limit Areas
			if (Geometer.IsOpenSurface(surface) && (_slopeLimitProperty as SlopeLimitData).plan_projection && !((_slopeLimitProperty as SlopeLimitData)).z_limits) {
				GeometryNode graphChild = null;
				if (_slopeLimitProperty is SlopeLimitData) {
					graphChild = new SlopeLimitGeometryNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, surface, this, GeomGraph, false);
				}
				if (graphChild == null) {
					return false;
				}
				graphChild.addParent(this);
				// Each role set in these branches matches the one the child's constructor already
				// assigns.
				graphChild.Role = CAD3DGraph.SLOPELIMIT_ROLE;
				graphChild.updateOriginalEntityFromClean(false);
				graphChild.ApplyPropertyForAllStages(_slopeLimitProperty);
				addChild(graphChild);
			}

			// SLOPE LIMITS FOR OPEN SURFACES (GRIDSURFACE) Ignore Z Limits (Projection) - Slope Limit Z Limit Surfaces
			else if (Geometer.IsOpenSurface(surface) && (_slopeLimitProperty as SlopeLimitData).plan_projection && ((_slopeLimitProperty as SlopeLimitData)).z_limits) {
				GeometryNode graphChild = null;
				if (_slopeLimitProperty is SlopeLimitData) {
					graphChild = new SlopeLimitZLimitSurfaceNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, surface, this, GeomGraph, false, null);
				}
				if (graphChild == null) {
					return false;
				}
				graphChild.addParent(this);
				graphChild.Role = CAD3DGraph.SLOPELIMITZSURFACE_ROLE;
				graphChild.updateOriginalEntityFromClean(false);
				graphChild.ApplyPropertyForAllStages(_slopeLimitProperty);
				addChild(graphChild);
			}

			// SLOPE LIMITS FOR OPEN SURFACES (GRIDSURFACE) Ignore Z Limits (Projection) - Slope Limit NonProjection Surfaces
			else if (Geometer.IsOpenSurface(surface) && !((_slopeLimitProperty as SlopeLimitData)).plan_projection) {
				GeometryNode graphChild = null;
				if (_slopeLimitProperty is SlopeLimitData) {
					graphChild = new SlopeLimitNonProjectionSurfaceNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, surface, this, GeomGraph, false, null);
				}
				if (graphChild == null) {
					return false;
				}
				graphChild.addParent(this);
				graphChild.Role = CAD3DGraph.SLOPELIMITNPSURFACE_ROLE;
				graphChild.updateOriginalEntityFromClean(false);
				graphChild.ApplyPropertyForAllStages(_slopeLimitProperty);
				addChild(graphChild);
			}

			// SLOPE LIMITS FOR VOLUMES - Slope Limit Entities
			else if (Geometer.IsVolume(surface)) {
				GeometryNode graphChild = null;
				if (_slopeLimitProperty is SlopeLimitData) {
					graphChild = new SlopeLimitEntityNode(Guid.NewGuid().ToString(), _slopeLimitProperty.Name, null, surface, this, GeomGraph, false, null);
				}
				if (graphChild == null) {
					return false;
				}
				graphChild.addParent(this);
				graphChild.Role = CAD3DGraph.SLOPELIMITENTITY_ROLE;
				graphChild.updateOriginalEntityFromClean(false);
				graphChild.ApplyPropertyForAllStages(_slopeLimitProperty);
				addChild(graphChild);
			} else {
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Notifies under the name AppliedProperty, and only when the reference changes. Setting it
		/// does not rerun perform.
		/// </summary>
		public PropertyData slopeLimitProperty {
			get { return _slopeLimitProperty; }
			set {
				if (value != _slopeLimitProperty) {
					_slopeLimitProperty = value;
					RaisePropertyChanged("AppliedProperty");
				}
			}
		}

		public bool IsParentDeletable { get; protected set; }
	}
}
