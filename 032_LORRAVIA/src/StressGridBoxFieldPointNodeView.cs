/*
 * Abstract stress-grid view for box field point nodes. Besides the inherited stress-grid
 * visualization, it keeps its own set of line entities that trace every mesh edge of the node's
 * clean entity, and it shows them only while the node is selected or highlighted. The constructor
 * creates a box visualizer, subscribes to view-option changes and builds the outline. Node events
 * later rebuild the outline ("CleanEntity") or recolour it ("IsSelected"/"IsHighlighted"), and a
 * new viewport layout re-adds it. The outline list belongs to this view and is removed from the
 * viewport on disconnect; a static helper computes a bounding box over selected or visible viewed
 * geometry.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using Eyeshot = devDept.Eyeshot;

using static LORRAVIA.CollectionUtil;

namespace LORRAVIA
{
    /// <summary>
    /// A <see cref="FieldPointGeometryNodeView"/> for <see cref="StressGridBoxFieldPointNode"/>.
    /// </summary>
    public abstract class StressGridBoxFieldPointNodeView : StressGridFieldPointNodeView
    {
        #region Protected/Backing And Pre-Allocated Fields

        /// <summary>
        /// Outline lines built from the clean entity's mesh edges; null before the first build and
        /// after disconnect, and added to the viewport layout entities whenever a layout is
        /// available.
        /// </summary>
        private List<Entity>    _highlightEntities;

        #endregion // Protected/Backing And Pre-Allocated Fields

        #region Constructors

        /// <summary>
        /// Constructs a new instance of <c>StressGridBoxFieldPointNodeView</c>.
        /// Takes in a concerete <c>StressGridBoxFieldPointNode</c>.
        /// </summary>
        /// <param name="geometry">The model geometry.</param>
        /// <param name="context">The view context.</param>
        public StressGridBoxFieldPointNodeView(StressGridBoxFieldPointNode geometry, CADProjectViewContext context, ILabelFactory labelFactory) : base(geometry, context, labelFactory)
        {
            // Only a box node gets a visualizer; the results flag is read once, here, from the
            // name of the current view mode.
            if (StressNode is StressGridBoxFieldPointNode boxStressNode)
            {
                FieldPointsVisualizer = new StressGridBoxNodeVisualizer(CADContext, StressNode, this, defaultEntityColor,
                    inResultsView: ViewContext.CurrentViewMode?.Name == "Results");
            }
            else
            {
                FieldPointsVisualizer = null;
            }

            // Unsubscribed again in the inherited disconnectListeners.
            CurrentStressGridVisualizer.ViewOptions.PropertyChangedExtended += ViewOptionsChanged;

            // Builds the outline now so it exists before any later "CleanEntity" change arrives.
            SetHighlightEntityFromCleanEntity();
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Prefers the entities of selected viewed geometries and falls back to all visible
        /// entities; if both lists are empty it returns the starting values, Min (10,10,10) and Max
        /// at the origin.
        /// </summary>
        public static Eyeshot.BoundingBox GetBoundingBox(CADProjectViewContext viewContext)
        {
            CAD3DProject viewedGeometries = viewContext.CAD3DProject;

            // v2022.2 - For new bounding box
            Eyeshot.EntityList includeEntityList = new Eyeshot.EntityList();
            Eyeshot.EntityList allVisibleEntityList = new Eyeshot.EntityList();
            Eyeshot.BoundingBox fpBox = new Eyeshot.BoundingBox();

            foreach (var viewedGeometry in viewContext.GeometryViews)
            {
                // A geometry counts only if it maps to a model with a non-null Sub, reports some
                // visible entity and has a non-null list.
                if (viewContext.ViewedGeometryToGeometry.TryGetValue(viewedGeometry, out GeometryNode model) &&
                                model.Sub != null &&
                                viewedGeometry.getAreAnyEntitiesVisible() &&
                                viewedGeometry.ViewedGeometryList != null)
                {
                    if (viewedGeometry.IsSelected)
                    {
                        // Selected geometries contribute their entities through WhereInstanced,
                        // without the per-entity Visible check used below.
                        includeEntityList.AddRange(
                            viewedGeometry.ViewedGeometryList.Select(c => c?.Entity).WhereInstanced());
                    }

                    // Every qualifying geometry, selected or not, adds its non-null visible
                    // entities to the fallback list.
                    allVisibleEntityList.AddRange(
                        viewedGeometry.ViewedGeometryList
                                      .Where(c => c?.Entity != null && c.Entity.Visible)
                                      .Select(c => c.Entity));
                }
            }

            // These values survive only when neither list has entries; otherwise
            // BoundingBoxOfEntities overwrites them through ref.
            Point3D min = new Point3D(10,10,10);
            Point3D max = Point3D.Origin;

            // Selection wins: with one of three visible geometries selected, the box spans only
            // that one geometry's entities.
            if (includeEntityList.Any())
            {
                includeEntityList.BoundingBoxOfEntities(ref min, ref max);
            }
            else if (allVisibleEntityList.Any())
            {
                allVisibleEntityList.BoundingBoxOfEntities(ref min, ref max);
            }
            fpBox.Max = max;
            fpBox.Min = min;

            return fpBox;
        }

        #endregion // Static Methods

        #region Event Handlers

        /// <summary>
        /// Forwards event to parent to update the visualization. PropertyChanged event handler on the concrete geometry
        /// for this object assigned by the parent of this view instance.
        /// </summary>
        /// <param name="sender">Object which triggered the event (for this project, the <c>Geometry</c>).</param>
        /// <param name="args">Holds event information. args.PropertyName is used to determine the triggering property.</param>
        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // The base handler runs first, so its updates are in place before the outline reacts.
            base.OnGeometryNodePropertyChanged(sender, args);

            // A new clean entity means new edges, so the whole outline is rebuilt.
            if (args.PropertyName == "CleanEntity")
            {
                SetHighlightEntityFromCleanEntity();
            }
            if (args.PropertyName == "IsSelected" || args.PropertyName == "IsHighlighted")
            {
                SetHighlightFromNodeState();
            }
        }

        #endregion // Event Handlers

        #region Mtechods from Parent Classes

        /// <summary>
        /// Creates the highlight entity as a copy of the current visible entity.
        /// </summary>
        private void SetHighlightEntityFromCleanEntity()
        {
            // Old lines are taken out of the viewport first, so a rebuild never leaves stale lines
            // in it.
            if (_highlightEntities != null && _highlightEntities.Any())
            {
                CADContext.ViewportLayout.Entities.RemoveRange(_highlightEntities);
            }

            List<Mesh> meshes = null;
            // A Mesh is used as is, and each portion of a Solid is cast to Mesh; any other entity
            // type returns here without building lines.
            if (GeometryNode.CleanEntity is Mesh mesh)
            {
                meshes = new List<Mesh> { mesh };
            }
            else if (GeometryNode.CleanEntity is Solid solid)
            {
                meshes = new List<Mesh>(solid.Portions.Count);
                foreach (var p in solid.Portions)
                {
                    meshes.Add((Mesh)p);
                }
            }
            else
            {
                return;
            }

            _highlightEntities = new List<Entity>();

            foreach (var m in meshes)
            {
                foreach (var edge in m.Edges)
                {
                    // One line per mesh edge, between the two vertices the edge indexes; a mesh
                    // with 12 edges yields 12 lines.
                    Eyeshot.Entities.Line line = new Line(m.Vertices[edge.V1], m.Vertices[edge.V2]);
                    line.ColorMethod = Eyeshot.Entities.colorMethodType.byLayer;
                    line.LineWeightMethod = Eyeshot.Entities.colorMethodType.byLayer;
                    line.LineWeight = 10;
                    // Lines start hidden and point back to this view; SetHighlightFromNodeState
                    // decides colour and visibility.
                    line.Visible = false;
                    line.EntityData = this;
                    _highlightEntities.Add(line);
                }
            }

            AddHighlightEntitiesToViewport();
        }

        /// <summary>
        /// Adds the outline to the current layout, if any, then syncs it with the node state; also
        /// called when the context's ViewportLayout changes, so the lines follow a replaced layout.
        /// </summary>
        protected void AddHighlightEntitiesToViewport()
        {
            if (_highlightEntities != null && _highlightEntities.Any())
            {
                CADContext?.ViewportLayout?.Entities?.AddRange(_highlightEntities);
                SetHighlightFromNodeState();
            }
        }

        /// <summary>
        /// Selection colour beats highlight colour; when neither flag is set the colour is left
        /// unchanged and the lines are simply hidden.
        /// </summary>
        private void SetHighlightFromNodeState()
        {
            if (_highlightEntities == null)
            {
                return;
            }

            foreach (var entity in _highlightEntities)
            {
                if (GeometryNode.IsSelected)
                {
                    entity.Color = ColourManagement.SELECTED_COLOUR_ENTITY;
                }
                else if (GeometryNode.IsHighlighted)
                {
                    entity.Color = ColourManagement.HIGHLIGHT_COLOUR;
                }
                entity.Visible = GeometryNode.IsSelected || GeometryNode.IsHighlighted;
            }
        }

        protected override void ContextPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.ContextPropertyChanged(sender, args);
            // A new layout does not yet hold the outline, so it is added again.
            if (args.PropertyName == "ViewportLayout")
            {
                AddHighlightEntitiesToViewport();
            }
        }

        /// <summary>
        /// Both flags are captured and cleared before the base colouring runs, so it colours the
        /// node as neither selected nor highlighted; they are restored afterwards, and the outline
        /// lines alone show those states.
        /// </summary>
        protected override void applyPropertyColour()
        {
            bool isHighlighted = GeometryNode.IsHighlighted;
            bool isSelected = GeometryNode.IsSelected;
            GeometryNode.SetHighlightSilently(false);
            GeometryNode.SetSelectionSilently(false);
            base.applyPropertyColour();
            GeometryNode.SetHighlightSilently(isHighlighted);
            GeometryNode.SetSelectionSilently(isSelected);
        }

        /// <summary>
        /// Lines are removed only while a layout exists, but the list is dropped in every case
        /// before the base disconnect runs.
        /// </summary>
        protected override void disconnectFromViewportLayout()
        {
            if (_highlightEntities != null && _highlightEntities.Any())
            {
                if (CADContext?.ViewportLayout != null)
                {
                    CADContext.ViewportLayout.Entities.RemoveRange(_highlightEntities);
                }
            }
            _highlightEntities = null;
            base.disconnectFromViewportLayout();
        }

        #endregion // Methiods from Parent Classes
    }
}
