/*
 * Stores a ground surface elevation, an overburden unit weight, stress-ratio coefficients and
 * locked-in values for two horizontal directions, plus the SigmaH1 and vertical stress
 * orientations. A nested calculator listens to both LinearDirection objects and recomputes
 * SigmaH1's plunge whenever SigmaH1's trend or direction type, or the vertical trend or plunge,
 * changes, so that SigmaH1 stays perpendicular to the vertical direction. Because the calculator
 * holds the two instances made in the constructor, copyFrom, restoreDefaults and fromXML only
 * write into them. The setters raise change events, some also for dependent properties, while
 * copyFrom, restoreDefaults and fromXML set fields silently. fromXML fills in a vertical direction
 * when a file has none.
 */
using System;
using LORRAVIA;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using devDept.Geometry;


namespace RS3
{
    public class GravityFieldStress : FieldStressSource
    {
        /// <summary>
        /// Holds references to _sigmaH1Orientation and VerticalStressOrientation; replacing either
        /// instance would leave the calculator listening to the old one.
        /// </summary>
        private readonly OrientationsOrthoganalityCalculator _calculator;

        private bool _useActualGroundSurface;
        private double _groundSurfaceElevation;
        private double _overburdenUnitWeight;
        private bool _useEffectiveStressRatio;
        private bool _useNonlinearVariableStressRatio;
        private double _sigmaH1K1;
        private double _sigmaH1K1a;
        private double _sigmaH1K1b;
        private double _sigmaH1K1c;
        private double _sigmaH1LockedIn;
        private bool _k0Condition;
        private LinearDirection _sigmaH1Orientation;
        private double _sigmaH2K2;
        private double _sigmaH2K2a;
        private double _sigmaH2K2b;
        private double _sigmaH2K2c;
        private double _sigmaH2LockedIn;

        public GravityFieldStress()
        {
            // Both directions must exist before the calculator is built: its constructor
            // immediately sets SigmaH1's plunge from the vertical direction and subscribes to
            // both.
            _sigmaH1Orientation = new LinearDirection();
            VerticalStressOrientation = new LinearDirection();
            _calculator = new OrientationsOrthoganalityCalculator(_sigmaH1Orientation, VerticalStressOrientation);
        }

        public override void copyFrom(FieldStressSource other)
        {
            // Expects other to be a GravityFieldStress; for any other type the as cast yields null
            // and the first field read throws NullReferenceException.
            var fieldStress = other as GravityFieldStress;
            _useActualGroundSurface = fieldStress._useActualGroundSurface;
            _groundSurfaceElevation = fieldStress._groundSurfaceElevation;
            _overburdenUnitWeight = fieldStress._overburdenUnitWeight;
            _useEffectiveStressRatio = fieldStress._useEffectiveStressRatio;
            _useNonlinearVariableStressRatio = fieldStress._useNonlinearVariableStressRatio;
            _sigmaH1K1 = fieldStress._sigmaH1K1;
            _sigmaH1K1a = fieldStress._sigmaH1K1a;
            _sigmaH1K1b = fieldStress._sigmaH1K1b;
            _sigmaH1K1c = fieldStress._sigmaH1K1c;
            _sigmaH1LockedIn = fieldStress._sigmaH1LockedIn;
            _k0Condition = fieldStress._k0Condition;
            // Orientations are copied in place so the calculator's subscriptions to these
            // instances survive.
            _sigmaH1Orientation.copyFrom(fieldStress._sigmaH1Orientation);
            VerticalStressOrientation.copyFrom(fieldStress.VerticalStressOrientation);
            _sigmaH2K2 = fieldStress._sigmaH2K2;
            _sigmaH2K2a = fieldStress._sigmaH2K2a;
            _sigmaH2K2b = fieldStress._sigmaH2K2b;
            _sigmaH2K2c = fieldStress._sigmaH2K2c;
            _sigmaH2LockedIn = fieldStress._sigmaH2LockedIn;
        }

