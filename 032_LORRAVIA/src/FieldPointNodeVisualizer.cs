using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;

using LORRAVIA.UserInterface;


namespace LORRAVIA
{
    /// <summary>
    /// Handles drawing the points and point labels 
    /// for a node which has a collection of field points and a ViewContext. 
    /// Requires the node's CleanFieldPoints to be kept up-to-date.
    /// </summary>
    public class FieldPointNodeVisualizer
    {
        /// <summary>
        /// The node view that this visualizer is tied to
        /// </summary>
        protected FieldPointNodeView _parentView;

        /// <summary>
        /// The CAD context of the view
        /// </summary>
        protected CADProjectViewContext CADContext { get; private set; }
        /// <summary>
        /// The CAD context of the view
        /// </summary>
        protected CADProjectViewContext ViewContext { get { return CADContext; } }

        /// <summary>
        /// The results context of the node
        /// </summary>
        protected FieldPointNodeResultsContext _resultsContext;

        /// <summary>
        /// The node this visualizer displays
        /// </summary>
        public FieldPointNode fpNode { get; protected set; }

        /// <summary>
        /// This visualizer's labels; if this is changed, the old labels are removed from the visualizer first
        /// </summary>
        public List<LabelModel> SampleIndexValueLabels
        {
            get
            {
                return _sampleIndexValueLabels;
            }
            protected set
            {
                if(_sampleIndexValueLabels != value)
                {
                    // The outgoing labels are removed from the view before the field is replaced,
                    // so labels that are swapped out never linger on screen; assigning the same
                    // list again does nothing.
                    _parentView.DeleteLabelsFromView(_sampleIndexValueLabels);
                    _sampleIndexValueLabels = value;
                }
            }
        }
        /// <summary>
        /// The visualizer's internal variable for the labels; requires careful removal of the current value if there was one.
        /// </summary>
        private List<LabelModel> _sampleIndexValueLabels;

        /// <summary>
        /// The options for what labels to show
        /// </summary>
        protected LabelledFieldPointsViewOptions _labelViewOptions;
        /// <summary>
        /// The label factory for generating the labels
        /// </summary>
        protected ILabelFactory _labelFactory;
        /// <summary>
        /// The color of the labels
        /// </summary>
        private System.Drawing.Color LABEL_COLOR = ThemeControl.GetViewportColor("NodeTextColor");
        /// <summary>
        /// The size of the labels
        /// </summary>
        private const float LABEL_FONT_SIZE = 10.0f;
        /// <summary>
        /// The default size of the points
        /// </summary>
        private const float DEFAULT_POINT_SIZE = 2.8f;

        /// <summary>
        /// Constructs an instance of the FieldPointNodeVisualizer
        /// </summary>
        /// <param name="CADContext"></param>
        /// <param name="fieldPointCloudNode"></param>
        /// <param name="parentView"></param>
        /// <param name="resultsContext"></param>
        /// <param name="labelFactory"></param>
        /// <param name="labelViewOptions"></param>
        /// <param name="entityColor"></param>
        public FieldPointNodeVisualizer(CADProjectViewContext CADContext, GeometryNode fieldPointCloudNode, FieldPointNodeView parentView,
                FieldPointNodeResultsContext resultsContext, ILabelFactory labelFactory, LabelledFieldPointsViewOptions labelViewOptions, System.Windows.Media.Color entityColor)
        {
            this.CADContext = CADContext;
            this._parentView = parentView;
            // fpNode is null when the node passed in is not a FieldPointNode; the other members
            // here read it without checking.
            this.fpNode = fieldPointCloudNode as FieldPointNode;
            this.EntityColorAsMediaColor = entityColor;
            _labelFactory = labelFactory;
            _labelViewOptions = labelViewOptions;
            _resultsContext = resultsContext;
        }


        #region Point Cloud Entity

        /// <summary>
        /// The point cloud of the node, created by ConstructPointCloudEntity; 
        /// if this is changed, the old points are removed before the new ones are added
        /// </summary>
        public virtual Entity PointCloudEntity
        {
            get
            {
                return _pointCloudEntity;
            }
            protected set
            {
                if (_pointCloudEntity != value)
                {
                    // The old entity is removed before the new one is stored, so a rebuild never
                    // leaves two clouds in the viewport; assigning the same entity again does
                    // nothing.
                    _parentView.DeleteEntitiesFromView(new List<Entity> { _pointCloudEntity });
                    _pointCloudEntity = value;
                }
            }
        }
        /// <summary>
        /// The visualizer's internal variable for the pointcloud; requires careful removal of the current value if there was one.
        /// </summary>
        Entity _pointCloudEntity = null;

        /// <summary>
        /// The color of the point cloud Entity
        /// </summary>
        /// <remarks>
        /// This is also the color of the points in all Sampling Location and Result visualizers
        /// </remarks>
        public System.Windows.Media.Color EntityColorAsMediaColor { get; set; }
        /// <summary>
        /// The color of the point cloud Entity as a Drawing.Color
        /// </summary>
        /// <remarks>
        /// This is also the color of the points in all Sampling Location and Result visualizers
        /// </remarks>
        public System.Drawing.Color EntityColorAsDrawingColor
        {
            get
            {
                // Converted on every read, so changes to EntityColorAsMediaColor show up the next
                // time the cloud is built.
                return ColorExtensions.ToDrawingColor(EntityColorAsMediaColor);
            }
        }

