/*
 * Holds the editable inputs of a slope wizard: three angles in degrees, three heights, three
 * lengths, two flags, an origin, extrusion settings, a path and material planes. Every public
 * setter stores the value and then raises a change notification through PropertyChangedRaiser, so
 * listeners see each field change one by one. calculate_height_value and calculate_length_value
 * derive one dimension from the others, depending on use_h2 or use_l2. Both share the
 * prevent_recursion flag, so a call that re-enters while one is running returns 0. fromXML and
 * toXML read and write the same keys, and store the extrusion type as its file label. A separate
 * comparer sorts material planes by elevation.
 */
using DesignStandards;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Slide3;
using System.Xml.Linq;

namespace Slide3
{
    /// <summary>
    /// Two bolt shear strength models; each uses the same text for its description and its file
    /// label.
    /// </summary>
    public enum BoltShearStrengthModel
    {
        [DescriptionWithFileLabel("Hyperbolic", "Hyperbolic")]
        HYPERBOLIC,
        [DescriptionWithFileLabel("Linear", "Linear")]
        LINEAR,
    }
    /// <summary>
    /// Sorts material planes by elevation_left, ascending, and breaks ties with elevation_right.
    /// For example, planes (10, 5) and (10, 8) have equal left elevations, so 5 &lt; 8 puts the
    /// first one first. A result of 0 means both elevations are equal. A null plane throws on the
    /// first field access.
    /// </summary>
    public class SlopeWizard_MatPlaneComparator : IComparer<SlopeWizard_MaterialPlane>
    {
        public int Compare(SlopeWizard_MaterialPlane p1, SlopeWizard_MaterialPlane p2)
        {
            if (p1.elevation_left < p2.elevation_left) return -1;
            else if (p1.elevation_left > p2.elevation_left) return 1;

            if (p1.elevation_right < p2.elevation_right) return -1;
            else if (p1.elevation_right > p2.elevation_right) return 1;

            return 0;
        }
    }
    public class SlopeWizardModel : PropertyChangedRaiser
    {

        /// <summary>
        /// Ways to extrude the wizard's section. fromXML and toXML match these by file label, so
        /// renaming a label breaks reading files saved earlier.
        /// </summary>
        public enum SlopeWizardExtrusionType
        {
            [DescriptionWithFileLabel("X-Axis", "XAxis")]
            X_AXIS,
            [DescriptionWithFileLabel("Y-Axis", "YAxis")]
            Y_AXIS,
            [DescriptionWithFileLabel("Z-Axis", "ZAxis")]
            Z_AXIS,
            [DescriptionWithFileLabel("Vector", "Vector")]
            VECTOR,
            [DescriptionWithFileLabel("Path", "Path")]
            PATH
        }



        /// <summary>
        /// Set while either calculate method runs. Their property sets raise notifications, and a
        /// handler that calls back in gets 0.0 instead of recursing.
        /// </summary>
        private bool prevent_recursion = false;

        /// <summary>
        /// The angles are in degrees; a1rad and calculate_length_value convert them with PI/180.
        /// </summary>
        private double _a1;
        private double _a2;
        private double _a3;
        private double _h1;
        private double _h2;
        private double _h3;
        private double _l1;
        private double _l2;
        private double _l3;


        /// <summary>
        /// These flags choose which dimension is an input and which one the calculate methods
        /// derive.
        /// </summary>
        private bool _use_h2;
        private bool _use_l2;

        private Point3D _origin;
        private SlopeWizardExtrusionType _extrusion_type;
        private double _extrusion_distance;
        private Vector3D _extrusion_vector;
        private Vector3D _path_vector;
        private Entity _path_entity;

        /// <summary>
        /// Starts as an empty list, so the getter returns null only after null is assigned through
        /// the setter.
        /// </summary>
        private string _baseMaterialID;
        private List<SlopeWizard_MaterialPlane> _material_planes = new List<SlopeWizard_MaterialPlane>();


        /// <summary>
        /// Sets every field to its default by writing the backing fields directly, so construction
        /// raises no notifications.
        /// </summary>
        public SlopeWizardModel() : base()
        {
            this.restoreDefaults();

        }

