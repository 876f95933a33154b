/*
 * Abstract base for field-point node views that also display results. Both constructors pass their
 * arguments unchanged to FieldPointNodeView. Subclasses must supply a forced refresh of result
 * state, a forced refresh of the viewed entity's visibility, and their view options as a
 * ViewOptionsBase.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace LORRAVIA
{
    public abstract class FieldPointNodeViewWithResultView : FieldPointNodeView, IGenericViewOptionsProvider
      
    {
        public FieldPointNodeViewWithResultView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext context, ILabelFactory labelFactory) : base(geometry, stageContext, context, labelFactory)
        {
        }
        public FieldPointNodeViewWithResultView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext context, ILabelFactory labelFactory, Entity viewedGeometry) : base(geometry, stageContext, context, labelFactory, viewedGeometry)
        {
        }

        public abstract void ForceUpdateResultsState();
        public abstract void ForceUpdateViewedEntityVisibility();

        public abstract ViewOptionsBase ViewOptionsAsBase { get; }

    }

}
