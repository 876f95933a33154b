/*
 * Abstract base for stress-grid visualizers. Subclasses construct the mesh-line and edge-line
 * entities; this class stores them, marks or colours them and adds them to the viewport. Assigning
 * a new list through either property first deletes the previous list from the parent view, so a
 * rebuild replaces the old entities rather than adding to them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Media;
using Eyeshot = devDept.Eyeshot;
using devDept.Eyeshot.Entities;


namespace LORRAVIA
{
    public abstract class StressGridNodeVisualizer : FieldPointNodeVisualizer
    {
        #region Protected Members

        /// <summary>
        /// Default value exposed to subclasses, which implement edgeLineDelta.
        /// </summary>
        protected const double _defaultEdgeLineDelta = 0.2;

        private    List<Entity> _edgeLineEntities;
        private    List<Entity> _meshLineEntities;

        protected abstract double edgeLineDelta { get; set; }

        #endregion

        public abstract List<Entity> ConstructMeshLineEntities();
        public abstract List<Entity> ConstructEdgeLineEntities();

        public abstract void disconnectListeners();

        public StressGridFieldPointNode StressNode
        {
            get
            {
                // Null when the base's fpNode is not a StressGridFieldPointNode.
                return fpNode as StressGridFieldPointNode;
            }
        }

        /// <summary>
        /// Passes null for three of the base constructor's arguments.
        /// </summary>
        public StressGridNodeVisualizer(CADProjectViewContext                                  CADContext,
                                        GeometryNode                                  stressNode,
                                        StressGridFieldPointNodeView                   parentView,
                                        System.Windows.Media.Color                entityColor)
            : base(CADContext, stressNode, parentView, null, null, null, entityColor)
        {

        }

        /// <summary>
        /// Setter, getters for displaying visualization options for this field point object.
        /// </summary>
        public StressGridViewOptions ViewOptions { get; protected set; }

        public List<Entity> EdgeLineEntities
        {
            get
            {
                return _edgeLineEntities;
            }
            set
            {
                // Assigning the same list does nothing, so entities still in use are not deleted
                // from the view.
                if (_edgeLineEntities != value)
                {
                    _parentView.DeleteEntitiesFromView(_edgeLineEntities);
                    _edgeLineEntities = value;
                }
            }
        }

        public List<Entity> MeshLineEntities
        {
            get
            {
                return _meshLineEntities;
            }
            set
            {
                if (_meshLineEntities != value)
                {
                    _parentView.DeleteEntitiesFromView(_meshLineEntities);
                    _meshLineEntities = value;
                }
            }
        }

        public System.Drawing.Color LineEntityColorAsDrawingColor { get
            {
                // Halves the alpha with integer division (255 becomes 127) and keeps RGB.
                return System.Drawing.Color.FromArgb(EntityColorAsMediaColor.A / 2, EntityColorAsMediaColor.R, EntityColorAsMediaColor.G, EntityColorAsMediaColor.B);
            } }

        /// <summary>
        /// ReConstruct class mesh entity, add it to the viewport, store it.
        /// </summary>
        public virtual void ReconstructMeshLineEntities()
        {
            // Without a layout nothing is constructed, and the previous list stays in place.
            if (CADContext?.ViewportLayout == null)
            {
                return;
            }
            // Going through the property deletes the old list from the view first.
            MeshLineEntities = ConstructMeshLineEntities();
            if (MeshLineEntities != null)
            {
                foreach (var e in MeshLineEntities)
                {
                    e.EntityData = _parentView;
                }

                CADContext.ViewportLayout.Entities.AddRange(MeshLineEntities);
            }
        }

        /// <summary>
        /// ReConstruct class edge line entitiy, add it to the viewport, store it.
        /// </summary>
        public virtual void ReconstructEdgeLineEntities()
        {
            if (CADContext?.ViewportLayout == null)
            {
                return;
            }
            EdgeLineEntities = ConstructEdgeLineEntities();
            if (EdgeLineEntities != null)
            {
                // Edge lines are added with EntityColorAsDrawingColor as the colour argument,
                // whereas mesh lines are added without one.
                CADContext.ViewportLayout.Entities.AddRange(EdgeLineEntities, EntityColorAsDrawingColor);
            }
        }
    }
}
