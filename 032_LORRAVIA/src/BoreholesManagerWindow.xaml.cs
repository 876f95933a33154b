/*
 * Runs a modeless editor for a set of boreholes: a list of boreholes, a grid of soil layers for
 * the selected one, and three embedded 3D views showing plan location, orientation and a scaled
 * layer column. Boreholes share one layer structure: adding or deleting a layer row applies the
 * same index to every borehole, and a property change on one borehole copies its layer materials
 * to all the others by index. Most edits end in UpdatePreview, which hands preview entities to the
 * project's temporary geometry and then rebuilds the location, orientation and layer views. Layer
 * elevations are recomputed from the top down out of thicknesses by UpdateAllSoilLayers. OK is
 * accepted only when no two boreholes share a top location and each has a positive total
 * thickness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.Model;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using FBXExportDLLInterop;
using Dallatix;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using Viewport3D = Render.Viewport3D;
using System.Windows.Media;
using LORRAVIA.UserInterface;
using LORRAVIA.Serialization;
using Render;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LORRAVIA.Terrain;
using static LORRAVIA.BoreholeIcon;

namespace LORRAVIA
{
    public partial class BoreholesWindow : ModelessGeometryWindow
    {
        /// <summary>
        /// Applies the combo box's selected index, cast to LinearDirectionType, as the orientation
        /// direction type of every borehole, so the item order must match the enum order. A cleared
        /// selection (-1) changes nothing.
        /// </summary>
        private void JointOrientationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as System.Windows.Controls.ComboBox;
            if (comboBox.SelectedIndex != -1)
            {
                foreach (BoreholeData d in BoreholesList)
                {
                    d.orientation.DirectionType = (LinearDirectionType)comboBox.SelectedIndex;
                }
            }
        }

        /// <summary>
        /// First borehole in the list, or null when the list is missing or empty.
        /// </summary>
        public BoreholeData first_set
        {
            get
            {
                if (BoreholesList == null || BoreholesList.Count == 0)
                    return null;
                return BoreholesList[0];
            }

            set { }
        }

        /// <summary>
        /// Text for the selected borehole's direction scaled to unit length, with each component
        /// rounded to three places; direction (3, 0, 4) reads [0.6, 0, 0.8]. It is empty when
        /// nothing is selected or when Normalize reports that the vector could not be normalized.
        /// </summary>
        public string normalized_text
        {
            get
            {
                var bsd = gwListBox.SelectedItem as BoreholeData;
                if (bsd == null)
                    return "";

                // Normalizing works on a new vector, so the borehole's stored direction is left as
                // it is.
                Vector3D unit_direction = new Vector3D(bsd.Direction.X, bsd.Direction.Y, bsd.Direction.Z);
                bool is_valid = unit_direction.Normalize();
                if (!is_valid)
                    return "";
                return "Normalized:    [" + Math.Round(unit_direction.X, 3) + ", " + Math.Round(unit_direction.Y, 3) +
                       ", " + Math.Round(unit_direction.Z, 3) + "]";
            }
        }

        /// <summary>
        /// Borehole shown in the layer grid and the three views; each Update*Entities method
        /// reassigns it from gwListBox's selection, so it follows the list.
        /// </summary>
        public BoreholeData Current { get; set; }

        public ObservableCollection<BoreholeData> BoreholesList { get; set; }

        public ObservableCollection<PropertyData> MaterialsList { get; set; }

        private BoreholeContainer boreholeContainer;
        private readonly Units units;
        private readonly ICAD3DProject proj;

        private GeneralViewportLayout location_viewport_layout;
        private GeneralViewportLayout orientation_viewport_layout;
        private GeneralViewportLayout soil_viewport_layout;

        private Viewport3D location_viewport;
        private Viewport3D orientation_viewport;
        private Viewport3D soil_viewport;

        /// <summary>
        /// Plan-view picture of the selected borehole, kept so UpdateLocationView can move it by
        /// the coordinate change without rebuilding the view.
        /// </summary>
        private Entity currentBoreholeEntity;

        public System.EventHandler DataChanged;

        public int numBoreholes = 0;
        /// <summary>
        /// Set to the first layer of Current on construction and again on every borehole property
        /// change.
        /// </summary>
        public ObservableIndexedBoreholeLayer currentLayer;
        private int currentBoreholeIndex = 0;

        /// <summary>
        /// Top X and Y of Current at the last plan redraw or move; UpdateLocationView translates by
        /// the difference from these.
        /// </summary>
        private double prevX = 0;
        private double prevY = 0;

        public PropertyList gw_list;
        /// <summary>
        /// Working copy of the container's settings, made in the constructors; the settings dialog
        /// copies its result into it.
        /// </summary>
        public BoreholeSettings borehole_settings { get; set; }

        /// <summary>
        /// Edits the caller's collection in place and subscribes FirstChanged_ on each borehole,
        /// removing those handlers when the window unloads. At least one borehole with at least one
        /// layer is required, since index 0 of both is read. Layer elevations are restacked before
        /// InitializeComponent.
        /// </summary>
        public BoreholesWindow(ICAD3DProject proj_, List<PropertyData> materials, Window parent, ObservableCollection<BoreholeData> boreholesList, BoreholeContainer boreholeContainer_, Vector3D globalOffset, bool showWater) :
            base(parent, globalOffset)
        {
            using (new WaitCursor())
            {
                proj = proj_;
                units = proj_.Units;
                ShowWater = showWater;
                boreholeContainer = boreholeContainer_;
                borehole_settings = new BoreholeSettings(boreholeContainer.BoreholeSettings);


                MaterialsList = new ObservableCollection<PropertyData>(materials);
                BoreholesList = boreholesList;

                numBoreholes = BoreholesList.Count;
                Current = BoreholesList[0];
                currentLayer = Current.BoreholeLayers[0];
                previousThickness = currentLayer.Thickness;

                foreach (var b in BoreholesList)
                {
                    b.PropertyChanged += FirstChanged_;
                }
                Unloaded += (_, __) =>
                {
                    foreach (var b in BoreholesList)
                    {
                        b.PropertyChanged -= FirstChanged_;
                    }
                };

                // Set before InitializeComponent so the XAML bindings resolve against this window.
                DataContext = this;

                UpdateAllBoreholes();
                InitializeComponent();

                UpdateDeleteBoreholeButtonVisibility();
            }

            // Subscribed after the wait-cursor block, once InitializeComponent has created the
            // grid.
            BoreholesDataGrid.SelectionChanged += BoreholesDataGrid_SelectionChanged;
        }

        /// <summary>
        /// Restacks a borehole's layers downward from its top elevation: each layer's top is the
        /// previous layer's bottom and its bottom is top minus thickness, with a negative thickness
        /// clamped to 0. Example: top 100 with thicknesses 5 and 10 gives 100 to 95 and 95 to 85.
        /// ignore_mat_update is raised for the whole pass and lowered afterwards.
        /// </summary>
        private void UpdateAllSoilLayers(BoreholeData borehole)
        {
            var numLayers = borehole.BoreholeLayers.Count;
            borehole.ignore_mat_update = true;
            double layerElevation = borehole.TopElevation;
            for (int i = 0; i < numLayers; i++)
            {
                ObservableIndexedBoreholeLayer gwMountainTopLayer = borehole.BoreholeLayers[i];
                if (gwMountainTopLayer.Thickness <= 0)
                    gwMountainTopLayer.Thickness = 0;
                gwMountainTopLayer.TopElevation = layerElevation;
                gwMountainTopLayer.BottomElevation = layerElevation - gwMountainTopLayer.Thickness;
                layerElevation = layerElevation - gwMountainTopLayer.Thickness;
            }
            borehole.ignore_mat_update = false;
        }

        private void UpdateAllBoreholes()
        {
            foreach (var b in BoreholesList)
            {
                UpdateAllSoilLayers(b);
            }
        }

        /// <summary>
        /// Handles any borehole property change. A Thickness or BottomElevation change restacks the
        /// sender's layers. Then every borehole's layer materials are overwritten, index by index,
        /// with the sender's, so layer counts must match across boreholes; add and delete row keep
        /// them matched by applying each change to every borehole. Ends by refreshing all previews.
        /// </summary>
        public void FirstChanged_(object sender, PropertyChangedEventArgs e)
        {
            var bd = sender as BoreholeData;
            if (bd == null)
                return;

            currentLayer = Current.BoreholeLayers[0];

            if (e.PropertyName == "Thickness" || e.PropertyName == "BottomElevation")
            {
                UpdateAllSoilLayers(bd);
            }

            foreach (var borehole in BoreholesList)
            {
                var numLayers = borehole.BoreholeLayers.Count;
                for (int i = 0; i < numLayers; i++)
                {
                    // ignore_mat_update is raised only around each single material write.
                    borehole.ignore_mat_update = true;
                    borehole.BoreholeLayers[i].Material = bd.BoreholeLayers[i].Material;
                    borehole.ignore_mat_update = false;
                }
            }

            UpdatePreview();
        }
        /// <summary>
        /// Copies the given boreholes into a new collection (the BoreholeData objects themselves
        /// are shared), selects the one at index, and builds the three viewports right after
        /// InitializeComponent. index must be a valid position, and that borehole must have a
        /// layer.
        /// </summary>
        public BoreholesWindow(
            BoreholeContainer container,
            List<PropertyData> materials,
            Window parent,
            ObservableCollection<BoreholeData> boreholesList,
            int index) : base(parent, container.Graph.GlobalOffset)
        {
            using (new WaitCursor())
            {
                boreholeContainer = container;
                proj = container.Graph.StagedProject as ICAD3DProject;
                units = proj.Units;
                borehole_settings = new BoreholeSettings(boreholeContainer.BoreholeSettings);

                MaterialsList = new ObservableCollection<PropertyData>(materials);
                BoreholesList = new ObservableCollection<BoreholeData>(boreholesList);

                numBoreholes = BoreholesList.Count;
                Current = BoreholesList[index];
                currentLayer = Current.BoreholeLayers[0];

                previousThickness = currentLayer.Thickness;

                DataContext = this;
                InitializeComponent();
                BoreholesManagerWindow_Initialize();
            }

            BoreholesDataGrid.SelectionChanged += BoreholesDataGrid_SelectionChanged;
        }


        /// <summary>
        /// Creates the three embedded views and fills each through its Update method. The location
        /// view is a non-rotatable orthographic view facing the XY plane, with an extra layer named
        /// "second". The orientation view is a rotatable trimetric orthographic view with a view
        /// cube. The layer view is a fixed trimetric view with rotation, cube, axes icon and
        /// toolbar turned off. Each layout is placed in its WinForms host.
        /// </summary>
        private void BoreholesManagerWindow_Initialize()
        {
            // location
            location_viewport_layout = new GeneralViewportLayout();
            location_viewport = location_viewport_layout.add_viewport3d().as_nonrotatable_orthographic();
            location_winforms_host.Child = location_viewport_layout;
            location_viewport.face_xy_plane();
            location_viewport.set_toolbar(Render.ButtonType.MagnifyingGlass | Render.ButtonType.Zoom | Render.ButtonType.ZoomFit);
            location_viewport_layout.Layers.Add(new devDept.Eyeshot.Layer("second"));
            UpdateLocationEntities();
            ZoomInvariantPicture.MyFunc(location_viewport_layout);

            // orientation
            orientation_viewport_layout = new GeneralViewportLayout();
            orientation_viewport = orientation_viewport_layout.add_viewport3d();
            orientation_viewport.make_orthographic();
            orientation_viewport.SetView(viewType.Trimetric);
            orientation_viewport.ViewCubeIcon.Visible = true;
            orientation_viewport.set_toolbar(Render.ButtonType.ZoomFit);
            orientation_winforms_host.Child = orientation_viewport_layout;
            UpdateOrientationEntities();

            // layers
            soil_viewport_layout = new GeneralViewportLayout();
            soil_viewport = soil_viewport_layout.add_viewport3d();
            soil_viewport.SetView(viewType.Trimetric);
            soil_viewport.make_orthographic();
            soil_viewport.Rotate.Enabled = false;
            soil_viewport.ViewCubeIcon.Visible = false;
            soil_viewport.CoordinateSystemIcon.Visible = false;
            soil_viewport.ToolBar.Visible = false;
            thicknessWFH.Child = soil_viewport_layout;
            UpdateLayerEntities();
        }


        /// <summary>
        /// Draws the selected borehole as a stacked cylinder column of radius factor. Layers with
        /// positive thickness are scaled to fill 20 drawing units, from z 0 down to z -20.
        /// Elevation labels go on the right, material names on the left, with an optional water
        /// marker. Nothing is drawn before the viewport exists or when nothing is selected.
        /// </summary>
        private void UpdateLayerEntities()
        {
            if (soil_viewport_layout == null)
                return;
            Current = gwListBox.SelectedItem as BoreholeData;
            if (Current == null) return;

            soil_viewport_layout.Entities.Clear();
            soil_viewport_layout.Labels.Clear();

            double currentZ = 0;

            double factor = 3;

            double currentElevation = Current.TopElevation;
          

            double previousMaterialZ = currentZ;

            System.Drawing.Font font = new System.Drawing.Font("Microsoft Sans Serif", 8);

            Color viewportTextColour = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("ViewCubeRingText");

            Vector2D offset = new Vector2D(10, 0);

            // Only layers with positive thickness are drawn, and boreholeHeight is the sum of
            // those thicknesses.
            var list = new List<Tuple<PropertyData, double>>();
            double boreholeHeight = 0;

            foreach (var layer in Current.BoreholeLayers)
            {
                if (layer.Thickness > 0)
                {
                    list.Add(new Tuple<PropertyData, double>(layer.Material, layer.Thickness));
                    boreholeHeight += layer.Thickness;
                }
            }

            // Each layer's drawn height is its share of 20 units. Example: thicknesses 5 and 15
            // give 5 and 15, and thicknesses 2 and 6 also give 5 and 15.
            var zScales = new List<double>();

            foreach (var l in list)
            {
                zScales.Add((l.Item2 / boreholeHeight) * 20);
            }

            // waterLevel is measured down from the borehole top in real length; it is scaled like
            // the layers before drawing.
            bool waterLevelVisible = false;
            double waterLevel = 0;
            switch (Current.gw_borehole_method)
            {
                case BoreholeData.GWBoreholeMethod.GW_BOREHOLE_DRY:
                    waterLevelVisible = false;
                    break;

                case BoreholeData.GWBoreholeMethod.GW_BOREHOLE_TOP:
                    waterLevel = 0;
                    waterLevelVisible = true;
                    break;

                case BoreholeData.GWBoreholeMethod.GW_BOREHOLE_BOTTOM:
                    // Bottom draws the marker at the base of the column. Top draws it at the
                    // top.
                    waterLevel = -boreholeHeight;
                    waterLevelVisible = true;
                    break;

                case BoreholeData.GWBoreholeMethod.GW_BOREHOLE_ELEVATION:
                    // With an elevation, the line is shown only when the water lies between the
                    // top and the bottom of the drawn layers. Example: top 100, total height 20,
                    // water 95 gives -5, drawn at -5 of -20.
                    if (Current.water_elevation - Current.TopElevation > 0 || Current.water_elevation - Current.TopElevation < -boreholeHeight)
                    {
                        waterLevelVisible = false;
                    }
                    else
                    {
                        waterLevel = Current.water_elevation - Current.TopElevation;
                        waterLevelVisible = true;
                    }
                    break;
            }

            // Water
            if (waterLevelVisible && ShowWater)
            {
                // Example: waterLevel -10 with boreholeHeight 40 gives z -5 on the 20-unit column.
                var zWLScale = waterLevel / boreholeHeight * 20;

                var offset2 = new Vector2D(0.0, 0);

                string str2 = "Water Level";
                // The label sits right of the column at x factor+4.5, 0.2 above the marker.
                LeaderAndText waterLevelLabel = new LeaderAndText(new Point3D(factor + 4.5, 10, zWLScale + 0.2), str2, font, viewportTextColour, offset2);
                soil_viewport_layout.Labels.Add(waterLevelLabel);

                Solid p1 = null;
                Solid p2 = null;
                // A failed cylinder creation is swallowed, and that piece is simply left out.
                try
                {
                    // Opaque blue bar running from the column's right side out toward the label.
                    p1 = Solid.CreateCylinder(0.1, new Point3D(factor + 3, 10, zWLScale), new Point3D(factor + 10, 10, zWLScale), 10);
                }
                catch (Exception)
                { }
                if (p1 != null)
                {
                    var color = Color.FromArgb(255, 0, 0, 255);
                    p1.Color = color;
                    p1.ColorMethod = colorMethodType.byEntity;
                    soil_viewport_layout.Entities.Add(p1);
                }

                try
                {
                    // This second bar spans from x factor-14 to factor+9.5 but gets alpha 0, so it
                    // is fully transparent.
                    p2 = Solid.CreateCylinder(0.1, new Point3D(factor - 14, 10, zWLScale), new Point3D(10 + factor - 0.5, 10, zWLScale), 10);
                }
                catch (Exception)
                {
                }
                if (p2 != null)
                {
                    var color = Color.FromArgb(0, 255, 255, 255);
                    p2.Color = color;
                    p2.ColorMethod = colorMethodType.byEntity;
                    soil_viewport_layout.Entities.Add(p2);
                }

                Image image = null;
                SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 255));
                CanvasImages canvasImages = new CanvasImages(brush, brush);

                // The drawLeft image in opaque blue is placed as a zoom-invariant picture in the
                // ZX plane, shifted 1.5 left and 0.5 up from the label's anchor.
                image = canvasImages.drawLeft();


                ZoomInvariantPicture picture = new ZoomInvariantPicture(
                    new devDept.Eyeshot.Entities.Picture(Plane.ZX, 1, 1, (System.Drawing.Bitmap)image, false), soil_viewport_layout);
                picture.Translate(new Vector3D(new Point3D(0, 0, 0.0), waterLevelLabel.AnchorPoint + new Point3D(-1.5,0, 0.5)));

                Entity entity = picture;
                string layername = soil_viewport_layout.Layers.FirstOrDefault().Name;

                soil_viewport_layout.Entities.Add(entity, layername, System.Drawing.Color.Transparent);
            }

            // soil layers
            for (int j = 0; j < list.Count; j++)
            {
                // Each pass draws one slab from currentZ down by its scaled height while stepping
                // currentElevation down by the real thickness, so both track the slab's bottom.
                Point3D min = new Point3D(0, 0, currentZ);
                previousMaterialZ = currentZ;
                currentElevation -= list[j].Item2;
                currentZ -= zScales[j];
                Point3D max = new Point3D(0, 0, currentZ);

                Solid solid2 = null;
                try
                {
                    solid2 = Solid.CreateCylinder(factor, min, max, 32);
                }
                catch (Exception)
                {
                }

                if (solid2 != null)
                {
                    // The slab takes the material's colour, alpha included.
                    var color = list[j].Item1.Colour;
                    Color a = Color.FromArgb(color.A, color.R, color.G, color.B);
                    solid2 .Color = a;
                    solid2.ColorMethod = colorMethodType.byEntity;
                    string layername = soil_viewport_layout.Layers.FirstOrDefault().Name;
                    soil_viewport_layout.Entities.Add(solid2, layername, a);
                }

                // The top elevation label is added once, on the first slab, at z 0.
                if (j == 0)
                {
                    string str = currentElevation % 1 == 0
                        ? Current.TopElevation + " " + units.length(Units.LabelLength.SHORT)
                        : Math.Round(Current.TopElevation, 2) + " " + units.length(Units.LabelLength.SHORT);

                    LeaderAndText text = new LeaderAndText(new Point3D(factor, 0, previousMaterialZ), str, font, viewportTextColour, offset);
                    text.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
                    soil_viewport_layout.Labels.Add(text);
                }

                // The last slab always gets a bottom elevation label. Other slabs get one only
                // when drawn more than 1 unit tall with the bottom above z -19. Example:
                // thicknesses 1 and 19 draw the first slab exactly 1 unit tall, so its bottom is
                // not labelled.
                if ((j != list.Count - 1 && (previousMaterialZ - currentZ) > 1 && currentZ > -19) || (j == list.Count - 1))
                {
                    string str = currentZ % 1 == 0
                       ? currentElevation + " " + units.length(Units.LabelLength.SHORT)
                       : Math.Round(currentElevation, 2) + " " + units.length(Units.LabelLength.SHORT);

                    LeaderAndText text = new LeaderAndText(new Point3D(factor, 0, currentZ), str, font, viewportTextColour, offset);
                    text.Alignment = System.Drawing.ContentAlignment.MiddleLeft;
                    soil_viewport_layout.Labels.Add(text);
                }

                Vector2D offset2 = new Vector2D(0.0, 0);
                string str2 = list[j].Item1.Name;
                // The material name goes on the left at the slab's mid-height, lowered by 0.6.
                LeaderAndText materialLabel = new LeaderAndText(new Point3D(-factor - 5, 0, (min.Z + max.Z) / 2 - 0.6), str2, font, viewportTextColour, offset2);
                soil_viewport_layout.Labels.Add(materialLabel);
            }

            // Reading Handle makes WinForms create the control's window handle if it does not
            // exist yet, before ZoomFit runs.
            var h = soil_viewport_layout.Handle;
            soil_viewport.ZoomFit();
            soil_viewport.Invalidate();
        }


        /// <summary>
        /// Redraws the orientation view with a single BoreholeEntity for the selection, built with
        /// the top marker on and the cap off, then fits the view.
        /// </summary>
        private void UpdateOrientationEntities()
        {
            if (orientation_viewport_layout == null)
                return;
            Current = gwListBox.SelectedItem as BoreholeData;
            if (Current == null) return;

            orientation_viewport_layout.Entities.Clear();

            BoreholeEntity boreholeEntity = new BoreholeEntity(Current, true, false);
            orientation_viewport_layout.Entities.Add(boreholeEntity);
            orientation_viewport_layout.Invalidate();

            var h = orientation_viewport_layout.Handle;
            orientation_viewport.ZoomFit();
        }


        /// <summary>
        /// Mixes color over backColor linearly and returns an opaque result, and the byte cast
        /// truncates. Example: a channel of 200 over white 255 at 0.75 gives 150 + 63.75 = 213.75,
        /// stored as 213.
        /// </summary>
        private System.Windows.Media.Color BlendColor(System.Windows.Media.Color color, System.Drawing.Color backColor, double amount)
        {
            byte r = (byte)((color.R * amount) + backColor.R * (1 - amount));
            byte g = (byte)((color.G * amount) + backColor.G * (1 - amount));
            byte b = (byte)((color.B * amount) + backColor.B * (1 - amount));

            return System.Windows.Media.Color.FromArgb(255, r, g, b);
        }

        /// <summary>
        /// Redraws the plan view. Every borehole gets the icon type chosen in the settings, tinted
        /// 75% exterior colour over white, as a 1×1 zoom-invariant picture shifted by 0.5 to centre
        /// it on the top X,Y. The selection also gets a 1.4×1.4 edged picture shifted by 0.7. prevX
        /// and prevY are then set to the selection's position.
        /// </summary>
        private void UpdateLocationEntities()
        {
            if (location_viewport_layout == null)
                return;

            Current = gwListBox.SelectedItem as BoreholeData;
            if (Current == null) return;

            location_viewport_layout.Entities.Clear();

            string currentDrillHoleLayer = location_viewport_layout.Layers.FirstOrDefault().Name;
            // The brush starts with the selection's colour, but that colour is replaced on every
            // loop pass.
            SolidColorBrush brush = new SolidColorBrush(Current.Colour);
            IconType icon = borehole_settings.SelectedIcon.Type;
            foreach (BoreholeData set in BoreholesList)
            {
                Entity entity = null;
                Image image = null;

                brush.Color = BlendColor(borehole_settings.Exterior.Color, Color.White, 0.75);

                CanvasImages canvasImages = new CanvasImages(brush, brush);
                switch (icon)
                {
                    case IconType.Circle:
                        image = canvasImages.drawCircle(25);
                        break;
                    case IconType.DCross:
                        image = canvasImages.drawDCross();
                        break;
                    case IconType.Dot:
                        image = canvasImages.drawDot();
                        break;
                    case IconType.Rhomb:
                        image = canvasImages.drawRhomb();
                        break;
                    case IconType.Square:
                        image = canvasImages.drawSquare(25);
                        break;
                    case IconType.Target:
                        image = canvasImages.drawTarget();
                        break;
                    case IconType.TDown:
                        image = canvasImages.drawTDown();
                        break;
                    case IconType.TUp:
                        image = canvasImages.drawTUp();
                        break;
                    case IconType.VCross:
                        image = canvasImages.drawVCross();
                        break;
                }

                if (image != null)
                {
                    var boreholePicture = new ZoomInvariantPicture(
                        new devDept.Eyeshot.Entities.Picture(Plane.XY, 1, 1, (System.Drawing.Bitmap)image, false), location_viewport_layout);
                    var p = new Point3D(set.TopXCoord - 0.5, set.TopYCoord - 0.5, 0);

                    boreholePicture.TransformBy(new Translation(new Vector3D(p.X, p.Y, p.Z)));
                    boreholePicture.Regen(0.1);
                    boreholePicture.DrawEdge = false;
                    entity = boreholePicture;
                }

                // For the selection, the normal-size picture is kept in currentBoreholeEntity
                // instead of being added here; it is added after the loop, following all other
                // entities.
                if (set.Equals(Current))
                {
                    currentBoreholeEntity = entity;
                    var boreholePicture = new ZoomInvariantPicture(
                        new devDept.Eyeshot.Entities.Picture(Plane.XY, 1.4, 1.4, (System.Drawing.Bitmap)image, false), location_viewport_layout);
                    var p = new Point3D(set.TopXCoord - 0.7, set.TopYCoord - 0.7, 0);

                    boreholePicture.TransformBy(new Translation(new Vector3D(p.X, p.Y, p.Z)));
                    boreholePicture.Regen(0.1);
                    boreholePicture.DrawEdge = true;
                    location_viewport_layout.Entities.Add(boreholePicture, currentDrillHoleLayer);
                }
                else
                {
                    location_viewport_layout.Entities.Add(entity, currentDrillHoleLayer, System.Drawing.Color.Transparent);
                }
            }
            location_viewport_layout.Entities.Add(currentBoreholeEntity, currentDrillHoleLayer, System.Drawing.Color.Transparent);
            location_viewport_layout.Invalidate();

            prevX = Current.TopXCoord;
            prevY = Current.TopYCoord;
            var h = location_viewport_layout.Handle;
            location_viewport_layout.ZoomFit();
        }

        /// <summary>
        /// Moves the selected borehole's plan picture by the change in its top X,Y since the last
        /// record, records the new position, and refits the view only if some entity now lies
        /// outside the camera frustum. Does nothing before the plan view has been drawn.
        /// </summary>
        private void UpdateLocationView()
        {
            if (currentBoreholeEntity == null)
                return;
            currentBoreholeEntity.Translate(Current.TopXCoord - prevX, Current.TopYCoord - prevY, 0);
            location_viewport_layout.Entities.Regen();
            location_viewport_layout.Invalidate();
            prevX = Current.TopXCoord;
            prevY = Current.TopYCoord;

            bool zoomOut = false;
            foreach (Entity e in location_viewport_layout.Entities)
            {
                if (!e.IsInFrustum(new FrustumParams(location_viewport.GetCameraFrustum(), location_viewport_layout)))
                {
                    zoomOut = true;
                    break;
                }
            }
            if (zoomOut)
                location_viewport_layout.ZoomFit();
        }

        private void DataGridEditing(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Binds the list box to the borehole collection before the first preview, since each
        /// Update method reads its selection.
        /// </summary>
        private void WindowInitialized(object sender, System.EventArgs e)
        {
            gwListBox.ItemsSource = BoreholesList;

            // initial preview
            UpdatePreview();
        }

        /// <summary>
        /// Row headers show 1-based row numbers.
        /// </summary>
        private void dataGridLoadingRows(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }

        /// <summary>
        /// Validates whether the x,y coordinates of the boreholes are the same or not.
        /// It returns false if two or more boreholes share a location, and true otherwise.
        /// </summary>
        private bool ValidateLocationPlacement()
        {
            // A missing or empty list counts as valid.
            if (BoreholesList == null || BoreholesList.Count == 0)
                return true;

            // Top locations are compared through PointEqualityComparer with a tolerance of 0.0001.
            HashSet<Point3D> locations = new HashSet<Point3D>(new PointEqualityComparer(0.0001));

            foreach (BoreholeData d in BoreholesList)
            {
                // Boreholes are not valid which share a location
                if (locations.Contains(d.TopLocation))
                    return false;

                locations.Add(d.TopLocation);
            }

            return true;
        }

        /// <summary>
        /// Sums each borehole's layer thicknesses and stops at the first whose total is zero or
        /// negative, showing a message with its name. An empty list passes.
        /// </summary>
        private bool ValidateTotalThickness()
        {
            foreach (BoreholeData d in BoreholesList)
            {
                double total = 0;
                for (int i = 0; i < d.BoreholeLayers.Count; i++)
                {
                    total += d.BoreholeLayers[i].Thickness;
                }

                if (total <= 0)
                {
                    MessageBox.Show("Borehole total thickness must be greater than 0. Please check " + d.Name + ".");
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Closes through the base handler only after both checks pass. The location check runs
        /// first, so a shared location is reported even when a thickness is also bad.
        /// </summary>
        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            if (!ValidateLocationPlacement())
            {
                MessageBox.Show("Borehole placement is not valid. Two or more Boreholes are placed at the same location."); return;
            }
            if (!ValidateTotalThickness())
                return;

            base.okayButtonHandler(sender, e);
        }

        /// <summary>
        /// Order matters: UpdateLocationEntities sets prevX and prevY just before
        /// UpdateLocationView, so after a rebuild the move is by zero and only the frustum check
        /// and possible refit take effect.
        /// </summary>
        private void UpdatePreview()
        {
            UpdateMainWindowPreview();

            UpdateLocationEntities();

            UpdateOrientationEntities();

            UpdateLayerEntities();

            UpdateLocationView();
        }
        /// <summary>
        /// Builds one BoreholeEntity per borehole, with the top marker on and the cap only for
        /// Current, generates its meshes, tags it "Borehole Preview" and passes the set to the
        /// project's temporary geometry through SetPreview.
        /// </summary>
        private void UpdateMainWindowPreview()
        {
            List<Tuple<Entity, string, PropertyData, LabelModel>> boreholeEntities = new List<Tuple<Entity, string, PropertyData, LabelModel>>();

            foreach (var d in BoreholesList)
            {
                bool show_top_marker = true;
                bool show_cap = d == Current;
                BoreholeEntity entity = null;               
                entity = new BoreholeEntity(d, show_top_marker, show_cap);

                entity.GenerateMehses();

                boreholeEntities.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(entity, "Borehole Preview", null, null));
            }
            proj.GeomGraph.TemporaryGeom.SetPreview(boreholeEntities, false, true);
        }

        /// <summary>
        /// The plan and orientation views are rebuilt and the layer grid rebound only when the
        /// selected index differs from the last recorded one; currentBoreholeIndex starts at 0. The
        /// layer view is redrawn on every selection change, including a cleared selection, where it
        /// stops early.
        /// </summary>
        private void gwListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = gwListBox.SelectedIndex;
            if (index > -1 && currentBoreholeIndex != index)
            {
                currentBoreholeIndex = index;
                Current = BoreholesList[currentBoreholeIndex];
                UpdateLocationEntities();
                UpdateOrientationEntities();
                // Clearing the source first drops the previous borehole's rows before the new
                // layers are bound.
                BoreholesDataGrid.ItemsSource = null;
                BoreholesDataGrid.ItemsSource = Current.BoreholeLayers;
            }

            UpdateLayerEntities();
        }

        /// <summary>
        /// The new borehole is named from count+1. With an empty list it starts from the first
        /// material and the project's borehole water settings. Otherwise it is built from the
        /// selected borehole, or the last one when none is selected, takes the default colour for
        /// its position, and is given that borehole's water_settings. It is subscribed to
        /// FirstChanged_ before being added.
        /// </summary>
        virtual public void addButtonHandler(object sender, RoutedEventArgs args)
        {
            var drillHoleName = "Borehole " + (BoreholesList.Count + 1);
            BoreholeData set = null;

            if (BoreholesList.Count == 0)
            {
                set = new BoreholeData(drillHoleName, 1, MaterialsList[0]);
                set.water_settings = proj.GeomGraph.borehole_water_settings;
            }
            else
            {
                BoreholeData lastSet = BoreholesList.Last();
                if (gwListBox.SelectedItem != null)
                {
                    lastSet = gwListBox.SelectedItem as BoreholeData;
                }
                set = new BoreholeData(lastSet, drillHoleName, BoreholeData.getDefaultColor(BoreholesList.Count));
                set.water_settings = lastSet.water_settings;
            }

            var fch = new PropertyChangedEventHandler(FirstChanged_);
            set.PropertyChanged += fch;
            BoreholesList.Add(set);

            UpdateDeleteBoreholeButtonVisibility();
        }

        /// <summary>
        /// True only when water display is on and at least one borehole exists.
        /// </summary>
        public bool is_water_enabled
        {
            get
            {
                return ShowWater && have_sets;
            }
        }
        public bool ShowWater { get; set; }
        public bool have_sets
        {
            get
            {
                if (BoreholesList == null)
                    return false;
                return BoreholesList.Count > 0;
            }
        }

        /// <summary>
        /// With nothing selected, the last borehole is removed. If the selection is empty
        /// afterwards, the new last borehole is selected, which is index -1 once the list is empty.
        /// </summary>
        virtual public void deleteButtonHandler(object sender, RoutedEventArgs args)
        {
            if (gwListBox.Items.Count == 0)
                return;

            if (gwListBox.SelectedItem == null)
                gwListBox.SelectedIndex = gwListBox.Items.Count - 1;

            BoreholesList.Remove(gwListBox.SelectedItem as BoreholeData);

            if (gwListBox.SelectedItem == null)
                gwListBox.SelectedIndex = gwListBox.Items.Count - 1;

            UpdateDeleteBoreholeButtonVisibility();
        }


        /// <summary>
        /// Edits the settings in a modal dialog. Only a dialog result of true, checked in the
        /// Closing event, copies them back into borehole_settings and redraws.
        /// </summary>
        virtual public void settingsButtonHandler(object sender, RoutedEventArgs args)
        {
            var win = new BoreholeSettingsWindow(Application.Current.MainWindow, borehole_settings);
            win.Closing += (sender_, args_) =>
            {
                if (win.DialogResult == true)
                {
                    borehole_settings.copyFrom(win.bhs);
                    UpdatePreview();
                }
            };
            win.ShowDialog();
        }
        /// <summary>
        /// Inserts a layer at the selected row in every borehole, or at row 0 when no row is
        /// selected; an out-of-range index is passed to AddLayer as -1. The material is picked
        /// round-robin from the layer count, so MaterialsList must not be empty: with 3 layers and
        /// 2 materials the new layer gets MaterialsList[1]. Elevations are then restacked and
        /// previews refreshed.
        /// </summary>
        private void AddRowMaterialBeforeCurrent(object sender, RoutedEventArgs e)
        {
            // get selected row index
            int index = BoreholesDataGrid.SelectedIndex;
            if (BoreholesDataGrid.SelectedItem == null)
            {
                index = 0;
            }

            if (index < 0 || index > BoreholesDataGrid.Items.Count)
            {
                index = -1;
            }

            foreach (BoreholeData d in BoreholesList)
            {
                d.AddLayer(index, MaterialsList[d.BoreholeLayers.Count % MaterialsList.Count]);
            }

            UpdateDeleteLayerButtonVisibility();

            UpdateAllBoreholes();

            UpdatePreview();
        }


        /// <summary>
        /// Works like the insert before, but at the row after the selection, or at Items.Count (the
        /// end) when nothing is selected.
        /// </summary>
        private void AddMaterialRowAfterCurrent(object sender, RoutedEventArgs e)
        {
            int index = BoreholesDataGrid.SelectedIndex + 1;
            if (BoreholesDataGrid.SelectedItem == null)
            {
                index = BoreholesDataGrid.Items.Count;
            }

            if (index < 0 || index > BoreholesDataGrid.Items.Count)
            {
                index = -1;
            }

            foreach (BoreholeData d in BoreholesList)
            {
                d.AddLayer(index, MaterialsList[d.BoreholeLayers.Count % MaterialsList.Count]);
            }

            UpdateDeleteLayerButtonVisibility();
            UpdateAllBoreholes();

            UpdatePreview();
        }

        /// <summary>
        /// Enables delete when at least one borehole exists, updates the layer delete button, and
        /// raises change notices for have_sets and is_water_enabled so bindings on them re-read.
        /// </summary>
        private void UpdateDeleteBoreholeButtonVisibility()
        {
            if (BoreholesList.Count == 0)
            {
                deleteButton.IsEnabled = false;
            }
            else
            {
                deleteButton.IsEnabled = true;
            }
            UpdateDeleteLayerButtonVisibility();

            NotifyPropertyChanged("have_sets");
            NotifyPropertyChanged("is_water_enabled");

        }

        /// <summary>
        /// Layer deletion is disabled when nothing is selected or the selection has a single layer,
        /// so at least one layer remains.
        /// </summary>
        private void UpdateDeleteLayerButtonVisibility()
        {
            if (Current == null)
            {
                this.delete_row.IsEnabled = false;
                return;
            }

            if(Current.BoreholeLayers.Count <= 1)
            {
                this.delete_row.IsEnabled = false;
            }
            else
            {
                this.delete_row.IsEnabled = true;
            }
        }
        /// <summary>
        /// Removes the selected row, or the last row when none is selected, at the same index from
        /// every borehole, keeping layer counts matched. When row 0 is removed, every borehole
        /// first copies its water settings from the first borehole's.
        /// </summary>
        private void DeleteMaterialRow(object sender, RoutedEventArgs e)
        {
            // get selected row index
            int index = BoreholesDataGrid.SelectedIndex;

            if (index < 0 || index >= BoreholesDataGrid.Items.Count)
            {
                index = BoreholesDataGrid.Items.Count - 1;
            }

            if(index == 0 && BoreholesList.Count > 0)
            {
                foreach (BoreholeData d in BoreholesList)
                {
                    d.water_settings.copyFrom(BoreholesList[0].water_settings);
                }
            }

            foreach (BoreholeData d in BoreholesList)
            {
                d.BoreholeLayers.RemoveAt(index);
            }

            UpdateDeleteLayerButtonVisibility();
            UpdateAllBoreholes();

            UpdatePreview();
        }

        /// <summary>
        /// Clears the grid's initial selection so the row buttons start from their no-selection
        /// defaults, and marks the event handled.
        /// </summary>
        private void BoreholesDataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            var dataGrid = sender as System.Windows.Controls.DataGrid;
            e.Handled = true;
            dataGrid.SelectedItem = null;
        }

        /// <summary>
        /// Any grid selection change refreshes only the main-window preview.
        /// </summary>
        private void BoreholesDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateMainWindowPreview();
        }

        private void Material_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Moves the selected borehole up one place; the first position or an invalid index does
        /// nothing. The moved item is reselected by ID afterwards.
        /// </summary>
        virtual public void moveUpButtonHandler(object sender, RoutedEventArgs args)
        {
            int index = gwListBox.SelectedIndex;
            if (index <= 0 || index >= BoreholesList.Count())
                return;

            var currentItem = BoreholesList[index];

            BoreholesList.Move(index, index - 1);

            SetActivePropByID(currentItem.ID);
        }


        /// <summary>
        /// Moves the selected borehole down one place; the last position or an invalid index does
        /// nothing. The moved item is reselected by ID afterwards.
        /// </summary>
        virtual public void moveDownButtonHandler(object sender, RoutedEventArgs args)
        {
            int index = gwListBox.SelectedIndex;
            if (index < 0 || index >= BoreholesList.Count() - 1)
                return;

            var currentItem = BoreholesList[index];

            BoreholesList.Move(index, index + 1);

            SetActivePropByID(currentItem.ID);
        }


        /// <summary>
        /// Uses the same 1-based row numbering as dataGridLoadingRows.
        /// </summary>
        public void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }



        /// <summary>
        /// Selects the first borehole whose ID equals id; if nothing matches, the selection is
        /// unchanged.
        /// </summary>
        public void SetActivePropByID(string id)
        {
            for (int i = 0; i < BoreholesList.Count; i++)
            {
                if (id == BoreholesList[i].ID)
                {
                    gwListBox.SelectedItem = BoreholesList[i];
                    break;
                }
            }
        }

        private double previousThickness;

        /// <summary>
        /// Builds the three viewports once the window content has rendered.
        /// </summary>
        private void ModelessGeometryWindow_ContentRendered(object sender, EventArgs e)
        {
            BoreholesManagerWindow_Initialize();
        }


        /// <summary>
        /// Binds the x, y or z text box, chosen by its name, two-way to the matching top coordinate
        /// of gwListBox's selected item through CoordinateConverter, with the axis letter as the
        /// parameter. The source updates when the box loses focus.
        /// </summary>
        private void locationTextBoxInitialized(object sender, System.EventArgs e)
        {
            RangedValidatedTextBox tb = (RangedValidatedTextBox)sender;
            string BindingName = null;
            string Coordinate = null;
            switch (tb.Name)
            {
                case "x_location":
                    BindingName = "SelectedItem.TopXCoord";
                    Coordinate = "x";
                    break;
                case "y_location":
                    BindingName = "SelectedItem.TopYCoord";
                    Coordinate = "y";
                    break;
                case "z_location":
                    BindingName = "SelectedItem.TopElevation";
                    Coordinate = "z";
                    break;
            }
            var b = new Binding(BindingName);
            b.Mode = BindingMode.TwoWay;
            b.ElementName = "gwListBox";
            b.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            b.Converter = CoordinateConverter;
            b.ConverterParameter = Coordinate;
            BindingOperations.SetBinding(tb, TextBox.TextProperty, b);
        }


        /// <summary>
        /// Releases the three WinForms-hosted viewports and unhooks the grid's selection handler
        /// before the base close logic runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            DialogUtilities.CleanupWinformsViewport(ref thicknessWFH, soil_viewport_layout);
            DialogUtilities.CleanupWinformsViewport(ref location_winforms_host, location_viewport_layout);
            DialogUtilities.CleanupWinformsViewport(ref orientation_winforms_host, orientation_viewport_layout);
            
            BoreholesDataGrid.SelectionChanged -= BoreholesDataGrid_SelectionChanged;
            base.OnClosed(e);
        }
    }
}
