/*
 * Keeps one viewport entity that draws a geometry node's point set in sync with the project and
 * the view state. The constructor subscribes to the node's applied properties, the view context,
 * the geometry graph, the keyed property library and the parent node view, then builds the entity.
 * Handlers either rebuild the entity and then reconfigure visibility, or only reconfigure
 * visibility. DetachViews must be called to drop the entity and undo the same subscriptions.
 * Subclasses supply the entity through constructPointSetEntity.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
    public abstract class PointSetView : PropertyChangedRaiser
    {
        protected Project proj;
        protected CADProjectViewContext context;
        protected string FunctionID;
        /// <summary>
        /// Builds the entity for the current state; returning null leaves nothing in the viewport.
        /// </summary>
        protected abstract Entity constructPointSetEntity();
        Entity _pointSetEntity = null;
        /// <summary>
        /// Set by ConfigureVisibility to whether the parent node view is explicitly or implicitly
        /// visible.
        /// </summary>
        bool explicit_visibility = false;
        public GeometryNodeView ParentNodeView { get; protected set; } = null;

        public Entity pointSetEntity { 
            get 
            { 
                return _pointSetEntity;
            } 
            set 
            { 
                _pointSetEntity = value; 
            } 
        }

        public GeometryNode ParentNode
        {
            get
            {
                // Depends on ParentNodeView, which is why the constructor assigns it before
                // walking the applied properties.
                return ParentNodeView.GeometryNode;
            }
        }
        public PointSetView(GeometryNodeView parentView, CADProjectViewContext context_)
        {
            context = context_;
            // Null when the staged project is not a Project.
            proj = context.StagedProject as Project;
            // Attach properties that need to be listened to
            ParentNodeView = parentView;
            // Null entries are skipped; each remaining property gets the same rebuild handler as
            // the parent view.
            foreach (PropertyData pd in ParentNode.AppliedProperties.OrderedValues())
            {
                if (pd != null)
                    pd.PropertyChangedExtended += ParentView_PropertyChanged;
            }
            // The context gets two handlers, so a CurrentStage or CurrentViewMode change calls
            // ConfigureVisibility twice.
            context.PropertyChanged += DisplayProperty_Changed;
            context.CADProject.GeomGraph.PropertyChanged += GeomGraph_Changed;
            context.CADProject.KeyedPropertyLibrary.CollectionChanged += KeyedPropertyLibrary_CollectionChanged;
            context.CADProject.GeomGraph.GeometryNodesCollectionChanged += GeometryNodes_CollectionChanged;
            context.PropertyChanged += Context_PropertyChanged;
            ParentNodeView.PropertyChanged += ParentView_PropertyChanged;
            // Runs after all subscriptions and does nothing until the context has a viewport
            // layout.
            ReconstructPointSetEntity();
        }

        public virtual void DetachViews()
        {
            // deletePointSetEntity reads ViewportLayout, so removal is skipped when there is no
            // layout.
            if (context.ViewportLayout != null)
                deletePointSetEntity(); 
            foreach (PropertyData pd in ParentNode.AppliedProperties.OrderedValues())
            {
                if (pd != null)
                    pd.PropertyChangedExtended -= ParentView_PropertyChanged;
            }
            context.PropertyChanged -= DisplayProperty_Changed;
            context.CADProject.GeomGraph.PropertyChanged -= GeomGraph_Changed;
            context.CADProject.KeyedPropertyLibrary.CollectionChanged -= KeyedPropertyLibrary_CollectionChanged;
            context.CADProject.GeomGraph.GeometryNodesCollectionChanged -= GeometryNodes_CollectionChanged ;
            context.PropertyChanged -= Context_PropertyChanged;
            ParentNodeView.PropertyChanged -= ParentView_PropertyChanged;
        }
        /// <summary>
        /// Premultiplies each channel by alpha and divides by 256, and returns an alpha of 1; for
        /// example R = 255 with ScA = 0.5 gives 0.5 * 255 / 256, about 0.498, and even full opacity
        /// tops out at 255/256.
        /// </summary>
        public static float[] ColorToOpenGLFloatColor(System.Windows.Media.Color Color)
        {
            float alpha = Color.ScA; // Alpha as 0 - 1 
            float R = (alpha * Color.R) / 256; // Red as 0 - 1 
            float G = (alpha * Color.G) / 256; // Green as 0 - 1 
            float B = (alpha * Color.B) / 256; // Blue as 0 - 1 
            return new float[] { R, G, B, 1.0f };
        }

        void Context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three context properties affect visibility here; all other names are
            // ignored.
            if ((e.PropertyName == "ViewportLayout" || e.PropertyName == "CurrentViewMode" || e.PropertyName == "CurrentStage"))
                ConfigureVisibility();
        }
        void ParentView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to the parent view or an applied property rebuilds the entity, resets
            // visibility and repaints the viewport.
            ReconstructPointSetEntity();
            ConfigureVisibility();
            if (context.ViewportLayout != null)
                context.ViewportLayout.Invalidate();
        }
        /// <summary>
        /// Removes the entity from both the entity list and noded_entities before dropping the
        /// reference; requires a non-null ViewportLayout whenever an entity exists.
        /// </summary>
        protected virtual void deletePointSetEntity() //called at the beginning of construction, to remove any old representations
        {
            if (pointSetEntity != null)
            {
                if (context.ViewportLayout.Entities.Contains(pointSetEntity))
                {
                    context.ViewportLayout.Entities.Remove(pointSetEntity);
                }
                if (context.ViewportLayout.noded_entities.Contains(pointSetEntity))
                {
                    context.ViewportLayout.noded_entities.Remove(pointSetEntity);
                }
                pointSetEntity = null;
            }
        }
        /// <summary>
        /// Virtual so subclasses can extend the visibility rules; the base only records the
        /// parent's visibility.
        /// </summary>
        protected virtual void ConfigureVisibility()
        {
            explicit_visibility = ParentNodeView.IsExplicitlyVisible || ParentNodeView.IsImplicitlyVisible;
            var CADInteractionCorner = context.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
        }

        protected void ReconstructPointSetEntity()
        {
            // Without a viewport layout there is nowhere to add the entity, so the rebuild waits
            // for a later event.
            if (context == null || context.ViewportLayout == null)
                return;
            // Deleting before constructing keeps at most one entity from this view in the
            // viewport.
            if (pointSetEntity != null)
                deletePointSetEntity();
            pointSetEntity = constructPointSetEntity() ;
            if (pointSetEntity != null)
            {
                context.ViewportLayout.Entities.Add(pointSetEntity);
            }
        }
        protected void KeyedPropertyLibrary_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ReconstructPointSetEntity();
            ConfigureVisibility();
        }
        protected void UsedProperties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ConfigureVisibility();
        }

        protected virtual void DisplayProperty_Changed(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "GeometryNodeAppliedProperty":
                case "CurrentStage":
                case "CurrentViewMode":
                    ConfigureVisibility();
                    break;
            }
        }
        protected void GeomGraph_Changed(object sender, PropertyChangedEventArgs args)
        {
            // Only a GlobalOffset change rebuilds the entity; every graph property change, this
            // one included, reconfigures visibility.
            if (args.PropertyName == "GlobalOffset")
                ReconstructPointSetEntity();
            ConfigureVisibility();
        }
        protected void GeometryNodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ConfigureVisibility();
        }
    }
}
