/*
 * Serves as the abstract base for load settings that hold an orientation choice and an angle, and
 * raises property-change notifications only when a value actually changes. The copy constructor
 * and abstract Clone let subclasses duplicate a definition, and GetLoadVector turns the stored
 * orientation into a direction vector.
 */
using RFCJson;

namespace LORRAVIA {
[RuntimeType]
    public abstract class LoadDefinition : PropertyChangedRaiser, System.ICloneable
    {
        public enum eLoadOrientation
        {
            [DescriptionWithFileLabel("Normal To Boundary", "NormalToBoundary")]
            NormalToBoundary,
            [DescriptionWithFileLabel("Vertical (+ve Down)", "Vertical")]
            Vertical,
            [DescriptionWithFileLabel("Horizontal (+ve Right)", "Horizontal")]
            Horizontal,
            [DescriptionWithFileLabel("Angle To Horizontal", "AngleToHorizontal")]
            AngleToHorizontal,
            [DescriptionWithFileLabel("Angle To Boundary", "AngleToBoundary")]
            AngleToBoundary,
        }
        /// <summary>
        /// Virtual so a subclass can pin the orientation; notification fires only on an actual
        /// change.
        /// </summary>
        [Serializable]
        public virtual eLoadOrientation Orientation
        {
            get { return _orientation; }
            set
            {
                if (_orientation != value)
                {
                    _orientation = value;
                    RaisePropertyChanged("Orientation");
                }
            }
        }
        /// <summary>
        /// Read by GetLoadVector only for AngleToHorizontal, where System.Math treats it as
        /// radians. Exact comparison means any different double raises the notification.
        /// </summary>
        [Serializable]
        public double Angle
        {
            get { return _angle; }
            set
            {
                if (_angle != value)
                {
                    _angle = value;
                    RaisePropertyChanged("Angle");
                }
            }
        }

        private eLoadOrientation _orientation;
        private double _angle;

        public LoadDefinition() { }
        /// <summary>
        /// A null source keeps the defaults, NormalToBoundary and 0. Values go through the setters,
        /// so a subclass's overriding Orientation setter runs here.
        /// </summary>
        public LoadDefinition(LoadDefinition other)
        {
            if (other != null)
            {
                Orientation = other.Orientation;
                Angle = other.Angle;
            }
        }
        
        public abstract object Clone();

        /// <summary>
        /// Switches on the field, not the virtual property. Only Horizontal (1, 0) and
        /// AngleToHorizontal (cos, sin of the angle) differ from (0, 1); e.g. an angle of π/2 gives
        /// about (0, 1).
        /// </summary>
        public LORRAVIA2DVector GetLoadVector()
        {
            switch (_orientation)
            {
                case eLoadOrientation.NormalToBoundary:
                    return new LORRAVIA2DVector(0, 1);
                case eLoadOrientation.Vertical:
                    return new LORRAVIA2DVector(0, 1);
                case eLoadOrientation.Horizontal:
                    return new LORRAVIA2DVector(1, 0);
                case eLoadOrientation.AngleToHorizontal:
                    return new LORRAVIA2DVector(System.Math.Cos(_angle), 
                        System.Math.Sin(_angle));
                case eLoadOrientation.AngleToBoundary:
                    return new LORRAVIA2DVector(0, 1);
            }
            return new LORRAVIA2DVector(0, 1);
        }
    }
}
