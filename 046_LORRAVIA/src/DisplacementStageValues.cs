/*
 * Stores one stage's displacement settings: a general axis type and value, plus separate types and
 * values for X, Y and Z. Each axis type is exposed twice, as the enum and as a bool Free view for
 * property grids. Setting either one raises notifications for the enum and for the derived Free
 * and Displaced flags, so bound views refresh together. Instances start free with values of 1.0,
 * can be seeded from a DisplacementData's first stage, can be copied, and round-trip through XML,
 * where the stage is saved by UID and resolved against objects registered in the document.
 */
using System.Linq;
using System.Xml.Linq;

namespace LORRAVIA
{
    public class DisplacementStageValues : StageableValues, IXMLConvertible
    {
        private DisplacementAxisType displacement_axis_type_;
        private DisplacementAxisType x_displacement_axis_type_;
        private DisplacementAxisType y_displacement_axis_type_;
        private DisplacementAxisType z_displacement_axis_type_;

        public DisplacementAxisType displacement_axis_type
        {
            get { return displacement_axis_type_; }
            // There is no equality check: every assignment, including one that repeats the current
            // value, raises all three notifications. This is why the constructors and fromXML
            // announce every flag.
            set
            {
                displacement_axis_type_ = value;
                RaisePropertyChanged(nameof(displacement_axis_type));
                RaisePropertyChanged(nameof(IsFree));
                RaisePropertyChanged(nameof(Displaced));
            }
        }

        public DisplacementAxisType x_displacement_axis_type
        {
            get { return x_displacement_axis_type_; }
            set
            {
                x_displacement_axis_type_ = value;
                RaisePropertyChanged(nameof(x_displacement_axis_type));
                RaisePropertyChanged(nameof(FreeX));
                RaisePropertyChanged(nameof(DisplacedX));
            }
        }

        public DisplacementAxisType y_displacement_axis_type
        {
            get { return y_displacement_axis_type_; }
            set
            {
                y_displacement_axis_type_ = value;
                RaisePropertyChanged(nameof(y_displacement_axis_type));
                RaisePropertyChanged(nameof(FreeY));
                RaisePropertyChanged(nameof(DisplacedY));
            }
        }

        public DisplacementAxisType z_displacement_axis_type
        {
            get { return z_displacement_axis_type_; }
            set
            {
                z_displacement_axis_type_ = value;
                RaisePropertyChanged(nameof(z_displacement_axis_type));
                RaisePropertyChanged(nameof(FreeZ));
                RaisePropertyChanged(nameof(DisplacedZ));
            }
        }

        /// <summary>
        /// Set to true only by the DisplacementData constructor and carried over by the copy
        /// constructor. The XML methods neither write nor read it, so fromXML leaves whatever value
        /// the instance already has.
        /// </summary>
        public bool is_default;


        private double _value;

        private double _xValue;
        private double _yValue;
        private double _zValue;

        [System.ComponentModel.DisplayName("Type")]
        public bool IsFree
        {
            get { return this.displacement_axis_type == DisplacementAxisType.FREE; }
            set
            {
                // Assigning false always selects DISPLACEMENT, so through this bool the axis can
                // only toggle between FREE and DISPLACEMENT.
                if (value)
                {
                    this.displacement_axis_type = DisplacementAxisType.FREE;
                }
                else
                {
                    this.displacement_axis_type = DisplacementAxisType.DISPLACEMENT;
                }
                RaisePropertyChanged("IsFree");
            }
        }

        [System.ComponentModel.DisplayName("Value")]
        public double Value
        {
            get { return this._value; }
            set
            {
                this._value = value;
                RaisePropertyChanged("Factor");
            }
        }

        /// <summary>
        /// These read-only flags have no setters. Views still see them update because the matching
        /// axis-type setter raises their names.
        /// </summary>
        public bool DisplacedX
        { get { return this.x_displacement_axis_type == DisplacementAxisType.DISPLACEMENT; } }

        public bool DisplacedY
        { get { return this.y_displacement_axis_type == DisplacementAxisType.DISPLACEMENT; } }

