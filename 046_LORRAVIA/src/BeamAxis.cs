/*
 * Holds how a beam's reference axis is chosen and turns that choice into a unit direction vector.
 * Axis picks IMIN or IMAX, and AxisDirection picks where the base direction comes from: a surface
 * normal, trend and plunge angles in degrees, or a stored vector. Each property setter raises a
 * change event with the old and new values, but only when the value actually differs.
 * getSpecifiedAxisDirectionVector builds the base direction from the start-to-end edge and the
 * chosen mode. getBeamMinAxisDirection uses that direction as is for IMIN, or crosses it with the
 * edge for IMAX, then normalizes it. Derived classes can write the protected fields directly, and
 * doing so raises no events.
 */
using devDept.Geometry;
using devDept.Serialization;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    /// <summary>
    /// This class contains the axis information about a beam. 
    /// This class is required because the bolt operation does not inherit from the properties applicator node.
    /// However, we need this class so that we can perform axis computations on the beams.
    /// </summary>
    public abstract class BeamAxis : PropertyChangedRaiser
    {
        //attributes
        protected AxisType _axis;
        protected AxisDirectionType _axisDirection;
        protected double _axisTrend;
        /// <summary>
        /// Trend and plunge are kept in degrees and are converted to radians only when TREND_PLUNGE
        /// mode builds a vector.
        /// </summary>
        protected double _axisPlunge;
        /// <summary>
        /// Read only in VECTOR mode; the AxisVectorX/Y/Z setters change its components in place, so
        /// it has to hold a vector before any of them run.
        /// </summary>
        protected Vector3D _axisVector;

        //accessors
        public AxisType Axis {
            get
            {
                return _axis;
            }
            set
            {
                // Assigning the current value does nothing, so listeners hear only real changes;
                // the old value is captured before the write so the event can report both values.
                if(_axis != value)
                {
                    AxisType oldAxis = _axis;
                    _axis = value;
                    RaisePropertyChanged("Axis", oldAxis, value);
                }
            }
        }
        public AxisDirectionType AxisDirection
        {
            get
            {
                return _axisDirection;
            }
            set
            {
                if (_axisDirection != value)
                {
                    AxisDirectionType oldAxisDirection = _axisDirection;
                    _axisDirection = value;
                    RaisePropertyChanged("AxisDirection", oldAxisDirection, value);
                }
            }
        }
        public double AxisTrend
        {
            get
            {
                return _axisTrend;
            }
            set
            {
                if (_axisTrend != value)
                {
                    double oldAxisTrend = _axisTrend;
                    _axisTrend = value;
                    RaisePropertyChanged("AxisTrend", oldAxisTrend, value);
                }
            }
        }
        public double AxisPlunge
        {
            get
            {
                return _axisPlunge;
            }
            set
            {
                if (_axisPlunge != value)
                {
                    double oldAxisPlunge = _axisPlunge;
                    _axisPlunge = value;
                    RaisePropertyChanged("AxisPlunge", oldAxisPlunge, value);
                }
            }
        }
        public double AxisVectorX
        {
            get
            {
                return _axisVector.X;
            }
            set
            {
                if (_axisVector.X != value)
                {
                    double oldAxisVectorX = _axisVector.X;
                    _axisVector.X = value;
                    RaisePropertyChanged("AxisVectorX", oldAxisVectorX, value);
                }
            }
        }
        public double AxisVectorY
        {
            get
            {
                return _axisVector.Y;
            }
            set
            {
                if (_axisVector.Y != value)
                {
                    double oldAxisVectorY = _axisVector.Y;
                    _axisVector.Y = value;
                    RaisePropertyChanged("AxisVectorY", oldAxisVectorY, value);
                }
            }
        }
        public double AxisVectorZ
        {
            get
            {
                return _axisVector.Z;
            }
            set
            {
                if (_axisVector.Z != value)
                {
                    double oldAxisVectorZ = _axisVector.Z;
                    _axisVector.Z = value;
                    RaisePropertyChanged("AxisVectorZ", oldAxisVectorZ, value);
                }
            }
        }

        //Methods
        /// <summary>
        /// Gets the beam minimum axis direction.
        /// </summary>
        /// <param name="startpt">The startpt.</param>
        /// <param name="endpt">The endpt.</param>
        /// <param name="surfaceNormal">The surface normal.</param>
        /// <returns></returns>
        public Vector3D getBeamMinAxisDirection(Point3D startpt, Point3D endpt, Vector3D surfaceNormal)
        {
            // The start-to-end edge vector is both the fallback result and the second operand of
            // the IMAX cross product, so its direction (start toward end) matters.
            Vector3D minAxisDirection = new Vector3D(startpt, endpt);

            if (Axis == AxisType.IMIN)
            {
                minAxisDirection = getSpecifiedAxisDirectionVector(startpt, endpt, surfaceNormal);
            }
            else if (Axis == AxisType.IMAX)
            {
                // IMAX takes the vector perpendicular to both the specified direction and the
                // edge: specified (0,0,1) with edge (1,0,0) gives (0,1,0), and swapping the
                // operands would flip the sign.
                minAxisDirection = Vector3D.Cross(getSpecifiedAxisDirectionVector(startpt, endpt, surfaceNormal), minAxisDirection);
            }

            // Every branch is normalized here, so a stored vector (0,0,2) in VECTOR mode with IMIN
            // comes back as (0,0,1).
            minAxisDirection.Normalize();
            return minAxisDirection;
        }
        /// <summary>
        /// Gets the specified axis direction vector.
        /// </summary>
        /// <param name="startpt">The startpt.</param>
        /// <param name="endpt">The endpt.</param>
        /// <param name="surfaceNormal">The surface normal.</param>
        /// <returns></returns>
        public Vector3D getSpecifiedAxisDirectionVector(Point3D startpt, Point3D endpt, Vector3D surfaceNormal)
        {
            Vector3D specifiedAxisDirection = new Vector3D(startpt, endpt);

            switch (_axisDirection)
            {
                case AxisDirectionType.NORMAL:
                    // With no surface normal, a plane is built through the start point with the
                    // edge as its normal; its Y axis lies in that plane and so is perpendicular to
                    // the edge.
                    if (surfaceNormal == null)
                    {
                        Plane _edgePlane = new Plane(startpt, specifiedAxisDirection);
                        specifiedAxisDirection = _edgePlane.AxisY;
                    }
                    else
                    {
                      // The components are copied into a new vector so the later in-place
                      // Normalize in getBeamMinAxisDirection does not rescale the caller's normal.
                      specifiedAxisDirection = new Vector3D(surfaceNormal.X, surfaceNormal.Y, surfaceNormal.Z);
                    }
                    break;

                case AxisDirectionType.TREND_PLUNGE:
                    // The angles are stored in degrees, so they pass through DegToRad before
                    // LinearDirection.toVector; a trend of 90 becomes about 1.5708 radians.
                    specifiedAxisDirection = LinearDirection.toVector(Utility.DegToRad(_axisTrend), Utility.DegToRad(_axisPlunge));
                    break;

                case AxisDirectionType.VECTOR:
                    // Cloned for the same reason as the normal: getBeamMinAxisDirection normalizes
                    // the IMIN result in place and would otherwise change the stored _axisVector.
                    specifiedAxisDirection = _axisVector.Clone() as Vector3D;
                    break;

            }

            return specifiedAxisDirection;
        }

        /// <summary>
        /// The axis type of the beam.
        /// </summary>
        public enum AxisType
        {
            /// <summary>
            /// BeamApplicationProperties saves and loads this enum as its integer value, so
            /// reordering or inserting members changes how existing saved data is read.
            /// </summary>
            [DescriptionWithFileLabelAttribute("Imin Axis", "IMIN")] IMIN,
            [DescriptionWithFileLabelAttribute("Imax Axis", "IMAX")] IMAX
        }

        /// <summary>
        /// The axis direction type of the beam.
        /// </summary>
        public enum AxisDirectionType
        {
            /// <summary>
            /// Also saved as an integer (NORMAL 0, TREND_PLUNGE 1, VECTOR 2), so the member order
            /// is part of the stored format.
            /// </summary>
            [DescriptionWithFileLabelAttribute("Normal", "NORMAL")] NORMAL,
            [DescriptionWithFileLabelAttribute("Trend & Plunge", "TREND_PLUNGE")] TREND_PLUNGE,
            [DescriptionWithFileLabelAttribute("Vector", "VECTOR")] VECTOR
        }



    }
}
