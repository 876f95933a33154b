/*
 * Maps each CAD node to a new view model for a 2D view, choosing the view class from the node's
 * runtime type. The constructor stores the project view context and takes its 2D view context. It
 * then hands GetDefaultNodeView to the base container through _getDefaultNodeViewAction. Derived
 * containers can override GetDefaultNodeView to handle more node types.
 */
using System.Drawing.Imaging;
using System.IO.MemoryMappedFiles;

namespace LORRAVIA
{
    /// <summary>
    /// This class holds the ViewModels for all the CAD2D stuff.
    /// </summary>
    public abstract class CAD2DProjectViewModelContainer : CAD2DNodeViewModelContainer
    {
        //this will be changed for EACH VISUALISATION so using that property in this class is a bad idea.
        protected CAD2DProjectViewContext _projViewContext;

        /// <summary>
        /// Cached 2D view context given to every view model built here; it may start null and is
        /// filled in later through ViewContext.
        /// </summary>
        protected CAD2DViewContext _viewContext;
        protected CAD2DViewContext ViewContext
        {
            get
            {
                // Copies the project context's view context on the first read after it has been
                // set, so views built later still get it if it was null at construction; once
                // cached, later changes in the project context are not seen.
                if(_viewContext==null && _projViewContext.viewContext != null)
                {
                    _viewContext = _projViewContext.viewContext;
                }
                return _viewContext;
            }
        }


        public CAD2DProjectViewModelContainer(CAD2DProjectViewContext viewContext)
            : base()
        {
            _projViewContext = viewContext;
            _viewContext = _projViewContext.viewContext;

            // Because the target method is virtual, an override in a derived class is what runs
            // through this delegate.
            _getDefaultNodeViewAction = GetDefaultNodeView;
        }

        //!!!!!!!!!!!!!!!!!! IMPORTANT MAINTENANCE NOTE !!!!!!!!!!!!!!!!!!
        // This is where we have a 1-1 allignment between node types and node view models.
        // If a node type is stored in a view model, then it shouldn't be possible to get
        // the view without finding the correct model.
        protected virtual CAD2DNodeViewModel GetDefaultNodeView(CADNode node)
        {
            // Type patterns are tried top to bottom and the first match wins, so if one node type
            // derives from another, its case must stay above the base type's case.
            switch (node)
            {
                case AnnotationArrowNode ancn:
                    return new AnnotationArrowNodeView(ancn, ViewContext);
                case AnnotationRectangleNode ancn:
                    return new AnnotationRectangleNodeView(ancn, ViewContext);
                case AnnotationAxesNode aan:
                    return new AnnotationAxesNodeView(aan, ViewContext);
                case AnnotationCircleNode ancn:
                    return new AnnotationCircleNodeView(ancn, ViewContext);
                case AnnotationImageNode ain:
                    return new AnnotationImageNodeView(ain, ViewContext);
                case AnnotationTextBoxNode atbn:
                    return new AnnotationTextBoxNodeView(atbn, ViewContext);
                case AnnotationPropertyTableNode aptn:
                    return new AnnotationPropertyTableNodeView(aptn, ViewContext);
                case AnnotationLineNode alnn:
                    return new AnnotationLineNodeView(alnn, ViewContext);
                case AnnotationMeasureNode amn:
                    return new AnnotationMeasureNodeView(amn, ViewContext);
                case AnnotationDimLengthNode dln:
                    return new AnnotationDimLengthNodeView(dln, ViewContext);
                case AnnotationDimXNode dln:
                    return new AnnotationDimXNodeView(dln, ViewContext);
                case AnnotationDimYNode dln:
                    return new AnnotationDimYNodeView(dln, ViewContext);
                case AnnotationDimAngleNode dln:
                    return new AnnotationDimAngleNodeView(dln, ViewContext);
                case AnnotationDimRatioNode dln:
                    return new AnnotationDimRatioNodeView(dln, ViewContext);
                case AnnotationPolylineNode ancn:
                    return new AnnotationPolylineNodeView(ancn, ViewContext);
                case Polyline2DNode p2dn:
                    // Polyline nodes are built through a static factory rather than a constructor.
                    return Polyline2DNodeView.createPolyline2DNodeView(p2dn, ViewContext);
                case MaterialsMeshNode mmn:
                    // The project is cast with as, so a project that is not an IPropertyProject
                    // arrives as null and the mesh view skips its material subscriptions.
                    return new MaterialsMeshNodeView(mmn, _projViewContext.Project as IPropertyProject, ViewContext, _projViewContext);
                case LineLoadNode lln:
                    return new LineLoadNodeViewModel(lln, ViewContext);
                case TriangularLoadNode tln:
                    return new TriangularLoadNodeViewModel(tln, ViewContext);
                case InducedLoadNode iln:
                    return new InducedLoadNodeViewModel(iln, ViewContext);
                case DistributedLoadNode dln:
                    return new DistributedLoadNodeViewModel(dln, ViewContext);
                // Node types with no case here get no view model, and the caller receives null.
                default:
                    return null;
            }
        }
    }
}
