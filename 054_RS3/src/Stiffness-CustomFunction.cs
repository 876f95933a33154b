/*
 * Defines a stiffness whose loading and unloading behaviour each come from tables of data points,
 * with one table for each FunctionType. CustomFunctionStiffness owns two
 * CustomFunctionStiffnessData holders, each with an array of CustomFunctionFunction whose length
 * equals the enum count; the constructor fills both before anything reads them by index. Cloning,
 * copying, XML saving and loading, and unit conversion all walk both arrays in index order. Each
 * function delegates in turn to its CustomFunctionDataPoint rows. buildTree assembles the editable
 * property tree and adds the unloading and Hoek-Brown nodes only when their flags are set.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Stiffness built from user-defined tables, with separate loading and unloading sets selected
    /// by FunctionSource.
    /// </summary>
    public class CustomFunctionStiffness : MaterialStiffness, IMaterialStiffnessWithUnloading
    {
        /// <summary>
        /// Each member names one function slot, and the arrays and saved files are indexed by
        /// member position, so reordering or inserting members changes which table each stored
        /// entry lands in.
        /// </summary>
        public enum FunctionType
        {
            [Description("Custom q")]
            Q,
            [Description("Custom p")]
            P,
            [Description("Custom S3")]
            S3,
            [Description("Custom u")]
            U,
            [Description("Custom EpsV")]
            EPSV,
            [Description("Custom Gamma")]
            GAMMA
        }

        /// <summary>
        /// Selected mode; it is saved to XML as its integer value.
        /// </summary>
        private FunctionType _functionSource;

        public CustomFunctionStiffnessData LoadingData { get; set; }
        public StiffnessData GetLoadingData() { return LoadingData; }
        public CustomFunctionStiffnessData UnloadingData { get; set; }
        public StiffnessData GetUnloadingData() { return UnloadingData; }

        [DisplayProperty("Custom Mode", "FunctionSource"), ComboProperty(typeof(FunctionType)), ResettingProperty]
        public FunctionType FunctionSource
        {
            get { return this._functionSource; }
            set
            {
                // Out-of-range values, such as an integer 9 cast to the enum, fall back to Q
                // instead of being stored.
                if (value < FunctionType.Q || value > FunctionType.GAMMA)
                    value = FunctionType.Q;
                if (this._functionSource != value)
                {
                    var temp = this._functionSource;
                    this._functionSource = value;
                    this.RaisePropertyChanged("FunctionSource", temp, value);
                }
            }
        }

        public CustomFunctionStiffness(MaterialData m) : base(m)
        {
            // Both holders get this stiffness as their parent, and the false/true flag marks
            // loading versus unloading.
            this.LoadingData = new CustomFunctionStiffnessData(this, false);
            this.UnloadingData = new CustomFunctionStiffnessData(this, true);
            // Must run after both holders exist, because it writes directly into their Functions
            // arrays.
            this.initializeLists();
        }

        private void initializeLists()
        {
            // One function per enum member, six as declared, each created with the unloading flag
            // of the holder it belongs to.
            var count = EnumUtil<FunctionType>.Count;
            this.LoadingData.Functions = new CustomFunctionFunction[count];
            for (int i = 0; i < count; i++)
                this.LoadingData.Functions[i] = new CustomFunctionFunction(false);

            this.UnloadingData.Functions = new CustomFunctionFunction[count];
            for (int i = 0; i < count; i++)
                this.UnloadingData.Functions[i] = new CustomFunctionFunction(true);
        }

        /// <summary>
        /// The fresh stiffness already allocates default functions; both arrays are then replaced
        /// with per-element clones, so the copy shares no function or data point objects with this
        /// one.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m)
        {
            var arrayLength = EnumUtil<FunctionType>.Count;
            var temp = new CustomFunctionStiffness(m);
            temp.copyBasePropertiesForClone(this);
            temp.FunctionSource = this.FunctionSource;
            temp.LoadingData.Functions = new CustomFunctionFunction[arrayLength];
            for (int i = 0; i < arrayLength; i++)
                temp.LoadingData.Functions[i] = this.LoadingData.Functions[i].clone();

            temp.UnloadingData.Functions = new CustomFunctionFunction[arrayLength];
            for (int i = 0; i < arrayLength; i++)
                temp.UnloadingData.Functions[i] = this.UnloadingData.Functions[i].clone();

            return temp;
        }

        /// <summary>
        /// The argument is cast with as and is expected to be a CustomFunctionStiffness; its
        /// functions are cloned into new arrays rather than referenced.
        /// </summary>
        public override void copyFrom(MaterialStiffness temp)
        {
            var arrayLength = EnumUtil<FunctionType>.Count;
            CustomFunctionStiffness temp1 = temp as CustomFunctionStiffness;
            // Goes through the setter, so the range check applies and a change notification is
            // raised if the mode differs.
            this.FunctionSource = temp1.FunctionSource;

            this.LoadingData.Functions = new CustomFunctionFunction[arrayLength];
            for (int i = 0; i < arrayLength; i++)
                this.LoadingData.Functions[i] = temp1.LoadingData.Functions[i].clone();

            this.UnloadingData.Functions = new CustomFunctionFunction[arrayLength];
            for (int i = 0; i < arrayLength; i++)
                this.UnloadingData.Functions[i] = temp1.UnloadingData.Functions[i].clone();
        }

        /// <summary>
        /// Resets the mode to P rather than the first member, Q, and leaves every function in both
        /// tables with a single default point.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            this.FunctionSource = FunctionType.P;
            for (int i = 0; i < EnumUtil<FunctionType>.Count; i++)
                this.LoadingData.Functions[i].restoreDefaults(units);
            for (int i = 0; i < EnumUtil<FunctionType>.Count; i++)
                this.UnloadingData.Functions[i].restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            // xStiffness is an XObjectElement that represents CustomFunctionStiffness
            // we will add stuff into this object element to persist it, and later
            // create and return the XObjectElement
            // This function should be symmetric to the fromXML function to avoid exceptions when reading
            // and writing files

            //write base class stuff
            base.toXML(xStiffness, xDoc);

            // Unloading settings are written right after the base data, under the same keys
            // fromXML reads back.
            xStiffness.Item("UseUnloading", this.UseUnloading);
            xStiffness.Item("UnloadingStiffness", this.UnloadingStiffness);

            //write CustomFunctionStiffness members here
            xStiffness.Item("FunctionSource", (int)this._functionSource);

            //loading
            var functions = new XObjectElement("Functions", typeof(CustomFunctionFunction[]));
            // Functions are written in array order with no index attribute, so position in the
            // file is the only thing that maps each one back to its FunctionType slot.
            foreach (var function in this.LoadingData.Functions)
            {
                //have function write to its own node, while xFunctions serves as an array delimiter
                functions.Add(function.toXML(new XObjectElement("One_Function", function.GetType()), xDoc));
            }
            xStiffness.Add(functions);

            //unloading
            var unFunctions = new XObjectElement("UnFunctions", typeof(CustomFunctionFunction[]));
            // Same layout, under a separate UnFunctions element, for the unloading table.
            foreach (var function in this.UnloadingData.Functions)
            {
                //have function write to its own node, while xFunctions serves as an array delimiter
                unFunctions.Add(function.toXML(new XObjectElement("One_Function", function.GetType()), xDoc));
            }
            xStiffness.Add(unFunctions);

            //return the created element here
            return xStiffness;
        }

        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc)
        {
            //xStiffness is an XObjectElement that represents CustomFunctionStiffness
            //we will need to read the data form it in the same order as we write it to maintain
            //correct operation in toXML

            //Read base class stuff
            base.fromXML(xStiffness, xDoc);

            // Current values act as defaults, so when a key is absent the setting made at
            // construction stays in place.
            this.UseUnloading = xStiffness.Item("UseUnloading", this.UseUnloading);
            this.UnloadingStiffness = xStiffness.Item<UnloadingStiffnessType>("UnloadingStiffness", this.UnloadingStiffness);

            //Read CustomFunctionStiffness stuff here
            _functionSource = (FunctionType)xStiffness.Item("FunctionSource", (int)FunctionType.P);

            //loading
            XObjectElement xFunctions = xStiffness.ObjectElement("Functions");
            // When the element is missing, the constructor's default functions are kept untouched.
            if (xFunctions != null)
            {
                int i = 0;
                // Loads into the existing slots by position; for example, the third child element
                // fills index 2, the S3 slot.
                foreach (XObjectElement xFunction in xFunctions.ObjectElements())
                {
                    this.LoadingData.Functions[i].fromXML(xFunction, xDoc);
                    i++;
                }
            }

            //unloading
            XObjectElement xUnFunctions = xStiffness.ObjectElement("UnFunctions");
            // Same positional loading for the unloading table, done independently, so one table
            // may load while the other keeps its defaults.
            if (xUnFunctions != null)
            {
                int i = 0;
                foreach (XObjectElement xFunction in xUnFunctions.ObjectElements())
                {
                    this.UnloadingData.Functions[i].fromXML(xFunction, xDoc);
                    i++;
                }
            }
        }

        /// <summary>
        /// Only the data points' Young's moduli carry units; conversion reaches them through every
        /// function in both tables.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var function in this.LoadingData.Functions)
                function.ConvertToUnit(oldUnit, newUnit);

            foreach (var function in this.UnloadingData.Functions)
                function.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// Has no effect unless the source is a CustomFunctionStiffness; the clone of its loading
        /// holder's Function is then marked as unloading so it is treated as part of the unloading
        /// set.
        /// </summary>
        public override void CopyLoadingToUnloading(MaterialStiffness fileStiff)
        {
            if (fileStiff is CustomFunctionStiffness temp)
            {
                this.UnloadingData.Function = temp.LoadingData.Function.clone();
                this.UnloadingData.Function.IsUnloading = true;
            }
        }

        /// <summary>
        /// Builds the tree in display order: unloading switches first, then the mode, the loading
        /// functions, the optional unloading functions and finally the Hoek-Brown group.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var propTree = new RFCPropertyTree(this);
            propTree.AddNodeToRoot("UseUnloading");
            if (this.UseUnloading == true)
                propTree.AddNodeToRoot("UnloadingStiffness");
            propTree.AddNodeToRoot("FunctionSource");
            
            //loading functions
            propTree.AddSubTreeToRoot(this.LoadingData.buildTree(proj));
            // The unloading subtree is shown only while unloading is enabled, matching the
            // condition on the UnloadingStiffness node above.
            if (this.UseUnloading == true)
            {
                //unloading functions
                propTree.AddSubTreeToRoot(this.UnloadingData.buildTree(proj));
            }

            //GHB propertyTree
            if (this.StrengthIsGHB)
            {
                // Group node added only for a Hoek-Brown strength; its children nest further
                // depending on the chosen estimation method.
                var ghbTree = propTree.AddNodeToRoot("Generalized Hoek-Brown Estimation");
                propTree.AddNodeAsChild(ghbTree, "UseRockElasticMethod");
                if (this.UseRockElasticMethod == true)
                {
                    propTree.AddNodeAsChild(ghbTree, "GHBMethod");
                    // Only the Hoek-Diederichs method adds a further choice, showing EI when
                    // UsingEI is true and MR otherwise, never both.
                    if (this.GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS)
                    {
                        propTree.AddNodeAsChild(ghbTree, "UsingEI");
                        if (this.UsingEI == true)
                            propTree.AddNodeAsChild(ghbTree, "EI");
                        else
                            propTree.AddNodeAsChild(ghbTree, "MR");
                    }
                }
            }

            return propTree;
        }
    }

    /// <summary>
    /// One tabular function: an optional constant Poisson's ratio plus an ordered list of data
    /// points, saved as its own XML node.
    /// </summary>
    public class CustomFunctionFunction : PropertyChangedRaiser, IXMLConvertible, IRFCProperty
    {
        /// <summary>
        /// Plain auto-property that raises no notification; it is set at creation and by
        /// CopyLoadingToUnloading.
        /// </summary>
        public bool IsUnloading { get; set; }

        public CustomFunctionFunction(bool isUnloading)
        {
            // Created eagerly, though the DataPoints getter also rebuilds the list if it is ever
            // null.
            this._dataPoints = new ObservableCollection<CustomFunctionDataPoint>();
            IsUnloading = isUnloading;
        }

        private bool _isConstantPoissonsRatio;
        private double _poissonsRatio;
        private ObservableCollection<CustomFunctionDataPoint> _dataPoints;

        [DisplayProperty("Use Constant Poisson's Ratio", "IsConstantPoissonsRatio"), ResettingProperty]
        public bool IsConstantPoissonsRatio
        {
            get { return this._isConstantPoissonsRatio; }
            set
            {
                if (value != this._isConstantPoissonsRatio)
                {
                    var temp = this._isConstantPoissonsRatio;
                    this._isConstantPoissonsRatio = value;
                    this.RaisePropertyChanged("IsConstantPoissonsRatio", temp, value);
                }
            }
        }

        [DisplayProperty("Constant Poisson's Ratio", "[0,0.5)", LORRAVIA.Unit.UnitType.UNITLESS, "PoissonsRatio")]
        public double PoissonsRatio
        {
            get { return this._poissonsRatio; }
            set
            {
                if (value != this._poissonsRatio)
                {
                    var temp = this._poissonsRatio;
                    this._poissonsRatio = value;
                    this.RaisePropertyChanged("PoissonsRatio", temp, value);
                }
            }
        }

        [DisplayProperty("Tabular Definition", "DataPoints"), SubDialogProperty]
        public ObservableCollection<CustomFunctionDataPoint> DataPoints
        {
            get
            {
                if (this._dataPoints == null)
                    this._dataPoints = new ObservableCollection<CustomFunctionDataPoint>();
                return this._dataPoints;
            }
            set
            {
                // ObservableCollection keeps reference equality, so any different list object,
                // including null, replaces the current one and raises a notification; after a
                // null, the getter returns a new empty list.
                if (this._dataPoints == null || !this._dataPoints.Equals(value))
                {
                    this._dataPoints = value;
                    this.RaisePropertyChanged("DataPoints");
                }
            }
        }

        public CustomFunctionFunction clone()
        {
            // The unloading flag is passed through the constructor, and the rest is copied by
            // value.
            var temp = new CustomFunctionFunction(this.IsUnloading);
            temp.IsConstantPoissonsRatio = this.IsConstantPoissonsRatio;
            temp.PoissonsRatio = this.PoissonsRatio;
            temp.DataPoints.Clear();
            // Deep copy: the points are cloned in order, so edits to the copy never reach this
            // function's rows.
            foreach (var d in this.DataPoints)
                temp.DataPoints.Add(d.clone());
            return temp;
        }

        public void restoreDefaults(Units units)
        {

            // After the reset, the table holds exactly one default point, whose q, modulus and
            // ratio are all 1.0.
            this.PoissonsRatio = 0.0;
            this.IsConstantPoissonsRatio = false;
            this.DataPoints.Clear();
            this.DataPoints.Add(new CustomFunctionDataPoint());
        }

        public XObjectElement toXML(XObjectElement xStiffnessFunction, XDocumentWithMetadata xDoc)
        {
            // The scalar values are written first, then the points under DataPoints, one child per
            // point in list order.
            xStiffnessFunction.Item("PoissonsRatio", _poissonsRatio);
            xStiffnessFunction.Item("IsConstantPoissonsRatio", _isConstantPoissonsRatio);

            var dataPoints = new XObjectElement("DataPoints", typeof(ObservableCollection<CustomFunctionDataPoint>));
            foreach (var point in this.DataPoints)
            {
                //have each point write to its own node, while dataPoints serves as an array delimiter
                dataPoints.Add(point.toXML(new XObjectElement("One_DataPoint", point.GetType()), xDoc));
            }
            xStiffnessFunction.Add(dataPoints);

            return xStiffnessFunction;
        }

        public void fromXML(XObjectElement xStiffnessFunction, XDocumentWithMetadata xDoc)
        {
            // Assigns the fields directly, so loading raises no change notifications; a missing
            // key keeps the current value.
            _poissonsRatio = xStiffnessFunction.Item("PoissonsRatio", _poissonsRatio);
            _isConstantPoissonsRatio = xStiffnessFunction.Item("IsConstantPoissonsRatio", _isConstantPoissonsRatio);

            // Cleared first, so a missing DataPoints element yields an empty list rather than
            // keeping the old points.
            this.DataPoints.Clear();
            var xDataPoints = xStiffnessFunction.ObjectElement("DataPoints");
            if (xDataPoints != null)
            {
                foreach (XObjectElement xDataPoint in xDataPoints.ObjectElements())
                {
                    // Each point starts from the default constructor, so any value missing from
                    // the file stays at 1.0.
                    var point = new CustomFunctionDataPoint();
                    point.fromXML(xDataPoint, xDoc);
                    this.DataPoints.Add(point);
                }
            }
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Converts each point in place; the list object and the point order are unchanged.
            foreach (var d in this._dataPoints)
                d.ConvertToUnit(oldUnit, newUnit);
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var propTree = new RFCPropertyTree(this);
            propTree.AddNodeToRoot("IsConstantPoissonsRatio");
            // The constant-ratio value node is shown only while the constant flag is set.
            if (this.IsConstantPoissonsRatio == true)
                propTree.AddNodeToRoot("PoissonsRatio");
            // The filter keeps the tabular data out of every view but the dialog.
            propTree.AddNodeToRoot("DataPoints", 
                new RFCPropertyNotFilter(eRFCPropertyTreeFilters.DIALOG));
            return propTree;
        }
    }
    
    /// <summary>
    /// One table row, holding a q value, a Young's modulus and a Poisson's ratio; the import/export
    /// attributes name the columns.
    /// </summary>
    public class CustomFunctionDataPoint : IXMLConvertible, LORRAVIA.IExportablePoint
    {
        [ImportExportProperty("q", "Q"), DisplayName("q")]
        public double Q { get; set; }

        [ImportExportProperty("Youngs Modulus", "YoungsModulus"), DisplayName("cfp : Youngs Modulus (%u) : %pressure")]
        public double YoungsModulus { get; set; }

        [ImportExportProperty("Poisson's Ratio", "PoissonsRatio"), DisplayName("Poisson's Ratio")]
        public double PoissonsRatio { get; set; }

        /// <summary>
        /// The arguments map, in order, to Q, YoungsModulus and PoissonsRatio.
        /// </summary>
        public CustomFunctionDataPoint(double q, double e, double n)
        {
            Q = q;
            YoungsModulus = e;
            PoissonsRatio = n;
        }

        /// <summary>
        /// The default row sets all three values to 1.0, which is also the single row that
        /// restoreDefaults leaves behind.
        /// </summary>
        public CustomFunctionDataPoint()
        {
            Q = 1.0;
            YoungsModulus = 1.0;
            PoissonsRatio = 1.0;
        }

        public CustomFunctionDataPoint clone()
        {
            // All three members are doubles, so the copy is fully independent of this point.
            return new CustomFunctionDataPoint
            {
                Q = this.Q,
                YoungsModulus = this.YoungsModulus,
                PoissonsRatio = this.PoissonsRatio
            };
        }

        public virtual XObjectElement toXML(XObjectElement xDataPoint, XDocumentWithMetadata xDoc)
        {
            // This function should be symmetric to the fromXML function to avoid exceptions when reading
            // and writing files
            xDataPoint.Item("PoissonsRatio", PoissonsRatio);
            // Values are written under named keys, so fromXML finds them by name rather than by
            // position.
            xDataPoint.Item("YoungsModulus", YoungsModulus);
            xDataPoint.Item("Q", Q);

            //return the created element here
            return xDataPoint;
        }

        public virtual void fromXML(XObjectElement xDataPoint, XDocumentWithMetadata xDoc)
        {
            //we will need to read the data form it in the same order as we write it to maintain
            //correct operation in toXML
            PoissonsRatio = xDataPoint.Item("PoissonsRatio", PoissonsRatio);
            YoungsModulus = xDataPoint.Item("YoungsModulus", YoungsModulus);
            // Each value falls back to the current one when its key is absent.
            Q = xDataPoint.Item("Q", Q);
        }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only Young's modulus is converted, as a pressure; q and Poisson's ratio are stored
            // unchanged.
            YoungsModulus = Units.SpecialConversions(YoungsModulus, oldUnit, newUnit, LORRAVIA.Unit.UnitType.PRESSURE);
        }

        public string GetExportFileName()
        {
            // Fixed name returned to the export interface for every point of this type.
            return "CustomStiffnessPoints";
        }

        public RFCPropertyTree buildTree()
        {
            // The root is the type name rather than an instance, unlike the other buildTree
            // methods here, and the nodes follow column order.
            var propTree = new RFCPropertyTree(nameof(CustomFunctionDataPoint));
            propTree.AddNodeToRoot("Q");
            propTree.AddNodeToRoot("YoungsModulus");
            propTree.AddNodeToRoot("PoissonsRatio");
            return propTree;
        }
    }
}