        public bool DisplacedZ
        { get { return this.z_displacement_axis_type == DisplacementAxisType.DISPLACEMENT; } }

        public bool Displaced
        { get { return this.displacement_axis_type == DisplacementAxisType.DISPLACEMENT; } }

        [System.ComponentModel.DisplayName("X Type")]
        public bool FreeX
        {
            get { return this.x_displacement_axis_type == DisplacementAxisType.FREE; }
            set
            {
                if (value)
                {
                    this.x_displacement_axis_type = DisplacementAxisType.FREE;
                }
                else
                {
                    this.x_displacement_axis_type = DisplacementAxisType.DISPLACEMENT;
                }
                RaisePropertyChanged("FreeX");
            }
        }

        [System.ComponentModel.DisplayName("X Value")]
        public double XValue
        {
            get { return this._xValue; }
            set
            {
                this._xValue = value;
                RaisePropertyChanged("XFactor");
            }
        }
        [System.ComponentModel.DisplayName("Y Type")]
        public bool FreeY
        {
            get { return this.y_displacement_axis_type == DisplacementAxisType.FREE; }
            set
            {
                if (value)
                {
                    this.y_displacement_axis_type = DisplacementAxisType.FREE;
                }
                else
                {
                    this.y_displacement_axis_type = DisplacementAxisType.DISPLACEMENT;
                }
                RaisePropertyChanged("FreeY");
            }
        }

        [System.ComponentModel.DisplayName("Y Value")]
        public double YValue
        {
            get { return this._yValue; }
            set
            {
                this._yValue = value;
                RaisePropertyChanged("YFactor");
            }
        }

        [System.ComponentModel.DisplayName("Z Type")]
        public bool FreeZ
        {
            get { return this.z_displacement_axis_type == DisplacementAxisType.FREE; }
            set
            {
                if (value)
                {
                    this.z_displacement_axis_type = DisplacementAxisType.FREE;
                }
                else
                {
                    this.z_displacement_axis_type = DisplacementAxisType.DISPLACEMENT;
                }
                RaisePropertyChanged("FreeZ");
            }
        }

        [System.ComponentModel.DisplayName("Z Value")]
        public double ZValue
        {
            get { return this._zValue; }
            set
            {
                this._zValue = value;
                RaisePropertyChanged("ZFactor");
            }
        }

        /// <summary>
        /// Defaults: the stage is BEFORE_FIRST, every axis is FREE, every value is 1.0, and
        /// is_default stays false.
        /// </summary>
        public DisplacementStageValues()
        {
            this.Stage = Stage.BEFORE_FIRST;
            this.displacement_axis_type = DisplacementAxisType.FREE;
            this.x_displacement_axis_type = DisplacementAxisType.FREE;
            this.y_displacement_axis_type = DisplacementAxisType.FREE;
            this.z_displacement_axis_type = DisplacementAxisType.FREE;

            this.Value = 1.0;
            this.XValue = 1.0;
            this.YValue = 1.0;
            this.ZValue = 1.0;
        }

        /// <summary>
        /// Stages.First() throws if the project has no stages. Reading DimensionDisplacements first
        /// applies the displacement's preset to its axes, so a RESTRAIN_X preset yields an x type
        /// of DISPLACEMENT with XValue 0.
        /// </summary>
        public DisplacementStageValues(DisplacementData one)
        {
            this.Stage = one.StagedProject.Stages.First();

            // Don't need to choose a type for slice boundaries, only xyz displacements, which are individual dimension displacements
            this.displacement_axis_type = one.Displacement.DimensionDisplacements.Item1.displacement_axis_type;
            this.x_displacement_axis_type = one.Displacement.DimensionDisplacements.Item1.displacement_axis_type;
            this.y_displacement_axis_type = one.Displacement.DimensionDisplacements.Item2.displacement_axis_type;
            this.z_displacement_axis_type = one.Displacement.DimensionDisplacements.Item3.displacement_axis_type;

            // The general Value, like the general axis type, is taken from Item1, so it matches
            // XValue after construction.
            this.Value = one.Displacement.DimensionDisplacements.Item1.Displacement;
            this.XValue = one.Displacement.DimensionDisplacements.Item1.Displacement;
            this.YValue = one.Displacement.DimensionDisplacements.Item2.Displacement;
            this.ZValue = one.Displacement.DimensionDisplacements.Item3.Displacement;
            this.is_default = true;
        }

