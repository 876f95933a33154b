/*
 * Holds property data for a slope limit region. The region has a limit type (completely inside,
 * completely outside or intersects) and is bounded either by a box with a rotation or by Z limits
 * over a plan projection. The constructors and copyProperties fill these fields, and Clone goes
 * through the copying constructor. fromXML and toXML store each field under its own key, with the
 * rotation matrix written entry by entry, and getSlopeLimitColor supplies a display colour per
 * limit type.
 */
using LORRAVIA;
using System;
using System.Windows.Media;
using System.ComponentModel;
using devDept.Geometry;

namespace Slide3
{
    public class SlopeLimitData : PropertyData
    {
        public const string SLOPE_LIMIT_STRING = "Slope Limit";

        /// <summary>
        /// copyProperties shares box_min and box_max instead of copying them, so changing one of
        /// these points in place also changes every copy made from it.
        /// </summary>
        public Point3D box_min = new devDept.Geometry.Point3D();
        public Point3D box_max = new devDept.Geometry.Point3D();
        /// <summary>
        /// The rotation is read and written as individual matrix entries, and fromXML replaces it
        /// with a new Transformation.
        /// </summary>
        public devDept.Geometry.Transformation Rotation = new devDept.Geometry.Transformation();
        /// <summary>
        /// max_z defaults to 20 and min_z to 0 until a constructor, copyProperties or fromXML sets
        /// them.
        /// </summary>
        private double _max_z = 20;

        // Instead of box, use Z min max limits and 2D plan view projection
        public bool plan_projection { get; set; } = true;

        public enum SlopeLimitType
        {
            [DescriptionWithFileLabel("Completely Inside", "CompletelyInside")]
            SLOPE_LIMIT_INSIDE = 0,
            [DescriptionWithFileLabel("Completely Outside", "CompletelyOutside")]
            SLOPE_LIMIT_OUTSIDE = 1,
            [DescriptionWithFileLabel("Intersects", "Intersects")]
            SLOPE_LIMIT_INTERSECTING = 2,
        };

        /// <summary>
        /// The base gets an empty name, and Name is then set to "Slope Limit"; the limit type
        /// defaults to Completely Inside.
        /// </summary>
        public SlopeLimitData()
            : base("", Color.FromArgb(255, 0, 0, 0), SlopeLimitData.SLOPE_LIMIT_STRING)
        {
            this.FileLabel = this.GetName();
            this.LimitType = global::Slide3.SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE;
            this.Name = GetName();
        }

        /// <summary>
        /// Keeps the given name, while the box, Z limits and rotation keep their defaults.
        /// </summary>
        public SlopeLimitData(string name, Color color, SlopeLimitType limit_type)
            : base(name, color, SlopeLimitData.SLOPE_LIMIT_STRING)
        {
            this.FileLabel = this.GetName();
            this.LimitType = limit_type;
        }

        public SlopeLimitData(string name, Color color, SlopeLimitType limit_type, double minZ, double maxZ, bool planProjection, bool zLimits)
            : base(name, color, SlopeLimitData.SLOPE_LIMIT_STRING)
        {
            this.FileLabel = this.GetName();
            this.LimitType = limit_type;
            this.min_z = minZ;
            this.max_z = maxZ;
            this.plan_projection = planProjection;
            this.z_limits = zLimits;
        }

        /// <summary>
        /// Copies name, colour, type, limit type, box, Z limits, projection flag and rotation, so
        /// Clone returns a region with the same extents.
        /// </summary>
        public SlopeLimitData(SlopeLimitData w)
            : base(w.Name, w.Colour, w.PropertyType)
        {
            this.FileLabel = this.GetName();
            this.LimitType = w.LimitType;
            copyProperties(w);
        }

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/geometry/polygon.ico";
        }

