using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Controls;

namespace Slide3
{
    using LORRAVIA;
    /// <summary>
    /// A bolt which has been defined by a user.
    /// </summary>
    public class SlideUserDefinedBolt : Bolt
    {
        #region Private Members
        /// <summary>
        /// The default value is the enum's first member until restoreDefaults sets AXIAL.
        /// </summary>
        private LORRAVIA.BoltForceOrientation _forceOrientation;
        #endregion

        #region Public Members

        /// <summary>
        /// Xml export name for tensile type.
        /// </summary>
        public const string XmlFailureTensile = "SlideUDFailure_TENSILE";
        /// <summary>
        /// Xml export name for pullout type.
        /// </summary>
        public const string XmlFailurePullout = "SlideUDFailure_PULLOUT";
        /// <summary>
        /// Xml export name for stripping type.
        /// </summary>
        public const string XmlFailureStripping = "SlideUDFailure_STRIPPING";
        /// <summary>
        /// Xml export name for shear type.
        /// </summary>
        public const string XmlFailureShear = "SlideUDFailure_SHEAR";
        /// <summary>
        /// Xml export name for compression type.
        /// </summary>
        public const string XmlFailureCompression = "SlideUDFailure_COMPRESSION";

        /// <summary>
        /// converts a failure type to a string
        /// </summary>
        public static string eFailureTypeToString(eFailureType type)
        {
            // Any value not listed returns an empty string rather than throwing.
            switch (type)
            {
                case eFailureType.TENSILE:
                    return "Tensile";
                case eFailureType.PULLOUT:
                    return "Pullout";
                case eFailureType.STRIPPING:
                    return "Stripping";
                case eFailureType.SHEAR:
                    return "Shear";
                case eFailureType.COMPRESSION:
                    return "Compression";
                default:
                    return "";
            }
        }

        /// <summary>
        /// for backwards compatability: The friendly name of a function bound to this bolt.
        /// </summary>
        public string LegacyUserDefinedFunction { get; set; } = string.Empty;

        /// <summary>
        /// failure type returning: TENSILE
        /// </summary>
        public SlideFailureType Tensile { get; set; } = new SlideFailureType(eFailureType.TENSILE);
        /// <summary>
        /// Failure type returning: PULLOUT
        /// </summary>
        public SlideFailureType Pullout { get; set; } = new SlideFailureType(eFailureType.PULLOUT);
        /// <summary>
        /// Failure type returning: STRIPPING
        /// </summary>
        public SlideFailureType Stripping { get; set; } = new SlideFailureType(eFailureType.STRIPPING);
        /// <summary>
        /// Failure type returning: SHEAR
        /// </summary>
        public SlideFailureType Shear { get; set; } = new SlideFailureType(eFailureType.SHEAR);
        /// <summary>
        /// Failure type returning: COMPRESSION
        /// </summary>
        public SlideFailureType Compression { get; set; } = new SlideFailureType(eFailureType.COMPRESSION);

        #endregion

            /// <summary>
            /// Create an an instance of the SlideUserDefinedBolt. Do not call the SlideUserDefinedBolt default constructor.
            /// The Slide data model default constructor must have no parameters.
            /// </summary>
        public SlideUserDefinedBolt() : base()
        {
            // Do not restore defaults in the default constructor. The default constructor 
            // is used for XML deserialization which is always followed by a call to the 
            // fromXML() member function.
        }

        /// <summary>
        /// Create an SlideUserDefinedBolt initialized to the values of the specified bolt.
        /// </summary>
        /// <param name="other">The bolt to initialize this instance with.</param>
        public SlideUserDefinedBolt(Bolt other) : base()
        {
            // Only a SlideUserDefinedBolt source is copied. Any other bolt leaves the defaults
            // from the field initializers in place.
            copyFrom(other);
        }

        #region Inherited Overrides
        /// <summary>
        /// Gets the type of this bolt (UD).
        /// </summary>        
        public override BoltType BoltType
        {
            // This value, written as BoltTypeName in toXML, is how the loader recognises a
            // user-defined bolt.
            get { return BoltType.USER_DEFINED; }
        }
            
        /// <summary>
        /// Detailed clone of the object (deep copy).
        /// </summary>
        /// <returns>An instance of SlideUserDefinedBolt, that is a detailed copy of the this object.</returns>
        public override Bolt clone()
        {
            return new Slide3.SlideUserDefinedBolt(this);
        }