        public override void restoreDefaults(Units units)
        {
            _useActualGroundSurface = true;
            _groundSurfaceElevation = 0;
            _overburdenUnitWeight = units.convert_unit_weight(.02, 4);
            _useEffectiveStressRatio = true;
            _useNonlinearVariableStressRatio = false;

            // SigmaH1 defaults to ratio 1 with coefficients a=1, b=0, c=0 and no locked-in stress.
            _sigmaH1K1 = 1;
            _sigmaH1K1a = 1;
            _sigmaH1K1b = 0;
            _sigmaH1K1c = 0;
            _sigmaH1LockedIn = 0;
            _k0Condition = true;

            VerticalStressOrientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            // The vertical direction is restored before SigmaH1's trend, so any plunge
            // recomputation triggered below reads the restored vertical values.
            VerticalStressOrientation.SetAdjustedTrendPlungeValues(0, 90);

            _sigmaH1Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;

            // Just let the calculator figure out valid values for SigmaH1Orientation.Plunge
            _sigmaH1Orientation.DegTrend = 0;

            // SigmaH2 defaults mirror SigmaH1 except for a ratio of 2.
            _sigmaH2K2 = 2;
            _sigmaH2K2a = 1;
            _sigmaH2K2b = 0;
            _sigmaH2K2c = 0;
            _sigmaH2LockedIn = 0;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the length, unit-weight and pressure values are converted; the K coefficients
            // and flags are left as they are.
            GroundSurfaceElevation = Units.SpecialConversions(_groundSurfaceElevation, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            OverburdenUnitWeight = Units.SpecialConversions(_overburdenUnitWeight, oldUnit, newUnit, Unit.UnitType.UNIT_WEIGHT, 3);
            SigmaH1LockedIn = Units.SpecialConversions(_sigmaH1LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            SigmaH2LockedIn = Units.SpecialConversions(_sigmaH2LockedIn, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        public bool UseActualGroundSurface
        {
            get { return _useActualGroundSurface; }
            set
            {
                if (_useActualGroundSurface != value)
                {
                    var oldvalue = _useActualGroundSurface;
                    _useActualGroundSurface = value;
                    RaisePropertyChanged("UseActualGroundSurface", oldvalue, value);
                    // These single-argument notifications carry no values; they ask listeners to
                    // re-read the two properties after the flag flips.
                    RaisePropertyChanged("GroundSurfaceElevation");
                    RaisePropertyChanged("OverburdenUnitWeight");
                }
            }
        }

        public double GroundSurfaceElevation
        {
            get { return _groundSurfaceElevation; }
            set
            {
                // Unlike the other setters, this one has no equality check, so the event fires
                // even when the same elevation is assigned.
                var oldvalue = _groundSurfaceElevation;
                _groundSurfaceElevation = value;
                RaisePropertyChanged("GroundSurfaceElevation", oldvalue, value);
            }
        }

        public double OverburdenUnitWeight
        {
            get { return _overburdenUnitWeight; }
            set
            {
                if (_overburdenUnitWeight != value)
                {
                    var oldvalue = _overburdenUnitWeight;
                    _overburdenUnitWeight = value;
                    RaisePropertyChanged("OverburdenUnitWeight", oldvalue, value);
                }
            }
        }

        public bool UseEffectiveStressRatio
        {
            get { return _useEffectiveStressRatio; }
            set
            {
                if (_useEffectiveStressRatio != value)
                {
                    var oldvalue = _useEffectiveStressRatio;
                    _useEffectiveStressRatio = value;
                    RaisePropertyChanged("UseEffectiveStressRatio", oldvalue, value);
                }
            }
        }

        public bool UseNonlinearVariableStressRatio
        {
            get { return _useNonlinearVariableStressRatio; }
            set
            {
                if (_useNonlinearVariableStressRatio != value)
                {
                    var oldvalue = _useNonlinearVariableStressRatio;
                    _useNonlinearVariableStressRatio = value;
                    RaisePropertyChanged("UseNonlinearVariableStressRatio", oldvalue, value);
                    // Toggling the nonlinear option re-announces all eight coefficient properties
                    // for both horizontal directions.
                    RaisePropertyChanged("SigmaH1K1");
                    RaisePropertyChanged("SigmaH1K1a");
                    RaisePropertyChanged("SigmaH1K1b");
                    RaisePropertyChanged("SigmaH1K1c");
                    RaisePropertyChanged("SigmaH2K2");
                    RaisePropertyChanged("SigmaH2K2a");
                    RaisePropertyChanged("SigmaH2K2b");
                    RaisePropertyChanged("SigmaH2K2c");
                }
            }
        }

        public double SigmaH1K1
        {
            get { return _sigmaH1K1; }
            set
            {
                if (_sigmaH1K1 != value)
                {
                    var oldvalue = _sigmaH1K1;
                    _sigmaH1K1 = value;
                    RaisePropertyChanged("SigmaH1K1", oldvalue, value);
                }
            }
        }

        public double SigmaH1K1a
        {
            get { return _sigmaH1K1a; }
            set
            {
                if (_sigmaH1K1a != value)
                {
                    var oldvalue = _sigmaH1K1a;
                    _sigmaH1K1a = value;
                    RaisePropertyChanged("SigmaH1K1a", oldvalue, value);
                }
            }
        }

        public double SigmaH1K1b
        {
            get { return _sigmaH1K1b; }
            set
            {
                if (_sigmaH1K1b != value)
                {
                    var oldvalue = _sigmaH1K1b;
                    _sigmaH1K1b = value;
                    RaisePropertyChanged("SigmaH1K1b", oldvalue, value);
                }
            }
        }

        public double SigmaH1K1c
        {
            get { return _sigmaH1K1c; }
            set
            {
                if (_sigmaH1K1c != value)
                {
                    var oldvalue = _sigmaH1K1c;
                    _sigmaH1K1c = value;
                    RaisePropertyChanged("SigmaH1K1c", oldvalue, value);
                }
            }
        }

        public double SigmaH1LockedIn
        {
            get { return _sigmaH1LockedIn; }
            set
            {
                if (_sigmaH1LockedIn != value)
                {
                    var oldvalue = _sigmaH1LockedIn;
                    _sigmaH1LockedIn = value;
                    RaisePropertyChanged("SigmaH1LockedIn", oldvalue, value);
                }
            }
        }

        public bool K0Condition
        {
            get { return _k0Condition; }
            set
            {
                if (_k0Condition != value)
                {
                    var oldvalue = _k0Condition;
                    _k0Condition = value;
                    RaisePropertyChanged("K0Condition", oldvalue, value);
                    // Switching the condition re-announces SigmaH1Orientation and every SigmaH2
                    // value so that listeners re-read them.
                    RaisePropertyChanged("SigmaH1Orientation");
                    RaisePropertyChanged("SigmaH2K2");
                    RaisePropertyChanged("SigmaH2K2a");
                    RaisePropertyChanged("SigmaH2K2b");
                    RaisePropertyChanged("SigmaH2K2c");
                    RaisePropertyChanged("SigmaH2LockedIn");
                }
            }
        }

        [ExpandableObject]
        public LinearDirection SigmaH1Orientation
        {
            get { return _sigmaH1Orientation; }
            private set { _sigmaH1Orientation = value; }
        }

        [ExpandableObject]
        public LinearDirection VerticalStressOrientation { get; }

        public double SigmaH2K2
        {
            get { return _sigmaH2K2; }
            set
            {
                if (_sigmaH2K2 != value)
                {
                    var oldvalue = _sigmaH2K2;
                    _sigmaH2K2 = value;
                    RaisePropertyChanged("SigmaH2K2", oldvalue, value);
                }
            }
        }

        public double SigmaH2K2a
        {
            get { return _sigmaH2K2a; }
            set
            {
                if (_sigmaH2K2a != value)
                {
                    var oldvalue = _sigmaH2K2a;
                    _sigmaH2K2a = value;
                    RaisePropertyChanged("SigmaH2K2a", oldvalue, value);
                }
            }
        }

        public double SigmaH2K2b
        {
            get { return _sigmaH2K2b; }
            set
            {
                if (_sigmaH2K2b != value)
                {
                    var oldvalue = _sigmaH2K2b;
                    _sigmaH2K2b = value;
                    RaisePropertyChanged("SigmaH2K2b", oldvalue, value);
                }
            }
        }

        public double SigmaH2K2c
        {
            get { return _sigmaH2K2c; }
            set
            {
                if (_sigmaH2K2c != value)
                {
                    var oldvalue = _sigmaH2K2c;
                    _sigmaH2K2c = value;
                    RaisePropertyChanged("SigmaH2K2c", oldvalue, value);
                }
            }
        }

        public double SigmaH2LockedIn
        {
            get { return _sigmaH2LockedIn; }
            set
            {
                if (_sigmaH2LockedIn != value)
                {
                    var oldvalue = _sigmaH2LockedIn;
                    _sigmaH2LockedIn = value;
                    RaisePropertyChanged("SigmaH2LockedIn", oldvalue, value);
                }
            }
        }

        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current field value alongside the element name; the names must
            // match those written in toXML for values to round-trip.
            _useActualGroundSurface = xElement.Item("UseActualGroundSurface", _useActualGroundSurface);
            _groundSurfaceElevation = xElement.Item("GroundSurfaceElevation", _groundSurfaceElevation);
            _overburdenUnitWeight = xElement.Item("OverburdenUnitWeight", _overburdenUnitWeight);
            _useEffectiveStressRatio = xElement.Item("UseEffectiveStressRatio", _useEffectiveStressRatio);
            _useNonlinearVariableStressRatio = xElement.Item("UseNonlinearVariableStressRatio", _useNonlinearVariableStressRatio);
            _sigmaH1K1 = xElement.Item("SigmaH1K1", _sigmaH1K1);
            _sigmaH1K1a = xElement.Item("SigmaH1K1a", _sigmaH1K1a);
            _sigmaH1K1b = xElement.Item("SigmaH1K1b", _sigmaH1K1b);
            _sigmaH1K1c = xElement.Item("SigmaH1K1c", _sigmaH1K1c);
            _sigmaH1LockedIn = xElement.Item("SigmaH1LockedIn", _sigmaH1LockedIn);
            _k0Condition = xElement.Item("K0Condition", _k0Condition);
            // SigmaH1 is read before the vertical direction because the fallback below derives the
            // vertical plunge from it.
            _sigmaH1Orientation.fromXML(xElement.ObjectElement("SigmaH1Orientation"), xDoc);

            // A file without this element keeps the current vertical direction, except that its
            // trend becomes 0 before any plunge is computed.
            if (xElement.HasItem("VerticalStressOrientation"))
            {
                VerticalStressOrientation.fromXML(xElement.ObjectElement("VerticalStressOrientation"), xDoc);
            }
            else
            {
                VerticalStressOrientation.DegTrend = 0;
                // The returned plunge is applied only when the vertical direction is not already
                // perpendicular to SigmaH1: for a horizontal SigmaH1 it is +-90 and would turn the
                // default downward vertical upward.
                if (!ValidateOrthogonality())
                {
                    // Example: a SigmaH1 plunge of 30 degrees with a matching trend gives
                    // atan(-cos30/sin30) = atan(-1.732) = -60 degrees, which lies 90 degrees from
                    // SigmaH1 in the same vertical plane.
                    VerticalStressOrientation.DegPlunge = _calculator.CalculateVerticalStressPlunge();
                }
            }

            _sigmaH2K2 = xElement.Item("SigmaH2K2", _sigmaH2K2);
            _sigmaH2K2a = xElement.Item("SigmaH2K2a", _sigmaH2K2a);
            _sigmaH2K2b = xElement.Item("SigmaH2K2b", _sigmaH2K2b);
            _sigmaH2K2c = xElement.Item("SigmaH2K2c", _sigmaH2K2c);
            _sigmaH2LockedIn = xElement.Item("SigmaH2LockedIn", _sigmaH2LockedIn);
        }

        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("UseActualGroundSurface", _useActualGroundSurface);
            xElement.Item("GroundSurfaceElevation", _groundSurfaceElevation);
            xElement.Item("OverburdenUnitWeight", _overburdenUnitWeight);
            xElement.Item("UseEffectiveStressRatio", _useEffectiveStressRatio);
            xElement.Item("UseNonlinearVariableStressRatio", _useNonlinearVariableStressRatio);
            xElement.Item("SigmaH1K1", _sigmaH1K1);
            xElement.Item("SigmaH1K1a", _sigmaH1K1a);
            xElement.Item("SigmaH1K1b", _sigmaH1K1b);
            xElement.Item("SigmaH1K1c", _sigmaH1K1c);
            xElement.Item("SigmaH1LockedIn", _sigmaH1LockedIn);
            xElement.Item("K0Condition", _k0Condition);
            xElement.Add(_sigmaH1Orientation.toXML(new XObjectElement("SigmaH1Orientation", _sigmaH1Orientation.GetType()), xDoc));
            // The vertical direction is always written, so files saved here reload through the
            // HasItem branch rather than the fallback.
            xElement.Add(VerticalStressOrientation.toXML(new XObjectElement("VerticalStressOrientation", VerticalStressOrientation.GetType()), xDoc));
            xElement.Item("SigmaH2K2", _sigmaH2K2);
            xElement.Item("SigmaH2K2a", _sigmaH2K2a);
            xElement.Item("SigmaH2K2b", _sigmaH2K2b);
            xElement.Item("SigmaH2K2c", _sigmaH2K2c);
            xElement.Item("SigmaH2LockedIn", _sigmaH2LockedIn);
            return xElement;
        }

        public override bool ValidateOrthogonality()
        {
            // For unit vectors the dot product is the cosine of the angle between them, so .001
            // admits angles within about 0.06 degrees of 90.
            return Math.Abs(Vector3D.Dot(SigmaH1Orientation.Vector, VerticalStressOrientation.Vector)) < .001; // A tolerence of .1%, chosen arbitrarily
        }

        /// <summary>
        /// Recomputes SigmaH1's plunge from the vertical direction whenever either direction
        /// changes, so the pair stays perpendicular.
        /// </summary>
        public class OrientationsOrthoganalityCalculator
        {
            private readonly LinearDirection _horizontalSigma1;
            private readonly LinearDirection _vertical;

            public OrientationsOrthoganalityCalculator(LinearDirection horizontalSigma1, LinearDirection vertical)
            {
                _horizontalSigma1 = horizontalSigma1;
                _vertical = vertical;
                // The plunge is set before the handlers are attached, so this first assignment
                // cannot enter OnOrientationPropertyChanged.
                _horizontalSigma1.DegPlunge = CalculateHorizontalSigma1StressPlunge();
                _horizontalSigma1.PropertyChangedExtended += OnOrientationPropertyChanged;
                _vertical.PropertyChangedExtended += OnOrientationPropertyChanged;
            }

            private void OnOrientationPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
            {
                // SigmaH1's own DegPlunge is not a trigger, so the assignment below causes no
                // further recalculation and the handler does not recurse.
                if (HorizontalSigma1PropertyChanged(sender, args) || VerticalPropertyChanged(sender, args))
                {
                    _horizontalSigma1.DegPlunge = CalculateHorizontalSigma1StressPlunge();
                }
            }

            private bool HorizontalSigma1PropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
            {
                // Changes whose new value is a NoDataObject are ignored, leaving the last computed
                // plunge in place.
                return sender == _horizontalSigma1 && (args.PropertyName == "DegTrend" || args.PropertyName == "DirectionType") && !(args.NewValue is NoDataObject);
            }

            private bool VerticalPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
            {
                // The vertical trend and plunge both feed the SigmaH1 plunge formula, so a change
                // to either one triggers a recompute.
                return sender == _vertical && (args.PropertyName == "DegTrend" || args.PropertyName == "DegPlunge") && !(args.NewValue is NoDataObject);
            }

            public double CalculateVerticalStressPlunge()
            {
                // Trend and Plunge feed Math.Cos and Math.Sin directly, so they are radians; only
                // the result is converted to degrees by RadToDeg.
                double sigmaH1Trend = _horizontalSigma1.Trend;
                double sigmaH1Plunge = _horizontalSigma1.Plunge;
                double verticalStressTrend = _vertical.Trend;
                // Solves cos(pH)cos(pV)cos(tH - tV) + sin(pH)sin(pV) = 0, the zero dot product of
                // two trend/plunge directions, for the vertical plunge: tan pV = -cos pH cos(tH -
                // tV) / sin pH.
                return LinearDirection.ChoptoZero(Utility.RadToDeg(Math.Atan(-1 * Math.Cos(sigmaH1Plunge) * Math.Cos(sigmaH1Trend - verticalStressTrend) / Math.Sin(sigmaH1Plunge))));
            }

            public double CalculateHorizontalSigma1StressPlunge()
            {
                double verticalStressTrend = _vertical.Trend;
                double verticalStressPlunge = _vertical.Plunge;
                double sigmaH1Trend = _horizontalSigma1.Trend;
                // The same zero-dot-product condition solved for SigmaH1's plunge, where the
                // sin-sin plus cos-cos sum equals cos(tV - tH). Example: a vertical plunge of 90
                // degrees gives cos = 0 and sin = 1, so atan(0) = 0 and SigmaH1 is horizontal
                // whatever its trend. With a vertical plunge of 0 and a nonzero numerator, the
                // quotient is infinite and atan returns plus or minus 90.
                return LinearDirection.ChoptoZero(Utility.RadToDeg(Math.Atan(-1 * Math.Cos(verticalStressPlunge) * (Math.Sin(verticalStressTrend) * Math.Sin(sigmaH1Trend) + Math.Cos(verticalStressTrend) * Math.Cos(sigmaH1Trend)) / Math.Sin(verticalStressPlunge))));
            }
        }
    }
}