        /// <summary>
        /// Applies the defaults first, so any field that copy does not assign keeps its default
        /// value.
        /// </summary>
        public SlopeWizardModel(SlopeWizardModel other) : base()
        {
            this.restoreDefaults();
            this.copy(other);

        }

        /// <summary>
        /// Assigns through the properties, so each line raises a notification. The origin and both
        /// vectors are rebuilt as new objects, so this model does not share those instances with
        /// other.
        /// </summary>
        protected void copy(SlopeWizardModel other)
        {
            this.a1 = other.a1;
            this.a2 = other.a2;
            this.a3 = other.a3;
            this.h1 = other.h1;
            this.h2 = other.h2;
            this.h3 = other.h3;
            this.l1 = other.l1;
            this.l2 = other.l2;
            this.l3 = other.l3;
            this.use_h2 = other.use_h2;
            this.use_l2 = other.use_l2;

            this.extrusion_type = other.extrusion_type;
            this.extrusion_distance = other.extrusion_distance;
            this.extrusion_vector = new Vector3D(other.extrusion_vector.X, other.extrusion_vector.Y, other.extrusion_vector.Z);

            this.origin = new Point3D(other.origin.X, other.origin.Y, other.origin.Z);
            this.path_vector = new Vector3D(other.path_vector.X, other.path_vector.Y, other.path_vector.Z);
        }

        /// <summary>
        /// Writes the backing fields, not the properties, so a reset raises no change
        /// notifications. The height defaults agree with calculate_height_value: 20 + 30 = 50.
        /// </summary>
        public void restoreDefaults()
        {
            this._origin = new Point3D(0.0, 0.0, 0.0);

            this._a1 = 33.33333333333333333;
            this._a2 = 0.0;
            this._a3 = 0.0;
            this._h1 = 20.0;
            this._h2 = 30.0;
            this._h3 = 50.0;
            this._l1 = 50.0;
            this._l2 = 50.0;
            this._l3 = 130.0;
            this._use_h2 = true;
            this._use_l2 = true;


            this._extrusion_type = SlopeWizardExtrusionType.Y_AXIS;
            this._extrusion_distance = 260.0;
            this._extrusion_vector = new Vector3D(0, 1, 0);
            this._path_vector = new Vector3D(0, 1, 0);
            this._path_entity = null;

        }








        /// <summary>
        /// Every read passes the current value as the second argument. The fields are set in order
        /// through their properties, so listeners may see the model partly loaded.
        /// </summary>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {

            this.a1 = xData.Item("a1", this.a1);
            this.a2 = xData.Item("a2", this.a2);
            this.a3 = xData.Item("a3", this.a3);
            this.h1 = xData.Item("h1", this.h1);
            this.h2 = xData.Item("h2", this.h2);
            this.h3 = xData.Item("h3", this.h3);
            this.l1 = xData.Item("l1", this.l1);
            this.l2 = xData.Item("l2", this.l2);
            this.l3 = xData.Item("l3", this.l3);

            this.use_h2 = xData.Item("use_h2", this.use_h2);
            this.use_l2 = xData.Item("use_l2", this.use_l2);

            // The type is read as its label text and mapped back to the enum value. Saved files
            // therefore depend on the labels, not on the enum's numeric order.
            String extrusion_type_string = xData.Item("extrusion_type", EnumViewConverter.GetEnumFileLabel(this.extrusion_type));
            this.extrusion_type = (SlopeWizardExtrusionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(SlopeWizardExtrusionType), extrusion_type_string);

            this.extrusion_distance = xData.Item("extrusion_distance", this.extrusion_distance);
            this.extrusion_vector = xData.Item("extrusion_vector", this.extrusion_vector);




        }


        /// <summary>
        /// Writes the same keys that fromXML reads, so a key renamed in one method must also be
        /// renamed in the other. It returns the xData it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("a1", this.a1);
            xData.Item("a2", this.a2);
            xData.Item("a3", this.a3);
            xData.Item("h1", this.h1);
            xData.Item("h2", this.h2);
            xData.Item("h3", this.h3);
            xData.Item("l1", this.l1);
            xData.Item("l2", this.l2);
            xData.Item("l3", this.l3);

