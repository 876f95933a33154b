/*
 * A modeless window in which the user sets one level, either as an absolute elevation or as a
 * depth below the surface's lowest point, and sees a preview built from the stored surface at that
 * level. The two bound properties keep each other in step through their backing fields. Each
 * change raises notifications for both properties and then invokes UpdatePreviewEvent, after which
 * a subscriber can read Preview. Preview and ExtrudedSurface rebuild the mesh through
 * ExtrudeAndCutNode on every read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using System.Windows.Controls;
using EntityOperators;

namespace LORRAVIA {
    /// <summary>
    /// Interaction logic for CreateExternalFromSurfaceWindow.xaml
    /// </summary>
    public partial class CreateExternalFromSurfaceWindow : ModelessGeometryWindow {
        /// <summary>
        /// Surface minimum Z plus the offset's Z; both conversions between depth and elevation
        /// measure from this value.
        /// </summary>
        private double _surfaceMinZ;
        /// <summary>
        /// Invoked on load and after every real change of either value; with no subscriber the
        /// null-conditional call does nothing.
        /// </summary>
        public Action UpdatePreviewEvent;

        #region Window Settings

        private Entity _surface;

        #region Elevation

        /// <summary>
        /// Backing field shared by both setters, so either one can move the level without calling
        /// the other.
        /// </summary>
        private double _elevationVal;

        #endregion
        #region Depth

        private double _depthFromSurface;

        /// <summary>
        /// The descriptions of these values supply the tab headers through ElevationTabString and
        /// DepthTabString.
        /// </summary>
        public enum eDefinitionMethods {
            [DescriptionWithFileLabel("Elevation", "Elevation")]
            ELEVATION,
            [DescriptionWithFileLabel("Depth", "Depth")]
            DEPTH
        }
        public string ElevationTabString {
            get { return EnumViewConverter.GetEnumDescription(eDefinitionMethods.ELEVATION); }
        }
        public string DepthTabString {
            get { return EnumViewConverter.GetEnumDescription(eDefinitionMethods.DEPTH); }
        }

        #endregion

        #endregion
        #region Window Setup

        public CreateExternalFromSurfaceWindow(Window parent, Vector3D offset, Entity surface, double elevation, double surfaceMinZ) : base(parent, offset) {
            DataContext = this;

            _surfaceMinZ = surfaceMinZ + offset.Z;
            // Example: surface minimum Z 100 and offset Z 5 give _surfaceMinZ 105 and MaxElevation
            // 104.
            MaxElevation = _surfaceMinZ - 1;//Tiny offset to avoid overlapping the topsoil boundary on load.

            ElevationVal = elevation;
            // Set here as well because the ElevationVal setter does nothing when the elevation
            // equals the field's default of 0. With _surfaceMinZ 105 and elevation 0, the depth is
            // 105.
            _depthFromSurface = Math.Round(_surfaceMinZ - _elevationVal);

            InitializeComponent();

            _surface = surface;
            Loaded += OnWindowLoaded;
        }

        #region Elevation

        public double MaxElevation { get; protected set; }
        public double ElevationVal {
            get { return _elevationVal; }
            set {
                // The comparison is exact, so assigning an equal value raises no notification and
                // no preview update.
                if (_elevationVal != value) {
                    _elevationVal = value;
                    // The depth is rounded to a whole number: _surfaceMinZ 10.4 and elevation 3
                    // give 7.4, stored as 7.
                    _depthFromSurface = Math.Round(_surfaceMinZ - _elevationVal);
                    NotifyPropertyChanged("ElevationVal");
                    NotifyPropertyChanged("DepthFromSurface");
                    UpdatePreviewEvent?.Invoke();
                }
            }
        }

        #endregion
        #region Depth

        public double DepthFromSurface {
            get { return _depthFromSurface; }
            set {
                if (_depthFromSurface != value) {
                    _depthFromSurface = value;
                    // Writes the backing field, not ElevationVal, so the setters do not call each
                    // other; the elevation is not rounded: surfaceMinZ 10.4 and depth 5 give 5.4.
                    _elevationVal = _surfaceMinZ - _depthFromSurface;
                    NotifyPropertyChanged("DepthFromSurface");
                    NotifyPropertyChanged("ElevationVal");
                    UpdatePreviewEvent?.Invoke();
                }
            }
        }

        #endregion

        #endregion

        #region Create Preview

        public Entity ExtrudedSurface {
            get {
                Entity ret = null;
                double zeroElevation = ExtrudeAndCutNode.OffsetElevation(_surface, ElevationVal);
                // A result equal to double.MinValue skips the extrusion and leaves the result
                // null.
                if (zeroElevation > double.MinValue) {
                    // Only the mesh is kept; a false return also leaves the result null.
                    if (ExtrudeAndCutNode.ExtrudeAndCut(_surface, Vector3D.AxisZ, 0, zeroElevation, out Mesh extrudedSurface, out EntityOperators.Map.KeyedHashset<int, int> edgeLoops, false)) {
                        ret = extrudedSurface;
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns the preview to show in the windows viewport. 
        /// </summary>
        public List<Tuple<Entity, string, PropertyData, LabelModel>> Preview {
            get {
                List<Tuple<Entity, string, PropertyData, LabelModel>> preview = null;
                // ExtrudedSurface rebuilds the mesh on each read, so it is read once here.
                var extrudedSurface = ExtrudedSurface;
                if (extrudedSurface != null) {
                    preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>();
                    preview.Add(new Tuple<Entity, string, PropertyData, LabelModel>(extrudedSurface, "External Preview", null, null));
                }
                // Returns null, not an empty list, when no mesh could be built.
                return preview;
            }
        }

        #endregion
        #region Event Handling

        /// <summary>
        /// Requests the first preview once the window is shown, covering the initial values that no
        /// setter change announced.
        /// </summary>
        protected void OnWindowLoaded(object sender, EventArgs args) => UpdatePreviewEvent?.Invoke();

        #endregion
    }
}
