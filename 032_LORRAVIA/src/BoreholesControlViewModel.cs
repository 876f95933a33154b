/*
 * Turns borehole records into per-property columns for a grid control and supplies the 3D views
 * that draw boreholes, borehole surfaces and boundary-applicator faces. BoreholesListByProperty
 * turns a list of BoreholeData into columns, each holding one value per borehole in input order.
 * BoreholeNodeView builds a text label model and a marker model for its node, listens to borehole
 * settings, node, project context and view options, and re-adds its labels to the viewport layout
 * after a layout, settings or theme change; detach undoes the label placement and three of the
 * subscriptions. BoundaryApplicationGeometryNodeView colours or hides face entities by stage.
 * FaceView scatters glyph points over faces taken from the parent applicator's sub-entity pieces.
 */
using System.Collections.Generic;
using Eyeshot3DView;
using System.Collections.ObjectModel;
using System;
using System.ComponentModel;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Bars;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Labels;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using IGLUtil;
using System.Windows.Media;
using System.Linq;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Generates the nicely formatted, customizable borehole database that is used by the CAD GUI control
    /// </summary>
    public class BoreholesListByProperty
    {
        /// <summary>
        /// The layers that make up the entire set of borehole diagrams.
        /// </summary>
        public ObservableCollection<AllBoreholesLayerPropertyData> BoreholeLayers;
        /// <summary>
        /// The location parameters, such as x, y, and elevation, of the boreholes.
        /// </summary>
        public ObservableCollection<AllBoreholesSinglePropertyData> BoreholeLocations;
        /// <summary>
        /// The borehole orientation parameters, such as x, y and z direction-coordinates OR trends and plunges,
        /// depending on what the user has set.
        /// </summary>
        public ObservableCollection<AllBoreholesSinglePropertyData> BoreholeOrientations;

        /// <summary>
        /// Builds the columns from holes, one value per borehole in input order. Layer count and
        /// materials come from holes[0], and every other borehole is indexed with the same j, so
        /// each must have at least as many layers as the first. Example: 3 boreholes with 2 layers
        /// give 2 layer columns of 3 values each, plus 3 location columns of 3 values.
        /// </summary>
        public BoreholesListByProperty(BoreholeSettings settings, IList<BoreholeData> holes, PropertyData defaultMaterial)
        {
            // Used only as the initial capacity of each column list.
            int length = holes.Count;
            BoreholeLayers = new ObservableCollection<AllBoreholesLayerPropertyData>();
            if (holes.Count > 0)
            {
                // The layer structure of the whole table is taken from the first borehole alone.
                var boreholelayers = holes[0].BoreholeLayers;
                for (int j = 0; j < boreholelayers.Count; ++j)
                {
                    // Column j is labelled with the material of layer j of the first borehole,
                    // even where other boreholes hold a different material there.
                    PropertyData material = boreholelayers[j].Material;
                    List<double> temp = new List<double>(length);
                    foreach (var borehole in holes)
                    {
                        // In Elevation mode a layer is stored by its bottom elevation. Otherwise it is
                        // stored by its thickness.
                        if (settings.LayerPositionMode == BoreholeSettings.SoilLayerPositionType.Elevation)
                        {
                            temp.Add(borehole.BoreholeLayers[j].BottomElevation);
                        }
                        else
                        {
                            temp.Add(borehole.BoreholeLayers[j].Thickness);
                        }
                    }
                    // The column name is built from j, so j = 0 becomes "Layer 1".
                    BoreholeLayers.Add(new AllBoreholesLayerPropertyData(material, j, temp));
                }
            }
            else
            {
                // Reached only when holes is empty, so the loop below does not run and the single
                // "Layer 1" column with defaultMaterial holds no values.
                List<double> temp = new List<double>(1);
                foreach (var borehole in holes)
                {
                    if (settings.LayerPositionMode == BoreholeSettings.SoilLayerPositionType.Elevation)
                    {
                        temp.Add(-20);
                    }
                    else
                    {
                        temp.Add(20);
                    }
                }
                BoreholeLayers.Add(new AllBoreholesLayerPropertyData(defaultMaterial, 0, temp));
            }

            // Location columns are named "X", "Y" and "Top" and follow the order of holes.
            BoreholeLocations = new ObservableCollection<AllBoreholesSinglePropertyData>();
            List<double> x = new List<double>(length);
            List<double> y = new List<double>(length);
            List<double> elev = new List<double>(length);
            foreach (var borehole in holes)
            {
                x.Add(borehole.TopXCoord);
                y.Add(borehole.TopYCoord);
                elev.Add(borehole.TopElevation);
            }
            BoreholeLocations.Add(new AllBoreholesSinglePropertyData("X", x));
            BoreholeLocations.Add(new AllBoreholesSinglePropertyData("Y", y));
            BoreholeLocations.Add(new AllBoreholesSinglePropertyData("Top", elev));

            BoreholeOrientations = new ObservableCollection<AllBoreholesSinglePropertyData>();
            List<LinearDirection> direction = new List<LinearDirection>(length);
            // Vector mode gives three columns ("X", "Y", "Z") from the direction vector. Any other
            // mode gives two ("Trend", "Plunge"), so the column count depends on OrientationMode.
            if (settings.OrientationMode == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
            {
                List<double> xDir = new List<double>(length);
                List<double> yDir = new List<double>(length);
                List<double> zDir = new List<double>(length);
                foreach (var borehole in holes)
                {
                    xDir.Add(borehole.Direction.Vector.X);
                    yDir.Add(borehole.Direction.Vector.Y);
                    zDir.Add(borehole.Direction.Vector.Z);
                }
                BoreholeOrientations.Add(new AllBoreholesSinglePropertyData("X", xDir));
                BoreholeOrientations.Add(new AllBoreholesSinglePropertyData("Y", yDir));
                BoreholeOrientations.Add(new AllBoreholesSinglePropertyData("Z", zDir));
            }
            else
            {
                List<double> trend = new List<double>(length);
                List<double> plunge = new List<double>(length);
                foreach (var borehole in holes)
                {
                    trend.Add(borehole.Direction.Trend);
                    plunge.Add(borehole.Direction.Plunge);
                }
                BoreholeOrientations.Add(new AllBoreholesSinglePropertyData("Trend", trend));
                BoreholeOrientations.Add(new AllBoreholesSinglePropertyData("Plunge", plunge));
            }
        }

    }

    /// <summary>
    /// Stores the Property of the Ith layer of all the boreholes separately from the other properties. 
    /// </summary>
    public class AllBoreholesSinglePropertyData : PropertyChangedRaiser
    {
        /// <summary>
        /// Backing fields are set directly by the constructor, so building an instance raises no
        /// change notification.
        /// </summary>
        string _propertyName;
        List<double> _propertyDataList;

        /// <summary>
        /// Name of the parameter that corresponds with the _propertyDataList
        /// </summary>
        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                // The event is raised only when the name actually differs.
                if (_propertyName != value)
                {
                    string oldValue = _propertyName; _propertyName = value;

                    RaisePropertyChanged("PropertyName", oldValue, value);
                }
            }
        }
        /// <summary>
        /// stores data from many boreholes that are associated with a single borehole property: e.g. X direction 
        /// coordinates of all of the boreholes, or thicknesses of layer num 3 of all boreholes, etc.
        /// </summary>
        public List<double> PropertyDataList
        {
            get
            {
                return _propertyDataList;
            }
            set
            {
                // This compares list references, not contents. Changing values inside the current
                // list raises no notification; only assigning a different list does.
                if (_propertyDataList != value)
                {
                    List<double> oldValue = _propertyDataList; _propertyDataList = value;

                    RaisePropertyChanged("PropertyDataList", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Stores the given list itself, so later changes to that list are seen through
        /// PropertyDataList.
        /// </summary>
        public AllBoreholesSinglePropertyData(string name, List<double> data)
        {
            _propertyName = name;
            _propertyDataList = data;
        }
    }

    /// <summary>
    /// A class derived from AllBoreholesSinglePropertyData so that layer data can have layer Property information such as layer material.
    /// </summary>
    public class AllBoreholesLayerPropertyData : AllBoreholesSinglePropertyData
    {
        private PropertyData _material;

        /// <summary>
        /// the material that corresponds with a layer number
        /// </summary>
        public PropertyData Material
        {
            get
            {
                return _material;
            }
            set
            {
                if (_material != value)
                {
                    PropertyData oldValue = _material; _material = value;

                    RaisePropertyChanged("Material", oldValue, value);
                }
            }
        }

        /// <summary>
        /// layerNum is zero-based, and the name shown is one-based, e.g. layerNum 2 gives "Layer
        /// 3".
        /// </summary>
        public AllBoreholesLayerPropertyData(PropertyData material, int layerNum, List<double> data)
            : base("Layer " + (1 + layerNum), data)
        {
            _material = material;
        }
    }

    /// <summary>
    /// This subclass of LabelModel is created specifically so that we have control over the scenes to
    /// which this label is added. We want this label to be added only to the scenes that contain the
    /// borehole surface that it corresponds with. i.e. the other viewports should not contain this label.
    /// </summary>
    public class BoreholeTextLabelModel : LabelModel
    {
        /// <summary>
        /// Leaves TextLabel null; BoreholeTextOnly reads TextLabel and would fail on an instance
        /// made this way.
        /// </summary>
        public BoreholeTextLabelModel()
        {
        }

        /// <summary>
        /// Keeps the label that BoreholeTextOnly later copies its text, font, colours, flags and
        /// offset from.
        /// </summary>
        public BoreholeTextLabelModel(string id, Point3D p, TextLabelWithOffset label) : base(id,p)
        {
            TextLabel = label;
            need_color_update = false;
        }

        public TextLabelWithOffset TextLabel { get; set; }
    }

    /// <summary>
    /// textlabelview subclass for labeling the boreholes: their borehole ID
    /// </summary>
    public class BoreholeTextOnly: TextLabelWithOffset, ILabelView
    {
        public BoreholeTextLabelModel LabelModel;

        /// <summary>
        /// Copies text, font and colours from the model's TextLabel. The casts need that label to
        /// be a TextOnly and a Label, and a null TextLabel throws here.
        /// </summary>
        public BoreholeTextOnly(BoreholeTextLabelModel model) : base(model.Target, ((TextOnly)model.TextLabel).Text,((TextOnly)model.TextLabel).Font, ((Label)model.TextLabel).Color, model.TextLabel.OutlineColor)
        {
            // Copies the custom and nodal flags and the screen offset, so the view keeps the
            // offset given to the model, such as (0, -20) from BoreholeNodeView.
            is_custom = model.TextLabel.is_custom;
            is_nodal = model.TextLabel.is_nodal;
            offset_ = model.TextLabel.offset_;
            LabelModel = model;
        }

        /// <summary>
        /// Delegates to the model, so view and model always report the same ID.
        /// </summary>
        public string ID
        {
            get
            {
                return LabelModel.ID;
            }
        }

    }

    /// <summary>
    /// Class for the 3D view of the image that is placed on top of every borehole, with the bottom tip of that marker at the 
    /// borehole's starting location.
    /// </summary>
    public class BoreholeImageOnly : ImageOnly, ILabelView
    {
        public LeaderAndBoreholeImageModel LabelModel;
        /// <summary>
        /// create a nicely formatted bitmap to place on top of a borehole - sizing was determined experimentally to
        /// match the "Rampart glyph" format
        /// </summary>
        public BoreholeImageOnly(LeaderAndBoreholeImageModel model) : base(model.Target, null)
        {
            // The model is kept so ID and the icon settings below stay tied to it.
            LabelModel = model;

            // Centres the bitmap on the target point.
            Alignment = System.Drawing.ContentAlignment.MiddleCenter;

            // The model's Exterior brush is passed for both arguments.
            CanvasImages Glyph = new CanvasImages(LabelModel.Exterior, LabelModel.Exterior);

            // Circle and Square are drawn at size 12; the other shapes use fixed small variants.
            // An IconType with no case here leaves Image as the null passed to the base.
            switch (LabelModel.IconType)
            {
                case BoreholeIcon.IconType.Circle:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawCircle(12);
                        break;
                    }
                case BoreholeIcon.IconType.DCross:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawDCrossSmall();
                        break;
                    }
                case BoreholeIcon.IconType.Dot:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawDot();
                        break;
                    }
                case BoreholeIcon.IconType.Rhomb:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawRhombSmall();
                        break;
                    }
                case BoreholeIcon.IconType.Square:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawSquare(12);
                        break;
                    }
                case BoreholeIcon.IconType.Target:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawTargetSmall();
                        break;
                    }
                case BoreholeIcon.IconType.TDown:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawTDownSmall();
                        break;
                    }
                case BoreholeIcon.IconType.TUp:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawTUpSmall();
                        break;
                    }
                case BoreholeIcon.IconType.VCross:
                    {
                        Image = (System.Drawing.Bitmap)Glyph.drawVCrossSmall();
                        break;
                    }
            }

        }

        /// <summary>
        /// Reads the ID from the linked model rather than storing its own.
        /// </summary>
        public string ID
        {
            get
            {
                return this.LabelModel.ID;
            }
        }
    }

    /// <summary>
    /// View options for BoreholeNodeView.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class BoreholeViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// Both label and marker start shown; BoreholeNodeView applies the flags on each later
        /// change.
        /// </summary>
        public BoreholeViewOptions(CADProjectViewContext context, GeometryNode node) 
        {
            _projectview_context = context;
            _node = node;

            ShowLabel = true;
            ShowMarker = true;
        }

        private CADProjectViewContext _projectview_context;
        public CADProjectViewContext ProjectViewContext
        {
            get {
                return _projectview_context;
            }
        }

        private GeometryNode _node;
        public GeometryNode Node
        {
            get
            {
                return _node;
            }
        }

        private bool _showLabel;
        [Category("View Options")]
        [DisplayName("Show Label")]
        public bool ShowLabel
        {
            get
            {
                return _showLabel;
            }
            set
            {
                if (_showLabel != value)
                {
                    // Raised only on a real change; BoreholeNodeView reacts by recomputing label
                    // visibility.
                    _showLabel = value;
                    RaisePropertyChanged("ShowLabel");
                }
            }
        }

        private bool _showMarker;
        [Category("View Options")]
        [DisplayName("Show Marker")]
        public bool ShowMarker
        {
            get
            {
                return _showMarker;
            }
            set
            {
                if (_showMarker != value)
                {
                    // Same pattern as ShowLabel; turning this off hides only the marker image, not
                    // the text.
                    _showMarker = value;
                    RaisePropertyChanged("ShowMarker");
                }
            }
        }
    }

    /// <summary>
    /// GeometryNodeView for BoreholeNode.
    /// </summary>
    public class BoreholeNodeView : GeometryNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// Exposes the typed options through the generic provider interface.
        /// </summary>
        public ViewOptionsBase ViewOptionsAsBase
        {
            get
            {
                return ViewOptions;
            }
        }

        public BoreholeViewOptions ViewOptions { get; set; }

        /// <summary>
        /// Every label model is held both in labels and in exactly one of text_labels or
        /// image_labels; rebuild and detach walk labels, visibility walks the two subsets.
        /// </summary>
        protected List<LabelModel> text_labels = new List<LabelModel>();//the text which pops up and says where you are
        protected List<LabelModel> image_labels = new List<LabelModel>();//the part of the borehole that indicates where you can select it
        protected List<LabelModel> labels = new List<LabelModel>();//list of all the labels

        /// <summary>
        /// The constructor, the layout handler and detach use this field, while the rest of the
        /// class reaches the same context through CADContext.
        /// </summary>
        private CADProjectViewContext cadcontext;//access to the project settings which are located in a different class
        BoreholeContainer container;//access to the borehole settings group type which holds the borehole settings class

        /// <summary>
        /// Order matters: label models are built first, then handlers are attached, then labels are
        /// placed, and only then is ViewOptions hooked. The geometry must be a BoreholeNode, since
        /// its BoreholeData is read without a null check.
        /// </summary>
        public BoreholeNodeView(GeometryNode selected_geometry, CADProjectViewContext context, BoreholeContainer boreholeContainer, ILabelFactory labelFactory)
            : base(selected_geometry, context, context, labelFactory, true)
        {
            cadcontext = context;
            ViewOptions = new BoreholeViewOptions(context, selected_geometry);

            //Create the Text Labels

            BoreholeNode node = selected_geometry as BoreholeNode;
            string text = selected_geometry.Name;
            Point3D pos = (selected_geometry as BoreholeNode).BoreholeData.TopLocation;
            // A fresh Point3D with the same coordinates, so the label does not share the node's
            // TopLocation instance.
            pos = new Point3D(pos.X, pos.Y, pos.Z);
            System.Drawing.Font font1 = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
            // Colours come from the viewport theme; ThemeChange reads the same two keys again.
            System.Drawing.Color fontColor = ThemeControl.GetViewportColor("NodeTextColor");
            System.Drawing.Color fontOutlineColor = ThemeControl.GetViewportColor("ViewCubeText");

            // The offset (0, -20) moves the name away from the borehole top so it does not sit on
            // the marker.
            TextLabelWithOffset tl1 = new TextLabelWithOffset(pos, text, font1, fontColor, fontOutlineColor, new Point2D(0, -20));
            // The ID is the node UID with "text" appended, keeping it apart from the marker
            // model's ID.
            BoreholeTextLabelModel tlm1 = new BoreholeTextLabelModel(GeometryNode.UID + "text", pos, tl1);//for borehole identification
            text_labels.Add(tlm1);
            labels.Add(tlm1);

            //create the label

            container = boreholeContainer;//global access to this settings class (per physical chunk of borehole data)
            // The marker model comes from the shared borehole settings, keyed by node UID, so its
            // colour and icon follow the group settings.
            LeaderAndBoreholeImageModel lm1 = container.BoreholeSettings.getLabel(node.UID, node.BoreholeData);
            labels.Add(lm1);
            image_labels.Add(lm1);

            // Removed again in detach; without that, settings changes would keep reaching a
            // detached view.
            container.BoreholeSettings.PropertyChanged += BoreholeSettings_PropertyChanged; //propagates changes to BoreholeSettings to change the label appearance

            GeometryNode.PropertyChanged += Selected_geometry_PropertyChanged;
            cadcontext.PropertyChanged += ProjectViewContext_PropertyChanged;

            // Places the labels now; this also applies visibility, which is why ViewOptions can be
            // hooked afterwards.
            BuildLabelsFromLabelModels();//adds the labels to the current scene

            ViewOptions.PropertyChanged += ViewOptions_PropertyChanged;
        }

        /// <summary>
        /// Changes the Exterior attribute of the label if that property is changed in the BoreholeSettings: this is how the user changes
        /// the appearance of ALL of the boreholes in one selected borehole-group (as opposed to here where you can only change the appearance of
        /// the selected borehole)
        /// </summary>
        private void BoreholeSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to SurfaceResolution and OrientationMode do not affect markers and are
            // ignored. Any other settings property restyles every marker from the current group
            // settings.
            if (e.PropertyName != "SurfaceResolution" && e.PropertyName != "OrientationMode")
            {
                foreach (LeaderAndBoreholeImageModel ibm1 in image_labels)
                {
                    // A new brush is made from the settings colour and frozen, so it cannot be
                    // changed after it is assigned.
                    ibm1.Exterior = new SolidColorBrush(container.BoreholeSettings.Exterior.Color);
                    ibm1.Exterior.Freeze();
                    ibm1.IconType = container.BoreholeSettings.SelectedIcon.Type;
                }
                // Rebuilding re-adds the labels so the new colour and icon show in the viewport.
                BuildLabelsFromLabelModels();
            }
        }

        /// <summary>
        /// inspector pane controls the appearance of individual boreholes through ShowLabel and ShowMarker
        /// </summary>
        protected void ViewOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Visibility combines the view options with node visibility, as in
            // updateViewedEntityVisibility.
            bool isVisible = this.IsExplicitlyVisible || this.IsImplicitlyVisible;
            // A label shows only if the node is visible and its own flag is on. Example: node
            // visible, ShowLabel false, ShowMarker true hides the name but keeps the marker.
            bool nVis = isVisible && ViewOptions.ShowLabel;
            bool bVis = isVisible && ViewOptions.ShowMarker;

            foreach (LeaderAndBoreholeImageModel ibm in image_labels)
            {
                LabelFactory.setLabelVisibility(bVis, ibm, CADContext.ViewportLayout);

            }

            foreach (BoreholeTextLabelModel tlm in text_labels)
            {
                LabelFactory.setLabelVisibility(nVis, tlm, CADContext.ViewportLayout);
            }
        }

        protected void ProjectViewContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change of ViewportLayout matters; the labels are then placed into the new
            // layout.
            if (e.PropertyName == "ViewportLayout")
            {
                BuildLabelsFromLabelModels();
            }
        }

        /// <summary>
        /// Labels are CREATED in the constructor, and ADDED to the viewport layout here
        /// </summary>
        protected void BuildLabelsFromLabelModels()
        {
            // With no layout there is nothing to place into; the labels are added once
            // ViewportLayout is set and the layout handler rebuilds.
            if (CADContext.ViewportLayout == null)
            {
                return;
            }

            // Existing labels are removed first so adding them again below does not leave
            // duplicates in the layout.
            foreach (LabelModel lm in labels)
            {
                LabelFactory.removeLabelFromViewportLayout(lm, CADContext.ViewportLayout);
            }

            GeometryNode.Labels.Clear();
            labels.ForEach(s => LabelFactory.addLabelToViewportLayout(s, CADContext, StageContext));

            // Newly added labels must get the current visibility from the node and the view
            // options.
            updateViewedEntityVisibility();
        }

        private void Selected_geometry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // On a rename only the text labels are updated; the marker image does not depend on
            // the name.
            if (e.PropertyName == "Name")
            {
                text_labels.ForEach(s => LabelFactory.updateLabelText(s, CADContext.ViewportLayout, GeometryNode.Name, false));
                RaisePropertyChanged("Name");
            }
        }

        /// <summary>
        /// Uses the same rule as the ViewOptions handler for both label kinds, then lets the base
        /// handle the node's own entities.
        /// </summary>
        protected override void updateViewedEntityVisibility()
        {
            bool isVisible = this.IsExplicitlyVisible || this.IsImplicitlyVisible;
            bool nVis = isVisible && ViewOptions.ShowLabel;
            bool bVis = isVisible && ViewOptions.ShowMarker;

            foreach (LabelModel ibm in image_labels)
            {
                LabelFactory.setLabelVisibility(bVis, ibm, CADContext.ViewportLayout);

            }

            foreach (LabelModel tlm in text_labels)
            {
                LabelFactory.setLabelVisibility(nVis, tlm, CADContext.ViewportLayout);
            }

            base.updateViewedEntityVisibility();
        }

        /// <summary>
        /// Takes the labels out of the layout, drops three handlers and empties every list, so a
        /// later rebuild on this view places nothing.
        /// </summary>
        public override void detach()
        {
            foreach (LabelModel lm in labels)
            {
                LabelFactory.removeLabelFromViewportLayout(lm, CADContext.ViewportLayout);
            }

            GeometryNode.PropertyChanged -= Selected_geometry_PropertyChanged;
            cadcontext.PropertyChanged -= ProjectViewContext_PropertyChanged;
            // The container may be null here, and the settings handler is only removed when it is
            // not.
            if (container != null) container.BoreholeSettings.PropertyChanged -= BoreholeSettings_PropertyChanged;

            text_labels.Clear();
            image_labels.Clear();
            labels.Clear();

            base.detach();
        }

        protected override void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            var viewport_layout = CADContext.ViewportLayout;

            // When a BoreholeNode raises "Label", its first label is taken out of the layout
            // before the base handles the change.
            if (args.PropertyName == "Label" && sender is BoreholeNode)
            {
                BoreholeNode node = sender as BoreholeNode;
                if (node.Labels.Count > 0)
                {
                    LabelFactory.removeLabelFromViewportLayout(node.Labels[0], viewport_layout);
                }
            }

            base.OnGeometryNodePropertyChanged(sender, args);
        }

        /// <summary>
        /// The base theme change runs first, then the text colours are refreshed and the labels
        /// rebuilt so the layout shows the new colours.
        /// </summary>
        public override void ThemeChange()
        {
            base.ThemeChange();

            foreach (BoreholeTextLabelModel tlm in text_labels)
            {
                tlm.TextLabel.Color = ThemeControl.GetViewportColor("NodeTextColor");
                tlm.TextLabel.OutlineColor = ThemeControl.GetViewportColor("ViewCubeText");
            }
            BuildLabelsFromLabelModels();
        }

        /// <summary>
        /// Any property change routed here just reapplies visibility.
        /// </summary>
        protected void ListenPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            updateViewedEntityVisibility();
        }

        protected void BuildLabelModels()
        {
        }
    }

    /// <summary>
    /// BoreholeSurfaceNodeView, doesn't do much other than create a gray BoreholeSurfaceNodeView
    /// </summary>
    public class BoreholeSurfaceNodeView : GeometryNodeView
    {
        /// <summary>
        /// Adds nothing to the base view apart from the default colour below.
        /// </summary>
        public BoreholeSurfaceNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory)
               : base(geometry, stageContext, cadContext, labelFactory, true)
        {
        }

        /// <summary>
        /// Used as this view's default colour in place of the base one.
        /// </summary>
        protected override System.Drawing.Color defaultPropertyColor()
        {
            return System.Drawing.Color.LightGray;
        }
    }

    /// <summary>
    /// GeometryNodeView for BoundaryApplicatorNode.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BoundaryApplicationGeometryNodeView : GroupableNodeView
    {
        /// <summary>
        /// Protected, so only subclasses can create it; viewedGeometry and a null argument go
        /// straight to the base.
        /// </summary>
        protected BoundaryApplicationGeometryNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory, Entity viewedGeometry = null)
            : base(geometry, stageContext, cadContext, labelFactory, viewedGeometry, null, true)
        {
        }

        public override double Transparency
        {
            get { return base.Transparency; }
            // Passes straight through to the base value.
            set { base.Transparency = value; }
        }

        /// <summary>
        /// Overridden with an empty body, so this view does nothing with a single viewed entity.
        /// </summary>
        protected override void setViewedGeometryEntity(Entity viewed_geometry) { }

        /// <summary>
        /// Colours come from the property applied at the current stage; with none applied, every
        /// viewed entity is hidden instead.
        /// </summary>
        protected override void applyPropertyColour()
        {
            PropertyData property = null;
            property = GeometryNode.AppliedProperties[StageContext.CurrentStage];
            if (property != null)
            {
                System.Drawing.Color col = System.Drawing.Color.Transparent;
                int alpha = -1;
                if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
                {
                    // Selection wins over highlight: selected (with or without highlight) uses the
                    // selected colour, highlight alone uses the highlight colour; both are drawn
                    // opaque.
                    col = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY :
                        GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY :
                        ColourManagement.HIGHLIGHT_COLOUR;
                    alpha = ColourManagement.OPAQUE;
                }
                else
                {
                    col = ColourManagement.ConvertColour(property.Colour);
                    alpha = -1;
                }

                if (ViewedGeometryList != null)
                {
                    foreach (var gv in ViewedGeometryList)
                    {
                        if (gv?.Entity != null)
                        {
                            // An entity shows only if the view is visible (which includes
                            // IsApplied) and the entity itself is explicitly visible.
                            gv.Entity.Visible = IsVisible && gv.IsExplicitlyVisible;
                            // Support roles get the plain colour; other roles go through
                            // getTranslucentColor with the chosen alpha and a curve flag.
                            gv.Entity.Color = CAD3DGraph.IsSupportRole(GeometryNode.Role) ? col : getTranslucentColor(col, alpha, gv.Entity is ICurve);
                        }
                    }
                }
                setMaterialForColour(col, alpha);

                // Labels are given the same colour as the geometry.
                foreach (var l in GeometryNode.Labels)
                {
                    LabelFactory.updateLabelColor(l, CADContext.ViewportLayout, col);
                }
            }
            else
            {
                if (ViewedGeometryList != null)
                {
                    foreach (var gv in ViewedGeometryList)
                    {
                        if (gv?.Entity != null)
                        {
                            gv.Entity.Visible = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applied when installation stage &lt;= current stage &lt; removal stage. Example:
        /// installed at stage 2 and removed at stage 5 means applied at stages 2, 3 and 4 but not
        /// at 5. The parent operation must be a PropertyApplicatorNode, or the cast throws.
        /// </summary>
        public bool IsApplied
        {
            get
            {
                BoundaryApplicationDuration boundaryApplicationDuration = ((PropertyApplicatorNode)GeometryNode.ParentOperation).Duration;

                Stage currentStage = this.StageContext.CurrentStage;

                if (StageContext.StagedProject.lessThan(currentStage, boundaryApplicationDuration.InstallationStage)
                    || !StageContext.StagedProject.lessThan(currentStage, boundaryApplicationDuration.RemovalStage))
                {
                    return false;
                }
                return true;
            }
        }

        public override bool IsVisible
        {
            get
            {
                // A node that is not applied at the current stage stays hidden whatever the base
                // visibility says.
                return base.IsVisible && IsApplied;
            }
        }
    }


    /// <summary>
    /// Draw the FaceView
    /// </summary>
    public class FaceView : Mesh
    {
        private GeometryNode _node;

        /// <summary>
        /// DrawPoints and draw_normals are filled together, so index i of each describes the same
        /// glyph.
        /// </summary>
        protected List<EntityPiece> _faces = new List<EntityPiece>();
        public List<Point3D> DrawPoints = new List<Point3D>();
        public List<Vector3D> draw_normals = new List<Vector3D>();

        protected double tol = 0.001;

        /// <summary>
        /// The mesh is copied from the node's CleanEntity. Faces are collected before draw points
        /// because setDrawPoints reads _faces.
        /// </summary>
        public FaceView(GeometryNode node, int totalNumberOfGlyphs, bool drawPoints = true)
            : base(node.CleanEntity as Mesh)
        {
            _node = node;
            // set face pieces
            setFaces();
            if (drawPoints)
            {
                setDrawPoints(totalNumberOfGlyphs);
            }
        }

        public GeometryNode Node
        {
            get
            {
                return _node;
            }
        }

        public IReadOnlyList<EntityPiece> Faces
        {
            get
            {
                return _faces;
            }
        }

        /// <summary>
        /// Faces are taken only for a BoundaryApplicationGeometryNode whose parent is a
        /// PropertyApplicatorNode. Indices outside the parent's piece list are skipped, and a
        /// repeated index adds the same piece twice.
        /// </summary>
        protected void setFaces()
        {
            if (_node != null && _node is BoundaryApplicationGeometryNode && _node.ParentOperation != null && _node.ParentOperation is PropertyApplicatorNode)
            {
                BoundaryApplicationGeometryNode node = _node as BoundaryApplicationGeometryNode;
                PropertyApplicatorNode parent = _node.ParentOperation as PropertyApplicatorNode;
                if (node.SubEntityPieceIdx != null && parent.SubEntityPieces != null)
                {
                    foreach (int i in node.SubEntityPieceIdx)
                    {
                        if (i >= 0 && i < parent.SubEntityPieces.Count)
                        {
                            EntityPiece entityPiece = parent.SubEntityPieces[i];
                            _faces.Add(entityPiece);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scatters about meanTotalNumberOfGlyphs glyphs over the whole shell, in proportion to
        /// area, then keeps the share that falls on these faces. The fixed seed gives the same
        /// layout for the same faces on every call.
        /// </summary>
        protected virtual void setDrawPoints(int meanTotalNumberOfGlyphs)
        {
            DrawPoints.Clear();

            double totalArea = 0;
            Random random = new Random(1987);
            List<Mesh> triangleFaces = new List<Mesh>();
            foreach (var f in _faces)
            {
                if (f?.Entity != null)
                {
                    var mesh = Geometer.ConvertToMesh((Entity)f.Entity, null, false);
                    triangleFaces.Add(mesh);
                }
            }
            
            // totalArea is the combined area of this node's faces only.
            foreach (Mesh face in triangleFaces)
            {
                AreaProperties areaProperties = new AreaProperties(face.Vertices, face.Triangles);
                totalArea += areaProperties.Area;
            }

            // original approach based on face side area:
            Mesh totalFaceMesh = Geometer.ConvertToMesh((Entity)_node.GeomGraph.ExternalShell, null, false);
            // The shell area is the reference, so the glyph count scales with the fraction of the
            // shell these faces cover.
            AreaProperties totalAreaProperties = new AreaProperties(totalFaceMesh.Vertices, totalFaceMesh.Triangles);
            // Expected glyph count for these faces. Example: 100 glyphs, faces of area 2 and a
            // shell of area 10 give 20.
            double glyphDensity = meanTotalNumberOfGlyphs * totalArea / totalAreaProperties.Area;


            bool atleastOneGlyph = false;
            foreach (Mesh face in triangleFaces)
            {
                // Loop through all triangles in the face
                List<Tuple<int, IndexTriangle>> glyphsPerTriangle = new List<Tuple<int, IndexTriangle>>();
                foreach (IndexTriangle triangle in face.Triangles)
                {
                    AreaProperties areaProperties = new AreaProperties(face.Vertices, new List<IndexTriangle>() { triangle });
                    // Each triangle's mean is its share of that count. Example: density 20,
                    // triangle area 0.5, face total 2 gives mean 5, and generatePoisson draws a
                    // count from it.
                    int numGlyphsForTriangle = NumericalDataSet.generatePoisson(glyphDensity * areaProperties.Area / totalArea, random);
                    glyphsPerTriangle.Add(new Tuple<int, IndexTriangle>(numGlyphsForTriangle, triangle));
                }

                foreach (Tuple<int, IndexTriangle> tuple in glyphsPerTriangle)
                {
                    bool res = addGlyphForTriangle(random, tuple.Item1, face.Vertices[tuple.Item2.V1], face.Vertices[tuple.Item2.V2], face.Vertices[tuple.Item2.V3]);
                    atleastOneGlyph |= res;
                }
            }

            // If every triangle drew zero glyphs but a triangle exists, one glyph is forced onto
            // the first triangle so the faces are never left unmarked.
            if (!atleastOneGlyph
                && triangleFaces.Any()
                && triangleFaces[0].Triangles.Any())
            {
                //explicitly add a glyph to the first triangle
                addGlyphForTriangle(random, 1, triangleFaces[0].Vertices[triangleFaces[0].Triangles[0].V1], triangleFaces[0].Vertices[triangleFaces[0].Triangles[0].V2], triangleFaces[0].Vertices[triangleFaces[0].Triangles[0].V3]);
            }
        }

        /// <summary>
        /// Returns true if at least one glyph was added to the triangle
        /// </summary>
        private bool addGlyphForTriangle(Random random, int numGlyphsForTriangle, Point3D v0, Point3D v1, Point3D v2)
        {
            bool atleastOneGlyph = false;
            // One normal is computed from the three vertices and shared by every glyph placed on
            // this triangle.
            Vector3D normal = new Vector3D(v0, v1, v2);
            normal.Normalize();

            //choose positions that are distributed from each other
            //randomly choose numGlyphsForTriangle sets of random parameters
            for (int i = 0; i < numGlyphsForTriangle; i++)
            {
                Point3D p = null;
                double maxd = -1;
                // Best-candidate sampling: 20 random points are tried and the one farthest from
                // its nearest existing point is kept, which spreads glyphs out. With DrawPoints
                // empty, mind stays at MaxValue, so the first candidate is kept.
                for (int j = 0; j < 20; j++)
                {
                    double a = random.NextDouble();
                    double b = random.NextDouble();
                    // Taking the square root of a makes points uniform over the triangle. Example:
                    // a = 0.25, b = 0.5 gives weights 0.5, 0.25 and 0.25.
                    Point3D current = (1.0 - Math.Sqrt(a)) * v0 + Math.Sqrt(a) * (1 - b) * v1 + Math.Sqrt(a) * b * v2;
                    //find the closest point in the current mean config and the chosen config

                    double mind = double.MaxValue;
                    //find max and min values in current
                    foreach (var pt in DrawPoints)
                    {
                        var d = Point3D.Distance(current, pt);
                        if (d < mind)
                        {
                            mind = d;
                        }
                    }

                    if (mind > maxd)
                    {
                        p = current;
                        maxd = mind;
                    }
                }

                // The point and its normal are appended together, keeping the two lists the same
                // length.
                DrawPoints.Add(p);
                draw_normals.Add(normal);

                atleastOneGlyph = true;
            }

            return atleastOneGlyph;
        }

        /// <summary>
        /// Returns true as soon as p lies inside any mesh; false for an empty list.
        /// </summary>
        private bool IsInsideBoxes(Point3D p, List<Mesh> boxes)
        {
            foreach (var b in boxes)
            {
                if (b.IsPointInside(p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same test as the mesh overload, applied to solids.
        /// </summary>
        private bool IsInsideBoxes(Point3D p, List<Solid> boxes)
        {
            foreach (var b in boxes)
            {
                if (b.IsPointInside(p))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// offset is compared with the squared distance. Example: a point 0.1 from a contour gives
        /// 0.01, which fails with offset 0.02 and passes with offset 0.005.
        /// </summary>
        private bool IsAwayFromBdy(Point3D p, List<ICurve> contours, double offset)
        {
            foreach (ICurve contour in contours)
            {
                var cp = EntityOperators.ICurveExtension.NearestPointTo(contour, p);
                if (Point3D.DistanceSquared(p, cp) < offset)
                    return false;
            }
            return true;
        }


    }
}
