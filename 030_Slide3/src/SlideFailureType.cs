using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Legacy class - this class represents a single failure type within the UD bolt.
    /// </summary>
    public class SlideFailureType : PropertyChangedRaiser, IRFCProperty
    {
        /// <summary>
        /// Where data should be sourced from - a constant value, or a list of values.
        /// </summary>
        public enum eDefinitionType
        {
            /// <summary>
            /// Use supplied constant value.
            /// using ContantValue
            /// </summary>
            [DescriptionWithFileLabel("Constant", "Constant")]
            CONSTANT,
            /// <summary>
            /// Use supplied user-defined values.
            /// using functionPoints
            /// </summary>
            [DescriptionWithFileLabel("User-Defined", "User-Defined")]
            FUNCTION
        };

        /// <summary>
        /// The collection is created up front so restoreDefaults, called from the constructor, can
        /// clear it without a null check.
        /// </summary>
        public LORRAVIA.DelayedObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints> functionPoints { get; set; } = new LORRAVIA.DelayedObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints>();

        #region Private Members
        private bool _considerCapacityType;
        private eDefinitionType _defType;
        private double _constantValue;
        #endregion


        public SlideFailureType(eFailureType failType)
        {
            // The defaults are set before the type is assigned. restoreDefaults does not touch
            // FailureType, so the order does not affect the result.
            this.restoreDefaults();
            this.FailureType = failType;
        }

        /// <summary>
        /// Flags which of the failure types this class represents.
        /// TENSILE, PULLOUT, STRIPPING, SHEAR, COMPRESSION
        /// </summary>
        public eFailureType  FailureType { get; set; }

        /// <summary>
        /// Determines whether this type's capacity should be considered on this bolt type.
        /// </summary>
        [DisplayProperty("Consider Capacity Type", "CCT")]
        [ResettingProperty]
        public bool  ConsiderCapacityType   
        {
            get { return _considerCapacityType; }
            set
            {
                // This setter raises a change even when the value is the same.
                bool old = _considerCapacityType;
                _considerCapacityType = value;

                RaisePropertyChanged("ConsiderCapacityType", old, value);
            }
        }
            
        /// <summary>
        /// Where does this capacity type get its data from? Constant value or user defined/function?
        /// </summary>
        [System.ComponentModel.DisplayName("Definition Type")]
        [DisplayProperty("Definition Type", "DefType")]
        [ComboProperty(typeof(eDefinitionType))]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        public eDefinitionType DefType           
        {
            get { return _defType; }
            set
            {
                if (_defType != value)
                {
                    var old = _defType;
                    _defType = value;
                    RaisePropertyChanged("DefType", old, value);
                }                
            }
        }
        
        /// <summary>
        /// If using a constant value, this is the value to use.
        /// </summary>
        public double ConstantValue             
        { 
            get { return _constantValue; } 
            set 
            {
                // This also raises on every assignment, including equal values.
                double old = _constantValue;
                _constantValue = value;
                RaisePropertyChanged("ConstantValue", old, value);
            } 
        }

        /// <summary>
        /// Gets string displayed in PropertyGrid when s property has been set
        /// </summary>
        public string functionDisplayString
        {
            get
            {
                // The grid shows "Defined" once at least one point exists and "None" when there
                // are none. Whether the points make a usable curve is not checked.
                if (functionPoints.Count > 0)
                {
                    return "Defined";
                }
                else
                {
                    return "None";
                }
            }
            // Assignments are ignored so that the grid can bind to this property as if it were
            // writable.
            set
            {
                // nothing. readonly, cant be set
            }
        }

        /// <summary>
        /// This is the grid's view of ConstantValue, shown as a force with the range [0, inf). It
        /// reads and writes the same field.
        /// </summary>
        [DisplayProperty("Constant Value", "[0,inf)", Unit.UnitType.FORCE, "ConstantValueDisplay")]
        public double ConstantValueDisplay
        {
            get
            {
                return ConstantValue;
            }
            set
            {
                ConstantValue = value;
            }
        }

        [DisplayProperty("User-Defined Function", "FunctionValueDisplay")]
        [ListSelectionPreviewWithSubDialogProperty]
        public string FunctionValueDisplay
        {
            get
            {
                return functionDisplayString;
            }
            // Writes from the grid are discarded; the text always follows the points.
            set
            {
                //nothing
            }
        }

        /// <summary>
        /// Copies all published data from one class to this one.
        /// </summary>
        /// <param name="type">The source class to copy data from</param>
        public void CopyFrom(Slide3.SlideFailureType type)
        {
            // The backing fields are written directly here, so no property change events are
            // raised for these three values.
            _constantValue  = type.ConstantValue;
            _defType        = type.DefType;
            _considerCapacityType = type.ConsiderCapacityType;
            FailureType     = type.FailureType;
            functionPoints  = new LORRAVIA.DelayedObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints>(type.functionPoints.Select(p => p.clone()));
        }

        /// <summary>
        /// restores class defaults - Call on first create
        /// </summary>
        public void restoreDefaults()
        {
            // Only the data is reset. FailureType is kept, so the object still stands for the same
            // failure type.
            _constantValue  = 0;
            _defType        = eDefinitionType.CONSTANT;
            _considerCapacityType = false;
            functionPoints.Clear();
        }

        /// <summary>
        /// Builds the RFCPropertyTree that represents this classes properties.
        /// </summary>
        /// <param name="proj">The project instance.</param>
        /// <returns>The rfc property tree instance that was populated.</returns>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var ret = new RFCPropertyTree(this);
            
            ret.AddNodeToRoot(  "ConsiderCapacityType", eRFCPropertyTreeFilters.NONE);

            // The definition type and its value row appear only while the type is considered.
            // Which value row appears then depends on DefType.
            if (ConsiderCapacityType)
            {
                ret.AddNodeToRoot(  "DefType", eRFCPropertyTreeFilters.NONE);
                if (DefType == eDefinitionType.CONSTANT)
                {
                    ret.AddNodeToRoot("ConstantValueDisplay", eRFCPropertyTreeFilters.NONE);
                }
                else
                {
                    ret.AddNodeToRoot("FunctionValueDisplay", eRFCPropertyTreeFilters.NONE);
                }
            }

            return ret;
        }

        /// <summary>
        /// Determines whether this object is unconfigured.
        /// </summary>
        /// <returns>True if unconfigured, false otherwise.</returns>
        public bool IsUnconfigured()
        {
            // The check treats a type as configured if it is switched on, or if it has any points
            // even while switched off.
            return !ConsiderCapacityType && !(functionPoints.Count > 0);
        }

        /// <summary>
        /// Validate data provided by the user.
        /// </summary>
        /// <returns>True if the data is all valid, false if there is a problem.</returns>
        public bool Validate()
        {
            if (ConsiderCapacityType)
            {
                // A constant definition always passes, including a constant of 0. Only a function
                // with no points fails.
                if (DefType == eDefinitionType.FUNCTION)
                {
                    if (functionPoints.Count <= 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void ConvertFunctionPointsToUnit(Units oldUnit, Units newUnit)
        {
            // Each point converts itself; the list length and order stay the same.
            foreach (var function in functionPoints)
            {
                function.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }   // public class SlideFailureType : PropertyChangedRaiser, IRFCProperty
}
