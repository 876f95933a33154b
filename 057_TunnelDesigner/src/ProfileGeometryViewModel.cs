/*
 * Connects a tunnel profile's cross-section to a WPF view. It exposes ProfileGeometryModel
 * geometry through read-through properties and turns commands and model-space events into model
 * updates. An outer contour can arrive from the profiler dialog, from drawing, from importing or
 * from a tunnel shape event. Each path builds an initial orientation and a custom orientation and
 * hands them to the model with the curve and a 2D reference centre. The local fields hold the 2D
 * centre (_X, _Y) and the 3D placement (_X3D, _Y3D, _Z3D, _Trend, _Plunge), and their setters push
 * changes into the model. DrawMode and DrawPointMode gate commands and steer how
 * OnProfileGeometryChanged routes events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using Tooler.Utils;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

using DevExpress.Xpf.Core;
using TDModelSpace2D;
using LORRAVIA;

using TunnelProfilerModel;
using TunnelProfiler;
using DevExpress.Xpf.Editors;

namespace TunnelDesigner
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// </summary>
    class ProfileGeometryViewModel : SequenceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Notification name raised, together with X and Y, after a picked point has moved the
        /// reference centre.
        /// </summary>
        public const string ProfileRefPtPropertyName = "ProfileRefPt";

        /// <summary>
        /// Copies the model's 2D reference point and custom orientation into the local fields so
        /// the entry boxes start from the model's values. Any part the model lacks starts at zero.
        /// Item3 of the custom orientation supplies the 3D translation, and Item1 supplies the
        /// trend and plunge in degrees. MaterialRegionsInitialized then clears both pending-change
        /// flags. Because _DrawMode is already false at this point, it raises no DrawMode
        /// notification.
        /// </summary>
        public ProfileGeometryViewModel(ProfileGeometryModel s, Object parentVM)
            : base(s, parentVM)
        {
            _ProfileModel = s;

            _X = s.ReferencePt2D == null ? 0 : ((Point2D)s.ReferencePt2D).X;
            _Y = s.ReferencePt2D == null ? 0 : ((Point2D)s.ReferencePt2D).Y;

            // 3D
            _X3D = s.CustomOrientation == null ? 0 : ((Point2D)s.CustomOrientation.Item3).X;
            _Y3D = s.CustomOrientation == null ? 0 : ((Point2D)s.CustomOrientation.Item3).Y;
            _Z3D = s.CustomOrientation == null ? 0 : ((Point3D)s.CustomOrientation.Item3).Z;
            _Trend = s.CustomOrientation == null ? 0 : s.CustomOrientation.Item1.DegTrend;
            _Plunge = s.CustomOrientation == null ? 0 : s.CustomOrientation.Item1.DegPlunge;
       
            MaterialRegionsInitialized();
        }

        /// <summary>
        /// Reads through to the model. The cancel and failure paths assign the model's own value
        /// back to it, and that assignment only raises OuterType so the view reads the type from
        /// the model again.
        /// </summary>
        public OuterCurveType OuterType
        {
            get {return _ProfileModel.OuterType; }
            set { RaisePropertyChanged("OuterType"); }
        }

        public devDept.Geometry.Transformation GetProfileTransformation()
        {
            return _ProfileModel.GetProfileTransformation();
        }

        /// <summary>
        /// The members down to Up read straight through to the model and cache nothing, so each
        /// read reflects the model's latest update. The members named ...2D are section-plane
        /// geometry, and the others are their 3D counterparts.
        /// </summary>
        public ICurve OuterCurve2D
        { 
            get { return _ProfileModel.OuterCurve2D; }
        }

        public Point3D Outer2DCenter
        {
            get { return _ProfileModel.Outer2DCenter; }
        }

        public Point3D OuterCenter
        {
            get { return _ProfileModel.OuterCenter; }
        }

        public ICurve TopHeading2D
        {
            get { return _ProfileModel.TopHeading2D; }
        }

        public IReadOnlyList<ICurve> InnerCurves2D
        {
            get { return _ProfileModel.InnerCurves2D; }
        }

        // Reference 3D-Space Geometry

        public ICurve OuterCurve
        {
            get { return _ProfileModel.OuterCurve; }
        }

        public ICurve TopHeading
        {
            get { return _ProfileModel.TopHeading; }
        }

        public IReadOnlyList<ICurve> InnerCurves 
        { 
            get { return _ProfileModel.InnerCurves; } 
        }

        public IReadOnlyList<ProfileSection> PolygonalRegions2D 
        { 
            get { return _ProfileModel.PolygonalRegions2D; } 
        }

        public IReadOnlyList<ProfileSection> PolygonalRegions 
        { 
            get { return _ProfileModel.PolygonalRegions; } 
        }

        public Tuple<double, Vector3D, Point3D> InitialOrientation
        {
            get { return _ProfileModel.InitialOrientation; }
        }

        public Tuple<LinearDirection, Point3D, Point3D> CustomOrientation
        {
            get { return _ProfileModel.CustomOrientation; }
        }

        /// <summary>
        /// Tests the 3D outer curve. Command guards and the reference-point check use it as the
        /// test for whether a profile exists.
        /// </summary>
        public bool IsOuterDefined 
        { 
            get { return OuterCurve != null; } 
        }

        /// <summary>
        /// PolygonalRegions must not be null for Any to run. CanSetMaterialRegions and
        /// OnSetMaterialRegions use the same emptiness test to decide whether regions still need
        /// creating.
        /// </summary>
        public bool HasMaterialRegions
        {
            get { return PolygonalRegions.Any(); }
        }

        /// <summary>
        /// All three conditions must hold: an outer curve, at least one material region, and a 2D
        /// reference point (X, Y) inside the outer contour or on it within tolerance. IsInProfile
        /// accepts any point when no outer curve exists, but IsOuterDefined fails first in that
        /// case, so the result is false.
        /// </summary>
        public bool CanConstructTunnel 
        { 
            get 
            {
                return IsOuterDefined && HasMaterialRegions && IsInProfile(X, Y); 
            }
        }
 
        // 2D

        public IReadOnlyList<ICurve> GetAllCurves2D()
        {
            return _ProfileModel.GetAllCurves2D();
        }

        // 3D

        public IReadOnlyList<ICurve> GetAllCurves()
        {
            return _ProfileModel.GetAllCurves();
        }

        public Point3D ReferencePt2D { get { return _ProfileModel.ReferencePt2D; } }

        public Point3D ReferencePt { get { return _ProfileModel.ReferencePt; } }

        public Point3D BoxMin { get { return _ProfileModel.BoxMin; } }

        public Point3D BoxMax { get { return _ProfileModel.BoxMax; } }

        public Vector3D Up { get { return _ProfileModel.Up; } }
        
        /// <summary>
        /// Writes straight into the model. Only a real change sets _HasDefaultMaterialChanged,
        /// which enables MaterialRegionsCmd again so the new material can be applied to existing
        /// regions. The flag stays set until MaterialRegionsInitialized clears it.
        /// </summary>
        public MaterialProperty DefaultMaterial
        {
            get { return _ProfileModel.DefaultMaterial; }
            set 
            {
                if (_ProfileModel.DefaultMaterial != value)
                {
                    _ProfileModel.DefaultMaterial = value;
                    _HasDefaultMaterialChanged = true;
                    RaisePropertyChanged("DefaultMaterial");
                }
            }
        }

        /// <summary>
        /// Follows the DefaultMaterial pattern: the model is written, and
        /// _HasDefaultRegionNameChanged is set, which CanSetMaterialRegions counts as a pending
        /// change.
        /// </summary>
        public string DefaultRegionName
        {
            get
            {
                return _ProfileModel.DefaultRegionName;
            }
            set 
            {
                if (_ProfileModel.DefaultRegionName != value)
                {
                    _ProfileModel.DefaultRegionName = value;
                    _HasDefaultRegionNameChanged = true;
                    RaisePropertyChanged("DefaultRegionName");
                }    
            }
        }

        /// <summary>
        /// A new orientation type overwrites _Trend and _Plunge with that type's preset through
        /// SetTrendPlunge, which then sends the custom orientation to the model. The 3D translation
        /// fields are kept. Assigning the current value does nothing, so presets are not reapplied.
        /// This setter raises no property-changed notification of its own.
        /// </summary>
        public ProfileOrientationType ProfileOrientation
        {
            get { return _ProfileModel.ProfileOrientation; }
            set
            {               
                if (value != _ProfileModel.ProfileOrientation)
                {
                    _ProfileModel.ProfileOrientation = value;                
                    SetTrendPlunge(value);
                }       
            }
        }

        public devDept.Geometry.Plane GetOrthogonalPlane()
        {
            return _ProfileModel.GetOrthogonalPlane();
        }

        public devDept.Geometry.Plane GetProfilePlane()
        {
            return _ProfileModel.GetProfilePlane();
        }

        /// <summary>
        /// Loads a complete parametric definition into the model, taking the reference centre from
        /// the definition's 2D outer curve. The centre goes both to initialisation and to
        /// UpdateCentre2D. A null centre still reaches the model, but the explicit centre update is
        /// skipped. The notification fires only when the model reports success, so a failed load
        /// leaves the view as it was.
        /// </summary>
        public void SetProfileDefinition(TunnelProfileDefinition p)
        {
            Point3D ctr2D = Aux.TryGetCentroidInside(p.OuterCurve2D);

            bool status = _ProfileModel.InitializeWithProfileDefinition(p, ctr2D);
            
            if (status)
            {
                if (ctr2D != null)
                {
                    _ProfileModel.UpdateCentre2D(ctr2D.X, ctr2D.Y);
                }

                RaisePropertyChanged("SetProfileDefinition");
            }
        }

        /// <summary>
        /// Runs the same sequence as SetProfileDefinition but through the model's update call.
        /// SetTunnelProfile chooses this path when inner curves exist, and OnTunnelProfileDone
        /// chooses it when inner curves or an outer curve exist.
        /// </summary>
        public void UpdateProfileDefinition(TunnelProfileDefinition p)
        {                      
            Point3D ctr2D = Aux.TryGetCentroidInside(p.OuterCurve2D);

            bool status = _ProfileModel.UpdateProfileDefinition(p, ctr2D);
            
            if (status)
            {
                if (ctr2D != null)
                {
                    _ProfileModel.UpdateCentre2D(ctr2D.X, ctr2D.Y);
                }
               
                RaisePropertyChanged("UpdateProfileDefinition");
            }
        }

        /// <summary>
        /// Replaces the outer, top heading and inner curves while trying to keep the current
        /// reference centre. Working on a clone leaves the model's own point untouched until
        /// UpdateCentre2D runs. The method does nothing when the model has no reference point yet,
        /// so this path cannot set up a first profile.
        /// </summary>
        public void UpdateProfileCurves(ICurve outer2D, ICurve top2D = null, IList<ICurve> curves2D = null)
        {
            if (_ProfileModel == null ||  _ProfileModel.ReferencePt2D == null )
            {
                return;
            }

            Point3D ctr2D = _ProfileModel.ReferencePt2D.Clone() as Point3D;
            // The old centre is replaced by a freshly computed one only if it falls outside the
            // new outer curve. Example: a centre at (0, 0) and a new outer curve that is a 10 by
            // 10 square with one corner at (20, 20) leaves the old centre far outside the 0.4
            // tolerance, so a new centre is computed from the square.
            if (!IsInProfile(outer2D, ctr2D.X, ctr2D.Y))
            {
                ctr2D = Aux.TryGetCentroidInside(outer2D);
            }

            // ctr2D can be null if no centre was found. It is still handed to the model, and the
            // model's status decides whether anything follows.
            bool status = _ProfileModel.UpdateProfileCurves(outer2D, ctr2D, top2D, curves2D);

            if (status)
            {
                if (ctr2D != null)
                {
                    _ProfileModel.UpdateCentre2D(ctr2D.X, ctr2D.Y); 
                }
                RaisePropertyChanged("UpdateProfileCurves");               
            }
        }

        /// <summary>
        /// Forwards only the top heading curve, and the reference centre is not revisited. The
        /// notification raised on success carries the same name that UpdateInnerCurves raises.
        /// </summary>
        public void UpdateTopHeadingCurve(ICurve topheading2D)
        {
            if (_ProfileModel == null)
            {
                return;
            }
            bool status = _ProfileModel.UpdateTopHeadingCurve(topheading2D);

            if (status)
            {
                RaisePropertyChanged("UpdateInnerCurves");
            }
        }

        /// <summary>
        /// Replaces only the inner curves. A null model makes this a no-op, and a failed model
        /// update raises no notification.
        /// </summary>
        public void UpdateInnerCurves(List<ICurve> curves2D)
        {
            if (_ProfileModel == null)
            {
                return;
            }
            bool status = _ProfileModel.UpdateInnerCurves(curves2D);

            if (status)
            {
                RaisePropertyChanged("UpdateInnerCurves");
            }
        }

        /// <summary>
        /// CustomOrientationChanged calls this for every change of a placement or trend/plunge
        /// field. The model decides whether to accept the change, and only an accepted change
        /// notifies the view.
        /// </summary>
        public void UpdateCustomOrientation(LinearDirection ldir, Point3D pt)
        {
            bool status = _ProfileModel.UpdateCustomOrientation(ldir, pt);
            if (status)
            {
                RaisePropertyChanged("UpdateCustomOrientation");
            }
        }

        /// <summary>
        /// Installs a new outer curve with an explicit centre and both orientations. ctr2D must not
        /// be null, because it is dereferenced after success. The drawing and import paths
        /// therefore return before calling when no centre was found.
        /// </summary>
        public void SetProfileAsOuter(ICurve outer2D, Point3D ctr2D, Tuple<double, Vector3D, Point3D> init_orientation, Tuple<LinearDirection, Point3D, Point3D> custom_orientation)
        {
            bool status = _ProfileModel.UpdateOuterProfile(outer2D,ctr2D, init_orientation, custom_orientation);
            if (status)
            {
                _ProfileModel.UpdateCentre2D(ctr2D.X, ctr2D.Y); 
                RaisePropertyChanged("SetProfileAsOuter");               
            }
        }

        /// <summary>
        /// Clears both pending-change flags, which disables MaterialRegionsCmd again while regions
        /// exist, and turns draw mode off. Turning draw mode off raises DrawMode only if draw mode
        /// was on.
        /// </summary>
        public void MaterialRegionsInitialized()
        {
            _HasDefaultMaterialChanged = false;
            _HasDefaultRegionNameChanged = false;

            DrawMode = false;
        }
      
        /// <summary>
        /// Routes a model-space event. A drawn or imported outer contour goes to the draw and
        /// import handlers. A tunnel-shape outer contour goes to OnTunnelProfileDone. While point
        /// picking is on, DONE and CANCEL end the pick. Otherwise DONE, CANCEL and DELETE rebuild
        /// the curves from the items, DELETE_ALL clears the TunnelVM from the base class, and NONE
        /// only asks the view to refresh the curves. The branch order means an outer-contour event
        /// is never taken as a point pick, even while DrawPointMode is on.
        /// </summary>
        public void OnProfileGeometryChanged(ProfileChangedEventArgs args)
        {
            if (args.IsOuterContour && !args.IsTunnelShape)
            {
                // The field is set directly, so no DrawMode notification fires here. When a
                // handler later reaches DrawMode = false, that assignment does notify because the
                // field is true.
                _DrawMode = true;
                if (args.Action == MSAction.DONE)
                {
                    OnDrawProfileDone(args);
                }
                else if (args.Action == MSAction.CANCEL)
                {
                    OnDrawProfileCancel(args);
                }
                else if (args.Action == MSAction.IMPORT)
                {
                    ImportProfileModel(args);
                }                
            }
            else if (args.IsOuterContour && args.IsTunnelShape)
            {
                _DrawMode = false;
                if (args.Action == MSAction.DONE)
                {
                    OnTunnelProfileDone(args);
                }
                else if (args.Action == MSAction.CANCEL)
                {
                    OnDrawProfileCancel(args);
                }
            }
            else if (_DrawPointMode)
            {               
                if (args.Action == MSAction.DONE)
                {
                    OnSelectPathPointDone(args);
                }
                else if (args.Action == MSAction.CANCEL)
                {
                    OnSelectPathPointCancel(args);
                }
            }
            else if (args.Action == MSAction.DONE || args.Action == MSAction.CANCEL || args.Action == MSAction.DELETE)
            {
                UpdateProfileModel(args);
            }
            else if (args.Action == MSAction.DELETE_ALL)
            {
                this.TunnelVM.Clear();
            }
            else if (args.Action == MSAction.NONE)
            {
                RaisePropertyChanged("UpdateProfileCurves");
            }                                 
        }

        /// <summary>
        /// Sorts curve entities into outer, top heading and inner lists by comparing each entity's
        /// layer name with the description text of the matching LayerType value. Non-curve entities
        /// and curves on other layers are dropped. Each list is pre-sized to the entity count,
        /// which is the most it can hold. The entities list must not be null.
        /// </summary>
        private void GetProfileCurves(IList<Entity> entities, out IList<ICurve> outer_curves, out IList<ICurve> topheading_curves, out IList<ICurve> inner_curves)
        {
            // 2D
            outer_curves = new List<ICurve>(entities.Count);
            string OUTER_NAME = ((LayerType.OUTER_CURVES).GetDescription());
            topheading_curves = new List<ICurve>(entities.Count);
            string TOPHEADING_NAME = ((LayerType.TOP_HEADING_CURVES).GetDescription());
            inner_curves = new List<ICurve>(entities.Count);
            string INNERS_NAME = ((LayerType.INNER_CURVES).GetDescription());

            foreach (var e in entities)
            {
                if (e is ICurve)
                {
                    if (e.LayerName == OUTER_NAME)
                    {
                        outer_curves.Add(e as ICurve);
                    }
                    if (e.LayerName == TOPHEADING_NAME)
                    {
                        topheading_curves.Add(e as ICurve);
                    }
                    if (e.LayerName == INNERS_NAME)
                    {
                        inner_curves.Add(e as ICurve);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the profile from the full set of model-space items after an edit, a cancel or a
        /// delete. Exactly one closed curve must sit on the outer layer. Zero or several show an
        /// error and raise UpdateProfileCurves so the view redraws from the unchanged model.
        /// Example: two outer-layer lines that together close a loop are rejected here.
        /// OnDrawProfileDone, by contrast, would join them into one composite.
        /// </summary>
        private void UpdateProfileModel(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            // An empty item list is ignored without any notification.
            if (!args.Items.Any())
            {
                return;
            }
            IList<ICurve> outer_curves;
            IList<ICurve> topheading_curves;
            IList<ICurve> inner_curves;
            GetProfileCurves(args.Items, out outer_curves, out topheading_curves, out inner_curves);

            if (!outer_curves.Any() || outer_curves.Count != 1)
            {
                DXMessageBox.Show("No valid outer curve. Outer curve must be a single non-manifold closed curve", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                RaisePropertyChanged("UpdateProfileCurves");
                return;
            }
            if (!(outer_curves.First() as ICurve).IsClosed)
            {
                DXMessageBox.Show("No valid outer curve. Outer curve is not closed", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                RaisePropertyChanged("UpdateProfileCurves");
                return;
            }

            // Only the first top heading curve is used, and any others on that layer are dropped.
            // Inner curves pass through as a whole list.
            ICurve top2D = topheading_curves.Any() ? topheading_curves.First() as ICurve : null;

            UpdateProfileCurves(outer_curves.First() as ICurve, top2D, inner_curves);
        }

        /// <summary>
        /// Imports a profile from model-space items. It checks for a single closed outer curve,
        /// requires a centre, places the curve with default orientations (trend and plunge 0,
        /// references at the origin) and restyles the outer entity. It then applies the top heading
        /// and inner curves. If the event carries a profile plane, its translation goes into the 3D
        /// fields and the plane decides the orientation type.
        /// </summary>
        private void ImportProfileModel(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            if (!args.Items.Any())
            {
                return;
            }
            IList<ICurve> outer_curves;
            IList<ICurve> topheading_curves;
            IList<ICurve> inner_curves;
            GetProfileCurves(args.Items, out outer_curves, out topheading_curves, out inner_curves);

            if (!outer_curves.Any() || outer_curves.Count != 1)
            {
                DXMessageBox.Show("No valid outer curve. Outer curve must be a single non-manifold closed curve", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                RaisePropertyChanged("ImportProfileModel");
                return;
            }
            if (!(outer_curves.First() as ICurve).IsClosed)
            {
                DXMessageBox.Show("No valid outer curve. Outer curve is not closed", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                RaisePropertyChanged("ImportProfileModel");
                return;
            }
            ICurve outer2D = outer_curves.First() as ICurve;
            
            // Set Centroid location

            Point3D ctr2D = Aux.TryGetCentroidInside(outer2D);
            // Without a centre no reference point can be set, and SetProfileAsOuter would
            // dereference the null value.
            if (ctr2D == null)
            {
                DXMessageBox.Show("Check outer profile is a single connected closed curve.", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                RaisePropertyChanged("ImportProfileModel");
                return;
            }

            // Get Oriention
            LinearDirection ldir = new LinearDirection();
            ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            ldir.Trend = 0;
            ldir.Plunge = 0;

            // Set Reference Point
            Point3D pt_ref = new Point3D(0, 0, 0);
            // Lifts the 2D reference into 3D as (X, 0, Y). From the origin reference this gives
            // (0, 0, 0).
            Point3D p = new Point3D(pt_ref.X, 0, pt_ref.Y);
            Point3D pt = new Point3D(0, 0, 0);
            // Get Init Orientaiton
            Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref.Clone() as Point3D);
            // Get Custom Orientation
            Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(new LinearDirection(ldir), p.Clone() as Point3D, pt.Clone() as Point3D);

            // The as-cast relies on the outer curve also being an Entity, which holds because
            // GetProfileCurves took it from the event's entity list.
            var entity = outer2D as Entity;
            entity.Color = System.Drawing.Color.DarkRed;
            entity.ColorMethod = colorMethodType.byLayer;
            entity.LineWeight = 2;
            entity.LineWeightMethod = colorMethodType.byLayer;

            // Update ProfileModel.
            SetProfileAsOuter(outer2D, ctr2D, init_orientation, custom_orientation);

            ICurve topheading = topheading_curves.Any() ? topheading_curves.First() as ICurve : null;
            // This runs after SetProfileAsOuter, so the outer curve and its orientation are in the
            // model before the top heading and inner curves are added. The centre is recomputed
            // from the same outer curve.
            SetProfileCurves(outer_curves.First() as ICurve, topheading, inner_curves);

            // set orientation

            if (args.ProfilePlane != null)
            {
                // The translation is stored without calling CustomOrientationChanged. It reaches
                // the model only when a branch below triggers that call, either directly or
                // through a change of ProfileOrientation.
                _X3D = args.TranslatePlane.X;
                _Y3D = args.TranslatePlane.Y;
                _Z3D = args.TranslatePlane.Z;

                // A matching standard plane selects its preset through the ProfileOrientation
                // setter, which applies the preset only if the type actually changes.
                if (args.ProfilePlane == Plane.XY)
                {
                    ProfileOrientation = ProfileOrientationType.XY;
                }
                else if (args.ProfilePlane == Plane.XZ)
                {
                    ProfileOrientation = ProfileOrientationType.XZ; 
                }
                else if (args.ProfilePlane == Plane.YZ)
                {
                    ProfileOrientation = ProfileOrientationType.YZ;
                }
                else
                {
                    // For any other plane, the first three coefficients of the plane equation give
                    // its normal, which is normalised and converted to trend and plunge. Example:
                    // a normal of (0, 1, 0) gives Atan(1/0) = π/2, so the trend is 90° + 90° =
                    // 180° and the plunge is -asin(0) = 0.
                    var vv = new Vector3D(args.ProfilePlane.Equation.X, args.ProfilePlane.Equation.Y, args.ProfilePlane.Equation.Z);
                    vv.Normalize();
                    
                    (double Trend, double Plunge) = Vector3D2TrendPlunge(vv);

                    // TREND_PLUNGE is set before the computed values are written. If the type
                    // changed, SetTrendPlunge resets trend and plunge to 0, and the later writes
                    // plus CustomOrientationChanged would otherwise be overwritten by that reset.
                    ProfileOrientation = ProfileOrientationType.TREND_PLUNGE;

                    _Trend = devDept.Geometry.Utility.RadToDeg(Trend) + 90;
                    _Plunge = devDept.Geometry.Utility.RadToDeg(Plunge);

                    CustomOrientationChanged();

                }
            }    

            // This line is reached only when every check above passed. The early returns leave
            // DrawMode as it was.
            DrawMode = false;
        }

        /// <summary>
        /// Converts a unit direction into trend and plunge in radians. The plunge depends on z
        /// alone, so v must be normalised to keep Asin within [-1, 1]. An upward z gives a negative
        /// plunge: z = 1 gives -π/2, which is -90°. A zero vector returns (0, 0).
        /// </summary>
        private (double trend, double plung) Vector3D2TrendPlunge(Vector3D v)
        {
            double Trend = 0;
            double Plunge = 0;

            if (v.IsZero)
            {
                return (Trend, Plunge);
            }
            double length = v.Length;
            double x = v.X;
            double y = v.Y;
            double z = v.Z;

            Plunge = -Math.Asin(z);
            // Atan only covers one half-plane, so π is added when x is negative. Example: (-1, 0,
            // 0) gives Atan(0) = 0, then π, which is a trend of 180°. When x is 0 the division
            // gives ±infinity and Atan returns ±π/2. A vertical vector (x = y = 0) takes -π/2,
            // which the caller's 90° offset turns into the XY orientation's trend of 0.
            Trend = (x == 0 && y == 0) ? -Math.PI / 2 : Math.Atan(y / x);
            if (x < 0)
            {
                Trend += Math.PI;
            }

            return (Trend, Plunge);
        }

        /// <summary>
        /// Unlike UpdateProfileCurves, this always computes the centre from the outer curve and
        /// does not need an existing reference point, so it also works straight after a new outer
        /// curve has been set.
        /// </summary>
        private void SetProfileCurves(ICurve outer2D, ICurve top2D = null, IList<ICurve> curves2D = null)
        {
            // Set Centroid location

            Point3D ctr2D = Aux.TryGetCentroidInside(outer2D);

            bool status = _ProfileModel.UpdateProfileCurves(outer2D, ctr2D, top2D, curves2D);

            if (status)
            {
                if (ctr2D != null)
                {
                    _ProfileModel.UpdateCentre2D(ctr2D.X, ctr2D.Y);
                }
                RaisePropertyChanged("UpdateProfileCurves");
            }
        }

        #region ISequenceVM

        /// <summary>
        /// Returns false for any argument and changes nothing.
        /// </summary>
        public override bool ReApply(object args)
        {
            return false;
        }

        /// <summary>
        /// Empties the model and raises Clear. The local _X, _Y and 3D placement fields keep their
        /// values.
        /// </summary>
        public override void Clear()
        {
            _ProfileModel.Clear();
            RaisePropertyChanged("Clear");
        }

        #endregion

        #region ISequenceModel

        /// <summary>
        /// The hints come straight from the model, and this class adds none of its own.
        /// </summary>
        public HintModel ErrorHints
        {
            get
            {
                return _ProfileModel.ErrorHints;
            }
        }

        #endregion

        public Size3D GetProfileSize()
        {
            return _ProfileModel.GetProfileSize();
        }

        public double GetNominalRoundingRadius()
        {
            return _ProfileModel.GetNominalRoundingRadius();
        }

        public string ProfileName
        {
            get 
            {
                return _ProfileModel.ProfileName;
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read. It prefers the model's bounding box. Failing
        /// that, it bounds the start and end points of the outer curve's individual pieces. With
        /// neither available it returns an empty dictionary. X is the larger of the size's first
        /// two components, and Y is the larger of the second and Z. Example: components 10, 0 and 6
        /// give X = max(10, 0) = 10 and Y = max(0, 6) = 6, plus the size's Diagonal.
        /// </summary>
        public Dictionary<string, double> Dimensions
        {
            get 
            {
                Dictionary<string, double> dims = new Dictionary<string, double>();
                
                Point3D min, max;
                if (BoxMin != null && BoxMax != null)
                {
                    min = BoxMin;
                    max = BoxMax;
                }
                else if (IsOuterDefined)
                {
                    HashSet<Point3D> points = new HashSet<Point3D>();
                    // Callculate bbox
                    foreach (ICurve ic in OuterCurve2D.GetIndividualCurves())
                    {
                        points.Add(ic.StartPoint);
                        points.Add(ic.EndPoint);
                    }
                    devDept.Geometry.Utility.ComputeBoundingBox(points.ToList(), out min, out max);
                }
                else
                {
                    return dims;
                }

                Size3D size = new Size3D(min, max);
                double xspan = Math.Max(size.Point2D.X, size.Point2D.Y);
                double yspan = Math.Max(size.Point2D.Y, size.Z);
                dims.Add("X", xspan);
                dims.Add("Y", yspan);
                dims.Add("Diagonal", size.Diagonal);

                return dims;
            }
        }
            
        #region TunnelProfiler

        private RelayCommand _TunnelProfilerCmd;
        /// <summary>
        /// Created on first read and reused afterwards. The command is enabled only when the
        /// parameter is a TunnelDesignerTool and no drawing is in progress.
        /// </summary>
        public RelayCommand TunnelProfilerCmd
        {
            get
            {
                if (_TunnelProfilerCmd == null)
                {
                    _TunnelProfilerCmd = new RelayCommand(
                        p => OnTunnelProfiler(p),
                        p => CanTunnelProfiler(p)
                        );
                }
                return _TunnelProfilerCmd;
            }
        }

        private bool CanTunnelProfiler(object parameter)
        {
            return parameter is TunnelDesignerTool && !DrawMode;
        }

        /// <summary>
        /// Asks before replacing an existing outer contour, then shows the profiler dialog modally.
        /// A dialog closed without confirming, or one that yields no outer composite curve, leaves
        /// the model unchanged and only refreshes OuterType from the model.
        /// </summary>
        private void OnTunnelProfiler(object parameter)
        {
            if (IsOuterDefined)
            {
                MessageBoxResult res = DXMessageBox.Show("The outer contour is already defined. Would you like to replace it?", "Replace Outer Contour?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.No || res == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // The tool object is passed as the dialog's owner. The as-cast gives null if the
            // object is not a Window.
            var wnd = new TunnelProfileWindow(parameter as Window);
            bool? status = wnd.ShowDialog();
            // A null dialog result counts as not confirmed.
            bool dialog = status.HasValue && status.Value;
            if (!dialog)
            {
                OuterType = _ProfileModel.OuterType;
                return;
            }

            TunnelProfileModel tunnelProfile = wnd.getProfile();
            if (tunnelProfile.OuterCompositeCurve == null)
            {
                OuterType = _ProfileModel.OuterType;
                return;
            }
            //set Tunnel profile
            SetTunnelProfile(tunnelProfile);
        }

        /// <summary>
        /// First shows the new section as temporary 2D entities, then builds a second definition
        /// with default orientations (trend and plunge 0 at the origin) and loads it. The first
        /// definition is built from the parameters alone and supplies only the displayed curves.
        /// Clones are sent so the displayed entities are separate objects from the definition's
        /// curves.
        /// </summary>
        private void SetTunnelProfile(TunnelProfileModel tunnelProfile)
        {
            TunnelProfileDefinition tpf = new TunnelProfileDefinition(tunnelProfile.Parameters);

            // Display 2D Section Geometry
            List<Entity> ents = new List<Entity>();
            if (tpf.OuterCurve2D != null)
            {
                CompositeCurve e_oc = tpf.OuterCurve2D.Clone() as CompositeCurve;
                ents.Add(e_oc);
            }
            if (tpf.TopHeading2D != null)
            {
                CompositeCurve e_top = tpf.TopHeading2D.Clone() as CompositeCurve;
                ents.Add(e_top);
            }

            // The description of TEMP2D serves as the notification name, and the entity list
            // travels as the last argument.
            RaisePropertyChanged(ViewChange.TEMP2D.GetDescription(), null, ents);

            // Set Reference Point
            Point3D pt_ref = new Point3D(0, 0, 0);

            // Get Orientation
            LinearDirection ldir = new LinearDirection();
            ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            ldir.Trend = 0;
            ldir.Plunge = 0;

            Point3D p = new Point3D(pt_ref.X, 0, pt_ref.Y);
            Point3D pt = new Point3D(0, 0, 0);
            // Get Init Orientaiton
            Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref.Clone() as Point3D);
            // Get Custom Orientation
            Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(new LinearDirection(ldir), p.Clone() as Point3D, pt.Clone() as Point3D);

            // Set 3D Section Geometry
            TunnelProfileDefinition tpf_n = new TunnelProfileDefinition(tunnelProfile.Parameters, init_orientation, custom_orientation);
            // Existing inner curves select the model's update path. Otherwise the model is
            // initialised from scratch.
            if (InnerCurves.Any())
            { 
                UpdateProfileDefinition(tpf_n); 
            }
            else
            {
                SetProfileDefinition(tpf_n);                
            }
        }

        /// <summary>
        /// Handles a tunnel shape finished in the model space. When geometry already exists, the
        /// custom orientation is built from the current trend, plunge and 3D translation fields and
        /// the definition is applied as an update. Otherwise the shape starts at the origin with
        /// trend and plunge 0 and the model is initialised.
        /// </summary>
        private void OnTunnelProfileDone(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            if (!args.IsTunnelShape || args.TunnelShape == null)
            {
                return;
            }

            TunnelProfileModel tunnelProfile = args.TunnelShape;

            //set Tunnel profile
            TunnelProfileDefinition tpf = new TunnelProfileDefinition(tunnelProfile.Parameters);
                   
            // Set Reference Point
            Point3D pt_ref = new Point3D(0, 0, 0);

            Point3D p_ref = new Point3D(pt_ref.X, 0, pt_ref.Y);

            // Inner curves or an outer curve both count as existing geometry here, whereas
            // SetTunnelProfile looks at inner curves only.
            if (InnerCurves.Any() || IsOuterDefined)
            {
                //Setup Translation
                // Get Orientaiton of Path
            
                LinearDirection ldir = new LinearDirection();
                ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                // The degree fields feed DegTrend and DegPlunge in the same way
                // CustomOrientationChanged does, so the new shape takes the current placement.
                ldir.DegTrend = _Trend;
                ldir.DegPlunge = _Plunge;

                Point3D pt = new Point3D(_X3D, _Y3D, _Z3D);

                // Get Init Orientaiton
                Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref);
                // Get Custom Orientation
                Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(ldir, p_ref, pt);

                // Set 3D Section Geometry
                TunnelProfileDefinition tpf_n = new TunnelProfileDefinition(tunnelProfile.Parameters, init_orientation, custom_orientation);
                UpdateProfileDefinition(tpf_n);
            }
            else
            {
                LinearDirection ldir = new LinearDirection();
                ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                ldir.Trend = 0;
                ldir.Plunge = 0;

                Point3D p = new Point3D(0, 0, 0);                

                // Get Init Orientaiton
                Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref);
                // Get Custom Orientation
                Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(ldir, p_ref, p);


                // Set 3D Section Geometry
                TunnelProfileDefinition tpf_n = new TunnelProfileDefinition(tunnelProfile.Parameters, init_orientation, custom_orientation);
                SetProfileDefinition(tpf_n);
            }
        }
        #endregion
        #region DrawProfile

        private RelayCommand _DrawProfileCmd;
        /// <summary>
        /// Always enabled. Executing it only switches DrawMode on, and the drawn result comes back
        /// later through OnProfileGeometryChanged as an outer-contour event.
        /// </summary>
        public RelayCommand DrawProfileCmd
        {
            get
            {
                if (_DrawProfileCmd == null)
                {
                    _DrawProfileCmd = new RelayCommand(
                        p => OnDrawProfile(p),
                        p => CanDrawProfile(p)
                        );
                }
                return _DrawProfileCmd;
            }
        }

        /// <summary>
        /// While true, DONE and CANCEL events that are not outer contours are taken as the end of a
        /// point pick. Both pick handlers set it back to false.
        /// </summary>
        public bool DrawPointMode
        {
            get { return _DrawPointMode; }
            private set 
            {
                if (_DrawPointMode != value)
                {
                    _DrawPointMode = value;
                    RaisePropertyChanged("DrawPointMode");
                }
            }
        }

        private bool CanDrawProfile(object parameter)
        {
            return true;
        }
        /// <summary>
        /// Declining the replace prompt leaves DrawMode off. The existing contour is replaced only
        /// when a drawn curve later passes the checks in OnDrawProfileDone and SetDrawnProfile.
        /// </summary>
        private void OnDrawProfile(object parameter)
        {
            if (IsOuterDefined)
            {
                MessageBoxResult res = DXMessageBox.Show("The outer contour is already defined. Would you like to replace it?", "Replace Outer Contour?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res == MessageBoxResult.No || res == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            DrawMode = true;
        }

        /// <summary>
        /// Needs at least one curve with vertices on the outer layer. Several curves are joined
        /// into a CompositeCurve and must come out closed. A single curve passes through as it is,
        /// and SetDrawnProfile checks whether it is closed. Each failure here turns draw mode off
        /// and refreshes OuterType.
        /// </summary>
        private void OnDrawProfileDone(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            var entities = args.Items;
            string OUTER_NAME = (LayerType.OUTER_CURVES).GetDescription();

            // Neet to check if valid
            if (entities == null || !entities.Any( e => e.LayerName == OUTER_NAME && e is ICurve && e.Vertices.Any()))
            {
                DrawMode = false;
                OuterType = _ProfileModel.OuterType;
                return;
            }

            // create outer curve
            var ic = entities.Where(e => e.LayerName == OUTER_NAME && e is ICurve);

            // If any outer-layer curves are selected, only those are used; otherwise all of them
            // are. Example: three outer-layer curves with one selected give a one-element list and
            // no joining. With none selected, all three go on to be joined.
            var curves = ic.Any(c => c.Selected) ? ic.Where(c => c.Selected).Cast<ICurve>().ToList() : ic.Cast<ICurve>().ToList();
            if (!curves.Any())
            {
                DrawMode = false;
                OuterType = _ProfileModel.OuterType;
                return;
            }

            ICurve outer2D = curves.First() as ICurve;

            if (curves.Count() > 1)
            {                
                CompositeCurve cc = new CompositeCurve(curves);
                if (cc.IsClosed == false)
                {
                    DXMessageBox.Show("Drawn curves do not form a single closed non-manifold curve.", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                    DrawMode = false;
                    OuterType = _ProfileModel.OuterType;
                    return;
                }
                outer2D = cc;
            }

            // Set Outer Profile
            SetDrawnProfile(outer2D);

        }

        private void OnDrawProfileCancel(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            DrawMode = false;
            OuterType = _ProfileModel.OuterType;
        }

        /// <summary>
        /// Checks that the curve exists, is closed and yields a centre, then installs it as the
        /// outer profile. When an outer curve is already defined, the current trend, plunge and 3D
        /// translation are kept. Otherwise the profile is placed at the origin with trend and
        /// plunge 0.
        /// </summary>
        private void SetDrawnProfile(ICurve outer2D)
        {
            if (outer2D == null)
            {
                DXMessageBox.Show("Outer contour not defined.", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                DrawMode = false;
                OuterType = _ProfileModel.OuterType;
                return;
            }
            if (outer2D.IsClosed == false)
            {
                DXMessageBox.Show("Outer contour must be closed.", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);
                DrawMode = false;
                OuterType = _ProfileModel.OuterType;
                return;
            }           

            // Set Centroid location

            Point3D ctr2D = Aux.TryGetCentroidInside(outer2D);
            
            if (ctr2D == null)
            {
                DXMessageBox.Show("Check outer profile is a single connected closed curve.", "Outer Curve Definition", MessageBoxButton.OK, MessageBoxImage.Error);

                OuterType = _ProfileModel.OuterType;

                return;
            }          

            // Set Reference Point
            Point3D pt_ref = new Point3D(0, 0, 0);

            Point3D p_ref = new Point3D(pt_ref.X, 0, pt_ref.Y);

            // IsOuterDefined is read before SetProfileAsOuter runs, so it describes the previous
            // contour, not the one being set.
            if (IsOuterDefined)
            {
                //Setup Translation
                // Get Orientaiton of Path
               
                LinearDirection ldir = new LinearDirection();
                ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                ldir.DegTrend = _Trend;
                ldir.DegPlunge = _Plunge;

                Point3D pt = new Point3D(_X3D, _Y3D, _Z3D);

                // Get Init Orientaiton
                Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref);
                // Get Custom Orientation
                Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(ldir, p_ref, pt);

                // Update ProfileModel.
                SetProfileAsOuter(outer2D, ctr2D, init_orientation, custom_orientation);
            }
            else
            {
                LinearDirection ldir = new LinearDirection();
                ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                ldir.Trend = 0;
                ldir.Plunge = 0;

                Point3D p = new Point3D(0, 0, 0);

                // Get Init Orientaiton
                Tuple<double, Vector3D, Point3D> init_orientation = Tuple.Create(Math.PI / 2, new Vector3D(1, 0, 0), pt_ref);
                // Get Custom Orientation
                Tuple<LinearDirection, Point3D, Point3D> custom_orientation = Tuple.Create(ldir, p_ref, p);

                // Update ProfileModel.
                SetProfileAsOuter(outer2D, ctr2D, init_orientation, custom_orientation);
                
            }
            
            DrawMode = false;

        }
        #endregion
        #region Material Region Properties
        
        private RelayCommand _MaterialRegionsCmd;
        /// <summary>
        /// Enabled when an outer curve exists and either no regions exist yet or a change to the
        /// default name or material is pending.
        /// </summary>
        public RelayCommand MaterialRegionsCmd
        {
            get
            {
                if (_MaterialRegionsCmd == null)
                {
                    _MaterialRegionsCmd = new RelayCommand(p => OnSetMaterialRegions(p), p => CanSetMaterialRegions(p));
                }
                return _MaterialRegionsCmd;
            }
        }
        private bool CanSetMaterialRegions(object parameter)
        {
            return OuterCurve != null && (!PolygonalRegions.Any() || _HasDefaultRegionNameChanged || _HasDefaultMaterialChanged);
        }
        /// <summary>
        /// With no regions it asks the model to create them. With regions and a changed default
        /// material, it passes that material to the model for the regions. In every case
        /// MaterialRegionsCmd is raised afterwards.
        /// </summary>
        private void OnSetMaterialRegions(object parameter)
        {
            if (!PolygonalRegions.Any())
            {
                // Create new and Update Model Space
                string err;
                bool status = _ProfileModel.CreateMaterialRegions(out err);
                DXMessageBox.Show("Please try to simplify contour intersections." , "Unexpected Profile Geometry", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (_HasDefaultMaterialChanged)
            {
                // Update Default Material
                bool status = _ProfileModel.UpdateDefaultMaterialForRegion(DefaultMaterial);
            }

            RaisePropertyChanged("MaterialRegionsCmd");            
        }

       
        #endregion
               

        #region Public Properties

        /// <summary>
        /// The setter is private and notifies only on a change. CanTunnelProfiler reads this value,
        /// so draw mode disables the profiler command.
        /// </summary>
        public bool DrawMode
        {
            get
            {
                return _DrawMode;
            }
            private set 
            { 
                if (_DrawMode != value)
                {
                    _DrawMode = value;
                    RaisePropertyChanged("DrawMode");
                }

            }
        }
        
        /// <summary>
        /// Each change moves the model's 2D centre at once, paired with the current _Y. No check
        /// against the outer curve happens here; the IDataErrorInfo indexer reports an outside
        /// point instead. The notification name is XProfileRefPt, not X.
        /// </summary>
        public double X
        {
            get { return _X; }
            set
            {
                if (_X != value)
                {
                    _X = value;
                    _ProfileModel.UpdateCentre2D(_X, _Y);
                    RaisePropertyChanged("XProfileRefPt");
                }
            }
        }

        /// <summary>
        /// Mirrors X: the model centre moves with the current _X, and YProfileRefPt is raised.
        /// </summary>
        public double Y
        {
            get { return _Y; }
            set
            {
                if (_Y != value)
                {
                    _Y = value;
                    _ProfileModel.UpdateCentre2D(_X, _Y);
                    RaisePropertyChanged("YProfileRefPt");
                }
            }
        }

        /// <summary>
        /// Tests the point against the 2D outer curve: it passes if inside, or on the contour
        /// within 1% of the curve's length. Example: a square outline of length 40 gives a
        /// tolerance of 0.4, so a point 0.3 beyond an edge still passes. An exception from building
        /// the region or testing the point counts as outside. With no outer curve, every point is
        /// accepted.
        /// </summary>
        private bool IsInProfile(double x, double y, double z = 0)
        {
            if (!IsOuterDefined)
            {
                return true;
            }

            try
            {
                Point3D pt = new Point3D(x, y, z);

                double tol = OuterCurve2D.Length() / 100;
                Region rgn = new Region(OuterCurve2D);
                return rgn.IsPointInside(pt) || rgn.IsPointOnContour(pt, tol);
            }
            catch (Exception)
            { // In this usage Intersection can throw if point is coincident with contour
                return false;
            }
        }

        /// <summary>
        /// Runs the same test against a given curve, so a candidate curve can be checked before it
        /// is stored in the model. A null curve accepts every point.
        /// </summary>
        private bool IsInProfile(ICurve outerXY, double x, double y)
        {
            if (outerXY == null)
            {
                return true;
            }

            try
            {
                Point3D pt = new Point3D(x, y, 0);

                double tol = outerXY.Length() / 100;
                Region rgn = new Region(outerXY);
                return rgn.IsPointInside(pt) || rgn.IsPointOnContour(pt, tol);
            }
            catch (Exception)
            { // In this usage Intersection can throw if point is coincident with contour
                return false;
            }
        }


        #endregion
        // IDataErrorInfo Members
        public string Error { get { return ""; } }

        /// <summary>
        /// Both X and Y report the same message when (X, Y) lies outside the profile, so either box
        /// can show the error. Any other property name returns null, which means no error.
        /// </summary>
        public string this[string property]
        {
            get
            {
                string result = null;

                switch (property)
                {
                    case "X":
                        if (!IsInProfile(X, Y))
                        {
                            result = "Point must be in tunnel profile.";
                        }
                        break;
                    case "Y":
                        if (!IsInProfile(X, Y))
                        {
                            result = "Point must be in tunnel profile.";
                        }
                        break;
                }
                return result;
            }
        }
              
        #region RelayCommandKey

        private RelayCommandGestureKey _PathPointXCmd;
        /// <summary>
        /// Created once, but GestureKey is set to Return on every read. The command is enabled for
        /// any non-null parameter, and the handler acts only on a SpinEdit.
        /// </summary>
        public RelayCommandGestureKey PathPointXCmd
        {
            get
            {
                if (_PathPointXCmd == null)
                {
                    _PathPointXCmd = new RelayCommandGestureKey(p => OnPathPointXOptions(p), p => CanPathPointOptions(p));
                }
                _PathPointXCmd.GestureKey = Key.Return;
                return _PathPointXCmd;
            }
        }
        private bool CanPathPointOptions(object parameter)
        {
            return parameter != null;
        }
        private void OnPathPointXOptions(object parameter)
        {
            if (! (parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            X = Convert.ToDouble(xvalue);
        }

        private RelayCommandGestureKey _PathPointYCmd;
        public RelayCommandGestureKey PathPointYCmd
        {
            get
            {
                if (_PathPointYCmd == null)
                {
                    _PathPointYCmd = new RelayCommandGestureKey(p => OnPathPointYOptions(p), p => CanPathPointOptions(p));
                }
                _PathPointYCmd.GestureKey = Key.Return;
                return _PathPointYCmd;
            }
        }
        /// <summary>
        /// Counterpart of OnPathPointXOptions: it feeds the Y setter.
        /// </summary>
        private void OnPathPointYOptions(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            Y = Convert.ToDouble(xvalue);
        }
        #endregion

        #region Select Path Point

        private RelayCommand _SelectPathPointCmd;
        /// <summary>
        /// Enabled for a TunnelDesignerTool once an outer curve exists. The pick itself arrives
        /// later as a DONE or CANCEL event while DrawPointMode is on.
        /// </summary>
        public RelayCommand SelectPathPointCmd
        {
            get
            {
                if (_SelectPathPointCmd == null)
                {
                    _SelectPathPointCmd = new RelayCommand(
                        p => OnSelectPathPoint(p),
                        p => CanSelectPathPoint(p)
                        );
                }
                return _SelectPathPointCmd;
            }
        }

        private bool CanSelectPathPoint(object parameter)
        {
            return parameter is TunnelDesignerTool && IsOuterDefined;
        }

        /// <summary>
        /// Only switches point-pick mode on.
        /// </summary>
        private void OnSelectPathPoint(object parameter)
        {
            TunnelDesignerTool designTool = parameter as TunnelDesignerTool;

            DrawPointMode = true;
        }

        /// <summary>
        /// Takes the first Point entity among the items. Items with no point end the pick without a
        /// message.
        /// </summary>
        private void OnSelectPathPointDone(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            if (!args.Items.Any(e => e is devDept.Eyeshot.Entities.Point))
            {
                DrawPointMode = false;
                return;
            }

            // The Any check above guarantees that First finds a match.
            var pt = args.Items.First(e => e is devDept.Eyeshot.Entities.Point) as devDept.Eyeshot.Entities.Point;

            // Uses the same one-percent-of-length tolerance as IsInProfile. A throw from the
            // region test counts as outside.
            bool inside;
            try
            {
                double tol = OuterCurve2D.Length() / 100;
                Region rgn = new Region(OuterCurve2D);
                inside = rgn!=null &&(rgn.IsPointInside(pt?.Position) || rgn.IsPointOnContour(pt?.Position, tol));
            }
            catch (Exception)
            {
                inside = false;
            }
            if (inside)
            {
                // The model's centre moves, and the _X and _Y fields bound to the entry boxes
                // follow it.
                _X = pt.Position.X;
                _Y = pt.Position.Y;
                _ProfileModel.UpdateCentre2D(pt.Position.X, pt.Position.Y);
                RaisePropertyChanged("X");
                RaisePropertyChanged("Y");
                RaisePropertyChanged(ProfileRefPtPropertyName);
            }
            else
            {
                // A point outside the profile leaves the centre unchanged. Pick mode is still
                // turned off below, so another pick needs the command again.
                DXMessageBox.Show("Please select point within the Tunnel Profile.", "Path Start Point Definition", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            DrawPointMode = false;
        }


        private void OnSelectPathPointCancel(TDModelSpace2D.ProfileChangedEventArgs args)
        {
            DrawPointMode = false;
        }

        #endregion

        #region Profile Orientation Properties

        /// <summary>
        /// The text follows CanTranslateProfileVisibility: placement and orientation when the
        /// translation inputs are visible, orientation only otherwise.
        /// </summary>
        public string ProfilePlacementToolTip
        {
            get
            {
                if (CanTranslateProfileVisibility != Visibility.Visible)
                {
                    return "Orient tunnel profile relative to normal at path start point.";
                }
                else
                {
                    return "Place and/or orient tunnel profile in 3D space";
                }
            }
        }

        /// <summary>
        /// Visible only when the parent is a TunnelGeometryViewModel whose path type is DATA or
        /// SECTIONS. A missing path, any other path type or any other parent returns Collapsed.
        /// </summary>
        public Visibility CanTranslateProfileVisibility
        {
            get
            {
                if (ParentViewModel is TunnelGeometryViewModel)
                {
                    PathGeometryViewModel pgvm = (ParentViewModel as TunnelGeometryViewModel)?.Path;
                    if (pgvm != null && pgvm.PathType == TunnelPathType.DATA ||
                        pgvm != null && pgvm.PathType == TunnelPathType.SECTIONS)
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;

            }
        }

        /// <summary>
        /// X3D, Y3D, Z3D, Trend and Plunge share this pattern. On a change the field is stored, and
        /// the custom orientation is rebuilt at once from all five fields. These setters raise no
        /// notification themselves; UpdateCustomOrientation is raised if the model accepts the
        /// change.
        /// </summary>
        public double X3D
        {
            get
            {
                return _X3D;
            }
            set 
            {
                if (_X3D != value)
                {
                    _X3D = value;
                    CustomOrientationChanged();
                }
            }
        }

        public double Y3D
        {
            get
            { 
                return _Y3D;
            }
            set 
            {
                if (_Y3D != value)
                {
                    _Y3D = value;
                    CustomOrientationChanged();
                }
            }
        }

        public double Z3D
        {
            get
            {
                return _Z3D;
            }
            set
            {
                if (_Z3D != value)
                {
                    _Z3D = value;
                    CustomOrientationChanged();
                }
            }
        }

        public double Trend
        {
            get
            {
                return _Trend;
            }
            set 
            {
                if (_Trend != value)
                {
                    _Trend = value;
                    CustomOrientationChanged();
                }
            }
        }

        public double Plunge
        {
            get
            {
                return _Plunge;
            }
            set 
            {
                if (_Plunge != value)
                {
                    _Plunge = value;
                    CustomOrientationChanged();
                }
            }
        }

        /// <summary>
        /// Builds a vector-type direction from the degree fields and sends it to the model with the
        /// translation (X3D, Y3D, Z3D). All five values go every time, so changing one field
        /// resends the other four unchanged.
        /// </summary>
        private void CustomOrientationChanged()
        {
            // Get Orientaiton of Path
            LinearDirection ldir = new LinearDirection();
            ldir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            ldir.DegTrend = _Trend;
            ldir.DegPlunge = _Plunge;          
            
            UpdateCustomOrientation(ldir, new Point3D(X3D, Y3D, Z3D));
        }

        private RelayCommand _ProfileOrientationCmd;
        public RelayCommand ProfileOrientationCmd
        {
            get
            {
                if (_ProfileOrientationCmd == null)
                {
                    _ProfileOrientationCmd = new RelayCommand(
                        p => OnProfileOrientation(p),
                        p => CanProfileOrientation(p)
                        );
                }
                return _ProfileOrientationCmd;
            }
        }

        /// <summary>
        /// Enabled only when an outer curve exists.
        /// </summary>
        private bool CanProfileOrientation(object parameter)
        {
            return IsOuterDefined;
        }

        private void OnProfileOrientation(object parameter)
        {
        }

        /// <summary>
        /// Presets in degrees: XY is trend 0 and plunge -90, XZ is 0 and 0, YZ is 90 and 0, and
        /// TREND_PLUNGE resets to 0 and 0. Any other value leaves the fields as they are. The
        /// fields are written directly, not through the Trend and Plunge setters, so only the final
        /// CustomOrientationChanged call reaches the model.
        /// </summary>
        private void SetTrendPlunge(ProfileOrientationType v)
        {
            switch (v)
            {
                case ProfileOrientationType.XY:
                    {
                        _Trend = 0;
                        _Plunge = -90;
                        break;
                    }
                case ProfileOrientationType.XZ:
                    {
                        _Trend = 0;
                        _Plunge = 0;
                        break;
                    }
                case ProfileOrientationType.YZ:
                    {
                        _Trend = 90;
                        _Plunge = 0;
                        break;
                    }
                case ProfileOrientationType.TREND_PLUNGE:
                    {
                        _Trend = 0;
                        _Plunge = 0;
                        break;
                    }
            }
            CustomOrientationChanged();
        }
      

        private RelayCommandGestureKey _X3DCmd;
        /// <summary>
        /// Follows the PathPointXCmd pattern: Return is the gesture key, and a SpinEdit value goes
        /// to the X3D setter.
        /// </summary>
        public RelayCommandGestureKey X3DCmd
        {
            get
            {
                if (_X3DCmd == null)
                {
                    _X3DCmd = new RelayCommandGestureKey(p => OnX3D(p), p => p != null);
                }
                _X3DCmd.GestureKey = Key.Return;
                return _X3DCmd;
            }
        }
        private void OnX3D(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            X3D = Convert.ToDouble(xvalue);
        }

        private RelayCommandGestureKey _Y3DCmd;
        /// <summary>
        /// Same pattern, feeding the Y3D setter.
        /// </summary>
        public RelayCommandGestureKey Y3DCmd
        {
            get
            {
                if (_Y3DCmd == null)
                {
                    _Y3DCmd = new RelayCommandGestureKey(p => OnY3D(p), p => p != null);
                }
                _Y3DCmd.GestureKey = Key.Return;
                return _Y3DCmd;
            }
        }
        private void OnY3D(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            Y3D = Convert.ToDouble(xvalue);
        }

        private RelayCommandGestureKey _Z3DCmd;
        /// <summary>
        /// Same pattern, feeding the Z3D setter.
        /// </summary>
        public RelayCommandGestureKey Z3DCmd
        {
            get
            {
                if (_Z3DCmd == null)
                {
                    _Z3DCmd = new RelayCommandGestureKey(p => OnZ3D(p), p => p != null);
                }
                _Z3DCmd.GestureKey = Key.Return;
                return _Z3DCmd;
            }
        }

        private void OnZ3D(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;

            Z3D = Convert.ToDouble(xvalue);
        }

        private RelayCommandGestureKey _TrendCmd;
        /// <summary>
        /// Same pattern, feeding the Trend setter, which takes degrees.
        /// </summary>
        public RelayCommandGestureKey TrendCmd
        {
            get
            {
                if (_TrendCmd == null)
                {
                    _TrendCmd = new RelayCommandGestureKey(p => OnTrend(p), p => p != null);
                }
                _TrendCmd.GestureKey = Key.Return;
                return _TrendCmd;
            }
        }

        private void OnTrend(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            Trend = Convert.ToDouble(xvalue);
        }

        private RelayCommandGestureKey _PlungeCmd;
        /// <summary>
        /// Same pattern, feeding the Plunge setter, which takes degrees.
        /// </summary>
        public RelayCommandGestureKey PlungeCmd
        {
            get
            {
                if (_PlungeCmd == null)
                {
                    _PlungeCmd = new RelayCommandGestureKey(p => OnPlunge(p), p => p != null);
                }
                _PlungeCmd.GestureKey = Key.Return;
                return _PlungeCmd;
            }
        }
        private void OnPlunge(object parameter)
        {
            if (!(parameter is SpinEdit))
            {
                return;
            }
            var xvalue = (parameter as SpinEdit).Value;
            Plunge = Convert.ToDouble(xvalue);
        }
        #endregion
        #region private fields

        /// <summary>
        /// Set once in the constructor and read by every pass-through member.
        /// </summary>
        private ProfileGeometryModel _ProfileModel;
        /// <summary>
        /// Pending-change flags set by the DefaultRegionName and DefaultMaterial setters.
        /// MaterialRegionsInitialized is the only method that clears them.
        /// </summary>
        private bool _HasDefaultRegionNameChanged = false;
        private bool _HasDefaultMaterialChanged = false;

        /// <summary>
        /// Local copy of the 2D reference centre, written by the constructor, by the X and Y
        /// setters and by point picking.
        /// </summary>
        private double _X, _Y;
        /// <summary>
        /// OnProfileGeometryChanged also writes this field directly, bypassing the notifying
        /// setter.
        /// </summary>
        private bool _DrawMode = false;
        private bool _DrawPointMode = false;

        /// <summary>
        /// The profile's 3D translation, plus its trend and plunge in degrees.
        /// CustomOrientationChanged builds the custom orientation from these fields.
        /// </summary>
        private double _X3D, _Y3D, _Z3D;
        private double _Trend;
        private double _Plunge;
        #endregion
 
    }
}