        /// <summary>
        /// Determines whether this object is unconfigured.
        /// </summary>
        /// <returns>True if unconfigured, false otherwise.</returns>
        public bool IsUnconfigured()
        {
            // The bolt counts as unconfigured only when all five types are unconfigured. One type
            // in use is enough to make it configured.
            return  Tensile.IsUnconfigured() &&
                    Pullout.IsUnconfigured() &&
                    Stripping.IsUnconfigured() &&
                    Shear.IsUnconfigured() &&
                    Compression.IsUnconfigured();
        }

        /// <summary>
        /// When user-defined bolts are first created, apply defaults so the user
        /// has a helpful place to start.
        /// </summary>
        public void ApplyFirstTimeDefaults()
        {
            // Existing settings are never overwritten. The starter values are applied only when
            // nothing has been configured.
            if (!IsUnconfigured())
            {
                return;
            }

            Tensile.ConsiderCapacityType = true;
            Tensile.DefType = Slide3.SlideFailureType.eDefinitionType.FUNCTION;
            Tensile.functionPoints.Clear();
            // The starting curve is flat: a capacity of 100 at distance 0 and again at distance 5,
            // with tensile capacity switched on.
            Tensile.functionPoints.Add(new LORRAVIA.UserDefSupport.UserDefSupportPoints() { Distance = 0, Capacity = 100 });
            Tensile.functionPoints.Add(new LORRAVIA.UserDefSupport.UserDefSupportPoints() { Distance = 5, Capacity = 100 });
        }

        /// <summary>
        /// Copy the data from another bolt instance to this instance.
        /// </summary>
        /// <param name="temp">The bolt instance to copy data from.</param>
        public override void copyFrom(Bolt temp)
        {
            // A null source, or a bolt of another type, is ignored and leaves this instance
            // unchanged.
            if (temp != null)
            {
                if (temp is SlideUserDefinedBolt)
                {
                    SlideUserDefinedBolt udBolt = temp as SlideUserDefinedBolt;

                    ForceOrientation = udBolt.ForceOrientation;
                    // Each failure type copies into the existing object rather than replacing it,
                    // so these property instances stay the same objects.
                    Tensile.CopyFrom(udBolt.Tensile);
                    Pullout.CopyFrom(udBolt.Pullout);
                    Stripping.CopyFrom(udBolt.Stripping);
                    Shear.CopyFrom(udBolt.Shear);
                    Compression.CopyFrom(udBolt.Compression);
                }
            }
        }

        /// <summary>
        /// Restore default values for all properties.
        /// </summary>
        /// <param name="units">The units of the document at the time when the default is to be restored. This parameter is intended for correct default initialization of values with units.</param>
        public override void restoreDefaults(Units units)
        {
            ForceOrientation = LORRAVIA.BoltForceOrientation.PARALLEL;

            // Every type is reset first, which makes the bolt unconfigured. As a result,
            // ApplyFirstTimeDefaults below always applies the tensile starter curve.
            Tensile.restoreDefaults();
            Pullout.restoreDefaults();
            Stripping.restoreDefaults();
            Shear.restoreDefaults();
            Compression.restoreDefaults();

            ApplyFirstTimeDefaults();
        }

        /// <summary>
        /// The orientation of the force applied by this bolt.
        /// </summary>
        [System.ComponentModel.DisplayName("Force Orientation")]
        [ComboProperty(typeof(LORRAVIA.BoltForceOrientation))]
        [SearchableProperty(true, true)]
        [ResettingProperty]
        [DisplayProperty("Force Orientation", "ForceOrientation")]
        public LORRAVIA.BoltForceOrientation ForceOrientation
        {
            get { return _forceOrientation; }
            set
            {
                // The change is raised only when the orientation actually differs.
                if (_forceOrientation != value)
                {
                    var old = _forceOrientation;
                    _forceOrientation = value;
                    RaisePropertyChanged("ForceOrientation", old, value);
                }
            }
        }

