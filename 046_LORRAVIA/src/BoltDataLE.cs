using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using devDept.Geometry;

using LORRAVIA.Unit;

namespace LORRAVIA
{
    /// <summary>Bolt Data for Limit Equilibrium</summary>
    /// <remarks>
    ///     Allows for the same bolt data structure to be used for
    ///     limit equilibrium or numerical
    /// </remarks>
    public class BoltDataLE : BoltData, IRFCProperty, IUnitConvertable
    {
        //--------------------------------------------------------------------------------------------------------------
        // Attributes
        //--------------------------------------------------------------------------------------------------------------
        protected bool _activeApplication;
        /// <summary>
        /// Nothing in this class reads or writes this field.
        /// </summary>
        private List<Point3D> locations_= new List<Point3D>();
        private List<AnchorPulloutStrength> _anchor_pullout_strengths = new List<AnchorPulloutStrength>();

        //--------------------------------------------------------------------------------------------------------------
        // Constructors
        //--------------------------------------------------------------------------------------------------------------
        #region Constructors

        /// <summary>Constructor</summary>
        /// <param name="project">the project the data is for</param>
        /// <param name="name">name of the data</param>
        /// <param name="colour">colour in which its to be viewed</param>
        public BoltDataLE(IStagedProject project, string name, Color colour)
            : base(project, name, colour)
        {
        }

        /// <summary>Copy Constructor</summary>
        /// <param name="other">Bolt Data to Copy</param>
        /// <param name="project">the project the data is for</param>
        public BoltDataLE(BoltDataLE other, IStagedProject project)
            : base(other, project)
        {
            // The base copy constructor has already run copyFrom. This second pass copies the LE
            // fields and then calls base.copyProperties again, which re-clones the bolts and
            // re-subscribes the stage event handlers.
            copyProperties(other);
        }

        /// <summary>Constructor</summary>
        /// <param name="project">the project the data is for</param>
        public BoltDataLE(IStagedProject project)
            : base(project)
        {
        }
        #endregion Constructors

        //--------------------------------------------------------------------------------------------------------------
        // Properties
        //--------------------------------------------------------------------------------------------------------------
        #region Properties

        /// <summary>
        /// User defined material dependent pullout strengths of the bolt
        /// </summary>
        [DisplayProperty("Material Dependent Pullout Strengths", "anchor_pullout_strengths")]
        public List<AnchorPulloutStrength> anchor_pullout_strengths
        {
            get { return _anchor_pullout_strengths; }
            // This stores the caller's list by reference; assigning null makes restoreDefaults and
            // toXML throw.
            set {  _anchor_pullout_strengths = value; }
        }

        #endregion

        //--------------------------------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------------------------------
        #region Methods

        public override object Clone()
        {
            return new BoltDataLE(this, StagedProject);
        }
 
        /// <summary>Tests if the adhesion and friction angle should be displayed</summary>
        /// <returns>True if so, else False</returns>
        public virtual bool ShowAdhesionOrFrictionAngle()
        {
            // Only the friction tieback type uses adhesion and friction angle.
            if (BoltType == BoltType.GROUTED_TIEBACK_FRICTION)
            {
                return true;
            }
            return false;
        }
        /// <summary>Tests if the bond strength should be displayed</summary>
        /// <returns>True if so, else False</returns>
        public virtual bool ShowBondStrength()
        {
            Bolt bolt = GetBoltByType(BoltType);
            // The bond strength row depends on the interface the active bolt implements, not on
            // its type value.
            if(bolt != null && bolt is IBondStrength)
            {
                return true;
            }
            return false;
        }

        /// <summary>Is this data for active force user rock bolt?</summary>
        [DisplayProperty("Force Application", "ActiveApplication")]
        [ComboProperty(typeof(eActiveApplicationType))]
        [ResettingProperty]
        public virtual bool ActiveApplication
        {
            get { return _activeApplication; }
            set
            {
                if(_activeApplication != value)
                {
                    bool temp = _activeApplication;
                    _activeApplication = value;
                    RaisePropertyChanged("ActiveApplication",temp,value);
                }
            }
        }

