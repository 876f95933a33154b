using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The RSPile Bolt implementation class.
    /// </summary>
    public class RSPileBolt : Bolt
    {
        #region private member variables

        /// <summary>
        /// When true, buildTree shows the ValuesLocation choice under the batter group. When false,
        /// that choice is hidden.
        /// </summary>
        private bool _applyBatter;
        private RSPileValuesLocation _valuesLocation;
        /// <summary>
        /// This starts true so that an instance built by the parameterless constructor for XML
        /// loading already has "Maximum" as its displacement type before fromXML runs.
        /// </summary>
        private bool _useMaximumSoilDisplacement = true;
        private double _maximumSoilDisplacement;
        private string _rspileFileName;
        private string _rspileSelectedPileID;
        private double _rspileFileVersion;
        private eRSPileAnalysisMode _analysisMode;
        /// <summary>
        /// This starts as an empty list, so an instance built by the parameterless constructor has
        /// one. toXML, fromXML and VerifyAndSetFileName all use it directly, so it must be non-null
        /// before they are called.
        /// </summary>
        private List<int> _rspileMaterialAssignments = new List<int>();
        /// <summary>
        /// This field is not written by toXML, read by fromXML, or copied by copyFrom.
        /// </summary>
        private double _length;
        
        #endregion

        /// <summary>
        /// Create an an instance of the RSPileBolt.
        /// The Slide data model default constructor must have no parameters.
        /// </summary>
        public RSPileBolt() : base()
        {
            // Do not restore defaults in the default constructor. The default constructor 
            // is used for XML deserialization which is always followed by a call to the 
            // fromXML() member function.
        }

        /// <summary>
        /// Create an RSPileBolt initialized to the values of the specified bolt.
        /// </summary>
        /// <param name="other">The bolt to initialize this instance with.</param>
        public RSPileBolt(LORRAVIA.Bolt other) : base()
        {
            // The base constructor runs first, then copyFrom. If other is not an RSPileBolt, the
            // fields keep their type defaults rather than restoreDefaults values.
            copyFrom(other);
        }

        /// <summary>
        /// Gets the bolt type.
        /// </summary>        
        public override BoltType BoltType
        {
            get { return BoltType.RSPILE; }
        }

        /// <summary>
        /// Copy the data from another bolt instance to this instance.
        /// </summary>
        /// <param name="temp">The bolt instance to copy data from.</param>
        public override void copyFrom(Bolt temp)
        {
            // Any other bolt type is silently ignored, so this instance is left unchanged.
            if (temp != null && temp is RSPileBolt)
            {
                RSPileBolt bolt = temp as RSPileBolt;
                ValuesLocation = bolt.ValuesLocation;
                ApplyBatter = bolt.ApplyBatter;
                UseMaximumSoilDisplacement = bolt.UseMaximumSoilDisplacement;
                MaximumSoilDisplacement = bolt.MaximumSoilDisplacement;
                RSPileFileName = bolt.RSPileFileName;
                // The setter copies the list, so the clone and the source never share one
                // List<int>.
                RSPileMaterialAssignments = bolt.RSPileMaterialAssignments;
                RSPileSelectedPileID = bolt.RSPileSelectedPileID;
                RSPileFileVersion = bolt.RSPileFileVersion;
                AnalysisMode = bolt.AnalysisMode;

                // We need a unique instance of the Stats Map - otherwise cloned bolts will wind up 
                // using the same instance, which is bad. We do want to initialize the new set with the
                // old values though, we don't want to lose that information. To accomplish that,
                // simply invoke the copy constructor instead of copying the pointer to the stats map instance.
                propStatsMap = new LORRAVIA.StatsDictionary(bolt.propStatsMap);
            }
        }

        /// <summary>
        /// Indicates whether to apply the slide model batter Values to RSPile.
        /// </summary>
        [DisplayProperty("Apply Batter and Ground Slope Modifiers", "ApplyBatter")]
        [ResettingProperty]
        public bool ApplyBatter
        {
            // This is a plain field read, without the change raised that other properties carry.
            get 
            { 
                return _applyBatter;
            }
            set
            {
                // The event is raised only on a real change. Assigning the same value again, as
                // copyFrom and fromXML do, produces no notification.
                if ( _applyBatter != value)
                {
                    _applyBatter = value;
                    RaisePropertyChanged("ApplyBatter");
                }
            }
        }
            
        /// <summary>
        /// From what location we should consider the values for batter.
        /// </summary>
        [System.ComponentModel.DisplayName("Batter Values Location")]
        [DisplayProperty("Values From", "ValuesLocation")]
        [SearchableProperty(true, true)]
        [ComboProperty(typeof(RSPileValuesLocation))]
        public RSPileValuesLocation ValuesLocation
        {
            get 
            { 
                return _valuesLocation;
            }
            set 
            {
                // Repeated assignments of an equal value, for example during fromXML, do not raise
                // a change.
                if ( _valuesLocation != value )
                {
                    RSPileValuesLocation old = _valuesLocation;
                    _valuesLocation = value;
                    RaisePropertyChanged("ValuesLocation", old, value);
                }
            }
        }

        /// <summary>
        /// indicate whether to use maximum soil displacement.
        /// </summary>
        [DisplayProperty("Use Maximum Soil Displacement", "UseMaximumSoilDisplacement")]
        [ResettingProperty]
        public bool UseMaximumSoilDisplacement
        {
            get 
            {
                return _useMaximumSoilDisplacement; 
            }
            set
            {
                
                // As with the other setters, the event fires only when the value differs. The old
                // value is passed on so a listener can undo or track the change.
                if ( _useMaximumSoilDisplacement != value )
                {
                    bool old = _useMaximumSoilDisplacement;
                    _useMaximumSoilDisplacement = value;
                    RaisePropertyChanged("UseMaximumSoilDisplacement", old, value);
                }
             
            }
        }

        /// <summary>
        /// The maximum soil displacement. This parameter is ignored when UseMaximumSoilDisplacement is false.
        /// </summary>
        [System.ComponentModel.DisplayName("Maximum Displacement")]
        [DisplayProperty("Maximum Displacement", "(0,inf)", Unit.UnitType.VERY_SMALL_LENGTH, "MaximumSoilDisplacement")]
        [SearchableProperty(true, true)]
        public double MaximumSoilDisplacement
        {
            get 
            {
                return _maximumSoilDisplacement; 
            }
            set
            {
                // This is an exact double comparison, so a value that differs only by rounding
                // still counts as a change.
                if ( _maximumSoilDisplacement != value )
                {
                    double old = _maximumSoilDisplacement;
                    _maximumSoilDisplacement = value;
                    RaisePropertyChanged("MaximumSoilDisplacement", old, value);
                }
            }
        }
        /// <summary>
        /// rspile txt file name
        /// </summary>
        public string RSPileFileName
        {
            get
            {
                return _rspileFileName;
            }
            set
            {
                // String comparison here is by value. Setting an equal path with a different
                // string instance does not raise a change.
                if (_rspileFileName != value)
                {
                    string old = _rspileFileName;
                    _rspileFileName = value;
                    RaisePropertyChanged("RSPileFileName", old, value);
                }
            }
        }
        
        /// <summary>
        /// A unique pile identifier. This is extracted from the RSPile.txt file.
        /// </summary>
        public string RSPileSelectedPileID
        {
            get
            {
                return _rspileSelectedPileID;
            }
            set
            {
                if (_rspileSelectedPileID != value)
                {
                    string old = _rspileSelectedPileID;
                    _rspileSelectedPileID = value;
                    RaisePropertyChanged("RSPileSelectedPileID", old, value);
                }
            }
        }

        /// <summary>
        /// The rspile version value.
        /// </summary>
        public double RSPileFileVersion
        {
            get
            {
                return _rspileFileVersion;
            }
            set
            {
                // A value of -1, set by restoreDefaults, stands for "no file version read yet".
                if (_rspileFileVersion != value)
                {
                    double old = _rspileFileVersion;
                    _rspileFileVersion = value;
                    RaisePropertyChanged("RSPileFileVersion", old, value);
                }
            }
        }

        /// <summary>
        /// The analysis mode to use when executing RSPile.
        /// </summary>
        public eRSPileAnalysisMode AnalysisMode
        {
            get
            {
                return _analysisMode;
            }
            set
            {
                if (_analysisMode != value)
                {
                    eRSPileAnalysisMode old = _analysisMode;
                    _analysisMode = value;
                    RaisePropertyChanged("AnalysisMode", old, value);
                }
            }
        }

        /// <summary>
        /// The rspile material assignments of a rspile file.
        /// </summary>
        public List<int> RSPileMaterialAssignments
        {
            get
            {
                return _rspileMaterialAssignments;
            }
            set
            {
                // This is a reference check only. Assigning the very same list instance raises
                // nothing, even if its contents were changed in place.
                if (!ReferenceEquals(_rspileMaterialAssignments, value))
                {
                    // Copy the list data: this is necessary in order for dirty tracking to work.
                    if (value != null)
                    {
                        // A new list is stored so that later edits to the caller's list cannot
                        // change this bolt without passing through this setter.
                        _rspileMaterialAssignments = new List<int>(value);
                    }
                    else
                    {
                        // Null is stored as given. Methods that call Count or Clear on the field
                        // will then throw.
                        _rspileMaterialAssignments = value;
                    }
                    RaisePropertyChanged("RSPileMaterialAssignments");
                }
            }
        }

        /// <summary>
        /// Soil displacement type (readonly). Maximum or Ultimate.
        /// </summary>
        [System.ComponentModel.DisplayName("Soil Displacement Type")]
        [DisplayProperty("Soil Displacement Type", "SoilDisplacementType")]
        [SearchableProperty(true, true)]
        public string SoilDisplacementType
        {
            get 
            {
                // The text is derived from UseMaximumSoilDisplacement, not stored. It is shown
                // read-only in the Soil Displacement group.
                if(!UseMaximumSoilDisplacement)
                {
                    return "Ultimate";
                }
                else
                {
                    return "Maximum";
                }
            }
        }

        /// <summary>
        /// (ONLY USE THIS FOR GRAPHICS, NO ACTUAL SUPPORT IN THE ANALYSIS ENGINE AT THE TIME)
        /// Optional length of the pile, 0 for not used.
        /// </summary>
        public double Length
        {
            get { return _length; }
            set
            {
                // Unlike the other setters, this raises a change even when the value is equal, and
                // it passes no old value.
                _length = value;
                RaisePropertyChanged("Length");
            }
        }


        /// <summary>
        /// Detailed clone of the object (deep copy).
        /// </summary>
        /// <returns>An instance of RSPileBolt, that is a detailed copy of the this object.</returns>
        public override Bolt clone()
        {
            // Cloning goes through the copy constructor. That copies only the fields copyFrom
            // handles and gives the clone its own stats map.
            return new Slide3.RSPileBolt(this);
        }

        /// <summary>
        /// Restore default values for all properties.
        /// </summary>
        /// <param name="units">The units of the document at the time when the default is to be restored.
        /// this parameter is intended for correct default initialization of values with units.</param>
        public override void restoreDefaults(Units units)
        {
            ApplyBatter = true;
            ValuesLocation = RSPileValuesLocation.CALCULATE_SLIDE3;         
            UseMaximumSoilDisplacement = true;
            // The default displacement is 25, converted to the document's very-small length unit
            // with 4 as the last argument. It is computed per document so the stored number always
            // matches the current units.
            MaximumSoilDisplacement = units.convert_very_small_length(25, 4);
            RSPileFileName = string.Empty;
            // -1 marks that no RSPile file has been read yet.
            RSPileFileVersion = -1;
            RSPileSelectedPileID = string.Empty;
            AnalysisMode = eRSPileAnalysisMode.RSPILE_ANALYSIS_AXIAL;
            // A fresh empty list guarantees that toXML and fromXML can call Count and Clear
            // without a null check.
            RSPileMaterialAssignments = new List<int>();

            // These properties come from the base Bolt class and are cleared here along with this
            // class's own defaults.
            CommonType = string.Empty;
            ShortCommonType = string.Empty;
        }

        /// <summary>
        /// Convert this object to XML.
        /// </summary>
        /// <param name="xBoltData">An instance of XObjectElement to store the output in</param>
        /// <param name="xDoc">An instance of XDocumentWithMetadata.  This object's modelComponentList will be flushed once during serialization</param>
        /// <returns>The serialized representation of this into the xBoltData.</returns>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            // The type label is written so a reader can pick the right Bolt subclass before
            // calling fromXML on it.
            xBoltData.Item("BoltTypeName", EnumViewConverter.GetEnumFileLabel(BoltType.RSPILE));

            xBoltData.Item("ValuesLocation", EnumViewConverter.GetEnumFileLabel(_valuesLocation));
            xBoltData.Item("UseMaximumSoilDisplacement", _useMaximumSoilDisplacement);
            xBoltData.Item("MaximumSoilDisplacement", _maximumSoilDisplacement);
            xBoltData.Item("RSPileFileName", _rspileFileName);
            xBoltData.Item("ApplyBatter", _applyBatter); 
            xBoltData.Item("RSPileFileVersion", _rspileFileVersion);
            xBoltData.Item("RSPileSelectedPileID", _rspileSelectedPileID);
            xBoltData.Item("AnalysisMode", EnumViewConverter.GetEnumFileLabel(_analysisMode));
            
            // The count is always written, even when it is zero, so fromXML knows how many
            // MaterialAssignment{i} items to expect.
            int count = _rspileMaterialAssignments.Count;
            xBoltData.Item("MaterialAssignmentsCount", count);

            // The list element is written only when there are entries. When it is absent, fromXML
            // leaves the existing list as it was.
            if (_rspileMaterialAssignments.Count > 0)
            {
                XObjectElement materialAssignments = new XObjectElement("MaterialAssignmentsList", typeof(List<int>));

                for (int i = 0; i < _rspileMaterialAssignments.Count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    // Items are named by index, for example MaterialAssignment0,
                    // MaterialAssignment1 and so on, in list order. fromXML rebuilds the list in
                    // that same order.
                    sb.AppendFormat("MaterialAssignment{0}", i );
                    materialAssignments.Item(sb.ToString(), _rspileMaterialAssignments[i]);
                }

                xBoltData.Add(materialAssignments);
            }


            // The stats map is nested under "boltTypeStatsMap" with the key "boltTypeData".
            // fromXML must use the same two names to find it again.
            xBoltData.Add(this.propStatsMap.toXML(new XObjectElement("boltTypeStatsMap", this.propStatsMap.GetType()), xDoc, "boltTypeData"));

            return xBoltData;
        }

        /// <summary>
        /// Reinitialize this class with data from the supplied xml.
        /// </summary>
        /// <param name="xBoltData">The XML to initialize this class with.</param>
        /// <param name="xDoc">The xml document containing the modelComponentList collection.</param>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            
            // Each read falls back to the current field value. A missing element therefore keeps
            // what the instance already holds; after the parameterless constructor, that is the
            // field's initial value.
            string valuesLocation = xBoltData.Item("ValuesLocation", EnumViewConverter.GetEnumFileLabel(_valuesLocation));
            ValuesLocation = (RSPileValuesLocation)EnumViewConverter.GetEnumValueFromFileLabel(typeof(RSPileValuesLocation), valuesLocation );
            UseMaximumSoilDisplacement = xBoltData.Item("UseMaximumSoilDisplacement", _useMaximumSoilDisplacement);
            MaximumSoilDisplacement = xBoltData.Item("MaximumSoilDisplacement", _maximumSoilDisplacement);
            RSPileFileName = xBoltData.Item("RSPileFileName", _rspileFileName);
            ApplyBatter = xBoltData.Item("ApplyBatter", _applyBatter);
            RSPileFileVersion = xBoltData.Item("RSPileFileVersion", _rspileFileVersion);
            RSPileSelectedPileID = xBoltData.Item("RSPileSelectedPileID", _rspileSelectedPileID);
            
            string mode = xBoltData.Item("AnalysisMode", EnumViewConverter.GetEnumFileLabel(_analysisMode));
            AnalysisMode = (eRSPileAnalysisMode)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eRSPileAnalysisMode), mode);

            // A missing count gives 0. In that case the list is cleared but nothing is added back.
            int count = xBoltData.Item("MaterialAssignmentsCount", 0);
            XObjectElement materialAssignments = xBoltData.ObjectElement("MaterialAssignmentsList");
            if (materialAssignments != null)
            {
                // The existing list is cleared and refilled in place, so this assumes it was
                // already created. Any missing index reads as 0.
                _rspileMaterialAssignments.Clear();
                for (int i = 0; i < count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("MaterialAssignment{0}", i);
                    int materialAssignment = materialAssignments.Item(sb.ToString(), 0);
                    _rspileMaterialAssignments.Add(materialAssignment);
                }
            }


            // An older file may have no stats map element. In that case the existing map is kept
            // as it is.
            var doc = xBoltData.ObjectElement("boltTypeStatsMap");
            if (doc != null)
            {
                this.propStatsMap.fromXML(doc, xDoc, "boltTypeData");
            }

        }

        /// <summary>
        /// update the units of all the values of this class from oldUnit to newUnit.
        /// </summary>
        /// <param name="oldUnit">The old Units Instance</param>
        /// <param name="newUnit">The new Units instance</param>        
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            // The base class converts its own values first. Only the maximum displacement needs
            // converting here; the other fields carry no unit.
            base.ConvertToUnit(oldUnit, newUnit);

            // Conversion uses the very-small length unit type with 3 as the last argument, whereas
            // restoreDefaults uses 4.
            MaximumSoilDisplacement = Units.SpecialConversions(_maximumSoilDisplacement, oldUnit, newUnit,
                                            LORRAVIA.Unit.UnitType.VERY_SMALL_LENGTH, 3);
           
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

            // The braces below only group the children of this node visually; they open no new
            // scope that matters.
            int bsid = ret.AddNodeToRoot("Batter and Ground Slope Modifiers",
                                            LORRAVIA.eRFCPropertyTreeFilters.NONE);
            {
                ret.AddNodeAsChild(bsid, "ApplyBatter", LORRAVIA.eRFCPropertyTreeFilters.NONE);
                // The values location is shown only while batter is applied. Because the tree is
                // rebuilt from the current state, flipping ApplyBatter changes which rows appear.
                if (ApplyBatter)
                {
                    ret.AddNodeAsChild(bsid, "ValuesLocation", LORRAVIA.eRFCPropertyTreeFilters.NONE);
                }
            }
            
            int softypeid = ret.AddNodeToRoot("Soil Displacement",
                                            LORRAVIA.eRFCPropertyTreeFilters.NONE);
            {
                // This row is added with the info viewer (read-only view) filter, so the grid
                // displays the type without letting it be edited.
                ret.AddNodeAsChild(softypeid, "SoilDisplacementType", LORRAVIA.eRFCPropertyTreeFilters.INFOVIEWER);
                // The toggle row uses a not-info-viewer filter, so it is hidden whenever the tree is
                // filtered to the read-only items.
                ret.AddNodeAsChild(softypeid, "UseMaximumSoilDisplacement", new LORRAVIA.RFCPropertyNotFilter(new LORRAVIA.eRFCPropertyTreeFilters[] { LORRAVIA.eRFCPropertyTreeFilters.INFOVIEWER }));

                if (UseMaximumSoilDisplacement)
                {
                    // The displacement value row appears only when a maximum displacement is in
                    // use.
                    ret.AddNodeAsChild(softypeid, "MaximumSoilDisplacement", LORRAVIA.eRFCPropertyTreeFilters.NONE);
                }
            }

            
           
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
            // The general tree is the same as the shared tree, so the active flag has no effect
            // for this bolt type.
            return buildTree(proj);
        }

        /// <summary>
        /// verify and set filename for rspile
        /// </summary>
        /// <param name="doc_path"> the path to the slim file </param>
        public void VerifyAndSetFileName(string doc_path)
        {
            
            
            // An empty name means "no file chosen" and is left untouched. Only a non-empty path
            // that does not exist triggers the search.
            if ((RSPileFileName != string.Empty) &&(!System.IO.File.Exists(RSPileFileName)) )
            {
                //the fullpath name from the document was not valid, search for the file in the directory of the slim file
                string dir_name = System.IO.Path.GetDirectoryName(doc_path);
                // Only the file name of the stored path is kept and joined to the document's
                // folder. For example, C:\old\a.txt with document D:\proj\m.slim becomes
                // D:\proj\a.txt.
                string file_name = System.IO.Path.GetFileName(RSPileFileName);
                string path_and_file_name = string.Format("{0}\\{1}", dir_name, file_name);
                if (System.IO.File.Exists(path_and_file_name))
                {
                    //found it
                    RSPileFileName = path_and_file_name;
                }
                else
                {
                    // If the file cannot be found anywhere, the name is cleared. The material
                    // assignments, which were read from that file, are emptied with it.
                    RSPileFileName = string.Empty;
                    //clear out stored material assignments - these are no longer valid...
                    _rspileMaterialAssignments.Clear();
                }
            }
            
        }
    }

    
}