        /// <summary>
        /// Convert this object to XML.
        /// </summary>
        /// <param name="xBolts">An instance of XObjectElement to store the output in</param>
        /// <param name="xDoc">An instance of XDocumentWithMetadata.  This object's modelComponentList will be flushed once during serialization</param>
        /// <returns>The serialized representation of this into the xBoltData.</returns>
        public override XObjectElement toXML(XObjectElement xBolts, XDocumentWithMetadata xDoc)
        {
            xBolts.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(_forceOrientation));
            // This label tells the loader to create a SlideUserDefinedBolt for this element.
            xBolts.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.USER_DEFINED));

            // All five containers are always written, even for unused types, so a round trip keeps
            // every setting.
            xBolts.Add(FailureToXml(XmlFailureTensile, Tensile, xDoc));
            xBolts.Add(FailureToXml(XmlFailurePullout, Pullout, xDoc));
            xBolts.Add(FailureToXml(XmlFailureStripping, Stripping, xDoc));
            xBolts.Add(FailureToXml(XmlFailureShear, Shear, xDoc));
            xBolts.Add(FailureToXml(XmlFailureCompression, Compression, xDoc));

            xBolts.Add(propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", propStatsMap.GetType()), xDoc, "boltTypeData"));
            return xBolts;
        }

        /// <summary>
        /// Reinitialize this class with data from the supplied xml.
        /// </summary>
        /// <param name="xBolts">The XML to initialize this class with.</param>
        /// <param name="xDoc">The xml document containing the modelComponentList collection.</param>
        public override void fromXML(XObjectElement xBolts, XDocumentWithMetadata xDoc)
        {
            // If the file has no orientation, AXIAL is used, the same value restoreDefaults sets.
            var orientation = LORRAVIA.BoltForceOrientation.PARALLEL;
            var forceOrientation = xBolts.Item("ForceOrientation", EnumViewConverter.GetEnumFileLabel(orientation));
            ForceOrientation = (LORRAVIA.BoltForceOrientation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(LORRAVIA.BoltForceOrientation), forceOrientation);

            // Legacy support - the structure of the old XML is quite different, and includes a 
            // "UserDefSupportID" instead of containers with failure types.
            string legacyName = "";
            // The old format stores a function name under UserDefSupportID. A non-empty value
            // means the file is in that format, and the new containers are not read.
            legacyName = xBolts.Item("UserDefSupportID", legacyName);
            if (legacyName != string.Empty)
            {
                LegacyUserDefinedFunction = legacyName;
            }
            else
            {
                FailureFromXml(xBolts, XmlFailureTensile, Tensile, xDoc);
                FailureFromXml(xBolts, XmlFailurePullout, Pullout, xDoc);
                FailureFromXml(xBolts, XmlFailureStripping, Stripping, xDoc);
                FailureFromXml(xBolts, XmlFailureShear, Shear, xDoc);
                FailureFromXml(xBolts, XmlFailureCompression, Compression, xDoc);
            }

            // The stats map is read in both the old and the new format, whenever the element is
            // present.
            var boltTypeStatsMap = xBolts.ObjectElement("boltTypeStatsMap");
            if (boltTypeStatsMap != null)
            {
                propStatsMap.fromXML(boltTypeStatsMap, xDoc, "boltTypeData");
            }

        }

        #endregion

        #region XML Implementation

        private static XObjectElement FailureToXml(string containerName, SlideFailureType ft, XDocumentWithMetadata xDoc)
        {
            // Each container holds the switch, the definition type, the constant, a point count
            // and the points, in that order.
            XObjectElement xFailureType = new XObjectElement(containerName, typeof(SlideFailureType));

            xFailureType.Item("ConsiderCapacityType", ft.ConsiderCapacityType);
            xFailureType.Item("DefType", EnumViewConverter.GetEnumFileLabel(ft.DefType));
            xFailureType.Item("ConstantValue", ft.ConstantValue);
            // The count is stored as its own element. Loading counts the points it actually finds
            // instead of relying on this value.
            xFailureType.Add(new XObjectElement("DataPointsCount", typeof(int), ft.functionPoints.Count));

            XObjectElement xDataPoints = new XObjectElement("DataPoints", typeof(System.Collections.ObjectModel.ObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints>));
            foreach( LORRAVIA.UserDefSupport.UserDefSupportPoints pt in ft.functionPoints )
            {
                xDataPoints.Add(pt.toXML(new XObjectElement("one_data_point", pt.GetType()), xDoc));
            }
            xFailureType.Add(xDataPoints);

            return xFailureType;
        }

        /// <summary>
        /// This reads one failure-type container into an existing object. A missing container
        /// leaves that object's values unchanged.
        /// </summary>
        private static void FailureFromXml(XObjectElement parent, string containerName, SlideFailureType ft, XDocumentWithMetadata xDoc)
        {
            // Missing items fall back to the failure type's current values.
            XObjectElement xFailureType = parent.ObjectElement(containerName);
            if (xFailureType == null)
            {
                return;
            }

            ft.ConsiderCapacityType = xFailureType.Item("ConsiderCapacityType", ft.ConsiderCapacityType);
            string defType = xFailureType.Item("DefType", EnumViewConverter.GetEnumFileLabel(ft.DefType));
            ft.DefType = (Slide3.SlideFailureType.eDefinitionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(Slide3.SlideFailureType.eDefinitionType), defType);
            ft.ConstantValue = xFailureType.Item("ConstantValue", ft.ConstantValue);

            // Read datapoints
            ft.functionPoints = new DelayedObservableCollection<LORRAVIA.UserDefSupport.UserDefSupportPoints>();
            int pointCount = xFailureType.Item("DataPointsCount", 0);
            int foundCount = 0;

            var container = xFailureType.ObjectElement("DataPoints");
            // The comparison against the parent element is how this code tells that the DataPoints
            // child exists; the loop runs only when it does.
            if (!container.Equals(xFailureType))
            {
                // Points are added in document order, which preserves the order of the curve.
                foreach (var xDataPoint in container.ObjectElements())
                {
                    var point = new LORRAVIA.UserDefSupport.UserDefSupportPoints();
                    point.fromXML(xDataPoint, xDoc);
                    ft.functionPoints.Add(point);
                    ++foundCount;
                }
            }

            return;
        }
        #endregion

        /// <summary>
        /// Validate data provided by the user.
        /// </summary>
        /// <returns>True if the data is all valid, false if there is a problem.</returns>
        public bool Validate()
        {
            // Each type must be valid on its own. For example, a type in use as a function with no
            // points fails.
            if (!Tensile.Validate() || !Pullout.Validate() || !Stripping.Validate() || 
                !Shear.Validate() || !Compression.Validate())
            {
                return false;
            }

            // At least one failure type must be switched on, otherwise the bolt carries no
            // capacity and is rejected.
            if (!Tensile.ConsiderCapacityType && !Pullout.ConsiderCapacityType && !Stripping.ConsiderCapacityType &&
                !Shear.ConsiderCapacityType && !Compression.ConsiderCapacityType)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds the RFCPropertyTree for this class that represents the elements
        /// of this class that are shared with other classes.
        /// </summary>
        /// <param name="proj">The project</param>
        /// <returns>Returns the RFCPropertyTree</returns>
        public override LORRAVIA.RFCPropertyTree buildTree(IStagedProject proj)
        {
            LORRAVIA.RFCPropertyTree ret = base.buildTree(proj);

            // Only the orientation is added beyond the base tree. The failure types are shown
            // through buildFailureTypeTree.
            ret.AddNodeToRoot("ForceOrientation",
                                LORRAVIA.eRFCPropertyTreeFilters.NONE);

            return ret;
        }

        /// <summary>
        /// Builds the RFCPropertyTree for this class that represents the elements of this class
        /// that are NOT shared by other classes.
        /// </summary>
        /// <param name="proj">The project.</param>
        /// <returns></returns>
        public override RFCPropertyTree buildGeneralTree(IStagedProject proj, bool active)
        {
            // This calls the base class's buildTree directly, not this class's override, and then
            // adds the orientation row itself, so it gives the same rows as buildTree.
            RFCPropertyTree tree = base.buildTree(proj);
            tree.AddNodeToRoot("ForceOrientation", LORRAVIA.eRFCPropertyTreeFilters.NONE);
            return tree;
        }

        /// <summary>
        /// builds a property tree for one of the failure types.
        /// </summary>
        /// <param name="proj">The project for unit conversion</param>
        /// <param name="ft">The failure type to get the tree for</param>
        /// <returns>The rfc property tree</returns>
        public LORRAVIA.RFCPropertyTree buildFailureTypeTree(IStagedProject proj, eFailureType ft)
        {
            // An unknown failure type returns null, so callers must check the result before use.
            switch (ft)
            {
                case eFailureType.TENSILE:
                    return Tensile.buildTree(proj);
                case eFailureType.PULLOUT:
                    return Pullout.buildTree(proj);
                case eFailureType.STRIPPING:
                    return Stripping.buildTree(proj);
                case eFailureType.SHEAR:
                    return Shear.buildTree(proj);
                case eFailureType.COMPRESSION:
                    return Compression.buildTree(proj);
                default:
                    return null;
            }
        }

        /// <summary>
        /// update the units of all the values of this class from oldUnit to newUnit.
        /// </summary>
        /// <param name="oldUnit">The old Units Instance</param>
        /// <param name="newUnit">The new Units instance</param>        
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            
            // Only the function points are converted. ConstantValue is left in the same numbers.
            Tensile.ConvertFunctionPointsToUnit(oldUnit, newUnit);
            Pullout.ConvertFunctionPointsToUnit(oldUnit, newUnit);
            Stripping.ConvertFunctionPointsToUnit(oldUnit, newUnit);
            Shear.ConvertFunctionPointsToUnit(oldUnit, newUnit);
            Compression.ConvertFunctionPointsToUnit(oldUnit, newUnit);
        }
    }

    
}
