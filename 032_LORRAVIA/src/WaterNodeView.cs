	/*
	 * Shows a water geometry node as a groupable view whose visibility follows project and stage
	 * state. The constructor subscribes to stage context, geometry graph, used-property,
	 * keyed-property-library and project change events, then sets colour, role-based transparency
	 * and visibility. detach removes the same handlers. Each handler refreshes visibility, and the
	 * used-properties handler routes that refresh through the GUI action handler.
	 */
	using System;
using System.Collections.Specialized;
using System.ComponentModel;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Graphics;


namespace LORRAVIA {
	public class WaterNodeView : GroupableNodeView, IParentNodeViewBeHidden, ITaggable {
		/// <summary>
		/// Views a clone of the node's CleanEntity rather than the entity itself.
		/// </summary>
		public WaterNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory) 
		: this(geometry, stageContext, cadContext, labelFactory, geometry.CleanEntity.Clone() as Entity) {
		}
		protected WaterNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, Entity viewedGeometry) : base(geometry, stageContext, cadContext, labelFactory, viewedGeometry, null, true) {
			StageContext.PropertyChanged += ProjectViewContext_Changed;
			CADContext.CADProject.GeomGraph.PropertyChanged += GeomGraph_Changed;

			CADContext.CADProject.UsedProperties.CollectionChanged += UsedProperties_CollectionChanged;
			CADContext.CADProject.KeyedPropertyLibrary.CollectionChanged += KeyedPropertyLibrary_CollectionChanged;
			CADContext.CADProject.GeomGraph.GeometryNodesCollectionChanged += GeometryNodes_CollectionChanged;
			(CADContext.CADProject as Project).PropertyChangedExtended += WaterNodeView_PropertyChangedExtended;
			// Runs after all subscriptions so the initial colour, transparency and visibility are
			// set before any event fires.
			applyPropertyColour();
			ConfigureTransparencyByRole();
			updateViewedEntityVisibility();
		}
		
		

		/// <summary>
		/// Must remove exactly the handlers added in the constructor. A handler left attached keeps
		/// project events pointing at this view and updating it after detach.
		/// </summary>
		public override void detach() { 
			base.detach();
			StageContext.PropertyChanged -= ProjectViewContext_Changed;
			CADContext.CADProject.GeomGraph.PropertyChanged -= GeomGraph_Changed;

			CADContext.CADProject.UsedProperties.CollectionChanged -= UsedProperties_CollectionChanged;
			CADContext.CADProject.KeyedPropertyLibrary.CollectionChanged -= KeyedPropertyLibrary_CollectionChanged;
			CADContext.CADProject.GeomGraph.GeometryNodesCollectionChanged -= GeometryNodes_CollectionChanged;
			(CADContext.CADProject as Project).PropertyChangedExtended -= WaterNodeView_PropertyChangedExtended;
		}

		protected virtual void GeometryNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			updateViewedEntityVisibility();
		}

		protected virtual void WaterNodeView_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args) {
			if (args.PropertyName == "PropertyLibrary") {
				updateViewedEntityVisibility();
			}
		}

		protected virtual void KeyedPropertyLibrary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			updateViewedEntityVisibility();
		}

		protected virtual void UsedProperties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Unlike the other handlers, this one queues the visibility update through ExecOnGUI
			// instead of calling it directly.
			CADContext.CAD3DProject.LongActionHandler.ExecOnGUI(new Action(()=>updateViewedEntityVisibility()));
		}

		protected virtual void ProjectViewContext_Changed(object sender, PropertyChangedEventArgs args) {
			// Only these four names refresh visibility; any other name skips the refresh.
			switch (args.PropertyName) {
				case "GeometryNodeAppliedProperty":
				case "CurrentStage":
				case "CurrentViewMode":
				case "ShowWaterInAllTabViews":
					updateViewedEntityVisibility();
					break;
			}

			// Runs for every property name, including the four above.
			update_is_explicitly_visible(args);
		}

		protected virtual void GeomGraph_Changed(object sender, PropertyChangedEventArgs args) {
			updateViewedEntityVisibility();
		}


		public override double Transparency {
			get => base.Transparency;
			// While is_water_active is false, any assigned value is stored as 0. For example,
			// setting 0.5 keeps 0.5 only when water is active.
			set => base.Transparency = is_water_active ? value : 0;
		}

		/// <summary>
		/// Always true here, so the setter passes values through unchanged; subclasses may override
		/// it.
		/// </summary>
		protected virtual bool is_water_active => true;

		public override bool IsVisibleInCurrentTab { 
			get { 
				string tabRole = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
				// The view is visible when the node's role matches the role used for CAD
				// interaction; a missing node passes a null role to the comparison.
				return CAD3DGraph.RoleTypesAreTheSame(GeometryNode?.Role, tabRole);
			} 
		}
	}
}
