/*
 * Interactive handlers that turn clicks in the 2D view into annotation nodes. Each handler
 * supplies two node factories on top of the polyline-drawing handler: GetTemporaryPolylineNode
 * wraps the live _constructingPolyline for the preview, and GetNewPolylineNode builds a fresh
 * LORRAVIA2DPolyline from GetEnteredVertices for the committed node. The shape handlers make
 * IsComplete defer to CanComplete, which ends input at a fixed number of events: three for the
 * dimension types, two for arrows, lines, measures, rectangles, circles, axes and images, and one
 * or two for text boxes and property tables depending on autoScale. Rectangle, circle and image
 * handlers share Shift-driven snapping of the cursor to a fixed height-to-width ratio measured
 * from the first point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LORRAVIA.AppActions;

namespace LORRAVIA
{
    /// <summary>
    /// Base for the single-type annotation handlers. It stores the annotation type, derives the
    /// operation label and a two-stage click prompt from it, and offers cancel as the only key
    /// command; node creation and completion come from subclasses or DrawPolylineEventHandler.
    /// </summary>
    public class AddAnnotationEventHandler : DrawPolylineEventHandler
    {
        public AddAnnotationEventHandler(CAD2DProjectViewContext context, eAnnotationType type, bool isPolygon = false) : base(context, isPolygon)
        {
            annotationType = type;
        }

        /// <summary>
        /// Set in the constructor and read by the prompts, the operation label and every node
        /// factory below, so it also picks the display settings each node is drawn with.
        /// </summary>
        protected eAnnotationType annotationType { get; set; }

        public override string OperationString
        {
            get
            {
                // Concatenated with no separator: "Drawing" followed directly by the file label
                // returned for this type.
                return string.Format("Drawing{0}", annotationType.GetEnumFileLabel());
            }
        }

        protected override List<KeyEventCommand> GetCommandListComponent()
        {
            // A new list on each call holding only CMD_CANCEL, so cancel is the one key command
            // offered while an annotation is drawn.
            return new List<KeyEventCommand>() { CMD_CANCEL };
        }

        protected override string GetPromptComponent()
        {
            // An empty events list means the first click is still pending; once anything is
            // recorded the prompt asks for the finishing click. Rectangle, circle and image
            // handlers replace this method to add their Shift hint.
            if (events.Count == 0)
            {
                return String.Format("Click to start adding {0}", annotationType.GetEnumDescription());
            }
            else
            {
                return String.Format("Click to finish adding {0}", annotationType.GetEnumDescription());
            }
        }
    }

    /// <summary>
    /// Adding annotations that have a fixed aspect ratio.  Holding shift will prevent drawing ratios different from the factor.
    /// </summary>
    public abstract class AddAnnotationFixedAspectRatioHandler : AddAnnotationEventHandler
    {

        /// <summary>
        /// Required ratio of height to width for the box spanned from the first point: after
        /// snapping, |dy| equals |dx| times this value. Returning 0 turns snapping off, because
        /// handleAspectRatio then passes the point through unchanged.
        /// </summary>
        protected abstract double getFactor();

        protected AddAnnotationFixedAspectRatioHandler(CAD2DProjectViewContext context, eAnnotationType type, bool isPolygon = false)
            :base(context, type, isPolygon)
        {
        }

        /// <summary>
        /// Keeps X and recomputes Y so that |dy| = |dx| * factor while dy keeps its original sign;
        /// multiplying dx by its own sign yields |dx|. Example with anchor (0,0), factor 1, cursor
        /// (10,-3): dx=10, dy=-3, so Y = 0 + 10*1*(-1)*1 = -10 and the result is (10,-10). With
        /// factor 0.5 and cursor (-4,7): Y = -4*0.5*1*(-1) = 2, giving (-4,2).
        /// </summary>
        protected virtual System.Windows.Point handleAspectRatio(System.Windows.Point pt)
        {
            double factor = getFactor();
            if (factor == 0)
            {
                return pt;
            }
            // The anchor is the first drawing point, so this needs at least one point to exist;
            // both callers only reach it through shouldHandleFixedAspectRatio, which first
            // requires a non-empty events list.
            var pts = _constructingPolyline.PointsForDrawing;
            var p1 = pts[0];
            var dx = pt.X - p1.X;
            var dy = pt.Y - p1.Y;
                       
            // With dx=0 the formula would flatten Y onto the anchor, and with dy=0 the sign test
            // would default to the positive direction; in either case the cursor is used as it is.
            if (dx == 0 || dy == 0)
            {
                return pt;
            }
            pt.Y = p1.Y + (dx * factor * (dy < 0 ? -1 : 1) * (dx < 0 ? -1 : 1));
            return pt;
        }

        /// <summary>
        /// The preview is snapped on every move while Shift is held, so the shape shown matches the
        /// point a Shift-held click will commit.
        /// </summary>
        public override void HandleMouseMove(System.Windows.Point pt)
        {
            if (shouldHandleFixedAspectRatio)
            {
                pt = handleAspectRatio(pt);
                base.HandleMouseMove(pt);
            }
            else
            {
                base.HandleMouseMove(pt);
            }
        }

        /// <summary>
        /// While Shift is held after the first point, a left-button press is consumed here: the
        /// snapped point is appended to _constructingPolyline and true is returned without reaching
        /// base.ProcessEvent. Every other action, and every action without Shift, goes to the base
        /// handler unchanged.
        /// </summary>
        public override bool ProcessEvent(UIEventAction action)
        {
            if (shouldHandleFixedAspectRatio)
            {
                if (action is MouseClickAction mouseAction && mouseAction.mb == System.Windows.Input.MouseButton.Left && mouseAction.mb_state == System.Windows.Input.MouseButtonState.Pressed)
                {
                    var pt = handleAspectRatio(mouseAction.mouse_pt);
                    _constructingPolyline.AddPoint(pt);
                    return true;
                }
            }

            return base.ProcessEvent(action);
        }

        /// <summary>
        /// True only after the first event and while either Shift key is down. The keyboard is
        /// polled on each call, so pressing or releasing Shift between mouse moves switches
        /// snapping at once.
        /// </summary>
        protected bool shouldHandleFixedAspectRatio
        {
            get
            {
                return events.Count > 0 &&
                (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) ||
                        System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift));
            }
        }

    }

    /// <summary>
    /// Free-form annotation polyline. It derives from DrawPolylineEventHandler directly, so the
    /// base decides when input ends, and its annotation type follows the geometry instead of being
    /// fixed in the constructor.
    /// </summary>
    public class AddAnnotationPolylineEventHandler : DrawPolylineEventHandler
    {
        public override string OperationString
        {
            get
            {
                return "DrawingAnnotationPolyline";
            }
        }
        public AddAnnotationPolylineEventHandler(CAD2DProjectViewContext context, bool isPolygon = false) : base(context, isPolygon)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            // The preview's type depends only on the requested IsPolygon flag; a closure reported
            // by GetEnteredVertices is only taken into account when the node is committed.
            eAnnotationType type = _constructingPolyline.IsPolygon ? eAnnotationType.ANNOTATION_POLYGON : eAnnotationType.ANNOTATION_POLYLINE;
            return new AnnotationPolylineNode(_constructingPolyline, type, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(type, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            // The non-short-circuit | combines the handler's polygon flag with the closure
            // reported by GetEnteredVertices; either one closes the new polyline, and the same
            // expression on the next line picks ANNOTATION_POLYGON, keeping geometry and type in
            // step.
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);
            eAnnotationType type = (_constructingPolyline.IsPolygon | selfClosing) ? eAnnotationType.ANNOTATION_POLYGON : eAnnotationType.ANNOTATION_POLYLINE;
            return new AnnotationPolylineNode(newPolyline, type, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(type, viewContext.DisplaySettings));
        }
    }

    /// <summary>
    /// Length dimension: both factories produce AnnotationDimLengthNode, and input ends once three
    /// events are recorded on a formed polyline. The X, Y, angle and ratio handlers below repeat
    /// this pattern with their own node classes.
    /// </summary>
    public class AddAnnotationDimLengthEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationDimLengthEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_DIM_LENGTH)
        {

        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationDimLengthNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            // The committed node gets a new polyline built from the entered vertices rather than
            // the live _constructingPolyline that the preview wraps.
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationDimLengthNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }
        /// <summary>
        /// Using the same test as CanComplete keeps the base's completion check and outside
        /// CanComplete queries in agreement.
        /// </summary>
        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            // Exactly three events are needed, and IsFormed must also hold, so three events on a
            // polyline that is not formed do not finish it.
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 3;
        }
    }

    /// <summary>
    /// Same three-event rule as the length handler, building AnnotationDimXNode for both preview
    /// and commit.
    /// </summary>
    public class AddAnnotationDimXEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationDimXEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_DIM_X)
        {

        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationDimXNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationDimXNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 3;
        }
    }

    /// <summary>
    /// Same three-event rule as the length handler, building AnnotationDimYNode for both preview
    /// and commit.
    /// </summary>
    public class AddAnnotationDimYEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationDimYEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_DIM_Y)
        {

        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationDimYNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationDimYNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 3;
        }
    }

    /// <summary>
    /// Same three-event rule as the length handler, building AnnotationDimAngleNode for both
    /// preview and commit.
    /// </summary>
    public class AddAnnotationDimAngleEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationDimAngleEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_DIM_ANGLE)
        {

        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationDimAngleNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationDimAngleNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 3;
        }
    }

    /// <summary>
    /// Same three-event rule as the length handler, building AnnotationDimRatioNode for both
    /// preview and commit.
    /// </summary>
    public class AddAnnotationDimRatioEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationDimRatioEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_DIM_RATIO)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationDimRatioNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationDimRatioNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 3;
        }
    }

    /// <summary>
    /// Two-event annotations. The type defaults to ANNOTATION_ARROW; the line and measure handlers
    /// pass their own type through this constructor and inherit its completion rule while swapping
    /// in their node classes.
    /// </summary>
    public class AddAnnotationArrowEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationArrowEventHandler(CAD2DProjectViewContext context, eAnnotationType type = eAnnotationType.ANNOTATION_ARROW) : 
            base(context, type)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationArrowNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationArrowNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            // Exactly two events on a formed polyline complete it.
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
        }
    }

    /// <summary>
    /// Inherits the arrow's IsComplete and CanComplete, so a line also ends after two events; only
    /// the node class and type differ.
    /// </summary>
    public class AddAnnotationLineEventHandler : AddAnnotationArrowEventHandler
    {
        public AddAnnotationLineEventHandler(CAD2DProjectViewContext context) :
            base(context, eAnnotationType.ANNOTATION_LINE)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationLineNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationLineNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }
    }

    /// <summary>
    /// Inherits the arrow's two-event completion rule; only the node class and type differ.
    /// </summary>
    public class AddAnnotationMeasureEventHandler : AddAnnotationArrowEventHandler
    {
        public AddAnnotationMeasureEventHandler(CAD2DProjectViewContext context) :
            base(context, eAnnotationType.ANNOTATION_MEASURE)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationMeasureNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationMeasureNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }
    }

    /// <summary>
    /// Rectangle whose Shift snapping uses factor 1, equal width and height, which the finishing
    /// prompt presents as forcing a square.
    /// </summary>
    public class AddAnnotationRectangleEventHandler : AddAnnotationFixedAspectRatioHandler
    {
        public AddAnnotationRectangleEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_RECTANGLE)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationRectangleNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationRectangleNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }
        protected override bool IsComplete()
        {
            return CanComplete();
        }

        public override bool CanComplete()
        {
            // Exactly two events on a formed polyline complete it.
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
        }

        /// <summary>
        /// Factor 1 makes |dy| equal |dx|: from an anchor at (0,0), a cursor at (6,2) snaps to
        /// (6,6).
        /// </summary>
        protected override double getFactor()
        {
            return 1;
        }
        protected override string GetPromptComponent()
        {
            if (events.Count == 0)
            {              
                return String.Format("Click to start adding {0}", annotationType.GetEnumDescription());
            }
            else
            {
                return String.Format("Click to finish adding {0} (shift = force square)", annotationType.GetEnumDescription());
            }
        }
}

    /// <summary>
    /// Same two-event, factor-1 scheme as the rectangle; the prompt presents the Shift snapping as
    /// forcing a circle.
    /// </summary>
    public class AddAnnotationCircleEventHandler : AddAnnotationFixedAspectRatioHandler
    {
        public AddAnnotationCircleEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_CIRCLE)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationCircleNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationCircleNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }
        protected override bool IsComplete()
        {
            return CanComplete();
        }

        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
        }

        protected override double getFactor()
        {
            return 1;
        }
        protected override string GetPromptComponent()
        {
            if (events.Count == 0)
            {
                return String.Format("Click to start adding {0}", annotationType.GetEnumDescription());
            }
            else
            {
                return String.Format("Click to finish adding {0} (shift = force circle)", annotationType.GetEnumDescription());
            }
        }
    }

    /// <summary>
    /// Two-event handler without aspect snapping, since it derives from AddAnnotationEventHandler
    /// directly.
    /// </summary>
    public class AddAnnotationAxesEventHandler : AddAnnotationEventHandler
    {
        public AddAnnotationAxesEventHandler(CAD2DProjectViewContext context) : base(context, eAnnotationType.ANNOTATION_AXES)
        {
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationAxesNode(_constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationAxesNode(newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }
        public override bool CanComplete()
        {
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
        }
    }

    /// <summary>
    /// Image annotation whose Shift snapping follows the picture's own proportions; the file path
    /// is passed to both node factories.
    /// </summary>
    public class AddAnnotationImageEventHandler : AddAnnotationFixedAspectRatioHandler
    {
        /// <summary>
        /// Pixel width divided by pixel height, read once in the constructor; getFactor inverts it.
        /// </summary>
        private double widthOverHeight;
        private string filename;
        public AddAnnotationImageEventHandler(CAD2DProjectViewContext context, string filename_) : base(context, eAnnotationType.ANNOTATION_IMAGE)
        {
            filename = filename_;
            // The file is opened only to read its size; if it cannot be loaded as an image the
            // Bitmap constructor throws and no handler is created.
            var img = new System.Drawing.Bitmap(filename);
            var height = (double)img.Height;
            var width = (double)img.Width;
            widthOverHeight = width / height;
            img.Dispose(); //maintain no lock on image file
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationImageNode(filename, _constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationImageNode(filename, newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        public override bool CanComplete()
        {
            // Exactly two events on a formed polyline complete it.
            return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
        }

        protected override string GetPromptComponent()
        {
            if (events.Count == 0)
            {
                // Unlike the base prompt, neither text uses the type's description.
                return String.Format("Click to start adding image");
            }
            else
            {
                return String.Format("Click to finish adding image (shift = maintain aspect ratio)");
            }
        }

        protected override double getFactor()
        {
            // Guards the division below: a ratio of 0 or NaN falls back to a factor of 1.
            if (widthOverHeight == 0 || double.IsNaN(widthOverHeight))
            {
                return 1;
            }
            // Height over width, so the snapped box keeps the picture's shape. Example: a 400x200
            // image gives widthOverHeight 2 and factor 0.5, so a horizontal offset of 100 snaps to
            // a vertical offset of 50.
            return 1/widthOverHeight;
        }
    }

    /// <summary>
    /// Text box carrying its text, an autoScale flag and display settings supplied by the caller;
    /// unlike the other handlers it does not look settings up from the view's DisplaySettings.
    /// </summary>
    public class AddAnnotationTextBoxEventHandler : AddAnnotationEventHandler
    {
        private string text;
        private bool autoScale;
        private AnnotationTextBoxDisplaySettings displaySettings;
        public AddAnnotationTextBoxEventHandler(CAD2DProjectViewContext context, string text_, bool autoScale_, AnnotationTextBoxDisplaySettings displaySettings_) : 
            base(context, eAnnotationType.ANNOTATION_TEXT_BOX)
        {
            text = text_;
            autoScale = autoScale_;
            displaySettings = displaySettings_;
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationTextBoxNode(text, autoScale, _constructingPolyline, annotationType, stagedProject, displaySettings);
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationTextBoxNode(text, autoScale, newPolyline, annotationType, stagedProject, displaySettings);

        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        public override bool CanComplete()
        {
            // With autoScale the box is spanned by two events on a formed polyline. Otherwise a
            // single event completes it, without the IsFormed check, and
            // PerformEventCompletionActions supplies the second point.
            if(autoScale)
            {
                return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
            }
            return _constructingPolyline != null && events.Count == 1;
        }

        protected override bool PerformEventCompletionActions()
        {
            // Only in the one-click case: one unit is added to each coordinate of the last entered
            // point and the result appended, so a click at (5,8) adds (6,9). The point is added
            // before base.PerformEventCompletionActions runs, so the node built there already sees
            // it.
            if(!autoScale && _constructingPolyline != null && _constructingPolyline.Points.Count > 0)
            {
                //offset text from the click location so upper-lef corner of border 
                //matches mouse click position instead of text click location
                var pt = _constructingPolyline.GetPreviouslyEnteredPoint().Value;
                pt.X = pt.X + 1;
                pt.Y = pt.Y + 1;
                _constructingPolyline.AddPoint(pt);
                
            }

            return base.PerformEventCompletionActions();
        }
    }

    /// <summary>
    /// Property table: the same one-click or two-event scheme as the text box, chosen by autoScale,
    /// with the table's Type passed to the node.
    /// </summary>
    public class AddAnnotationPropertyTableEventHandler : AddAnnotationEventHandler
    {
        private bool autoScale;
        private Type propertyTableType;
        /// <summary>
        /// The table Type comes before the context here, unlike the order used by the other
        /// handlers.
        /// </summary>
        public AddAnnotationPropertyTableEventHandler(Type propertyTableType_, CAD2DProjectViewContext context, bool autoScale_) :
            base(context, eAnnotationType.ANNOTATION_PROPERTYTABLE)
        {
            autoScale = autoScale_;
            propertyTableType = propertyTableType_;
        }

        protected override Polyline2DNode GetTemporaryPolylineNode()
        {
            return new AnnotationPropertyTableNode(propertyTableType, autoScale, _constructingPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));
        }

        protected override Polyline2DNode GetNewPolylineNode()
        {
            bool selfClosing;
            List<LORRAVIA2DPoint> pts = GetEnteredVertices(out selfClosing);
            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pts, _constructingPolyline.IsPolygon | selfClosing);

            return new AnnotationPropertyTableNode(propertyTableType, autoScale, newPolyline, annotationType, stagedProject, CAD2DDisplaySettings.getAnnotationDisplaySettings(annotationType, viewContext.DisplaySettings));

        }

        protected override bool IsComplete()
        {
            return CanComplete();
        }

        public override bool CanComplete()
        {
            // With autoScale two events on a formed polyline are needed; otherwise one event
            // suffices and the second point is added on completion.
            if (autoScale)
            {
                return _constructingPolyline != null && _constructingPolyline.IsFormed() && events.Count == 2;
            }
            return _constructingPolyline != null && events.Count == 1;
        }

        protected override bool PerformEventCompletionActions()
        {
            // Same one-click step as the text box: the appended point is the last entered point
            // shifted by one unit along each axis, added before base completion runs.
            if (!autoScale && _constructingPolyline != null && _constructingPolyline.Points.Count > 0)
            {
                //offset text from the click location so upper-lef corner of border 
                //matches mouse click position instead of text click location
                var pt = _constructingPolyline.GetPreviouslyEnteredPoint().Value;
                pt.X = pt.X + 1;
                pt.Y = pt.Y + 1;
                _constructingPolyline.AddPoint(pt);

            }

            return base.PerformEventCompletionActions();
        }

    }
}