        /// <summary> Flags if the Bolt has MaterialDependentPullout strengths</summary>
        /// <param name="bond_strengths">Tests for bond_strengths when true and pullout_strengths for false</param>
        /// <returns>true if the bolt has material dependent pullout strengths for the requested response</returns>
        public virtual bool IsMaterialDependentPulloutStrength(bool bond_strengths)
        {
            bool result= false;

            Bolt bolt = GetBoltByType(BoltType);
            if (bolt != null && bolt is IMaterialDependent)
            {
                // Because && binds tighter than ||, this means: pullout strengths for the friction
                // tieback, or bond strengths for the soil nail and the grouted tieback.
                if (!bond_strengths && BoltType == BoltType.GROUTED_TIEBACK_FRICTION || bond_strengths &&
                     (BoltType == BoltType.SOIL_NAIL || BoltType == BoltType.GROUTED_TIEBACK))
                    result = (bolt as IMaterialDependent).MaterialDependent;
            }
            return result;
        }

        /// <summary>Gets the Bond Strength of the Bolt</summary>
        /// <returns>Bond Strength of the Bolt (0 if none exists)</returns>
        public double GetBondStrength()
        {
            // Falls back to 0 when the active bolt has no bond strength, which callers cannot tell
            // apart from a real zero.
            double bond_strength = 0;
            Bolt bolt = GetBoltByType(BoltType);
            if(bolt != null && bolt is IBondStrength)
            {
                bond_strength = (bolt as IBondStrength).BondStrength;
            }
            return bond_strength;
        }

        /// <summary>Gets the Adhesion of the Bolt</summary>
        /// <returns>Adhesion of the Bolt (0 if none exists)</returns>
        public double GetAdhesion()
        {
            double adhesion = 0;
            Bolt bolt = GetBoltByType(BoltType);
            if (bolt != null && bolt is IAdhesion)
            {
                adhesion = (bolt as IAdhesion).Adhesion;
            }
            return adhesion;
        }

        /// <summary>Gets the Friction Angle of the Bolt</summary>
        /// <returns>Friction Angle of the Bolt (0 if none exists)</returns>
        public double GetFrictionAngle()
        {
            double frictionAngle = 0;
            Bolt bolt = GetBoltByType(BoltType);
            if (bolt != null && bolt is IFrictionAngle)
            {
                frictionAngle = (bolt as IFrictionAngle).FrictionAngle;
            }
            return frictionAngle;
        }

        /// <summary>Restores the Bolt Defaults</summary>
        public override void restoreDefaults(Units units)
        {
            base.restoreDefaults(units);
            // Defaults to active mode, which buildGeneralTree passes on to the bolt.
            ActiveApplication = true;
            // This clears the list in place, so any holder of the old list reference sees it
            // emptied.
            anchor_pullout_strengths.Clear();
        }

        /// <summary>copy particular properites</summary>
        /// <param name="other">object to copy</param>
        public override void copyProperties(PropertyData other)
        {
            if(other != null)
            {
                // Input that is null or not a BoltDataLE is ignored silently, and then not even
                // the base properties are copied.
                BoltDataLE other_data = other as BoltDataLE;
                if (other_data != null)
                {
                    ActiveApplication = other_data.ActiveApplication;

                    // A fresh list is built so the copy never shares entries with the source;
                    // soilID is set separately because the constructor does not take it.
                    _anchor_pullout_strengths = new List<AnchorPulloutStrength>();
                    if (other_data.anchor_pullout_strengths != null)
                        foreach (AnchorPulloutStrength old_aps in other_data.anchor_pullout_strengths)
                        {
                            AnchorPulloutStrength new_aps = new AnchorPulloutStrength(old_aps.bond_strength, old_aps.adhesion, old_aps.friction_angle,
                                                    old_aps.soil_index, old_aps.friction_factor, old_aps.coefficient_of_interaction);
                            new_aps.soilID = old_aps.soilID;
                            _anchor_pullout_strengths.Add(new_aps);
                        }
                    // Base properties are copied last, after the LE fields are set.
                    base.copyProperties(other);
                }
            }
        }

        /// <summary>
        /// XML import function to capture wieghted string data (allows for legacy RSPile format)
        /// </summary>
        /// <param name="si">bolt type index</param>
        /// <param name="rspileBolt">target Bolt</param>
        protected virtual void fromXMLRSPileBolt(int si, Bolt rspileBolt)
        {
        }

        /// <summary>Loads xml into the boltdata objecdt</summary>
        /// <param name="xBoltData">the xml element to read</param>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBoltData, xDoc);

