/*
 * Holds a material's contact properties: six statistical distributions for restitution, friction
 * and ground damping, each with a double property that reads and writes its mean, plus a fully
 * damping flag and vegetation damping values. The constructors call initalize, which sets the
 * defaults, creates the distributions and registers each one in propStatsMap with its name and a
 * link back to this object. The copy constructor then takes over the values of the source. fromXML
 * and toXML store the values under matching keys, and older files fill ground damping from the
 * tangential restitution. The tree builders choose the shown fields from the project's lumped-mass
 * setting and the damping flags.
 */
using LORRAVIA;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Rocfall3
{
    /// <summary>
    /// This class serves as the data container for material properties
    /// </summary>
    public partial class MaterialData : MaterialProperty, IRFCProperty, IRFCStatsProperty, IGroupableProperty, ICommonStatsValuesAvailable, IImportableProperty
    {
        public string DisplayNameOfType
        {
            get { return "Material"; }
        }

        /// <summary>
        /// Only derived materials get a texture; every other material returns null.
        /// </summary>
        public override string getPackURIForTextureImage()
        {
            string textureImageUri = null;

            if (isDerivedMaterial)
            {
                textureImageUri = "/ScientificComputing;component/Images/yellow_black.png";
            }
            return textureImageUri;
        }

        /// <summary>
        /// The palette that DefaultColour cycles through.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
                Colors.Gold, Colors.DarkGreen, Colors.DarkKhaki, Colors.DarkOrange, Colors.Aqua
        };

        /// <summary>
        /// Default material colours
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }

        /// <summary>
        /// File label
        /// </summary>
        public const string FILELABEL = "Material Property";

        /// <summary>
        /// Primary property grid tab group - basic contacts
        /// </summary>
        private const string TAB_GROUP_BASIC_CONTACT = "Basic Contacts";
        /// <summary>
        /// Primary property grid tab group - advanced properties
        /// </summary>
        private const string TAB_GROUP_ADVANCED = "Advanced";

        /// <summary>
        /// Friction angle minimum limit
        /// </summary>
        public const double FRICTION_ANGLE_MIN = 0.0;
        /// <summary>
        /// Friction angle maximum limit
        /// </summary>
        public const double FRICTION_ANGLE_MAX = 89.0;
        /// <summary>
        /// Material blending maximum
        /// </summary>
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }
        /// <summary>
        /// Material blending blend step size
        /// </summary>
        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        private bool _IsForestDamping;
        private double _ForestDampingHeight;
        private double _DragCoefficient;

        /// <summary>
        /// Data stats dictionary
        /// </summary>
        private StatsDictionary propStatsMap = new StatsDictionary();

        /// <summary>
        /// Creates new instance of material data
        /// </summary>
        public MaterialData( IStagedProject project, string name, Color colour ) : base( name, colour, "Material",project )
        {
            // With a null project, initalize returns at once, so no defaults, stats objects or
            // stats map entries are set up.
            initalize( project?.GetUnits( ) );
            material_type = MaterialType.STANDARD_MATERIAL;
        }

        /// <summary>
        /// Creates new instance of material data
        /// </summary>
        public MaterialData( IStagedProject project ) : base( "", Color.FromArgb( 255, 0, 0, 0 ) ,"Material",project )
        {
            // A nameless material in opaque black that is otherwise set up like the named
            // constructor.
            initalize( project?.GetUnits( ) );
            material_type = MaterialType.STANDARD_MATERIAL;
        }
        /// <summary>
        /// Creates new instance of material data as a copy of another material data
        /// </summary>
        public MaterialData( MaterialData other, IStagedProject project ) : base( other.Name, other.Colour, other.PropertyType,project )
        {
            // initalize runs first, so this instance has its own stats objects and stats map
            // before copyFrom takes over the values of the other material.
            initalize( project?.GetUnits( ) );
            copyFrom( other );
        }

        /// <summary>
        /// Creates clone of input value
        /// </summary>
        public static PropertyData addPropertyHandler( PropertyData other )
        {
            // A MaterialData argument is cloned. Anything else, including null, gives a blank
            // material, with a null project when the argument is null.
            MaterialData temp = other as MaterialData;
            if( temp != null )
            {
                return new MaterialData( temp, temp.StagedProject );
            }

            return new MaterialData( other?.StagedProject );
        }

        /// <summary>
        /// Gets the material colour for generic projects
        /// </summary>
        public override Color DefaultColour( int mod )
        {
            // The index wraps around the five colours. For example, mod 7 gives 7 % 5 = 2, which
            // is DarkKhaki.
            int i = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[ i ];
        }
        /// <summary>
        /// Initialization following constructor
        /// </summary>
        private void initalize( LORRAVIA.Units units)
        {
           
            // Without units, the height default cannot be converted, so the whole setup is
            // skipped, including FileLabel and the stats map.
            if (units == null)
            {
                return;
            }

            base.FileLabel = FILELABEL;

            NormalRestitutionStats = new StatsDistribution(0.35, true);
            TangentialRestitutionStats = new StatsDistribution(0.85, true);
            FrictionAngleStats = new StatsDistribution(30, true);
            GroundDampingCoefficientStats = new StatsDistribution(0, true);
            DynamicFrictionStats = new StatsDistribution(0.55, true);
            RollingFrictionStats = new StatsDistribution(0.1, true);
            IsForestDamping = false;
            // The vegetation height default is 5.0 passed through convert_length for the project's
            // units.
            ForestDampingHeight = units.convert_length(5.0, 2);
            DragCoefficient = 500.0;
            IsFullyDamping = false;
            // This must come after the stats objects above are created, because the map stores and
            // links those exact instances.
            initStatsMap();
        }

        /// <summary>
        /// Copy properties of another material to this material
        /// </summary>
        public override void copyProperties( PropertyData other )
        {
            // The distributions are filled through CopyFrom into the existing objects, so
            // propStatsMap entries and backing_class links stay valid. An argument that is not a
            // MaterialData is ignored, and the name and colour are not touched here.
            MaterialData temp = other as MaterialData;
            if( temp != null )
            {
                this.material_type = temp.material_type;

                this.IsForestDamping = temp.IsForestDamping;

                this.NormalRestitutionStats.CopyFrom( temp.NormalRestitutionStats );
                this.TangentialRestitutionStats.CopyFrom( temp.TangentialRestitutionStats );

                this.FrictionAngleStats.CopyFrom( temp.FrictionAngleStats );

                this.DynamicFrictionStats.CopyFrom( temp.DynamicFrictionStats );
                this.RollingFrictionStats.CopyFrom( temp.RollingFrictionStats );
                this.GroundDampingCoefficientStats.CopyFrom( temp.GroundDampingCoefficientStats );
                this.ForestDampingHeight = temp.ForestDampingHeight;
                this.DragCoefficient = temp.DragCoefficient;
                this.IsFullyDamping = temp.IsFullyDamping;
                this.lastSelectedCommonType = temp.lastSelectedCommonType;
            }
        }
        /// <summary>
        /// Make a copy of this material
        /// </summary>
        public override Object Clone()
        {
            return new MaterialData( this, this.StagedProject );
        }

        public void restoreDefaults( Units units )
        {
            
        }


        /// <summary>
        /// When copying between projects, direct stats from the other project should be used (which has already scaled based on unit conversion), where the Normal property is used as the base value
        /// </summary>
        /// <param name="otherProp"></param>
        /// <param name="otherStagelist"></param>
        public void fromDifferentProject( MaterialData otherProp, IReadOnlyList<LORRAVIA.Stage> otherStagelist )
        {
            // The stage list is not used; the values come straight from the other material through
            // copyFrom.
            this.copyFrom( otherProp );
        }

        /// <summary>
        /// Set the material data from XML
        /// </summary>
        /// <param name="xMaterialData">XML containing material data</param>
        public override void fromXML( XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            base.fromXML( xMaterialData, xDoc );
            this.material_type = xMaterialData.Item( "MaterialType", MaterialType.STANDARD_MATERIAL );
            IsForestDamping = xMaterialData.Item("IsForestDamping", IsForestDamping);
            ForestDampingHeight = xMaterialData.Item("ForestDampingHeight", ForestDampingHeight );
            DragCoefficient = xMaterialData.Item("DragCoefficient", DragCoefficient);


            // Item loads the saved values into the stats object it is given and returns that
            // object, so propStatsMap entries and their backing_class links stay valid.
            NormalRestitutionStats = xMaterialData.Item( "NormalRestitutionStats", NormalRestitutionStats );
            TangentialRestitutionStats = xMaterialData.Item( "TangentialRestitutionStats", TangentialRestitutionStats );

            FrictionAngleStats = xMaterialData.Item( "FrictionAngleStats", FrictionAngleStats );

            DynamicFrictionStats = xMaterialData.Item( "DynamicFrictionStats", DynamicFrictionStats ) ;
            RollingFrictionStats = xMaterialData.Item( "RollingFrictionStats", RollingFrictionStats ) ;
            // For example, a file with version 1.005 is below 1.006. Its tangential restitution
            // values are copied into the ground damping object, and that object keeps the name
            // GroundDampingCoefficientStats.
            double version = xDoc.getVersionMetadata("ROCFALL3_FILE_VERSION");
            // Files before version 1.006 have no ground damping entry and reuse the tangential
            // restitution stats values, copied into the ground damping stats object.
            GroundDampingCoefficientStats = copyStatsInto( GroundDampingCoefficientStats, version < 1.006 ? TangentialRestitutionStats : xMaterialData.Item( "GroundDampingCoefficientStats", GroundDampingCoefficientStats ) );
            IsFullyDamping = xMaterialData.Item( "IsFullyDamping", IsFullyDamping );
        }

        /// <summary>
        /// Copies source values into target and keeps target with its own prop_name, or returns
        /// source when there is no target
        /// </summary>
        private static StatsDistribution copyStatsInto( StatsDistribution target, StatsDistribution source )
        {
            // If target is null, the source is returned as it is. If both refer to the same
            // object, nothing is copied and that object is returned.
            if( target == null || source == null || ReferenceEquals( target, source ) )
            {
                return source;
            }
            // The name is saved before CopyFrom and written back afterwards, so the target keeps
            // its own map key whatever CopyFrom carries over.
            string prop_name = target.prop_name;
            target.CopyFrom( source );
            target.prop_name = prop_name;
            return target;
        }
        /// <summary>
        /// Convert material data to XML
        /// </summary>
        /// <param name="xMaterialData">XML element that will contain data</param>
        /// <returns>Return the populated XML element</returns>
        public override XObjectElement toXML( XObjectElement xMaterialData, XDocumentWithMetadata xDoc)
        {
            // The keys written here are the ones fromXML reads. Ground damping is always written,
            // so files at version 1.006 or later can read it directly.
            base.toXML( xMaterialData, xDoc  );

            xMaterialData.Item( "MaterialType", material_type);
            xMaterialData.Item("IsForestDamping", IsForestDamping );
            xMaterialData.Item("ForestDampingHeight", ForestDampingHeight );
            xMaterialData.Item("DragCoefficient", DragCoefficient );

            xMaterialData.Item( "NormalRestitutionStats", NormalRestitutionStats );
            xMaterialData.Item( "TangentialRestitutionStats", TangentialRestitutionStats);

            xMaterialData.Item( "FrictionAngleStats", FrictionAngleStats);

            xMaterialData.Item( "DynamicFrictionStats", DynamicFrictionStats);
            xMaterialData.Item( "RollingFrictionStats", RollingFrictionStats);

            xMaterialData.Item( "GroundDampingCoefficientStats", GroundDampingCoefficientStats );

            xMaterialData.Item( "IsFullyDamping", IsFullyDamping );

            return xMaterialData;
        }

        /// <summary>
        /// Just used for copy between projects where different unit systems may have been used
        /// </summary>
        /// <param name="oldUnit">the unit the property currently is in </param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            
        }

        /// <summary>
        /// Get the dictionary of stats properties
        /// </summary>
        public StatsDictionary GetStatsMap()
        {
            // This returns the same dictionary instance that initStatsMap filled. It is empty when
            // initalize returned early.
            return propStatsMap;
        }

        /// <summary>
        /// Initialize the stats dictionary
        /// </summary>
        protected void initStatsMap()
        {
            // Each distribution is registered under the same string as its prop_name and linked
            // back to this material. copyStatsInto and the in-place loading in fromXML keep these
            // names and links valid.
            propStatsMap.Add("NormalRestitutionStats", NormalRestitutionStats);
            NormalRestitutionStats.prop_name = "NormalRestitutionStats";
            NormalRestitutionStats.backing_class = this;

            propStatsMap.Add("TangentialRestitutionStats", TangentialRestitutionStats);
            TangentialRestitutionStats.prop_name = "TangentialRestitutionStats";
            TangentialRestitutionStats.backing_class = this;

            propStatsMap.Add("FrictionAngleStats", FrictionAngleStats);
            FrictionAngleStats.prop_name = "FrictionAngleStats";
            FrictionAngleStats.backing_class = this;

            propStatsMap.Add("DynamicFrictionStats", DynamicFrictionStats);
            DynamicFrictionStats.prop_name = "DynamicFrictionStats";
            DynamicFrictionStats.backing_class = this;

            propStatsMap.Add( "RollingFrictionStats", RollingFrictionStats );
            RollingFrictionStats.prop_name = "RollingFrictionStats";
            RollingFrictionStats.backing_class = this;

            propStatsMap.Add( "GroundDampingCoefficientStats", GroundDampingCoefficientStats );
            GroundDampingCoefficientStats.prop_name = "GroundDampingCoefficientStats";
            GroundDampingCoefficientStats.backing_class = this;
        }


        #region Group property handlers
        /// <summary>
        /// Group name
        /// </summary>
        public string GroupName
        {
            get { return "Materials"; }
        }
        /// <summary>
        /// Get list of tab headers (display property grid)
        /// </summary>
        public List<String> GetTabHeaders( IStagedProject proj )
        {
            // Both branches return only the basic contacts tab, so the advanced tab is never
            // offered as a header. Its fields are still shown nested inside the basic tree.
            if (proj is Rocfall3Project projRF3 && projRF3.ProjectSettings.IsLumpMass)
            {
                return new List<String> { TAB_GROUP_BASIC_CONTACT };
            }

            return new List<String> { TAB_GROUP_BASIC_CONTACT };
        }

        /// <summary>
        /// Get the property tree for a given tab
        /// </summary>
        public LORRAVIA.RFCPropertyTree GetTabPropertyTree( String tabHeader, IStagedProject proj )
        {
            // An unrecognized header gives null instead of a tree.
            switch( tabHeader )
            {
                case TAB_GROUP_BASIC_CONTACT:           return buildBasicContactsTree( proj );
                case TAB_GROUP_ADVANCED:                return buildAdvancedTree( proj );
                default:                                                return null;
            }
        }
        #endregion

        #region Property tree
        /// <summary>
        /// The name and colour, shown on every tab.
        /// </summary>
        private RFCPropertyTree buildCommonTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(Colour));
            return tree;
        }

        /// <summary>
        /// The contact properties of the analysis: restitutions and friction angle for a lumped
        /// mass analysis; normal restitution, ground damping and dynamic and rolling friction for a
        /// rigid body one. Then the vegetation damping and the statistics links.
        /// </summary>
        private RFCPropertyTree buildBasicContactsTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(IsFullyDamping));
            tree.AddNodeToRoot(nameof(NormalRestitutionStats));
            // A project that is not a Rocfall3Project, or a null project, is treated as lumped
            // mass. Such a material shows the tangential restitution and friction angle rather
            // than the three rigid-body fields.
            if (!(proj is Rocfall3Project projRF3) || projRF3.ProjectSettings.IsLumpMass)
            {
                tree.AddNodeToRoot(nameof(TangentialRestitutionStats));
                tree.AddNodeToRoot(nameof(FrictionAngleStats));
            }
            else
            {
                tree.AddNodeToRoot(nameof(GroundDampingCoefficientStats));
                tree.AddNodeToRoot(nameof(DynamicFrictionStats));
                tree.AddNodeToRoot(nameof(RollingFrictionStats));
            }
            tree.AddNodeToRoot(nameof(IsForestDamping));
            // The height and drag fields are nested only while vegetation damping is on, so they
            // appear or disappear with the flag.
            if (IsForestDamping)
            {
                tree.AddSubTreeToRoot(buildAdvancedTree(proj));
            }
            tree.AddNodeToRoot(nameof(TypicalValuesLink));
            tree.AddNodeToRoot(nameof(AllStatsLink));
            return tree;
        }

        /// <summary>
        /// The vegetation damping values: its effective height and drag coefficient.
        /// </summary>
        private RFCPropertyTree buildAdvancedTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(ForestDampingHeight));
            tree.AddNodeToRoot(nameof(DragCoefficient));
            return tree;
        }

        /// <summary>
        /// Build property tree for UI property grid 
        /// </summary>
        public RFCPropertyTree buildMaterialPropertyGridTree(IStagedProject proj)
        {
            // This grid tree always includes the contact fields, whatever the value of
            // IsFullyDamping.
            RFCPropertyTree tree = buildCommonTree();

            tree.AddSubTreeToRoot(buildBasicContactsTree(proj));

            return tree;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = buildCommonTree();
            // A fully damping material shows only its name, colour and this flag. Otherwise the
            // flag appears inside the contacts subtree together with the other fields.
            if(IsFullyDamping)
            {
                tree.AddNodeToRoot( "IsFullyDamping", eRFCPropertyTreeFilters.NONE );
            }
            else
            {
                tree.AddSubTreeToRoot( buildBasicContactsTree( proj) );
            }
            return tree;
        }
        [DisplayProperty("Lose all kinetic energy on contact", "IsFullyDamping")]
        public bool IsFullyDamping { get; set; }

        [DisplayProperty("Normal Restitution", "[0,1]", Unit.UnitType.UNITLESS, "NormalRestitutionStats")]
        [StatisticalProperty]
        public StatsDistribution NormalRestitutionStats { get; set; }
        /// <summary>
        /// Reading or writing this changes only the mean of the distribution, and a change is
        /// raised only when the new mean differs. The other convenience properties below follow the
        /// same pattern for their own distributions.
        /// </summary>
        public double NormalRestitution
        {
            get { return NormalRestitutionStats.mean; }
            set
            {
                if (NormalRestitutionStats.mean != value)
                {
                    NormalRestitutionStats.mean = value;
                    RaisePropertyChanged("NormalRestitution");
                }
            }
        }

        /// <summary>
        /// copyProperties copies this along with the contact values.
        /// </summary>
        public MaterialDataCommonType lastSelectedCommonType { get; set; }

        [DisplayProperty("Tangential Restitution", "[0,1]", Unit.UnitType.UNITLESS, "TangentialRestitutionStats")]
        [StatisticalProperty]
        public StatsDistribution TangentialRestitutionStats { get; set; }
        public double TangentialRestitution
        {
            get { return TangentialRestitutionStats.mean; }
            set
            {
                if (TangentialRestitutionStats.mean != value)
                {
                    TangentialRestitutionStats.mean = value;
                    RaisePropertyChanged("TangentialRestitution");
                }
            }
        }

        [DisplayProperty("Friction Angle", "[0,89]", Unit.UnitType.ANGLE, "FrictionAngleStats")]
        [StatisticalProperty]
        public StatsDistribution FrictionAngleStats { get; set; }
        public double FrictionAngle
        {
            get { return FrictionAngleStats.mean; }
            set
            {
                if (FrictionAngleStats.mean != value)
                {
                    FrictionAngleStats.mean = value;
                    RaisePropertyChanged("FrictionAngle");
                }
            }
        }

        [DisplayProperty("Ground Damping Coefficient", "[0,1000]", Unit.UnitType.UNITLESS, "GroundDampingCoefficientStats")]
        [StatisticalProperty]
        public StatsDistribution GroundDampingCoefficientStats { get; set; }
        /// <summary>
        /// The change notification uses the name GroundDampingCoeff, not the name of the
        /// distribution property.
        /// </summary>
        public double GroundDampingCoeff
        {
            get { return GroundDampingCoefficientStats.mean; }
            set
            {
                if (GroundDampingCoefficientStats.mean != value)
                {
                    GroundDampingCoefficientStats.mean = value;
                    RaisePropertyChanged("GroundDampingCoeff");
                }
            }
        }


        [DisplayProperty("Dynamic Friction", "[0,1]", Unit.UnitType.UNITLESS, "DynamicFrictionStats")]
        [StatisticalProperty]
        public StatsDistribution DynamicFrictionStats { get; set; }
        public double DynamicFriction
        {
            get { return DynamicFrictionStats.mean; }
            set
            {
                if (DynamicFrictionStats.mean != value)
                {
                    DynamicFrictionStats.mean = value;
                    RaisePropertyChanged("DynamicFriction");
                }
            }
        }

        [DisplayProperty("Rolling Friction", "[0,1]", Unit.UnitType.UNITLESS, "RollingFrictionStats")]
        [StatisticalProperty]
        public StatsDistribution RollingFrictionStats { get; set; }
        public double RollingFriction
        {
            get { return RollingFrictionStats.mean; }
            set
            {
                if (RollingFrictionStats.mean != value)
                {
                    RollingFrictionStats.mean = value;
                    RaisePropertyChanged("RollingFriction");
                }
            }
        }

        [DisplayProperty("Advanced Parameters", "AdvancedParameters"), SubDialogProperty]
        public Object AdvancedParameters { get; set; }


        [DisplayProperty( "All Statistics", "AllStatsLink"), SubDialogProperty, ResettingProperty]
        public Object AllStatsLink { get; set; }

        /// <summary>
        /// These link entries carry no value of their own; their attributes place them in the grid
        /// as sub-dialog entries.
        /// </summary>
        [DisplayProperty("Common Types", "TypicalValuesLink"), SubDialogProperty( "Pick Typical Values...", "PickList" ), ResettingProperty]
        public Object TypicalValuesLink { get; set; }


        /// <summary>
        /// The setter raises a change only when the flag actually flips. buildBasicContactsTree
        /// reads the flag to decide whether the vegetation fields are shown.
        /// </summary>
        [DisplayProperty("Forest/Vegetation Damping", "IsForestDamping"), ResettingProperty]
        public bool IsForestDamping
        {
            get { return _IsForestDamping; }
            set
            {
                if (_IsForestDamping != value)
                {
                    _IsForestDamping = value;
                    RaisePropertyChanged("IsForestDamping");
                }
            }
        }

        [DisplayProperty("Effective Height", "[0,100]", Unit.UnitType.LENGTH, "ForestDampingHeight"), SubDialogProperty( "/Rocfall3/Icons/tree.ico" )]
        public double ForestDampingHeight
        {
            get { return _ForestDampingHeight; }
            set
            {

                if( _ForestDampingHeight != value )
                {
                    _ForestDampingHeight = value;
                    RaisePropertyChanged( "ForestDampingHeight" );
                }
            }
        }

        /// <summary>
        /// The default of 500 set in initalize lies inside the declared range of 100 to 1000.
        /// </summary>
        [DisplayProperty("Drag Coefficient", "[100,1000]", Unit.UnitType.AREA, "DragCoefficient"), SubDialogProperty( "PickList" )]
        public double DragCoefficient 
        {
            get { return _DragCoefficient; }
            set
            {
                if( _DragCoefficient != value )
                {
                    _DragCoefficient = value;
                    RaisePropertyChanged( "DragCoefficient" );
                }
            }
        }
        #endregion
    }
}
