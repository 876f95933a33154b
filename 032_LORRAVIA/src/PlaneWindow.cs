using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// Base for plane dialogs. A subclass supplies the title noun and must set _planeControls in
    /// SetPlaneControls before InitializeWindowComponents touches any control.
    /// </summary>
    public abstract class PlaneWindow : ModelessGeometryCreationWindow
    {
        protected abstract string _planeString { get; }

        protected abstract void SetPlaneControls();

        #region Fields

        protected PrimitivePlaneControls _planeControls;
        /* Boolean used in OnPlaneDefinitionChanged() method to delineate between a real event and when the program 
         * is initializing (see the InitializeWindow() method)*/
        private Boolean isInitializing;

        // Output variables
        private bool _isEditMode;

        #endregion

        #region Delegates and Events

        public EventHandler DataChanged;

        #endregion delegates and events

        #region Properties
        
        /// <summary>
        /// Object containing properties for constraint definition.
        /// </summary>
        public PrimitivePlaneParameters PlaneParameters { get; }

        #endregion

        /// <summary>
        /// Initializes a new window with the specified parent, initial offset, control, plane parameters, and edit mode.
        /// The initial plane parameters and the offset are used to generate a preview of the object.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        /// <param name="offset">The vector indicating the magnitude that the viewport is translated (port - translate).</param>
        /// <param name="control">The control that which dictates the type of preview that is shown.</param>
        /// <param name="planeParameters">
        /// The initial plane parameters used to further generate a preview of the object in question
        /// (for example, when updating the plane or yielding a Rockmass, the plane parameters are the basis.)
        /// </param>
        /// <param name="isEditMode">
        /// Whether or not the window is currently in edit mode (i.e. if it's operating on a pre-existing object in the 
        /// viewport or not).
        /// </param>
        public PlaneWindow(Window parent, Vector3D offset, ActivePieces control, PrimitivePlaneParameters planeParameters, bool isEditMode) : base(parent, offset, false) 
        {
            // Copies the parameters given, so edits in the window do not reach the caller's object
            // until GetParams or OK.
            PlaneParameters = new PrimitivePlaneParameters(planeParameters);
            _isEditMode = isEditMode;

            // Because the window has to be initialized upon construction of its subclasses
            // we use a Boolean called isInitializing to temporarily block any events from 
            // being triggered when assigning initial C# code values to GUI values contained in 
            // the window. There's no point in triggering an event the first time values are
            // assigned because the window is just being created and there is no undo/redo or
            // preview needing to be generated for what's there before the window exists.
            isInitializing = true;
            this.DataContext = this;
            // Subscribed here but only removed in the Closed handler, so a window that is never
            // initialized keeps this subscription.
            PlaneParameters.PlanarDirectionData.PropertySet += OnPlaneDefinitionChanged;
            Control = control;
            this.DataContext = this;
        }

        #region Implementations

        /// <summary>
        /// Initializes the window components.
        /// </summary>
        public void InitializeWindowComponents(List<string> roles, string initialRole = "Geology")
        {            
            // ask to abstract class object to set internal reference control
            SetPlaneControls();

            Title = (_isEditMode ? "Edit " : "Create ") + _planeString;
            
                      
            KeyEvents += OnKeyEvents;            

            #region Events

            _planeControls.XYPlane_button.Click += new RoutedEventHandler(PresetPlaneButtonClicked);
            _planeControls.YZPlane_button.Click += new RoutedEventHandler(PresetPlaneButtonClicked);
            _planeControls.ZXPlane_button.Click += new RoutedEventHandler(PresetPlaneButtonClicked);
            _planeControls.OnResizeAction = OnResize;
                        
            // Both maps must exist before the loop below and before EnableControl or the close
            // handler run, or they hit a null map.
            initialize_set_ui_map();
            InitializeUIValueMap();
            for (int i = 0; i < ui_ids.Count(); i++)
            {
                ui_ids.Reverse[i].EditValueChanged += OnPlaneDefinitionChanged;
            }

            { var o = PlaneParameters.Origin; _planeControls.OriginXValue = Convert.ToDouble(o.X); _planeControls.OriginYValue = Convert.ToDouble(o.Y); _planeControls.OriginZValue = Convert.ToDouble(o.Z); }
            MeshHeight = PlaneParameters.Height;
            MeshWidth = PlaneParameters.Width;
            // Attached after MeshHeight/MeshWidth are set above so the initial size does not raise
            // DataChanged.
            _planeControls.PlaneWidth.EditValueChanged += on_plane_size_changed;
            _planeControls.PlaneHeight.EditValueChanged += on_plane_size_changed;

            _planeControls.roleComboBox.ItemsSource = roles;
            ComboRole = initialRole;

            // Undoes the subscriptions made here. It also detaches from _ui_control, so SetupPlane
            // must have been called before the window closes.
            Closed += UnregisterHandlersOnPolyWinClosed;
            #endregion

            _planeControls.SetOrigin.Visibility = Visibility.Collapsed;
            _planeControls.SetPlane.Visibility = Visibility.Collapsed;

            isInitializing = false;
        }

        public ActivePieces Control { get; private set; }

        public double MeshWidth
        {
            get { return (double)_planeControls.PlaneWidth.Value; }
            private set { _planeControls.PlaneWidth.Value = (decimal)value; }
        }

        public double MeshHeight
        {
            get { return (double)_planeControls.PlaneHeight.Value; }
            private set { _planeControls.PlaneHeight.Value = (decimal)value; }
        }

        public string ComboRole
        {
            get { return (string)_planeControls.roleComboBox.SelectionBoxItem; }
            set { _planeControls.roleComboBox.SelectedItem = value; }
        }

        // Get entities to pass in
        public void ResizeBy(List<Entity> input)
        {
            Point3D minPoint = null;
            Point3D maxPoint = null;
            EntityOperators.Custom.BoundingBoxOfEntities(input, ref minPoint, ref maxPoint);
            if (minPoint != null && maxPoint != null)
            {
                ControlOrigin = new Point3D((minPoint.X + maxPoint.X) / 2, (minPoint.Y + maxPoint.Y) / 2, (minPoint.Z + maxPoint.Z) / 2);
                var width = 0.0;
                // Clones are passed so the box corners cannot be changed by the measurement.
                var h = derive_length(minPoint.Clone() as Point3D, maxPoint.Clone() as Point3D, out width);

                
                if (h != null)
                {
                    // The returned value goes to MeshWidth and the out value to MeshHeight. E.g.
                    // normal Z with box 0..10 in X and 0..4 in Y gives width 10, height 4.
                    MeshHeight = width;
                    MeshWidth = (double)h;
                }
            }
        }

        /// <summary>
        /// Returns the extent along the first in-plane axis and puts the second in width. Only an
        /// exact AxisX/AxisY/AxisZ normal is measured. Any other normal returns null and leaves width
        /// 0.
        /// </summary>
        public double? derive_length(Point3D minPoint, Point3D maxPoint, out double width)
        {
            width = 0;
            if (minPoint != null && maxPoint != null)
            {
                if (PlaneParameters.PlanarDirectionData.NormalDirection == Vector3D.AxisZ)
                {
                   width = maxPoint.Y - minPoint.Y;
                    return maxPoint.X - minPoint.X;
                }
                else if (PlaneParameters.PlanarDirectionData.NormalDirection == Vector3D.AxisY)
                {
                    width = maxPoint.Z - minPoint.Z;
                    return maxPoint.X - minPoint.X;
                }
                else if (PlaneParameters.PlanarDirectionData.NormalDirection == Vector3D.AxisX)
                {
                    width = maxPoint.Y - minPoint.Y;
                    return maxPoint.Z - minPoint.Z;
                }
            }
            return null;
        }

        /// <summary>
        /// Diagonal length of the box rounded up, e.g. corners (0,0,0) and (3,4,0) give 5, and 3.2
        /// would give 4. Null when either corner is missing.
        /// </summary>
        public static double? derive_length(Point3D minPoint, Point3D maxPoint)
        {
            if (minPoint != null && maxPoint != null)
            {
                Vector3D V = new Vector3D(minPoint, maxPoint);
                return Math.Ceiling(V.Length);
            }
            return null;
        }

        #endregion control mapping events

        private void on_plane_size_changed(object sender, EventArgs e)
        {
            override_plane(MeshWidth, MeshHeight, true);
        }

        /// <summary>
        /// Rebuilt on every read. Null while either size is zero or negative, so callers must
        /// handle a missing mesh.
        /// </summary>
        public Mesh PlanarMesh
        {
            get
            {
                Mesh mesh = null;
                if (MeshWidth > 0 && MeshHeight > 0)
                {
                    List<Point3D> v = PlaneParameters.GetPlanePointsRotationAroundNormal(MeshWidth, MeshHeight, ControlOrigin);
                    mesh = Mesh.CreatePlanar(v, Mesh.natureType.Smooth);
                }

                return mesh;
            }
        }
        internal void OnResize(object sender, RoutedEventArgs e)
        {
            // A null Control or a null selection does nothing and shows no message. An empty
            // selection shows the message and returns.
            if (Control != null && Control.SelectedNodes != null)
            {
                if (Control.SelectedNodes.Count == 0)
                {
                    MessageBox.Show("No volumes are currently selected.");
                    return;
                }

                var selectedNodes = new List<Entity>();
                foreach(var node in Control.SelectedNodes)
                {
                    // Only geometry nodes with an entity take part. If none do, ResizeBy gets an
                    // empty list and the size is kept.
                    var geoNode = node as GeometryNode;
                    if(geoNode != null)
                    {
                        Entity entity = geoNode.Entity;
                        if(entity != null)
                        {
                            selectedNodes.Add(entity);
                        }
                    }
                }
                ResizeBy(selectedNodes);
                // Pushes one undo/redo step for the resize even when ResizeBy found no box.
                override_plane(MeshWidth, MeshHeight, true);
            }

        }
        #region preview and other
        /// <summary>
        /// Order is origin, normal, width, height, and parse_ui_object_list reads this same order
        /// and count back.
        /// </summary>
        public List<object> CreateUIObjectList()
        {
            return new List<object> { ControlOrigin, PlaneParameters.PlanarDirectionData.NormalDirection, MeshWidth, MeshHeight };
        }

        // This will be run by the main window (Grandparent) to either generate a new preview or override to old one
        // depending on which action occurred (new dynamic polyline/update to polyline)
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview
        {
            get
            {
                List<Tuple<Entity, string, PropertyData, LabelModel>> preview = null;
                // PlanarMesh is built twice here. The list holds the second mesh and is null when
                // no mesh can be made.
                if (PlanarMesh != null)
                {
                    preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    preview.Add(Tuple.Create<Entity, string, PropertyData, LabelModel>(PlanarMesh, "Plane Preview", null, null));
                }
                return preview;
            }
        }

        /// <summary>
        /// Sets up the control of the window.
        /// </summary>
        /// <param name="ui_control">The UI control.</param>
        public void SetupPlane(devDept.Eyeshot.ObjectManipulator ui_control)
        {
            _ui_control = ui_control;
        }

        /* meant as a helper function to make code look cleaned more clearly update 
         * every other input value control*/
        private void override_plane(double width, double height, bool push_on_undo_redo, bool forceReset = false)
        { 
            MeshWidth = width;
            MeshHeight = height;
            if (DataChanged != null && push_on_undo_redo)
            {
                if(forceReset)
                {
                    Rotating = true;
                }
                DataChanged.Invoke(this, new EventArgs());
            }
            Rotating = false;
        }

        public bool Rotating { get; private set; }

        public void UpdateParams(PrimitivePlaneParameters planeParams, bool forceReset = false)
        {
            // Clones are taken so later edits here do not change the caller's parameters.
            ControlOrigin = (planeParams.Origin.Clone() as Point3D);
            PlaneParameters.PlanarDirectionData.NormalDirection = planeParams.PlanarDirectionData.NormalDirection.Clone() as Vector3D;
            PlaneParameters.PlanarDirectionData.RotationAroundNormal = planeParams.PlanarDirectionData.RotationAroundNormal;

            override_plane(planeParams.Width, planeParams.Height, true, forceReset);
        }

        public PrimitivePlaneParameters GetParams()
        {
            return new PrimitivePlaneParameters(PlaneParameters)
            {
                Origin = ControlOrigin.Clone() as Point3D,
                Width = MeshWidth,
                Height = MeshHeight
            };
        }
        #endregion
        
        #region Events

        private void on_override_plane(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            var control = (sender as devDept.Eyeshot.ObjectManipulator);
            ui_control_plane_transformation(control.Transformation);
            // Resets the manipulator after each drag, so every event carries only the step since
            // the last one.
            control.Transformation.Identity();
        }

        private void ui_control_plane_transformation(devDept.Geometry.Transformation transformation)
        {
            // The _using_control guard drops re-entrant calls raised while this update is running.
            if (!_using_control && transformation != null)
            {
                _using_control = true;
                var centerTransformed = ControlOrigin;

                centerTransformed.TransformBy(transformation);
                ControlOrigin = centerTransformed;

                // The normal is turned with the same move applied to the origin.

                var normal = PlaneParameters.PlanarDirectionData.NormalDirection.Clone() as Vector3D;
                normal.TransformBy(transformation);
                normal.Normalize();
                PlaneParameters.PlanarDirectionData.NormalDirection = normal;

                override_plane(MeshWidth, MeshHeight, true);
                _using_control = false;
            }
        }

        public void UpdatePlane(bool includeNormal)
        {
            var ep = (Control?.Guide?.GuidePiece as EntityPiece);
            if(ep != null)
            {
                if(includeNormal)
                {
                    PlaneParameters.PlanarDirectionData.NormalDirection = ep.GetNormal(null, null);
                }

                // Adding GlobalOffset moves the guide centre from viewport space into the window's
                // coordinates. okayButtonHandler applies the offset again when storing.
                ControlOrigin = ep.Center + GlobalOffset;                
            }

            // Runs even when there is no guide piece, so an undo/redo step is pushed with nothing
            // changed.
            override_plane(MeshWidth, MeshHeight, true);
        }

        private void PresetPlaneButtonClicked(object sender, RoutedEventArgs e)
        {
            Vector3D normal = null;

            if (sender == _planeControls.XYPlane_button) { normal = Vector3D.AxisZ; }
            else if (sender == _planeControls.YZPlane_button) { normal = Vector3D.AxisX; }
            else if (sender == _planeControls.ZXPlane_button) { normal = Vector3D.AxisY; }

            if (normal != null)
            {
                PlaneParameters.PlanarDirectionData.NormalDirection = normal;
                // Passes forceReset, so Rotating is true while listeners handle this change.
                override_plane(MeshWidth, MeshHeight, true, true);                            
            }

        }

        private void update_plane_definition_values(object sender, PropertyChangedExtendedEventArgs args)
        {
            var plane = sender as GuidePlane;
            if (args.PropertyName == "PlaneChanged")
            {
                // text_protected keeps these origin writes from feeding back through
                // OnPlaneDefinitionChanged.
                if (plane != null && !text_protected)
                {
                    text_protected = true;
                    _planeControls.OriginXValue = Convert.ToDouble(plane.Plane.Origin.X + GlobalOffset.X);
                    _planeControls.OriginYValue = Convert.ToDouble(plane.Plane.Origin.Y + GlobalOffset.Y);
                    _planeControls.OriginZValue = Convert.ToDouble(plane.Plane.Origin.Z + GlobalOffset.Z);
                    text_protected = false;
                }
                
            }
        }

        #endregion

        #region helpers
        private bool _using_control;
        private devDept.Eyeshot.ObjectManipulator _ui_control;
        private bool text_protected;

        /// <summary>
        /// Index-to-control maps walked by EnableControl and the close handler. Indices follow
        /// insertion order from 0.
        /// </summary>
        private EntityOperators.Map.Oneto1<Button, int> set_ids;
        private EntityOperators.Map.Oneto1<LORRAVIASpinEdit,int> ui_ids;

        private void initialize_set_ui_map()
        {
            set_ids = new EntityOperators.Map.Oneto1<Button, int>(0);
            set_ids.Add(_planeControls.SetOrigin, 0);
            set_ids.Add(_planeControls.SetPlane, 1);
            set_ids.Add(_planeControls.XYPlane_button, 2);
            set_ids.Add(_planeControls.YZPlane_button, 3);
            set_ids.Add(_planeControls.ZXPlane_button, 4);
        }

        private void InitializeUIValueMap()
        {
            ui_ids = new EntityOperators.Map.Oneto1<LORRAVIASpinEdit, int>(0);
            ui_ids.Add(_planeControls.OriginXSpinEdit, 0);
            ui_ids.Add(_planeControls.OriginYSpinEdit, 1);
            ui_ids.Add(_planeControls.OriginZSpinEdit, 2);
        }

        /// <summary>
        /// Null enables every mapped button and spin edit. Any other value disables all of them
        /// except the one it equals by reference. A control not in the maps disables everything.
        /// </summary>
        public void EnableControl(object input)
        {
            if(input == null)
            {
                for(int i = 0; i < set_ids.Count(); i++)
                {
                    set_ids.Reverse[i].IsEnabled = true;
                }

                for(int j = 0; j < ui_ids.Count(); j++)
                {
                    ui_ids.Reverse[j].IsEnabled = true;
                }
            }
            else
            {
                for (int i = 0; i < set_ids.Count(); i++)
                {
                    if(input != set_ids.Reverse[i]) 
                        set_ids.Reverse[i].IsEnabled = false; 
                }

                for (int j = 0; j < ui_ids.Count(); j++)
                {
                    if(input != ui_ids.Reverse[j]) 
                        ui_ids.Reverse[j].IsEnabled = false;
                }
            }
        }

        //Event that only triggers when any control on the plane definition region is changed.
        //Used in conjuction with a Boolean flag, text_protected, to ensure that this boolean's values 
        //changed do not overload the exchange of values/events.
        private void OnPlaneDefinitionChanged(object sender, EventArgs e)
        {
            // Writes made while text_protected is set do not recurse here.
            if (!text_protected)
            {
                // not a great solution, but we fire off events that we may not need to other times, so this is a valid way to dertermine if we want to fire off
                var info = e as PropertyChangedEventArgs;
                if (info != null)
                {
                    // edit the mesh to move with the plane
                    if (info.PropertyName == "X" || info.PropertyName == "Y" || info.PropertyName == "Z" || info.PropertyName == "Dip" || info.PropertyName == "DipDirection" || info.PropertyName == "RotationAroundNormal")
                    {
                        // Position or orientation changes mark the update as Rotating, and
                        // override_plane clears the flag again after DataChanged.
                        Rotating = true;
                    }
                }

                text_protected = true; // protect against firing off events when we're setting the textboxes
                override_plane(MeshWidth, MeshHeight, true);
                text_protected = false;
            }            
        }

        /// <summary>
        /// Stores the origin and size shown in the window in the plane parameters before accepting the dialog.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Stores the origin with GlobalOffset added back, while ControlOrigin stays in the
            // window's own coordinates.
            PlaneParameters.Origin = ControlOrigin + GlobalOffset;
            PlaneParameters.Height = MeshHeight;
            PlaneParameters.Width = MeshWidth;
            base.okayButtonHandler(sender, args);
        }

        /// <summary>
        /// Handles the on KeyEvents in order to display and collapse the PlaneDefintionx expander.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedExtendedEventArgs"/> instance containing the event data.</param>
        private void OnKeyEvents(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "KeyPressed" && args.NewValue as string == "Toggle Plane")  // display the plane top/plane normal configure box
            {
                _planeControls.PlaneDefinitionExpander.IsExpanded = !_planeControls.PlaneDefinitionExpander.IsExpanded;
            }
        }

        private void parse_ui_object_list(List<object> ui_data, out Point3D origin, out Vector3D axis, out double width, out double height)
        {
            origin = null;
            axis = null;
            width = 0;
            height = 0;

            // Any list that is not exactly four items leaves the defaults, so the caller gets a
            // null origin and axis and zero size.
            if(ui_data != null && ui_data.Count() == 4)
            {
                origin = ui_data[0] as Point3D;
                axis = ui_data[1] as Vector3D;
                width = (double)ui_data[2];
                height = (double)ui_data[3];
            }
        }

        public void OnUndoRedoSync(object sender, PropertyChangedExtendedEventArgs args)
        {
            var newAction = args.NewValue as PreviewTemporaryGeometryAction;
            if (args.PropertyName == "UndoAction" || args.PropertyName == "DoAction")
            {
                Point3D origin = null;
                Vector3D normal = null;
                double width = 0;
                double height = 0;

                if (newAction != null)
                {
                    // Only width and height are applied. Origin and normal are parsed but not used
                    // here.
                    parse_ui_object_list(newAction.UIData, out origin, out normal, out width, out height);
                }

                // push_on_undo_redo is false so replaying history never records a new step. With
                // no action the size drops to 0 and PlanarMesh becomes null.
                override_plane(width, height, false);
            }
        }

        private void UnregisterHandlersOnPolyWinClosed(object sender, EventArgs e)
        {
            for (int i = 0; i < ui_ids.Count(); i++)
            {
                ui_ids.Reverse[i].EditValueChanged -= OnPlaneDefinitionChanged;
            }

            KeyEvents -= OnKeyEvents;
            _ui_control.MouseDrag -= this.on_override_plane;

            _planeControls.XYPlane_button.Click -= new RoutedEventHandler(PresetPlaneButtonClicked);
            _planeControls.YZPlane_button.Click -= new RoutedEventHandler(PresetPlaneButtonClicked);
            _planeControls.ZXPlane_button.Click -= new RoutedEventHandler(PresetPlaneButtonClicked);

            PlaneParameters.PlanarDirectionData.PropertySet -= OnPlaneDefinitionChanged;
        }
        #endregion


        #region vectors, points, and doubles

        public Point3D ControlOrigin
        {
            get
            {
                return new Point3D(_planeControls.OriginXValue, _planeControls.OriginYValue, _planeControls.OriginZValue);
            }
            private set {
                _planeControls.OriginXValue = value.X;
                _planeControls.OriginYValue = value.Y;
                _planeControls.OriginZValue = value.Z;
            }
        }
        #endregion

        public override System.Collections.Hashtable SaveDialogState()
        {
            System.Collections.Hashtable state = new System.Collections.Hashtable();
            
            // Origin is stored as decimal while the other entries are double, and LoadDialogState
            // reads them back as the same types.
            state["OriginX"] = Convert.ToDecimal(_planeControls.OriginXValue);
            state["OriginY"] = Convert.ToDecimal(_planeControls.OriginYValue);
            state["OriginZ"] = Convert.ToDecimal(_planeControls.OriginZValue);
            
            state["PlanarDir_Dip"] = PlaneParameters.PlanarDirectionData.Dip;
            state["PlanarDir_DipDirection"] = PlaneParameters.PlanarDirectionData.DipDirection;
            state["PlanarDir_DirectionType"] = PlaneParameters.PlanarDirectionData.DirectionType;
            state["PlanarDir_NormalDirection_X"] = PlaneParameters.PlanarDirectionData.NormalDirection.X;
            state["PlanarDir_NormalDirection_Y"] = PlaneParameters.PlanarDirectionData.NormalDirection.Y;
            state["PlanarDir_NormalDirection_Z"] = PlaneParameters.PlanarDirectionData.NormalDirection.Z;

            state["PlanarDir_X"] = PlaneParameters.PlanarDirectionData.X;
            state["PlanarDir_Y"] = PlaneParameters.PlanarDirectionData.Y;
            state["PlanarDir_Z"] = PlaneParameters.PlanarDirectionData.Z;

            state["MeshWidth"] = MeshWidth;
            state["MeshHeight"] = MeshHeight;
            state["RotationAroundNormal"] = PlaneParameters.PlanarDirectionData.RotationAroundNormal;
            return state;
        }

        public override bool LoadDialogState(System.Collections.Hashtable state)
        {
            bool isCompleted = true;
            if(state == null) isCompleted = false;
            else
            {
                if (state.ContainsKey("OriginX"))
                {
                    // A missing key or a value of another type leaves that field as it is. The
                    // later entries are hard casts and throw on a type mismatch.
                    var originX = state["OriginX"] as Nullable<decimal>;                    
                    if(originX != null)
                    {
                        _planeControls.OriginXValue = Convert.ToDouble(originX.Value);
                    }
                }

                if (state.ContainsKey("OriginY"))
                {
                    var originY = state["OriginY"] as Nullable<decimal>;
                    if (originY != null)
                    {
                        _planeControls.OriginYValue = Convert.ToDouble(originY.Value);
                    }
                }

                if (state.ContainsKey("OriginZ"))
                {
                    var originZ = state["OriginZ"] as Nullable<decimal>;
                    if (originZ != null)
                    {
                        _planeControls.OriginZValue = Convert.ToDouble(originZ.Value);
                    }
                }
               
                if (state.ContainsKey("PlanarDir_Dip")) PlaneParameters.PlanarDirectionData.Dip = (double)state["PlanarDir_Dip"];
                if (state.ContainsKey("PlanarDir_DipDirection")) PlaneParameters.PlanarDirectionData.DipDirection = (double)state["PlanarDir_DipDirection"];
                if (state.ContainsKey("PlanarDir_DirectionType")) PlaneParameters.PlanarDirectionData.DirectionType = (PlanarDirectionType)state["PlanarDir_DirectionType"];
                // Writes into the existing normal vector in place rather than replacing it.
                if (state.ContainsKey("PlanarDir_NormalDirection_X")) PlaneParameters.PlanarDirectionData.NormalDirection.X = (double)state["PlanarDir_NormalDirection_X"];
                if (state.ContainsKey("PlanarDir_NormalDirection_Y")) PlaneParameters.PlanarDirectionData.NormalDirection.Y = (double)state["PlanarDir_NormalDirection_Y"];
                if (state.ContainsKey("PlanarDir_NormalDirection_Z")) PlaneParameters.PlanarDirectionData.NormalDirection.Z = (double)state["PlanarDir_NormalDirection_Z"];
                if (state.ContainsKey("PlanarDir_X")) PlaneParameters.PlanarDirectionData.X = (double)state["PlanarDir_X"];
                if (state.ContainsKey("PlanarDir_Y")) PlaneParameters.PlanarDirectionData.Y = (double)state["PlanarDir_Y"];
                if (state.ContainsKey("PlanarDir_Z")) PlaneParameters.PlanarDirectionData.Z = (double)state["PlanarDir_Z"];
                // The private setters write to the spin edits, and that raises the size handlers
                // and DataChanged if the window is already initialized.
                if (state.ContainsKey("MeshWidth")) MeshWidth = (double)state["MeshWidth"];
                if (state.ContainsKey("MeshHeight")) MeshHeight = (double)state["MeshHeight"];                
                if (state.ContainsKey("RotationAroundNormal")) PlaneParameters.PlanarDirectionData.RotationAroundNormal  = (double)state["RotationAroundNormal"];

                // Returns true for any non-null table, even when no key matched.
                isCompleted = true;
            }
            return isCompleted;
        }

        private void PlaneDefTypeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Selection changes raised while the window is being built are ignored.
            if(isInitializing)
            {
                return;
            }

            OnPlaneDefinitionChanged(sender, e);
        }
    }
}
