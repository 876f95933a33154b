using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// base class allows for the next layer to have several drawable entities on top of this control such as polylines, arcs, etc.
    /// note that this class handles the generalized drawing from the CanvasControl - it is expected that all derivative class overload base functions
    /// </summary>
    public abstract class RFC2DEntity : IComparable
    {
        /// <summary>
        /// Raised to ask the host to redraw; a null handler means nobody listens.
        /// </summary>
        public RFCSenderEventHandler EntityVisualizationChanged;

        /// <summary>
        /// makes the member visible
        /// </summary>
        protected bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Raises the event only on a real change, so setting the same value never triggers
                // a redraw.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    EntityVisualizationChanged?.Invoke(this);
                }
            }
        }

        public bool isExplicitlySelected { private get; set; } = false;

        /// <summary>
        /// whether to show the entity as selected or not. if the view context is set this will be driven by the view context Selection
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // When a view context exists, the selection comes from it and isExplicitlySelected
                // is ignored.
                if (_viewContext != null)
                    return _viewContext.Selection.IsNodeSelected(this.Node);
                else
                    return this.isExplicitlySelected;
            }
        }

        /// <summary>
        /// node connected to this entity
        /// </summary>
        public CAD2DGeometryNode Node { get; private set; }

        /// <summary>
        /// view context connected to this entity
        /// </summary>
        protected CAD2DViewContext _viewContext { get; set; }

        public string UID { get; }

        /// <summary>
        /// disallow the user from calling this default constructor
        /// </summary>
        protected RFC2DEntity() { }

        /// <summary>
        /// constructor with the and the next layer context (i.e. the continuous polyline)
        /// </summary>
        /// <param name="node"></param>
        /// <param name="context"></param>
        protected RFC2DEntity(CAD2DGeometryNode node, CAD2DViewContext viewContext) : this()
        {
            this._viewContext = viewContext;
            this.Node = node;
            this.UID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// what to do when the underlying color property is to change?
        /// </summary>
        public virtual void DisplaySettingsUpdated(EntityDisplaySettings entDisplaySettings) { }

        /// <summary>
        /// called by the control holding the entity to draw itself
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        public void Draw(DrawingContext context, DBTransform transform)
        {
            if (this.IsVisible)
                this.DrawEntity(context, transform);
        }

        /// <summary>
        /// each entity will do its custom drawing that is in device pixels. a transform is given to the entity
        /// and the entity must know how to convert its model entities to dev coords.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        public abstract void DrawEntity(DrawingContext context, DBTransform transform);

        /// <summary>
        /// determines the world extending rectangle for this entity
        /// </summary>
        /// <returns></returns>
        public abstract LORRAVIA2DRect Extents();

        /// <summary>
        /// given a rectangle, this function will determine there is an intersection or contain context of this 2d entity and the rectangle.
        /// this is the most basic intersection, returning only the fact that the rect and entity have a cross state.
        /// empty if none is found
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public virtual List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            List<EntityIntersectionContext> intersectionContexts = new List<EntityIntersectionContext>();

            LORRAVIA2DRect thisRect = this.Extents();

            // Only full containment is reported; partial overlap gives an empty list.
            if (rect.DoesRectCompletelyContain(thisRect))
                intersectionContexts.Add(new CompletelyInsideEntityIntersectionContext(this));

            return intersectionContexts;
        }

        /// <summary>
        /// determine if this entity is fully inside the boundaries of the container
        /// </summary>
        /// <param name="intersectionContexts"></param>
        /// <returns></returns>
        public virtual bool IsFullyContained(IEnumerable<EntityIntersectionContext> intersectionContexts)
        {
            if (intersectionContexts.Any(x => x is CompletelyInsideEntityIntersectionContext))
                return true;
            return false;
        }

        /// <summary>
        /// allow this 2d entity to be sorted using itself
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // Entities sort by UID string; entities built without a node all have a null UID, which
            // sorts before any other UID.
            if (obj is RFC2DEntity)
                return string.Compare(UID, (obj as RFC2DEntity).UID);
            return UID.CompareTo(obj);
        }
        
        /// <summary>
        /// construct a UI element to show when the mouse hovers over this entity
        /// </summary>
        /// <param name="pt">point where the mouse is currently at</param>
        /// <returns></returns>
        public virtual FrameworkElement GetTooltip(Point pt)
        {
            return null;
        }

        /// <summary>
        /// get a string context menu for the selected entity
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public virtual string GetContextMenu(Point pt)
        {
            return null;
        }

        /// <summary>
        /// exposing protected member's event calling
        /// </summary>
        public void NotifyOfVisualizationChangeExternal()
        {
            this.EntityVisualizationChanged?.Invoke(this);
        }


        // group color code
        public virtual void set_groupColor(Color color)
        {
        }

        public virtual void clear_groupColor()
        {
        }

    }

    public abstract class RFC2DNonIntersectableEntity: RFC2DEntity
    {
        public RFC2DNonIntersectableEntity(CAD2DGeometryNode node, CAD2DViewContext viewContext) : base(node, viewContext) { }

        public RFC2DNonIntersectableEntity() : base() { }



        /// <summary>
        /// all nonintersectable entities do not have an extent
        /// </summary>
        /// <returns></returns>
        public override LORRAVIA2DRect Extents()
        {
            // Callers must handle a null extent and a null result from Crosses on these entities.
            return null;
        }

        /// <summary>
        /// all nonintersectable entities do not have an intersection context
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="insideOnly"></param>
        /// <returns></returns>
        public override List<EntityIntersectionContext> Crosses(LORRAVIA2DRect rect, bool insideOnly)
        {
            return null;
        }


        /// <summary>
        /// all nonintersectable entities will not fully be inside the container
        /// </summary>
        /// <param name="intersectionContexts"></param>
        /// <returns></returns>
        public override bool IsFullyContained(IEnumerable<EntityIntersectionContext> intersectionContexts)
        {
            return false;
        }
    }
}
