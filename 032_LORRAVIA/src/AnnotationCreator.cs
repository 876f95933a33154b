/*
 * Base for the annotation creators: it holds the view context, the node polyline whose vertices
 * subclasses read, and the annotation parameters given at construction.
 */
using devDept.Eyeshot.Entities;
using Eyeshot3DView;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class AnnotationCreator
    {
        protected Entity _polyline;
        protected CADProjectViewContext ProjectViewContext;
        public AnnotationParameters aparams { get; set; }
        public AnnotationCreator(CADProjectViewContext context, Entity poly, AnnotationParameters p)
        {
            this.aparams = p;
            this._polyline = poly;
            this.ProjectViewContext = context;
        }

    }
}