            xData.Item("use_h2", this.use_h2);
            xData.Item("use_l2", this.use_l2);

            xData.Item("extrusion_type", EnumViewConverter.GetEnumFileLabel(this.extrusion_type));
            xData.Item("extrusion_distance", this.extrusion_distance);
            xData.Item("extrusion_vector", this.extrusion_vector);


            return xData;
        }


        /// <summary>
        /// Solves l3 = l1 + l2 + h1 / tan(a1) for whichever value is not the input. With use_l2
        /// set, a1 = 45, h1 = 20 and l1 = l2 = 50, tan is 1 and l3 becomes 120. With use_l2
        /// cleared, l3 = 130 gives l2 = 130 − 50 − 20 = 60. It returns the value it computed, or
        /// 0.0 if called again while already running.
        /// </summary>
        public double calculate_length_value()
        {
            if (this.prevent_recursion)
                return 0.0;
            else
                this.prevent_recursion = true;

            // The local variable holds the tangent of a1 converted from degrees, not an
            // arctangent.
            double arc_tan = Math.Tan(this.a1 * (Math.PI / 180.0));

            // A tangent of exactly 0, as for a1 = 0, would divide by zero below. The flag is
            // cleared before this early return so that later calls still work.
            if (arc_tan == 0.0)
            {
                this.prevent_recursion = false;
                return 0.0;
            }
            if (this.use_l2)
            {
                this.l3 = this.l2 + this.l1 + this.h1 / arc_tan;
                this.prevent_recursion = false;

                return this.l3;

            }
            else
            {
                this.l2 = this.l3 - this.l1 - this.h1 / arc_tan;
                this.prevent_recursion = false;
                return this._l2;
            }

        }



        /// <summary>
        /// Keeps h3 = h1 + h2. With use_h2 set, 20 + 30 gives h3 = 50. Otherwise h2 = h3 − h1, so
        /// 50 − 20 gives 30. It shares prevent_recursion with calculate_length_value, so a call
        /// that re-enters from either method returns 0.0.
        /// </summary>
        public double calculate_height_value()
        {
            if (this.prevent_recursion)
                return 0.0;
            else
                this.prevent_recursion = true;

            if (this.use_h2)
            {
                this.h3 = this.h1 + this.h2;
                this.prevent_recursion = false;

                return this.h3;
            }
            else
            {
                this.h2 = this.h3 - this.h1;
                this.prevent_recursion = false;

                return this.h2;
            }

        }





        /// <summary>
        /// Like the other numeric properties, the setter sends the old and new values with the
        /// notification.
        /// </summary>
        public double a1
        {
            get
            {
                return this._a1;
            }

            set
            {
                double tmp = this._a1;
                this._a1 = value;
                RaisePropertyChanged("a1", tmp, value);
            }
        }



        public double a2
        {
            get
            {
                return this._a2;
            }

            set
            {
                double tmp = this._a2;
                this._a2 = value;
                RaisePropertyChanged("a2", tmp, value);
            }
        }



        public double a3
        {
            get
            {
                return this._a3;
            }

            set
            {
                double tmp = this._a3;
                this._a3 = value;
                RaisePropertyChanged("a3", tmp, value);
            }
        }

        /// <summary>
        /// Converts degrees to radians; for example, 90 becomes PI/2.
        /// </summary>
        public double a1rad()
        {
            return Math.PI * this.a1 / 180.0;
        }
        public double a2rad()
        {
            return Math.PI * this.a2 / 180.0;
        }
        public double a3rad()
        {
            return Math.PI * this.a3 / 180.0;
        }
        public double h1
        {
            get
            {
                return this._h1;
            }

            set
            {
                double tmp = this._h1;
                this._h1 = value;
                RaisePropertyChanged("h1", tmp, value);
            }
        }

        public double h2
        {
            get
            {
                return this._h2;
            }

            set
            {
                double tmp = this._h2;
                this._h2 = value;
                RaisePropertyChanged("h2", tmp, value);
            }
        }


        public double h3
        {
            get
            {
                return this._h3;
            }

            set
            {
                double tmp = this._h3;
                this._h3 = value;
                RaisePropertyChanged("h3", tmp, value);
            }
        }



        public double l1
        {
            get
            {
                return this._l1;
            }

            set
            {
                double tmp = this._l1;
                this._l1 = value;
                RaisePropertyChanged("l1", tmp, value);
            }
        }

        public double l2
        {
            get
            {
                return this._l2;
            }

            set
            {
                double tmp = this._l2;
                this._l2 = value;
                RaisePropertyChanged("l2", tmp, value);
            }
        }


        public double l3
        {
            get
            {
                return this._l3;
            }

            set
            {
                double tmp = this._l3;
                this._l3 = value;
                RaisePropertyChanged("l3", tmp, value);
            }
        }



        /// <summary>
        /// Unlike the numeric properties, this notification carries only the property name, not the
        /// old and new values.
        /// </summary>
        public bool use_h2
        {
            get
            {
                return this._use_h2;
            }

            set
            {
                bool tmp = this._use_h2;
                this._use_h2 = value;



                RaisePropertyChanged("use_h2");
            }
        }


        public bool use_l2
        {
            get
            {
                return this._use_l2;
            }

            set
            {
                bool tmp = this._use_l2;
                this._use_l2 = value;

                RaisePropertyChanged("use_l2");
            }
        }





        public Point3D origin
        {
            get
            {
                return this._origin;
            }

            set
            {
                Point3D tmp = this._origin;
                this._origin = value;
                RaisePropertyChanged("origin", tmp, value);
            }
        }


        public SlopeWizardExtrusionType extrusion_type
        {
            get
            {
                return this._extrusion_type;
            }

            set
            {
                SlopeWizardExtrusionType tmp = this._extrusion_type;
                this._extrusion_type = value;
                RaisePropertyChanged("extrusion_type", tmp, value);
            }
        }

        public double extrusion_distance
        {
            get
            {
                return this._extrusion_distance;
            }

            set
            {
                double tmp = this._extrusion_distance;
                this._extrusion_distance = value;
                RaisePropertyChanged("extrusion_distance", tmp, value);
            }
        }

        /// <summary>
        /// toXML and fromXML store this vector directly under "extrusion_vector".
        /// </summary>
        public Vector3D extrusion_vector
        {
            get
            {
                return this._extrusion_vector;
            }

            set
            {
                Vector3D tmp = this._extrusion_vector;
                this._extrusion_vector = value;
                RaisePropertyChanged("extrusion_vector", tmp, value);
            }
        }

        public Vector3D path_vector
        {
            get
            {
                return this._path_vector;
            }

            set
            {
                Vector3D tmp = this._path_vector;
                this._path_vector = value;

                RaisePropertyChanged("path_vector", tmp, value);
            }
        }

        /// <summary>
        /// restoreDefaults sets this to null, so code that reads it must handle null.
        /// </summary>
        public Entity path_entity
        {
            get
            {
                return this._path_entity;
            }

            set
            {
                Entity tmp = this._path_entity;
                this._path_entity = value;

                RaisePropertyChanged("path_entity", tmp, value);
            }
        }


        public string BaseMaterialID
        {
            get
            {
                return this._baseMaterialID;
            }

            set
            {
                string tmp = this._baseMaterialID;
                this._baseMaterialID = value;
                RaisePropertyChanged("BaseMaterialID", tmp, value);
            }
        }
        /// <summary>
        /// Only assigning a new list raises a notification. Adding to or sorting the returned list
        /// in place does not.
        /// </summary>
        public List<SlopeWizard_MaterialPlane> material_planes
        {
            get
            {
                return this._material_planes;
            }
            set
            {
                List<SlopeWizard_MaterialPlane> tmp = this._material_planes;
                this._material_planes = value;
                RaisePropertyChanged("material_planes", tmp, value);
            }
        }
    }
}
