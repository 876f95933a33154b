/*
 * Traces flow lines from a query node's sample locations and colours them against a shared contour
 * range and viewport legend. computeFlowLine runs as a long action: it first clears earlier lines
 * through InvalidateValues, then, for each sample location, sets the element on the graphable
 * context and starts a flow line into _flowLineList. Subclasses supply the variable name, colour
 * table, colour and geometry drawing. GetContourRange turns magnitudes into a ContourRange that
 * widens across calls, and a "ContourUpdate" change reruns viewGeometries, redraws the legend and
 * updates other geometry.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Dallatix;
using Point2D = devDept.Geometry.Point2D;

namespace LORRAVIA
{
    public abstract class FlowLineQueryView : QueryNodeView
    {
        public FlowLineQueryNode LineQueryNode { get { return this.GeometryNode as FlowLineQueryNode; } }
        public ContourRange CRange { get; protected set; }
        protected readonly ViewportLegendDrawArgs _legendArgs;
        /// <summary>
        /// Returns the field itself rather than a copy, so callers see lines added by
        /// computeFlowLine and the clearing done by InvalidateValues.
        /// </summary>
        public List<List<Tuple<devDept.Geometry.Point3D, FlowLineQueryNode.DerivativeAtPoint>>> FlowLineList { get { return _flowLineList; } }

        public const double WIDTH_SCALE_FACTOR = 0.8;
        protected const int CRANGE_INTERVAL_COUNT = 20;

        /// <summary>
        /// The outer list is passed to StartFlowLine once per sample location, and StartFlowLine
        /// adds to it; each inner list holds points paired with their derivatives.
        /// </summary>
        protected List<List<Tuple<devDept.Geometry.Point3D, FlowLineQueryNode.DerivativeAtPoint>>> _flowLineList = new List<List<Tuple<Point3D, FlowLineQueryNode.DerivativeAtPoint>>>();

        #region Constructor
        public FlowLineQueryView(FlowLineQueryNode geometry, CADProjectViewContext context, ILabelFactory labelFactory, Entity entity)
            : base(geometry, context, labelFactory, entity, true)
        {
            // The legend is drawn horizontally at the bottom centre, 550 long; getVariableName is
            // called here, during construction, to prefix the node's subtitle.
            _legendArgs = new ViewportLegendDrawArgs();
            _legendArgs.title = LineQueryNode.FileTitle;
            _legendArgs.subtitle = getVariableName() + LineQueryNode.SubTitle;
            _legendArgs.legendLength = 550;
            _legendArgs.flipped = false;
            _legendArgs.viewportAlignment = System.Drawing.ContentAlignment.BottomCenter;
            _legendArgs.drawHorz = true;
        }
        #endregion
        
        #region Copying of Geometry Properties
        protected override void copyGeometryFromNode()
        {
            
        }
        #endregion

        #region Reconstruction
        public override void InvalidateValues()
        {
            // Clearing depends on _resultsComputed, so if results were never marked as computed,
            // the list and colours are left as they are.
            if (this._resultsComputed)
            {
                this._resultsComputed = false;
                this.InvalidateColours();
                this._flowLineList.Clear();
            }
        }

        protected void computeFlowLine()
        {
            int oldProg = 0;
            int prog = 0;
            var lah = this.ProjectViewContext.CAD3DProject.LongActionHandler;
            lah.SetupLongAction("Creating flow lines", true, false);
            lah.DoLongAction(
                delegate (object sender, DoWorkEventArgs e)
                {
                    RFCBackgroundWorker worker = sender as RFCBackgroundWorker;
                    worker.ReportProgress(0, "0%");
                    // Runs on the worker before tracing, so stale lines are removed before new
                    // ones are appended.
                    InvalidateValues();

                    var gController = getGraphableLocalContext();
                    // With no graphable context, the action ends after clearing and sends no 100%
                    // report.
                    if (gController == null) return;
                    int totalCrosses = this.LineQueryNode.SampleLocations.Count;
                    for (int crossIndex = 0; crossIndex < totalCrosses; crossIndex++)
                    {
                        oldProg = prog;
                        // prog is the truncated percentage of locations started, and it is
                        // reported only when it rises by at least one. With 400 locations, indices
                        // 1 to 3 give 0% and are not reported, while index 4 gives 1% and is.
                        prog = (int)((crossIndex * 100.0) / (totalCrosses));
                        if (prog >= oldProg + 1)
                        {
                            worker.ReportProgress(prog, prog.ToString() + "%");
                        }
                        // Sets the element for this location on the shared controller before the
                        // flow line from its point is started with that same controller.
                        LineQueryNode.SetElementID(crossIndex, gController);
                        LineQueryNode.StartFlowLine(_flowLineList, this.LineQueryNode.SampleLocations[crossIndex].Item1, gController);
                    }

                    worker.ReportProgress(100, "100%");
                }, null);

        }
        #endregion

        #region Event Handlers
        protected override void GeometryModel_GeometryListChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
        }

        protected override void GeometryModel_OffsetChangedEvent(object sender, ValueChangedEventArgs<devDept.Geometry.Vector3D> args)
        {
        }

        [Obsolete]
        protected virtual void reconstructEntity()
        {
        }

        /// <summary>
        /// This sends an update to the view, which iterates through the computed entities and updates the colours
        /// </summary>
        public override void InvalidateColours()
        {
        }
        #endregion

        #region Chart

        protected abstract string getVariableName();
        
        protected abstract ColourTable.BuiltInTable getColourTable();
        
        protected void drawLegend()
        {
            var context = this.CADContext;
            if (context != null && CRange != null)
            {
                // Records which node owns the shared legend, then updates and shows it under the
                // fixed legend ID.
                context.pointDataViewportLegendAssociatedNodeID = this.GeometryNode.UID.ToString();
                context.CADViewContext.UpdateViewportLegend("point_data_viewport_legend_id", this.CRange, this._legendArgs);
                context.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", true);
            }
        }

        protected abstract void viewGeometries(Object sender, DoWorkEventArgs e);
        protected abstract void updateOtherGeometries();

        /// <summary>
        /// Extremes, mean, standard deviation and values of the given magnitudes; empty
        /// statistics when there are none.
        /// </summary>
        private static SummaryStatistics InitializeStatistics(double[] values)
        {
            var stats = new SummaryStatistics();
            if (values == null || values.Length == 0)
                return stats;
            stats.data = new List<double>(values);
            stats.num_data = values.Length;
            stats.min = values.Min();
            stats.max = values.Max();
            stats.mean = values.Average();
            double mean = stats.mean;
            // This is the population form, dividing by the count: values 1, 2 and 3 give a mean of
            // 2, squared deviations summing to 2, and sqrt(2/3) ≈ 0.816.
            stats.stdv = Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / values.Length);
            return stats;
        }

        /// <summary>
        /// Create and return the CRange for the Flow Line Visulaizer
        /// </summary>
        /// <param name="majorMags"></param>
        /// <returns></returns>
        public ContourRange GetContourRange(double[] majorMags)
        {
            var stats = InitializeStatistics(majorMags);
            var colourTableType = getColourTable();
            // Once a range exists, the new extremes are merged with its all-stage extremes, so the
            // range only widens. For example, AllStagesMin 0 and AllStagesMax 5 with new values
            // from 2 to 8 give 0 to 8. On the first call both are null and the values' own min and
            // max are used.
            double? currentMin = CRange == null ? null : Math.Min(stats.min, CRange.AllStagesMin);
            double? currentMax = CRange == null ? null : Math.Max(stats.max, CRange.AllStagesMax);
            CRange = new ContourRange(currentMin.GetValueOrDefault(stats.min), currentMax.GetValueOrDefault(stats.max), stats, new ColourTable(colourTableType));
            CRange.IntervalCount = CRANGE_INTERVAL_COUNT;
            // Sample locations are generated after the interval count is set, and the colours are
            // generated from them afterwards.
            CRange.generateSampleLocations();
            CRange.generateSampleColours();
            return CRange;
        }

        protected void listenContourRangePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only "ContourUpdate" triggers a redraw; other property names are ignored.
            if (args.PropertyName == "ContourUpdate")
            {
                OnContourRangeChanged();
            }
        }

        public void OnContourRangeChanged()
        {
            var project = (Project) CADContext.CADProject;

            var resultsEventArgs = (new DoWorkEventArgs(null));

            // viewGeometries runs as a long action before the legend is redrawn and the viewport
            // invalidated; updateOtherGeometries runs last.
            project.LongActionHandler.SetupLongAction("Applying Contour Settings", true, false);
            project.LongActionHandler.DoLongAction(viewGeometries, resultsEventArgs);
            drawLegend();
            this.ProjectViewContext.ViewportLayout.InvalidateViewport();
            updateOtherGeometries();
        }
        #endregion

        #region Clean up
        public override void detach()
        {
            // The listener is removed and the legend taken down only when a range was created; the
            // legend uses the same fixed ID that drawLegend uses.
            if (this.CRange != null)
            {
                this.CRange.PropertyChangedExtended -= listenContourRangePropertyChanged;
                this.CADContext.CADViewContext.RemoveViewportLegend("point_data_viewport_legend_id");
            }
            base.detach();
        }
        #endregion

        #region Paint/Colour
        public abstract Color GetColour();

        protected override void applyPropertyColour()
        {
            // The colour is applied to each viewed entity that has one, with -1 for the
            // transparency, and then to the material.
            var col = GetColour();
            if (ViewedGeometryList != null)
            {
                foreach (var view in ViewedGeometryList)
                {
                    if (view?.Entity != null)
                    {
                        // Keeping whatever existing transparency
                        view.Entity.Color = getTranslucentColor(col, -1);
                    }
                }
            }
            setMaterialForColour(col, -1);
        }
        #endregion
    }
}