            // Falls back to the current type's file label when the element has no BoltType entry.
            string eBoltType = xBoltData.Item("BoltType", EnumViewConverter.GetEnumFileLabel(BoltType));
            BoltType = (BoltType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(BoltType), eBoltType);
            // The field is set directly, so loading raises no ActiveApplication change event.
            _activeApplication = xBoltData.Item("ActiveApplication", _activeApplication);

            // loading Bolt Types
            int numboltTypes = xBoltData.Item("BoltsTypeCount", _boltTypeList.Length + 1);
            // When the count is missing it defaults to length + 1, so the whole bolt list is
            // skipped. A file with more bolt types than this build knows is also skipped and the
            // defaults are kept.
            if (numboltTypes <= _boltTypeList.Length) // if there is too much data ignore it
            {
                int i = 0;
                XObjectElement xBolts = xBoltData.ObjectElement("BoltTypeList");
                if (xBolts != null)
                {
                    // Elements are applied to bolts by position in document order, so the file
                    // order must match DefaultBoltTypes.
                    foreach (XObjectElement xBolttype in xBolts.ObjectElements())
                    {
                        _boltTypeList[i].fromXML(xBolttype, xDoc);
                        // Only RSPILE entries get the extra legacy pass; the default list here
                        // contains no RSPILE bolt.
                        if (_boltTypeList[i].BoltType == LORRAVIA.BoltType.RSPILE)
                            fromXMLRSPileBolt(i, _boltTypeList[i]);
                        i++;
                    }
                }
            }

            // load user defined pullout data
            int size = xBoltData.Item("AnchorPulloutStrengthCount", 0);
            XObjectElement xPulloutList = xBoltData.ObjectElement("AnchorPulloutStrengthList");
            if (xPulloutList != null)
            {
                // Existing strengths are replaced only when the list element is present; a file
                // without it keeps the current ones.
                anchor_pullout_strengths.Clear();
                foreach (XObjectElement pullout_strength_element in xPulloutList.ObjectElements())
                {
                    AnchorPulloutStrength pullout_strength = new AnchorPulloutStrength();
                    pullout_strength.fromXML(pullout_strength_element, xDoc);
                    anchor_pullout_strengths.Add(pullout_strength);
                }
            }
            // When the file has no IsStaged entry, the current value is kept.
            _isStaged = xBoltData.Item("IsStaged", _isStaged);
        }

        /// <summary>Adds the data to the xml element</summary>
        /// <param name="xBoltData">xml element to store data</param>
        /// <returns>xml element with added data</returns>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBoltData, xDoc);

            xBoltData.Item("BoltType", EnumViewConverter.GetEnumFileLabel(BoltType));
            xBoltData.Item("ActiveApplication", ActiveApplication);

            // The count is written so that fromXML can reject files whose list is longer than the
            // known bolt types.
            xBoltData.Item("BoltsTypeCount", _boltTypeList.Length);
            XObjectElement xBolts = new XObjectElement("BoltTypeList", typeof(Bolt[]));
            foreach (Bolt bolt in _boltTypeList)
            {
                xBolts.Add(bolt.toXML(new XObjectElement("one_bolttype", bolt.GetType()), xDoc));
            }
            xBoltData.Add(xBolts);
            
            // Values are written as key/value items through the XObjectElement.Item helper.
            xBoltData.Item("IsStaged", _isStaged); // not in the UI

            // write user selected pullout strengths
            xBoltData.Item("AnchorPulloutStrengthCount", anchor_pullout_strengths.Count);
            // The list element is left out when there are no strengths; loading then keeps
            // whatever list is already in memory.
            if (anchor_pullout_strengths.Count > 0)
            {
                XObjectElement xPulloutList = new XObjectElement("AnchorPulloutStrengthList", typeof(List<AnchorPulloutStrength >));
                foreach (AnchorPulloutStrength pullout_strength in anchor_pullout_strengths)
                {
                    xPulloutList.Add(pullout_strength.toXML(new XObjectElement("one_aps", pullout_strength.GetType()), xDoc));
                }
                xBoltData.Add(xPulloutList);
            }