        /// <summary>
        /// Does nothing for other property types. The rotation is cloned only when the source has
        /// one, so a null source rotation leaves this object's own rotation in place.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is SlopeLimitData)) return;
            SlopeLimitData other_data = other as SlopeLimitData;
            LimitType = other_data.LimitType;
            box_min = other_data.box_min;
            box_max = other_data.box_max;
            min_z = other_data.min_z;
            max_z = other_data.max_z;
            plan_projection = other_data.plan_projection;
            z_limits = other_data.z_limits;
            if (other_data.Rotation != null)
                Rotation = other_data.Rotation.Clone() as devDept.Geometry.Transformation;
        }

        public override Object Clone()
        {
            return new SlopeLimitData(this);
        }

        public override void fromXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xUDSData, xDoc);
            // Each read falls back to the field's current value when its key is absent, so a
            // partial element keeps the defaults. The limit type is stored by its file label, for
            // example "CompletelyInside".
            String limitTypeLabel = xUDSData.Item("LimitType", EnumViewConverter.GetEnumFileLabel(LimitType));
            this.LimitType = (SlopeLimitData.SlopeLimitType) EnumViewConverter.GetEnumValueFromFileLabel(typeof(SlopeLimitType), limitTypeLabel);
            this.box_min = xUDSData.Item("box_min", box_min);
            this.box_max = xUDSData.Item("box_max", box_max);
            this.min_z = xUDSData.Item("min_z", min_z);
            this.max_z = xUDSData.Item("max_z", max_z);
            this.plan_projection = xUDSData.Item("plan_projection", plan_projection);
            this.z_limits = xUDSData.Item("z_limits", z_limits);

            this.Rotation = new Transformation();
            // Files of version 2.006 or older get an identity rotation. Newer files read the
            // matrix under keys made of m plus row plus column, for example m12 for row 1, column
            // 2, each defaulting to the fresh Transformation's entry.
            if (xDoc.getVersionMetadata("SLIDE_FILE_VERSION") <= 2.006) {
                double angle_x = 0, angle_y = 0, angle_z = 0;
                xUDSData.Item("angle_x", angle_x);
                xUDSData.Item("angle_y", angle_y);
                xUDSData.Item("angle_z", angle_z);
                this.Rotation.Identity(); // For backward compatibility with files of version 2.006 and older
            } else {
                for (int i = 0; i < this.Rotation.Matrix.GetLength(0); i++) {
                    for (int j = 0; j < this.Rotation.Matrix.GetLength(1); j++) {
                        String matrixVal = "m" + i.ToString() + j.ToString();
                        this.Rotation.Matrix[i, j] = xUDSData.Item(matrixVal, Rotation.Matrix[i, j]);
                    }
                }
            }
            
        }

        public override XObjectElement toXML(XObjectElement xUDSData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xUDSData, xDoc);
            xUDSData.Item("LimitType", EnumViewConverter.GetEnumFileLabel(this.LimitType));
            xUDSData.Item("box_min", this.box_min);
            xUDSData.Item("box_max", this.box_max);
            xUDSData.Item("min_z", this.min_z);
            xUDSData.Item("max_z", this.max_z);
            xUDSData.Item("plan_projection", this.plan_projection);
            xUDSData.Item("z_limits", this.z_limits);
            
            // The matrix is written only when present, using the same m-row-column keys that
            // fromXML reads.
            if (Rotation != null && Rotation.Matrix != null) {
                for (int i = 0; i < this.Rotation.Matrix.GetLength(0); i++) {
                    for (int j = 0; j < this.Rotation.Matrix.GetLength(1); j++) {
                        String matrixVal = "m" + i.ToString() + j.ToString();
                        xUDSData.Item(matrixVal, Rotation.Matrix[i, j]);
                    }
                }
            }
            return xUDSData;
        }

        public static Color getDefaultColor()
        {
            return Color.FromArgb(255, 25, 25, 25);
        }

        /// <summary>
        /// Returns green for Completely Inside, red for Completely Outside and grey for any other
        /// type, including Intersects.
        /// </summary>
        public static Color getSlopeLimitColor(SlopeLimitData.SlopeLimitType limit_type)
        {
            if (limit_type == SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE) {
                return Color.FromArgb(255, 0, 255, 0);
            } else if (limit_type == SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE) {
                return Color.FromArgb(255, 255, 0, 0);
            }
            return Color.FromArgb(255, 120, 120, 120);
        }

        // PROPERTIES ////////////////////////////////////
        [DisplayName("Slope Limit Type")]
        [SearchableProperty(true, true)]
        public SlopeLimitData.SlopeLimitType LimitType
        {
            get { return _limitType; }
            // Raises a change notification on every set, even when the value is unchanged. max_z
            // and min_z do the same, while z_limits and plan_projection raise none.
            set { this._limitType = value; RaisePropertyChanged("LimitType"); }
        }
        SlopeLimitData.SlopeLimitType _limitType;

        public string GetName()
        {
            return SLOPE_LIMIT_STRING;
        }
        public double max_z
        {
            get { return _max_z; }
            set {
                _max_z = value;
                RaisePropertyChanged("max_z");
            }
        }
        public double min_z
        {
            get { return _min_z; }
            set {
                _min_z = value;
                RaisePropertyChanged("min_z");
            }
        }
        public bool z_limits { get; set; }

        private double _min_z = 0;
    }
}