        /// <summary>
        /// Constructs and shows the point cloud entity
        /// </summary>
        public virtual void ReconstructPointCloudEntity(float pointSize = 2.8f, int regenFrom = 0)
        {
            //only applicable if we're viewing stuff
            if (CADContext?.ViewportLayout == null)
                return;

            if(fpNode.CleanFieldPoints != null)
            {
                // Assigning through the property deletes the previous cloud first, so only the
                // freshly built entity is added below.
                PointCloudEntity = ConstructPointCloudEntity(pointSize, regenFrom);
                if(PointCloudEntity != null)
                {
                    CADContext.ViewportLayout.Entities.Add(PointCloudEntity);
                }
            }
            else
            {
                // With no clean points, setting null still deletes any cloud left from an earlier
                // build.
                PointCloudEntity = null;
            }
        }

        /// <summary>
        /// Constructs the Point Cloud Entity
        /// </summary>
        /// <returns></returns>
        protected virtual Entity ConstructPointCloudEntity(float pointSize = DEFAULT_POINT_SIZE, int regenFrom = 0)
        {
            var fpCloud = new RFCFastPointCloud(fpNode.CleanFieldPoints);
            // The parent view is stored as the entity data so that a picked cloud can be traced
            // back to its node view.
            fpCloud.EntityData = _parentView;
            fpCloud.Color = EntityColorAsDrawingColor;
            fpCloud.PointSizeMultiplier = pointSize; 
            return fpCloud;
        }

        #endregion Point Cloud Entity
        
        #region Point Index and Value Labels

        /// <summary>
        /// True if this visualizer has at least one label type to show
        /// </summary>
        /// <returns></returns>
        public bool AnyLabelsToShow()
        {
            return _labelViewOptions.ShowSampleIndices || _labelViewOptions.ShowSampleLocations || _labelViewOptions.ShowSampleValues;
        }
        /// <summary>
        /// Creates and shows the (pointwise) labels corresponding to _labelViewOptions (if any to show)
        /// </summary>
        public void ReconstructSampleLabels()
        {
            //only applicable if we're viewing stuff
            if (CADContext?.ViewportLayout == null || fpNode.CleanFieldPoints == null)
                return;

            // The colour is read again on each rebuild so the labels follow a change of viewport
            // theme.
            LABEL_COLOR = ThemeControl.GetViewportColor("NodeTextColor");
            // The setter clears the previous labels from the view before the new ones are added.
            SampleIndexValueLabels = ConstructSampleLabels();
            foreach(var label in SampleIndexValueLabels)
            {
                _labelFactory.addLabelToViewportLayout(label, CADContext, _parentView.StageContext);
            }
        }

        /// <summary>
        /// The font of the point labels
        /// </summary>
        static readonly System.Drawing.Font LABEL_FONT = new System.Drawing.Font("Verdana", LABEL_FONT_SIZE);

        /// <summary>
        /// Constructs the label(s) of index/value of the sample points as per this._labelViewOptions
        /// </summary>
        /// <returns></returns>
        protected List<LabelModel> ConstructSampleLabels()
        {
            var points = fpNode.CleanFieldPoints;

            // Entries start as null, and += on a null string yields just the appended text, so
            // whichever sections are enabled build up in order.
            string[] displayData = new string[points.Count];
            if (_labelViewOptions.ShowSampleIndices)
            {
                for (int i = 0; i < points.Count; i++)
                    displayData[i] += (i + 1).ToString();
            }
            if (_labelViewOptions.ShowSampleLocations)
            {
                for(int i=0; i < points.Count; i++)
                {
                    string posString = string.Format("({0:0.000}, {1:0.000}, {2:0.000})", points[i].X, points[i].Y, points[i].Z);
                    // Each section after the first starts with a newline. With indices off, a
                    // label therefore opens on an empty line.
                    displayData[i] += Environment.NewLine + posString;
                }
            }
            if(_labelViewOptions.ShowSampleValues && _resultsContext.RawResults != null)
            {
                bool hasValues = false;
                // Values are shown only when the result count matches the point count, so that
                // index i refers to the same point in both lists. On a mismatch every point reads
                // "unavailable".
                if (_resultsContext.RawResults.Count == points.Count)
                    hasValues = true;
                for(int i=0; i < points.Count; i++)
                {
                    double val = double.NaN;
                    if (hasValues)
                        val = _resultsContext.RawResults[i];
                    string numberFormat = ViewContext.getStringFormat(double.MaxValue, val);
                    // NaN, from a count mismatch or stored in the results, is written as
                    // "unavailable" rather than formatted as a number.
                    string lbl = val.IsNaN() ? "unavailable" : String.Format("{0:"+numberFormat+"}", val);
                    displayData[i] += Environment.NewLine + lbl;
                }
            }

            //make the point labels
            var output = new List<LabelModel>(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                var label = new TextOnly(points[i], displayData[i], LABEL_FONT, LABEL_COLOR);
                // Each label gets a new GUID, so labels from different rebuilds never share an
                // identifier.
                var _pointLabel = new TextOnlyPointLabelModel(Guid.NewGuid().ToString(), points[i], label);
                output.Add(_pointLabel);
            }
            return output;
        }

        #endregion Point Index and Value Labels
    }
}