            return xBoltData;
        }

        /// <summary>Gets the list of bolts to pick from</summary>
        protected override void initializeLists()
        {
            // The list must exist before base.initializeLists. It runs from the BoltData
            // constructor, before any BoltDataLE field initializers in the constructor body would
            // matter.
            _boltTypeList = DefaultBolts();

            base.initializeLists();
        }

        /// <summary>
        ///  Get the default bolts
        /// </summary>
        /// <returns>the default bolts</returns>
        public Bolt[] DefaultBolts()
        {
            List<BoltType> defaultBolts = DefaultBoltTypes();
            List<Bolt> boltsToReturn = new List<Bolt>();
            foreach(BoltType boltType in defaultBolts)
            {
                // GetBolt returns null for a type it has no case for, and that null goes into the
                // array. An override of DefaultBoltTypes must therefore be paired with a matching
                // override of GetBolt.
                boltsToReturn.Add(GetBolt(boltType));
            }
            return boltsToReturn.ToArray();
        }

        /// <summary>
        ///  Default bolt Types
        /// </summary>
        /// <returns>the default bolt types</returns>
        public virtual List<BoltType> DefaultBoltTypes()
        {
            // The order here fixes the positions that the XML load and copyProperties rely on.
            return new List<BoltType>()
            {
                BoltType.END_ANCHORED,
                BoltType.GROUTED_TIEBACK,
                BoltType.GROUTED_TIEBACK_FRICTION,
                BoltType.MICRO_PILE,
                BoltType.SOIL_NAIL,
                BoltType.USER_DEFINED
            };
        }

        /// <summary>
        ///  Gets the Bolt type
        /// </summary>
        /// <param name="type">bolt type for the bolt to return</param>
        /// <returns>the bolt according to the inputted type</returns>
        public virtual Bolt GetBolt(BoltType type)
        {
            Bolt bolt = null;
            switch (type)
            {
                case BoltType.END_ANCHORED:
                    bolt = new EndAnchoredBolt();
                    break;
                case BoltType.GROUTED_TIEBACK:
                    bolt = new GroutedTieback();
                    break;
                case BoltType.GROUTED_TIEBACK_FRICTION:
                    bolt = new GroutedTiebackWithFriction();
                    break;
                case BoltType.MICRO_PILE:
                    bolt = new MicroPile();
                    break;
                case BoltType.SOIL_NAIL:
                    bolt = new SoilNail();
                    break;
                case BoltType.USER_DEFINED:
                    bolt = new UserDefinedBolt();
                    break;
            }
            return bolt;
        }

        /// <summary>End Anchored Bolt Type</summary>
        public EndAnchoredBolt GetEndAnchoredBolt
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.END_ANCHORED);
                if (bolt == null || (!(bolt is EndAnchoredBolt)))
                {
                    return null;
                }
                return bolt as EndAnchoredBolt;
            }
        }

        /// <summary>Grouted Tieback Bolt Type</summary>
        public GroutedTieback GetGroutedTieback
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.GROUTED_TIEBACK);
                if (bolt == null || (!(bolt is GroutedTieback)))
                {
                    return null;
                }
                return bolt as GroutedTieback;
            }
        }

        /// <summary>Grouted Tieback bolt type with friction</summary>
        public GroutedTiebackWithFriction GetGroutedTiebackWithFriction
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.GROUTED_TIEBACK_FRICTION);
                if (bolt == null || (!(bolt is GroutedTiebackWithFriction)))
                {
                    return null;
                }
                return bolt as GroutedTiebackWithFriction;
            }
        }

        /// <summary>Micro pile bolt type</summary>
        public MicroPile GetMicroPile
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.MICRO_PILE);
                if (bolt == null || (!(bolt is MicroPile)))
                {
                    return null;
                }
                return bolt as MicroPile;
            }
        }

        /// <summary>Soil nail bolt type</summary>
        public SoilNail GetSoilNail
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.SOIL_NAIL);
                if (bolt == null || (!(bolt is SoilNail)))
                {
                    return null;
                }
                return bolt as SoilNail;
            }
        }

        /// <summary>user defined bolt type</summary>
        public UserDefinedBolt GetUserDefinedBolt
        {
            get
            {
                Bolt bolt = GetBoltByType(BoltType.USER_DEFINED);
                if(bolt==null||(!(bolt  is UserDefinedBolt)))
                {
                    return null;
                }
                return bolt as UserDefinedBolt;
            }
        }
        #endregion Methods

        //--------------------------------------------------------------------------------------------------------------
        // Constants
        //--------------------------------------------------------------------------------------------------------------
        #region Constants

        public static String MIN_TENS_STRENGTH_ACTIVE = "Minimum Al. Tensile Strength (%u):";
        public static String MIN_TENS_STRENGTH_PASSIVE = "Minimum LTDS Tensile Strength (%u):";

        public static String MAX_TENS_STRENGTH_ACTIVE = "Maximum Al. Tensile Strength (%u):";
        public static String MAX_TENS_STRENGTH_PASSIVE = "Maximum LTDS Tensile Strength (%u):";

        #endregion Constants

        //--------------------------------------------------------------------------------------------------------------
        // Enumerators
        //--------------------------------------------------------------------------------------------------------------
        #region Enumerators
        /// <summary>
        ///  Active Application Types
        /// </summary>
        public enum eActiveApplicationType
        {
            [Description("Passive (Method B)")]
            PASSIVE,
            [Description("Active (Method A)")]
            ACTIVE
        };
        #endregion Enumerators


        #region PropertyTrees

        /// <summary>Builds and returns the property tree of this bolt</summary>
        /// <param name="proj">Staged Project</param>
        /// <returns>the bolts property tree</returns>
        public virtual RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree toRet = new RFCPropertyTree(this);

            toRet.AddNodeToRoot("Name", eRFCPropertyTreeFilters.DIALOG);
            toRet.AddNodeToRoot("Colour", new RFCPropertyFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.INFOVIEWER, eRFCPropertyTreeFilters.DIALOG }));
            toRet.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.INFOVIEWER);
            toRet.AddNodeToRoot("ActiveApplication", eRFCPropertyTreeFilters.NONE);
            // If no bolt matches the active type, bolt is null and the next line throws.
            Bolt bolt = GetBoltByType(BoltType);
            toRet.AddSubTreeToRoot(bolt.buildGeneralTree(proj, false));

            // Extra subtrees are added only when the active bolt implements the matching
            // interface.
            IPulloutStripping psBolt = bolt as IPulloutStripping;
            if (psBolt != null)
            {
                toRet.AddSubTreeToRoot(psBolt.GetPulloutStrippingTree());
            }

            IDesignFactors dfBolt = bolt as IDesignFactors;
            if (dfBolt != null)
            {
                toRet.AddSubTreeToRoot(dfBolt.GetDesignFactorTree());
            }

            return toRet;

        }

        /// <summary>Builds and returns the pullout stripping tree of this bolt</summary>
        /// <param name="proj">Staged Project</param>
        /// <returns>the bolts property tree</returns>
        public RFCPropertyTree buildPulloutStrippingTree(IStagedProject proj)
        {
            RFCPropertyTree toRet = new RFCPropertyTree(this);
            IPulloutStripping psBolt = GetBoltByType(BoltType) as IPulloutStripping;
            if (psBolt != null)
            {
                toRet.AddSubTreeToRoot(psBolt.GetPulloutStrippingTree());
            }
            return toRet;

        }

        /// <summary>Builds and returns the Shear tree of this bolt</summary>
        /// <param name="proj">Staged Project</param>
        /// <returns>the bolts property tree</returns>
        public RFCPropertyTree buildShearTree(IStagedProject proj)
        {
            RFCPropertyTree toRet = new RFCPropertyTree(this);
            IShear shBolt = GetBoltByType(BoltType) as IShear;
            if (shBolt != null)
            {
                toRet.AddSubTreeToRoot(shBolt.GetShearTree());
            }
            return toRet;
        }

        /// <summary>Gets a general property tree for the bolt</summary>
        /// <param name="proj">staged project this bolt is applied to</param>
        /// <returns>general anchor data property tree</returns>
        public virtual RFCPropertyTree buildGeneralTree(IStagedProject proj)
        {
            RFCPropertyTree node = new RFCPropertyTree(this);
            Bolt bolt = GetBoltByType(BoltType);
            int force_orientation_node = node.AddNodeToRoot("Force Application and Orientation", eRFCPropertyTreeFilters.NONE);
            node.AddNodeAsChild(force_orientation_node, "ActiveApplication", eRFCPropertyTreeFilters.NONE);  
            // The ActiveApplication value decides which nodes the bolt's general tree includes.
            node.AddSubTreeToRoot(bolt.buildGeneralTree(proj, ActiveApplication));
            return node;
        }
        #endregion
    }
}
