/*
 * Builds a length dimension by passing the node polyline straight to
 * AnnotationNodeView.createOffsetDimension. The stored uid tags the text label appended to the
 * shared labels list.
 */
using devDept.Eyeshot.Entities;
using Eyeshot3DView;
using LORRAVIA.UserInterface;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class AnnotationDimLengthCreator : AnnotationCreator

    {
        public AnnotationDimLengthCreator(CADProjectViewContext projectViewContext, Entity polyline, AnnotationParameters aparams, string uid) : base(projectViewContext, polyline, aparams)
        {
            this._uid = uid;
        }
        
        /// <summary>
        /// Uses the aparams argument, not the stored property.
        /// </summary>
        public List<Entity> createDrawingEntity(ref List<AnnotationLabelModel> labels, AnnotationParameters aparams)
        {
            return AnnotationNodeView.createOffsetDimension(this._uid, this.ProjectViewContext, aparams, this._polyline, ref labels);
        }

        private string _uid;
    }
}
