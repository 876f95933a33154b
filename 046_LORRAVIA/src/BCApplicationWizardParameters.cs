/*
 * Holds the settings of the BC application wizard: the shape kind (box, cylinder or polyline) with
 * one parameter object per kind, the view direction, the projection mode, the placement
 * (translation, rotation, anchor) and the target node ids. Most geometry requests map view to a
 * plane and forward to whichever of rectangular, circle or polyline matches mode. getBlankEntity
 * first pushes the shared translation, rotation and anchor down into all three shape objects.
 * Setting bc_application_mode also resets view and projection direction. Write and Read store the
 * fields in one fixed order that must stay matched.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace LORRAVIA {
    public class BCApplicationWizardParameters: INotifyPropertyChanged {
        public static string not_direct_host = "not_direct_host";
        public BCGeometryApplicationMode mode { get; set; }
        public Vector3D projection_plane_direction { get; set; }
        /// <summary>
        /// Backing store for view; assigning it directly skips the change notification.
        /// </summary>
        private BCGeometryApplicationDirection view_ { get; set; }
        /// <summary>
        /// Raises PropertyChanged only on a real change, so assigning the current view again
        /// notifies nobody.
        /// </summary>
        public BCGeometryApplicationDirection view {
            set {
                if(value != view_) {
                    view_ = value;
                    OnPropertyChanged("view");
                }
            }
            get {
                return view_;
            }
        }
        public bool spill { get; set; }
        private bool is_custom_anchor_ = false;
        /// <summary>
        /// Notifies like view, only when the value actually changes; the constructor sets it to
        /// true.
        /// </summary>
        public bool is_custom_anchor {
            get {
                return is_custom_anchor_;
            }
            set {
                if(value != is_custom_anchor_) {
                    is_custom_anchor_ = value;
                    OnPropertyChanged("is_custom_anchor");
                }
            }
        }
        public double anchor_x { get; set; }
        public double anchor_y { get; set; }
        /// <summary>
        /// TerrainProjection and HorizontalPlaneElevation both reset the direction to +Z and the
        /// view to Top, which can raise a view change. ArbitraryPlane switches view to Custom but
        /// leaves projection_plane_direction as it was. Any other value is only stored.
        /// </summary>
        private BCGeometryProjectionMode bc_application_mode_ = BCGeometryProjectionMode.TerrainProjection;
        public BCGeometryProjectionMode bc_application_mode {
            set {
                if(value == BCGeometryProjectionMode.TerrainProjection) {
                    projection_plane_direction = new Vector3D(0, 0, 1);
                    view = BCGeometryApplicationDirection.Top;
                } else if(value == BCGeometryProjectionMode.HorizontalPlaneElevation) {
                    projection_plane_direction = new Vector3D(0, 0, 1);
                    view = BCGeometryApplicationDirection.Top;
                } else if(value == BCGeometryProjectionMode.ArbitraryPlane) {
                    this.view = BCGeometryApplicationDirection.Custom;
                }
                bc_application_mode_ = value;
            }
            get {
                return bc_application_mode_;
            }
        }
        /// <summary>
        /// Reads no instance state. app stays TerrainProjection and false is returned for a null
        /// description or one that EnumViewConverter does not resolve; otherwise the resolved value
        /// is cast and true returned.
        /// </summary>
        public bool TryGetApplicationFromDescription(string description, out BCGeometryProjectionMode app) {
            app = BCGeometryProjectionMode.TerrainProjection;
            if(description != null) {
                var type = typeof(BCGeometryProjectionMode);
                var maybe_enum_value = EnumViewConverter.GetEnumValue(type, description);
                if(maybe_enum_value != null) {
                    app = (BCGeometryProjectionMode)maybe_enum_value;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes the value to the points of all three shapes, not only the active one.
        /// </summary>
        public void setCommonValueForAll(double val) {
            foreach(var rc in polyline.points) {
                rc.CommonValue = val;
            }
            foreach(var rc in circle.points) {
                rc.CommonValue = val;
            }
            foreach(var rc in rectangular.points) {
                rc.CommonValue = val;
            }
        }
        /// <summary>
        /// Getter returns the live collection of the active shape, so edits through it change that
        /// shape; any other mode gives null.
        /// </summary>
        public ObservableCollection<BCPoint> points {
            get {
                switch(mode) {
                    case BCGeometryApplicationMode.Box:
                        return rectangular.points;
                    case BCGeometryApplicationMode.Cylinder:
                        return circle.points;
                    case BCGeometryApplicationMode.Polyline:
                        return polyline.points;
                    default:
                        return null;
                }
            }
            // Copies at most getNumVisiblePoints entries, but a polyline takes every incoming
            // point. Example: in Cylinder mode 20 points keep the first 16, and in Box mode 3
            // points keep 3. A null value stores an empty collection, and a mode outside the three
            // stores nothing.
            set {
                int num_copy = 0;
                if(value != null) {
                    num_copy = Math.Min(this.getNumVisiblePoints(), value.Count);
                    if(mode == BCGeometryApplicationMode.Polyline) {
                        num_copy = value.Count;
                    }
                }
                List<BCPoint> points = new List<BCPoint>();
                for(int i = 0; i < num_copy; i++) {
                    points.Add(value[i]);
                }
                switch(mode) {
                    case BCGeometryApplicationMode.Box:
                        rectangular.points = new ObservableCollection<BCPoint>(points);
                        break;
                    case BCGeometryApplicationMode.Cylinder:
                        circle.points = new ObservableCollection<BCPoint>(points);
                        break;
                    case BCGeometryApplicationMode.Polyline:
                        polyline.points = new DelayedObservableCollection<BCPoint>(points);
                        break;
                }
            }
        }
        /// <summary>
        /// Box and Cylinder are always accepted. A polyline needs more than one distinct point,
        /// judged by BCPoint equality, and an absolute polygon area above 0.01; three collinear
        /// points have area 0 and fail.
        /// </summary>
        public bool isValidShape() {
            bool valid = true;
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    valid = true;
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    valid = true;
                    break;
                case BCGeometryApplicationMode.Polyline:
                    var pts3d = new List<Point3D>();
                    foreach(var each in polyline.points) {
                        pts3d.Add(new Point3D(each.point.X, each.point.Y, each.point.Z));
                    }
                    var area = Math.Abs(Utility.PolygonArea(pts3d));
                    valid = polyline.points.Distinct().Count() > 1 && area > 0.01;
                    break;
            }
            return valid;
        }
        /// <summary>
        /// Box gives 4, Cylinder 16, Polyline its current point count, and any other mode 4.
        /// </summary>
        public int getNumVisiblePoints() {
            int number_of_points = 4;
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    number_of_points = 4;
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    number_of_points = 16;
                    break;
                case BCGeometryApplicationMode.Polyline:
                    number_of_points = polyline.points.Count;
                    break;
            }
            return number_of_points;
        }
        public string geom_node_id { get; set; }
        public List<string> geom_node_ids { get; set; }
        public string imprint_operand_node_id { get; set; }
        public BCCircleParams circle { get; set; }
        public BCRectangularParams rectangular { get; set; }
        public BCPolylineParams polyline { get; set; }
        public BCGeometrySpacingMode bc_spacing_mode { get; set; }

        /// <summary>
        /// The shape parameter objects are created first because later members reach into them.
        /// Assigning bc_application_mode after the direction and view re-sets them to the same +Z
        /// and Top values.
        /// </summary>
        public BCApplicationWizardParameters() {
            circle = new BCCircleParams();
            rectangular = new BCRectangularParams();
            polyline = new BCPolylineParams();
            is_custom_anchor = true;
            anchor_x = 0.0;
            anchor_y = 0.0;
            mode = BCGeometryApplicationMode.Box;
            view = BCGeometryApplicationDirection.Top;
            translation = new Point3D(0, 0, 0);
            rotation = new Point3D(0, 0, 0);
            rotation_vec = new LinearDirection();
            rotation_vec.DegTrend = 0.0;
            rotation_vec.DegPlunge = -90.0;
            projection_plane_direction = new Vector3D(0, 0, 1);
            bc_application_mode = BCGeometryProjectionMode.TerrainProjection;
            geom_node_ids = new List<string>();
            bc_spacing_mode = BCGeometrySpacingMode.Unprojected;

            pattern_angle = 0.0;
            pattern_offset = new Point3D(0.0, 0.0);
        }
        public double pattern_angle { get; set; }
        /// <summary>
        /// Get-only, so it is replaced only in the constructors; Read changes its coordinates in
        /// place.
        /// </summary>
        public Point3D pattern_offset { get; }
        /// <summary>
        /// Returns a fresh copy, so changing the result leaves projection_plane_direction
        /// untouched.
        /// </summary>
        public Vector3D search_direction {
            get {
                return new Vector3D(projection_plane_direction.X, projection_plane_direction.Y, projection_plane_direction.Z);
            }
        }
        /// <summary>
        /// Negated copy of projection_plane_direction: (0,0,1) gives (0,0,-1).
        /// </summary>
        public Vector3D conter_serach_direction {
            get {
                return new Vector3D(-projection_plane_direction.X, -projection_plane_direction.Y, -projection_plane_direction.Z);
            }
        }
        public Point3D translation { get; set; }
        public LinearDirection rotation_vec { get; set; }
        public Point3D rotation { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so a subscriber removed in
        /// between cannot make the call hit null.
        /// </summary>
        protected void OnPropertyChanged(string name) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if(handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        /// <summary>
        /// Forwards to the active shape without syncing placement or choosing a plane; any other
        /// mode returns null.
        /// </summary>
        public Entity getBlank2DEntity() {
            Entity entity = null;
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    entity = this.rectangular.getBlank2DEntity();
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    entity = this.circle.getBlank2DEntity();
                    break;
                case BCGeometryApplicationMode.Polyline:
                    entity = this.polyline.getBlank2DEntity();
                    break;
            }
            return entity;
        }
        /// <summary>
        /// Top and any view not listed keep Plane.XY, and Custom builds the plane from
        /// rotation_vec.Vector. This mapping is repeated in getBlankEntity, so both must change
        /// together. Unlike getBlankEntity, translation, rotation and anchor are not pushed to the
        /// shapes first.
        /// </summary>
        public List<ICurve> getOuterPolyline() {
            List<ICurve> entity = null;
            Plane pl = Plane.XY;
            if(view == BCGeometryApplicationDirection.Bottom) {
                pl = Plane.YX;
            } else if(view == BCGeometryApplicationDirection.Left) {
                pl = Plane.YZ;
            } else if(view == BCGeometryApplicationDirection.Right) {
                pl = Plane.ZY;
            } else if(view == BCGeometryApplicationDirection.Front) {
                pl = Plane.XZ;
            } else if(view == BCGeometryApplicationDirection.Back) {
                pl = Plane.ZX;
            } else if(view == BCGeometryApplicationDirection.Custom) {
                pl = new Plane(this.rotation_vec.Vector);
            }
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    entity = this.rectangular.getOuterPolyline(pl);
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    entity = this.circle.getOuterPolyline(pl);
                    break;
                case BCGeometryApplicationMode.Polyline:
                    entity = this.polyline.getOuterPolyline(pl);
                    break;
            }
            return entity;
        }
        /// <summary>
        /// Plane-free variant that simply forwards to the active shape.
        /// </summary>
        public List<ICurve> getOuter2DPolyline() {
            List<ICurve> entity = null;
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    entity = this.rectangular.getOuter2DPolyline();
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    entity = this.circle.getOuter2DPolyline();
                    break;
                case BCGeometryApplicationMode.Polyline:
                    entity = this.polyline.getOuter2DPolyline();
                    break;
            }
            return entity;
        }
        /// <summary>
        /// Copies translation and rotation into new Point3D objects for each shape, so later edits
        /// on either side stay separate, and copies the anchor values. It then picks the plane as
        /// getOuterPolyline does. Only the box entity is regenerated here; cylinder and polyline
        /// entities are returned as the shape built them.
        /// </summary>
        public Entity getBlankEntity() {
            Entity entity = null;
            this.rectangular.translation = new Point3D(translation.X, translation.Y, translation.Z);
            this.rectangular.rotation = new Point3D(rotation.X, rotation.Y, rotation.Z);
            this.circle.translation = new Point3D(translation.X, translation.Y, translation.Z);
            this.circle.rotation = new Point3D(rotation.X, rotation.Y, rotation.Z);
            this.polyline.translation = new Point3D(translation.X, translation.Y, translation.Z);
            this.polyline.rotation = new Point3D(rotation.X, rotation.Y, rotation.Z);
            this.rectangular.anchor_x = anchor_x;
            this.rectangular.anchor_y = anchor_y;
            this.circle.anchor_x = anchor_x;
            this.circle.anchor_y = anchor_y;
            this.polyline.anchor_x = anchor_x;
            this.polyline.anchor_y = anchor_y;
            Plane pl = Plane.XY;
            if(view == BCGeometryApplicationDirection.Bottom) {
                pl = Plane.YX;
            } else if(view == BCGeometryApplicationDirection.Left) {
                pl = Plane.YZ;
            } else if(view == BCGeometryApplicationDirection.Right) {
                pl = Plane.ZY;
            } else if(view == BCGeometryApplicationDirection.Front) {
                pl = Plane.XZ;
            } else if(view == BCGeometryApplicationDirection.Back) {
                pl = Plane.ZX;
            } else if(view == BCGeometryApplicationDirection.Custom) {
                pl = new Plane(this.rotation_vec.Vector);
            }
            switch(mode) {
                case BCGeometryApplicationMode.Box:
                    entity = this.rectangular.getBlankEntity(pl);
                    entity.Regen(0);
                    break;
                case BCGeometryApplicationMode.Cylinder:
                    entity = this.circle.getBlankEntity(pl);
                    break;
                case BCGeometryApplicationMode.Polyline:
                    entity = this.polyline.getBlankEntity(pl);
                    break;
            }
            if(entity == null) { return null; }
            return entity;
        }

        /// <summary>
        /// Builds new points, vectors and lists, so the copy shares no mutable state with other.
        /// rotation_vec is rebuilt from other's X, Y and Z into a new Vector.
        /// </summary>
        public BCApplicationWizardParameters(BCApplicationWizardParameters other) {
            this.circle = new BCCircleParams(other.circle);
            this.rectangular = new BCRectangularParams(other.rectangular);
            this.polyline = new BCPolylineParams(other.polyline);
            this.mode = other.mode;
            this.view = other.view;
            this.spill = other.spill;
            this.translation = new Point3D(other.translation.X, other.translation.Y, other.translation.Z);
            this.rotation = new Point3D(other.rotation.X, other.rotation.Y, other.rotation.Z);
            this.projection_plane_direction = new Vector3D(other.projection_plane_direction.X, other.projection_plane_direction.Y, other.projection_plane_direction.Z);
            // Stored through the backing field, so the copied view and direction are kept as they
            // are.
            this.bc_application_mode_ = other.bc_application_mode;
            this.rotation_vec = new LinearDirection();
            this.rotation_vec.Vector = new Vector3D(other.rotation_vec.X, other.rotation_vec.Y, other.rotation_vec.Z);
            this.geom_node_ids = new List<string>(other.geom_node_ids);
            this.pattern_angle = other.pattern_angle;
            this.pattern_offset = new Point3D(other.pattern_offset.X, other.pattern_offset.Y, other.pattern_offset.Z);
            this.bc_spacing_mode = other.bc_spacing_mode;
            is_custom_anchor = other.is_custom_anchor;
            anchor_x = other.anchor_x;
            anchor_y = other.anchor_y;
        }

        /// <summary>
        /// Writes one nested object named bc_application_prop. The order is four enums as ints,
        /// spill, four triples of doubles, two node ids, the counted id list, the three shape
        /// blocks, the pattern angle and offset, then the anchor. Enums are stored by number, so
        /// renumbering their members changes how saved data reads back.
        /// </summary>
        public void Write(SerialHierarchicalObjectElement obj) {
            SerialHierarchicalObjectElement this_obj = obj.beginWriteNewObject("bc_application_prop");
            this_obj.Write((int)bc_application_mode);
            this_obj.Write((int)mode);
            this_obj.Write((int)view);
            this_obj.Write((int)bc_spacing_mode);
            this_obj.Write(spill);

            this_obj.Write(translation.X);
            this_obj.Write(translation.Y);
            this_obj.Write(translation.Z);

            this_obj.Write(rotation.X);
            this_obj.Write(rotation.Y);
            this_obj.Write(rotation.Z);

            this_obj.Write(rotation_vec.X);
            this_obj.Write(rotation_vec.Y);
            this_obj.Write(rotation_vec.Z);

            this_obj.Write(projection_plane_direction.X);
            this_obj.Write(projection_plane_direction.Y);
            this_obj.Write(projection_plane_direction.Z);

            // A null id is saved as "none", and Read returns that string rather than null.
            if(geom_node_id == null) {
                this_obj.Write("none");
            } else {
                this_obj.Write(geom_node_id);
            }
            
            if(imprint_operand_node_id == null) {
                this_obj.Write("none");
            } else {
                this_obj.Write(imprint_operand_node_id);
            }

            // The count comes first so Read knows how many strings follow.
            this_obj.Write(geom_node_ids.Count);
            for(int i = 0; i < geom_node_ids.Count; i++) {
                this_obj.Write(geom_node_ids[i]);
            }

            circle.Write(this_obj);
            rectangular.Write(this_obj);
            polyline.Write(this_obj);

            this_obj.Write(pattern_angle);
            this_obj.Write(pattern_offset.X);
            this_obj.Write(pattern_offset.Y);
            this_obj.Write(pattern_offset.Z);

            this_obj.Write(anchor_x);
            this_obj.Write(anchor_y);
            this_obj.Write(is_custom_anchor);

            obj.endWriteNewObject();
        }
        /// <summary>
        /// Must consume exactly the sequence Write produces. bc_application_mode goes through its
        /// setter and resets view and direction, but the view and direction read afterwards
        /// overwrite them. Point and vector fields are updated in place, so they must already
        /// exist, as both constructors ensure. Node ids are appended to the current list.
        /// </summary>
        [SuppressMessage("Critical Bug", "S3385", Justification = "<Pending>")]
        public void Read(SerialHierarchicalObjectElement obj) {
            SerialHierarchicalObjectElement this_obj = obj.ReadObjectElement(null);
            bc_application_mode = (BCGeometryProjectionMode)this_obj.ReadInt32();
            mode = (BCGeometryApplicationMode)this_obj.ReadInt32();
            view = (BCGeometryApplicationDirection)this_obj.ReadInt32();
            bc_spacing_mode = (BCGeometrySpacingMode)this_obj.ReadInt32();
            spill = this_obj.ReadBoolean();

            translation.X = this_obj.ReadDouble();
            translation.Y = this_obj.ReadDouble();
            translation.Z = this_obj.ReadDouble();

            rotation.X = this_obj.ReadDouble();
            rotation.Y = this_obj.ReadDouble();
            rotation.Z = this_obj.ReadDouble();

            rotation_vec.X = this_obj.ReadDouble();
            rotation_vec.Y = this_obj.ReadDouble();
            rotation_vec.Z = this_obj.ReadDouble();

            projection_plane_direction.X = this_obj.ReadDouble();
            projection_plane_direction.Y = this_obj.ReadDouble();
            projection_plane_direction.Z = this_obj.ReadDouble();

            geom_node_id = this_obj.ReadString();
            imprint_operand_node_id = this_obj.ReadString();

            Int32 count = this_obj.ReadInt32();
            for(int i = 0; i < count; i++) {
                geom_node_ids.Add(this_obj.ReadString());
            }

            circle.Read(this_obj);
            rectangular.Read(this_obj);
            polyline.Read(this_obj);

            pattern_angle = this_obj.ReadDouble();
            pattern_offset.X = this_obj.ReadDouble();
            pattern_offset.Y = this_obj.ReadDouble();
            pattern_offset.Z = this_obj.ReadDouble();

            anchor_x = this_obj.ReadDouble();
            anchor_y = this_obj.ReadDouble();
            is_custom_anchor = this_obj.ReadBoolean();
        }
        #region updates & translation
        /// <summary>
        /// Sets rotation_vec to the equation of the plane matching the view; Custom and any
        /// unlisted view fall to the default branch and get Plane.XY.
        /// </summary>
        public void UpdatePlane() {
            switch(view) {
                case BCGeometryApplicationDirection.Top:
                    rotation_vec.Vector = Plane.XY.Equation;
                    break;
                case BCGeometryApplicationDirection.Bottom:
                    rotation_vec.Vector = Plane.YX.Equation;
                    break;
                case BCGeometryApplicationDirection.Left:
                    rotation_vec.Vector = Plane.YZ.Equation;
                    break;
                case BCGeometryApplicationDirection.Right:
                    rotation_vec.Vector = Plane.ZY.Equation;
                    break;
                case BCGeometryApplicationDirection.Front:
                    rotation_vec.Vector = Plane.XZ.Equation;
                    break;
                case BCGeometryApplicationDirection.Back:
                    rotation_vec.Vector = Plane.ZX.Equation;
                    break;
                default:
                    rotation_vec.Vector = Plane.XY.Equation;
                    break;
            }
        }
        /// <summary>
        /// Sets only rotation.X to the angle in degrees of the vector from point to translation
        /// within the view's plane, negated for Bottom, Right and Back. Example, Top view:
        /// translation (0,0,0) and point (-1,-1,0) give Atan2(1,1) = 45°. Custom leaves rotation
        /// unchanged.
        /// </summary>
        public void UpdateRotation(Point3D point) {
            switch(view) {
                case BCGeometryApplicationDirection.Top:
                    rotation.X = Math.Atan2(translation.Y - point.Y, translation.X - point.X) / Math.PI * 180.0f;
                    break;
                case BCGeometryApplicationDirection.Bottom:
                    rotation.X = -Math.Atan2(translation.Y - point.Y, translation.X - point.X) / Math.PI * 180.0f;
                    break;
                case BCGeometryApplicationDirection.Left:
                    rotation.X = Math.Atan2(translation.Z - point.Z, translation.Y - point.Y) / Math.PI * 180.0f;
                    break;
                case BCGeometryApplicationDirection.Right:
                    rotation.X = -Math.Atan2(translation.Z - point.Z, translation.Y - point.Y) / Math.PI * 180.0f;
                    break;
                case BCGeometryApplicationDirection.Front:
                    rotation.X = Math.Atan2(translation.Z - point.Z, translation.X - point.X) / Math.PI * 180.0f;
                    break;
                case BCGeometryApplicationDirection.Back:
                    rotation.X = -Math.Atan2(translation.Z - point.Z, translation.X - point.X) / Math.PI * 180.0f;
                    break;
            }
        }
        /// <summary>
        /// Copies coordinates into the existing translation object, so no reference to point is
        /// kept.
        /// </summary>
        public void UpdateTranslation(Point3D point) {
            translation.X = point.X;
            translation.Y = point.Y;
            translation.Z = point.Z;
        }
        #endregion
    }
}
