using System.Collections.Generic;
using System.ComponentModel;

using LORRAVIA;
using EvviVik;

namespace RS3
{
    /// <summary>
    /// This class defines the discrete function strength format, including tensile strength
    /// </summary>
    public class RS3DiscreteFunctionStrengthFunction : DiscreteFunctionStrengthFunction
    {
        #region data members
        /// <summary>
        /// Represents the residual strength factor 
        /// </summary>
        private double _residualStrengthFactor;

        /// <summary>
        /// <para>The tensile strength (maximum tensile strength)</para>
        /// </summary>
        private double _tensileStrength;

        private double _tensileStrengthResidual;


        private bool _hasModulus;
        #endregion

        #region constructors
        /// <summary>
        /// The default constructor for a DiscreteFunctionStrengthFunction.
        /// </summary>
        public RS3DiscreteFunctionStrengthFunction() : base() { }

        public RS3DiscreteFunctionStrengthFunction(string uuid) : base(uuid) { }

        /// <summary>
        /// Copies only the base data. The residual factor, tensile values and HasModulus keep the
        /// defaults that the base constructor produces.
        /// </summary>
        public RS3DiscreteFunctionStrengthFunction(DiscreteFunctionStrengthFunction other)
            : base(other) { }

        /// <summary>
        /// The copy constructor for a DiscreteFunctionStrengthFunction.
        /// </summary>
        /// <param name="other"></param>
        public RS3DiscreteFunctionStrengthFunction(RS3DiscreteFunctionStrengthFunction other) : this()
        {
            // Runs after the default constructor, so any value copied here replaces the defaults.
            copyProperties(other);
        }
        #endregion

        #region methods

        /// <summary>
        /// The RS3 fields are copied only when the source is also an RS3 function; from a plain
        /// base function they are left as they are.
        /// </summary>
        public override void copyProperties(FunctionData to_copy)
        {
            base.copyProperties(to_copy);

            RS3DiscreteFunctionStrengthFunction rs3_copy = to_copy as RS3DiscreteFunctionStrengthFunction;
            if (rs3_copy != null)
            {
                HasModulus = rs3_copy.HasModulus;
                ResidualStrengthFactor = rs3_copy.ResidualStrengthFactor;
                TensileStrength = rs3_copy.TensileStrength;
                TensileStrengthResidual = rs3_copy.TensileStrengthResidual;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// <para>This property gets and sets the residual strength factor associated with the discrete function strength model</para>
        /// <para>Note that this is a unitless quantity and this functions as a scaling factor</para>
        /// </summary>
        public double ResidualStrengthFactor
        {
            set
            {
                if (_residualStrengthFactor != value)
                {
                    double old = _residualStrengthFactor;
                    _residualStrengthFactor = value;
                    RaisePropertyChanged("ResidualStrengthFactor", old, value);
                }
            }
            get
            {
                return _residualStrengthFactor;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the tensile strength associated with the discrete function strength model</para>
        /// <para>Note that this is the peak tensile strength associated with a particular strength</para>
        /// </summary>
        [DisplayName("Tensile Strength (peak)")]
        public double TensileStrength
        {
            set
            {
                if (_tensileStrength != value)
                {
                    double old = _tensileStrength;
                    _tensileStrength = value;
                    RaisePropertyChanged("TensileStrength", old, value);
                }
            }
            get
            {
                return _tensileStrength;
            }
        }

        public double TensileStrengthResidual
        {
            get { return _tensileStrengthResidual; }
            set
            {
                if (value != _tensileStrengthResidual)
                {
                    double old = _tensileStrengthResidual;
                    _tensileStrengthResidual = value;
                    RaisePropertyChanged("TensileStrengthResidual", old, value);
                }
            }
        }

        public bool HasModulus
        {
            get { return _hasModulus; }
            set
            {
                if(_hasModulus != value)
                {
                    // The old value is not passed to this event, unlike the double setters in this
                    // class.
                    _hasModulus = value;
                    RaisePropertyChanged("HasModulus");
                }
            }
        }
        #endregion

        /// <summary>
        /// The allowed function entries for the discrete function points
        /// </summary>
        public override List<string> AllowedEntries
        {
            // The list is rebuilt on every read, so it always matches the current Is3D, plane,
            // function type and modulus settings.
            get
            {
                //The list of allowed (not nessisarily required) entries for the discrete function
                List<string> allowed_entries = new List<string>();
                string entry;

                //Adding the x entry if the function is 3d
                if (Is3D)
                {
                    entry = "X";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                    entry = "Y";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }

                //Adding the x or the y entry if the function is plane 2d
                else if(Plane2D_type == Plane2DType.XZ_PLANE)
                {
                    entry = "X";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }
                else
                { 
                    entry = "Y";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }

                //Adding in the 'z' entry to the allowed entries.  
                //Note that all discrete function objects have the 'z' point
                entry = "Z";
                allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);

                // Cohesion with friction angle and undrained strength Cu are alternatives, so only
                // one of the two sets is ever allowed.
                if (DiscreteFunctionType == eDiscreteFunctionType.DF_DRAINED)
                {
                    entry = "C";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                    entry = "Phi";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }
                else
                {
                    entry = "Cu";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }

                if(HasModulus)
                {
                    entry = "Modulus";
                    allowed_entries.AddDisplayNameToList(typeof(DiscreteFunctionPoints), ref entry);
                }

                return allowed_entries;                
            }
        }
        #region interface implementations
        /// <summary>
        /// Method to clone a discrete function strength function object
        /// </summary>
        /// <returns>A discrete strength function which is a copy of the instance variable</returns>
        public override FunctionData clone()
        {
            return new RS3DiscreteFunctionStrengthFunction(this);
        }

        /// <summary>
        /// This method restores the function back to default values
        /// </summary>
        /// <remarks>Title - restoreDefault</remarks>
        public override void restoreDefault()
        {
            // The RS3 fields are set before the base defaults are restored. The residual factor
            // defaults to 1.0, which presumably means no reduction.
            ResidualStrengthFactor = 1.0;
            TensileStrength = 0.0;
            TensileStrengthResidual = 0.0;
            HasModulus = false;
            base.restoreDefault();
        }
        
        public override void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xFunctionDefinitions, xDoc);
            this.ResidualStrengthFactor = xFunctionDefinitions.Item("ResidualStrengthFactor", ResidualStrengthFactor);
            this.TensileStrength = xFunctionDefinitions.Item("TensileStrength", TensileStrength);
            this.TensileStrengthResidual = xFunctionDefinitions.Item("TensileStrengthResidual", TensileStrengthResidual);
            this.HasModulus = xFunctionDefinitions.Item("HasModulus", HasModulus);

            // An interpolation method read from a file that is not one of the known methods falls
            // back to thin-plate spline, the default.
            if( !System.Enum.IsDefined(typeof(RFCInterpolationType), this.InterpolationMethod))
            {
                this.InterpolationMethod = RFCInterpolationType.ThinPlateSpline;
            }
        }
        
        public override XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions = base.toXML(xFunctionDefinitions, xDoc);
            xFunctionDefinitions.Item("ResidualStrengthFactor", ResidualStrengthFactor);
            xFunctionDefinitions.Item("TensileStrength", TensileStrength);
            xFunctionDefinitions.Item("TensileStrengthResidual", TensileStrengthResidual);
            xFunctionDefinitions.Item("HasModulus", HasModulus);

            return xFunctionDefinitions;
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            // Goes through the setters, so a change event is raised when the converted value
            // differs.
            TensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            TensileStrengthResidual = Units.SpecialConversions(TensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }
        #endregion
    }
}
