/*
 * Specializes the shared bolt property for this project type. It fixes the property type string to
 * Anchor, lists the bolt kinds on offer, and builds its own bolt objects for five of those kinds,
 * leaving the rest to the base class. The selected BoltType picks the active bolt through
 * GetBoltByType, and most members branch on it, for example the geotextile strength limit and the
 * display switches. The tree builders put together the property trees for dialogs and the info
 * viewer from the capability interfaces the active bolt implements. A static map turns a BoltType
 * into its bolt class.
 */
using devDept.Geometry;

using LORRAVIA;

using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Slide3
{
    /// <summary>
    /// Class to hold data about a bolt property in the project
    /// </summary>
    public class SlideBoltData : BoltDataLE
    {
        /// <summary>
        /// Static and writable; initialize copies it into PropertyType in each constructor, so
        /// every instance gets the value current at its construction.
        /// </summary>
        public static string PropertyTypeString = "Anchor";

        /// <summary>
        /// Important construcotr - Use this in the Add Bolt Dialog
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="colour"></param>
        public SlideBoltData(IStagedProject project, string name, Color colour) : base(project, name, colour)
        {
            initialize();
        }
        /// <summary>
        /// Copy Constructor and clone
        /// </summary>
        /// <param name="other"></param>
        /// <param name="project"></param>
        public SlideBoltData(SlideBoltData other, IStagedProject project) : base(other, project)
        {
            initialize();
            copyProperties(other);
        }
        /// <summary>
        /// Deserializeation constructor
        /// </summary>
        /// <param name="project"></param>
        public SlideBoltData(IStagedProject project) : base(project)
        {
            initialize();
        }
        private void initialize()
        {
            PropertyType = PropertyTypeString;
        }

        public override object Clone()
        {
            return new SlideBoltData(this, StagedProject);
        }

        /// <summary>
        /// Create a new instance of this property, but populate it with the defaults from another property
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public static PropertyData addBoltHandler(PropertyData other)
        {

            // other may be null; the null-conditional calls then pass a null project to the
            // constructor and null units to restoreDefaults.
            SlideBoltData ground = new SlideBoltData(other?.StagedProject, "Default Bolt", default(Color));
            ground.restoreDefaults(other?.StagedProject?.GetUnits());
            return ground;
        }

        [DisplayProperty("Design factors applied to this support", "DesignFactorApplied")]
        public string DesignFactorApplied
        {
            get
            {
                // For a geotextile, a manufacturer type that is neither blank nor None, or custom
                // manufacturer factors, takes precedence over any design standard. For example,
                // CommonType None without custom factors falls through to the standard check.
                if (BoltType == BoltType.GEOTEXTILE)
                {
                    if ((!(string.IsNullOrWhiteSpace(GetGeoTextile.CommonType) || GetGeoTextile.CommonType == "None")) 
                        || GetGeoTextile.DefineCustomManufacturerFactors) 
                    {
                        return $"Manufacturer Factors";
                    }
                }

                // Requires StagedProject to be a SlideProject. Gives the selected standard's name
                // when a standard is in use, otherwise None.
                if ((StagedProject as SlideProject).DesignStandardSetting.DesignStandardInUse)
                {
                    return $"{(StagedProject as SlideProject).DesignStandardSetting.SelectedDesignStandard.Name}";
                }
                return "None";
            }
        }

        [DisplayProperty("Force Application", "ActiveApplication"),
            ComboProperty(typeof(BoltDataLE.eActiveApplicationType)),
            ResettingProperty]
        public override bool ActiveApplication
        {
            get { return _activeApplication; }
            set
            {
                // Only a real change does any work. For a geotextile, true sets TensileStrengthMax
                // to AllowableStrength and false sets it to LongTermStrength, so toggling the flag
                // swaps the limit.
                if (_activeApplication != value)
                {
                    bool before = _activeApplication;
                    _activeApplication = value;
                    if (BoltType == BoltType.GEOTEXTILE)
                    {
                        GeoTextile g = GetBoltByType(BoltType) as GeoTextile;
                        g.TensileStrengthMax = _activeApplication == true ? g.AllowableStrength : g.LongTermStrength;

                    }

                    // Both the old and the new value go out with the change notification.
                    RaisePropertyChanged("ActiveApplication", before, value);
                }
            }
        }
        /// <summary>
        /// Ten kinds are offered. GetBolt builds geotextile, RSPile, launched soil nail, helical
        /// anchor and user-defined bolts itself and passes the other five kinds to the base class.
        /// </summary>
        public override List<BoltType> DefaultBoltTypes()
        {
            return new List<BoltType> { BoltType.END_ANCHORED, BoltType.GEOTEXTILE, BoltType.GROUTED_TIEBACK, BoltType.GROUTED_TIEBACK_FRICTION, BoltType.MICRO_PILE, BoltType.SOIL_NAIL, BoltType.RSPILE, BoltType.LAUNCHED_SOIL_NAIL, BoltType.HELICAL_ANCHOR, BoltType.USER_DEFINED};
        }
        public override Bolt GetBolt(BoltType type)
        {
            Bolt bolt = null;
            switch (type)
            {
                case BoltType.GEOTEXTILE:
                    bolt = new GeoTextile();
                    break;
                case BoltType.RSPILE:
                    bolt = new RSPileBolt();
                    break;
                case BoltType.LAUNCHED_SOIL_NAIL:
                    bolt = new LaunchedSoilNailBolt();
                    break;
                case BoltType.HELICAL_ANCHOR:
                    bolt = new HelicalAnchorBolt();
                    break;
                // USER_DEFINED yields the SlideUserDefinedBolt type that GetSlideUserDefinedBolt
                // and buildUDTree test for.
                case BoltType.USER_DEFINED:
                    bolt = new SlideUserDefinedBolt();
                    break;
                default:
                    bolt = base.GetBolt(type);
                    break;
            }
            return bolt;
        }

        /// <summary>
        /// Method to get the Geotextile bolt.
        /// </summary>
        /// <returns>
        /// Will return null if geotyextile bolt cannot be retreived.
        /// </returns>
        public GeoTextile GetGeoTextile
        {
            get
            {
                // The lookup always uses GEOTEXTILE, not the selected BoltType, so this can return
                // a geotextile that is not the active bolt. The accessors below follow the same
                // pattern with their own fixed kind.
                var bolt = GetBoltByType(BoltType.GEOTEXTILE);
                if (bolt == null || !(bolt is GeoTextile))
                    return null;
                return bolt as GeoTextile;
            }
        }
        /// <summary>
        /// Method to get the RS Pile bolt.
        /// </summary>
        /// <returns>
        /// Will return null if the RS Pile bolt cannot be retreived.
        /// </returns>
        public RSPileBolt GetRSPileBolt
        {
            get
            {
                var bolt = GetBoltByType(BoltType.RSPILE);
                if (bolt == null || !(bolt is RSPileBolt))
                    return null;
                return bolt as RSPileBolt;
            }
        }
        /// <summary>
        /// Method to get the LaunchedSoilNailBolt bolt.
        /// </summary>
        /// <returns>
        /// Will return null if the launched soil nail bolt cannot be retreived.
        /// </returns>
        public LaunchedSoilNailBolt GetLaunchedSoilNailBolt
        {
            get
            {
                var bolt = GetBoltByType(BoltType.LAUNCHED_SOIL_NAIL);
                if (bolt == null || !(bolt is LaunchedSoilNailBolt))
                    return null;
                return bolt as LaunchedSoilNailBolt;
            }
        }
        /// <summary>
        /// Method to get the Helical Anchor bolt.
        /// </summary>
        /// <returns>
        /// Will return null if the helical anchor bolt cannot be retreived.
        /// </returns>
        public HelicalAnchorBolt GetHelicalAnchorBolt
        {
            get
            {
                var bolt = GetBoltByType(BoltType.HELICAL_ANCHOR);
                if (bolt == null || !(bolt is HelicalAnchorBolt))
                    return null;
                return bolt as HelicalAnchorBolt;
            }
        }
        /// <summary>
        /// Method to get the user defined bolt.
        /// </summary>
        /// <returns>
        /// Will return null if the user defined bolt cannot be retreived.
        /// </returns>
        public SlideUserDefinedBolt GetSlideUserDefinedBolt
        {
            get
            {
                var bolt = GetBoltByType(BoltType.USER_DEFINED);
                if (bolt == null || !(bolt is SlideUserDefinedBolt))
                    return null;
                return bolt as SlideUserDefinedBolt;
            }
        }

        protected override void fromXMLRSPileBolt(int si, Bolt rspileBolt)
        {
            // Works on the bolt in slot si of _boltTypeList, guarded by the list length. A slot
            // that is not an RSPileBolt is passed over by the null-conditional call. StagedProject
            // must be a Project to supply its Location.
            if (_boltTypeList.Length > si)
                (_boltTypeList[si] as RSPileBolt)?.VerifyAndSetFileName((StagedProject as Project).Location);
        }

        public override bool IsMaterialDependentPulloutStrength(bool bond_strengths)
        {
            bool result = false;
            var bolt = GetBoltByType(this.BoltType);

            if (bolt != null && bolt is IMaterialDependent)
            {
                // The qualifying kinds depend on the flag: without bond strengths, geotextile,
                // grouted tieback with friction and helical anchor; with bond strengths, soil nail
                // and grouted tieback. For example, a soil nail asked with bond_strengths false
                // returns false whatever its MaterialDependent setting.
                if ((bond_strengths == false && (BoltType == BoltType.GEOTEXTILE || BoltType == BoltType.GROUTED_TIEBACK_FRICTION || BoltType == BoltType.HELICAL_ANCHOR))
                    || (bond_strengths && (BoltType == BoltType.SOIL_NAIL || BoltType == BoltType.GROUTED_TIEBACK)))
                {
                    result = (bolt as IMaterialDependent).MaterialDependent;
                }
            }

            return result;
        }

        public override bool ShowAdhesionOrFrictionAngle()
        {
            switch (BoltType)
            {
                // A geotextile shows this only for the friction-angle-and-cohesion input. The two
                // methods below test the friction-factor and coefficient-of-interaction inputs, so
                // at most one of the three is true for a geotextile.
                case BoltType.GEOTEXTILE: return GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.FRICTION_ANGLE_AND_COHESION;
                case BoltType.HELICAL_ANCHOR: return true;
                default: return base.ShowAdhesionOrFrictionAngle();
            }
        }

        public bool ShowFrictionFactor()
        {
            // The && stops before GetGeoTextile is read when the bolt kind is not a geotextile.
            return BoltType == BoltType.GEOTEXTILE && GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.FRICTION_FACTOR;
        }

        public bool ShowCoefficientOfInteraction()
        {
            return BoltType == BoltType.GEOTEXTILE && GetGeoTextile.ShearStrengthInputType == GeosyntheticShearStrengthInputType.COEFFICIENT_OF_INTERATION;
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Each node's filter decides where it appears: Name only in the info viewer, BoltType
            // only in the dialog.
            tree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.INFOVIEWER);
            tree.AddNodeToRoot("Colour", new RFCPropertyFilter(eRFCPropertyTreeFilters.DIALOG, eRFCPropertyTreeFilters.INFOVIEWER));
            tree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.DIALOG);
            tree.AddNodeToRoot("ActiveApplication", eRFCPropertyTreeFilters.All);

            var bolt = GetBoltByType(BoltType);
            // The general subtree depends on ActiveApplication. Optional subtrees then follow in a
            // fixed order (pullout and stripping, shear, resistance, design factors), each added
            // only when the active bolt implements that interface. The active bolt must not be
            // null here.
            tree.AddSubTreeToRoot(bolt.buildGeneralTree(proj, ActiveApplication));
            if(bolt is IPulloutStripping)
                tree.AddSubTreeToRoot((bolt as IPulloutStripping).GetPulloutStrippingTree());
            if (bolt is IShear)
                tree.AddSubTreeToRoot((bolt as IShear).GetShearTree());
            if (bolt is IResistance)
                tree.AddSubTreeToRoot((bolt as IResistance).GetResistanceTree());
            if(bolt is IDesignFactors)
                tree.AddSubTreeToRoot(buildDesignFactorTree(proj));

            return tree;
        }

        public override RFCPropertyTree buildGeneralTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            int node = -1;
            var bolt = GetBoltByType(BoltType);
            // RSPile bolts get the heading Force Application alone; every other kind's heading
            // also names orientation. ActiveApplication is placed under that heading.
            if (bolt is RSPileBolt)
                node = tree.AddNodeToRoot("Force Application", eRFCPropertyTreeFilters.All);
            else
                node = tree.AddNodeToRoot("Force Application and Orientation", eRFCPropertyTreeFilters.All);
            tree.AddNodeAsChild(node, "ActiveApplication", eRFCPropertyTreeFilters.All);
            tree.AddSubTreeToRoot(bolt.buildGeneralTree(proj, ActiveApplication));



            return tree;
        }

        public RFCPropertyTree buildDesignFactorTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            var bolt = GetBoltByType(BoltType);
            // Adds the DesignFactorApplied summary ahead of the bolt's own factor subtree. A bolt
            // without design factors yields an empty tree.
            if (bolt is IDesignFactors sleeve)
            {
                tree.AddNodeToRoot("DesignFactorApplied");
                tree.AddSubTreeToRoot(sleeve.GetDesignFactorTree());
            }

            return tree;
        }

        public RFCPropertyTree buildResistanceTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            var bolt = GetBoltByType(BoltType);
            // An active bolt without resistance data yields an empty tree.
            if (bolt is IResistance ud)
            {
                tree.AddSubTreeToRoot(ud.GetResistanceTree());
            }
            return tree;
        }
        public RFCPropertyTree buildUDTree(IStagedProject proj, eFailureType failureType)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            var bolt = GetBoltByType(BoltType);
            // Only a SlideUserDefinedBolt contributes, with the subtree for the given failure
            // type.
            if (bolt is SlideUserDefinedBolt ud)
            {
                tree.AddSubTreeToRoot(ud.buildFailureTypeTree(proj, failureType));
            }
            return tree;
        }

        /// <summary>
        /// Maps each offered kind to its bolt class; GetTypeFromSlideBoltType returns null for a
        /// kind not listed here.
        /// </summary>
        static private Dictionary<BoltType, Type> BoltTypeToType = new Dictionary<BoltType, Type>
        {
            {BoltType.END_ANCHORED, typeof(EndAnchoredBolt)},
            {BoltType.GEOTEXTILE, typeof(GeoTextile)},
            {BoltType.SOIL_NAIL, typeof(SoilNail)},
            {BoltType.GROUTED_TIEBACK, typeof(GroutedTieback)},
            {BoltType.GROUTED_TIEBACK_FRICTION, typeof(GroutedTiebackWithFriction)},
            {BoltType.RSPILE, typeof(RSPileBolt)},
            {BoltType.MICRO_PILE, typeof(MicroPile)},
            {BoltType.USER_DEFINED, typeof(UserDefinedBolt)},
            {BoltType.LAUNCHED_SOIL_NAIL, typeof(LaunchedSoilNailBolt)},
            {BoltType.HELICAL_ANCHOR,typeof(HelicalAnchorBolt)}
        };
        public static Type GetTypeFromSlideBoltType(BoltType boltType)
        {
            if (!BoltTypeToType.ContainsKey(boltType))
                return null;
            return BoltTypeToType[boltType];
        }
    }
}