        /// <summary>
        /// Copies every field through the property setters, so each assignment raises its
        /// notifications. The Stage object is shared rather than duplicated.
        /// </summary>
        public DisplacementStageValues(DisplacementStageValues other)
        {
            this.displacement_axis_type = other.displacement_axis_type;
            this.x_displacement_axis_type = other.x_displacement_axis_type;
            this.y_displacement_axis_type = other.y_displacement_axis_type;
            this.z_displacement_axis_type = other.z_displacement_axis_type;
            this.Stage = other.Stage;
            this.Value = other.Value;
            this.XValue = other.XValue;
            this.YValue = other.YValue;
            this.ZValue = other.ZValue;
            this.is_default = other.is_default;
        }

        public override void fromXML(XObjectElement xDisplacementStageValue, XDocumentWithMetadata xDoc)
        {
            // The stage is saved as its UID and looked up in xDoc.ArbitraryData, which must
            // already hold the stage objects keyed by UID. A missing or unknown id falls back to
            // BEFORE_FIRST, and an entry that is not a Stage yields null through the as cast.
            var stageId = xDisplacementStageValue.Item("Stage", "");
            if (xDoc.ArbitraryData.ContainsKey(stageId))
            {
                this._stage = xDoc.ArbitraryData[stageId] as Stage;
            }
            else
            {
                this._stage = Stage.BEFORE_FIRST;
            }
            this.displacement_axis_type = xDisplacementStageValue.Item<DisplacementAxisType>("displacement_axis_type", this.displacement_axis_type);
            this.x_displacement_axis_type = xDisplacementStageValue.Item<DisplacementAxisType>("x_displacement_axis_type", this.x_displacement_axis_type);
            this.y_displacement_axis_type = xDisplacementStageValue.Item<DisplacementAxisType>("y_displacement_axis_type", this.y_displacement_axis_type);
            this.z_displacement_axis_type = xDisplacementStageValue.Item<DisplacementAxisType>("z_displacement_axis_type", this.z_displacement_axis_type);
            // The per-axis values use the XML names ValueX, ValueY and ValueZ, which differ from
            // the property names. The current values serve as fallbacks.
            this.Value = xDisplacementStageValue.Item("Value", this.Value);
            this.XValue = xDisplacementStageValue.Item("ValueX", this.XValue);
            this.YValue = xDisplacementStageValue.Item("ValueY", this.YValue);
            this.ZValue = xDisplacementStageValue.Item("ValueZ", this.ZValue);
        }
        public override XObjectElement toXML(XObjectElement xDisplacementStageValue, XDocumentWithMetadata xDoc)
        {
            // Writes the stage's UID, which fromXML resolves against ArbitraryData. The element
            // names here must stay identical to those read in fromXML.
            xDisplacementStageValue.Item("Stage", this.Stage.UID);
            xDisplacementStageValue.Item<DisplacementAxisType>("displacement_axis_type", this.displacement_axis_type);
            xDisplacementStageValue.Item<DisplacementAxisType>("x_displacement_axis_type", this.x_displacement_axis_type);
            xDisplacementStageValue.Item<DisplacementAxisType>("y_displacement_axis_type", this.y_displacement_axis_type);
            xDisplacementStageValue.Item<DisplacementAxisType>("z_displacement_axis_type", this.z_displacement_axis_type);
            xDisplacementStageValue.Item("Value", this.Value);
            xDisplacementStageValue.Item("ValueX", this.XValue);
            xDisplacementStageValue.Item("ValueY", this.YValue);
            xDisplacementStageValue.Item("ValueZ", this.ZValue);
            return xDisplacementStageValue;
        }
    }
}
