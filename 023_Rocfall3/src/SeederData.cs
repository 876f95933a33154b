/*
 * Holds the settings of a rock seeder and its placement parameters. SeederData keeps the rock
 * count, the distribution mode, the speed and direction distributions for launch velocity and
 * rotation (direction given as a vector or as trend and plunge), and the IDs of linked rock
 * groups. It copies between instances, reads and writes XML, and builds property trees for the
 * grid, the table, the rock distribution panel and the group panels. A SeederData must be built
 * with a project that yields units: initalize creates the StatsDistribution objects that copying,
 * XML reading and the stats map all use. SeederParameters and its point, line and plane subclasses
 * hold the Z placement values and write them in a fixed serial order that reading must follow.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnitParsingConverter;

namespace Rocfall3
{
    /// <summary>
    /// A seeder property shown in grids and tables, grouped under "Seeders", with statistical
    /// launch values registered in a stats map.
    /// </summary>
    public class SeederData : PropertyData, IRFCPropertyBuildTableSpecifically, IRFCStatsProperty, IGroupableProperty, IImportableProperty
    {
        /// <summary>
        /// The first entry of the default palette, so the first seeder gets this colour.
        /// </summary>
        public static System.Windows.Media.Color SEEDER_DEFAULT_COLOUR = System.Windows.Media.Color.FromRgb(0xE5, 0xB0, 0x47);

        /// <summary>
        /// Palette that DefaultColour cycles through by index; it has eight entries.
        /// </summary>
        static readonly System.Windows.Media.Color[] _DEFAULT_COLOURS = new[]
        {
            SEEDER_DEFAULT_COLOUR,
            System.Windows.Media.Colors.Teal,
            System.Windows.Media.Colors.Yellow,
            System.Windows.Media.Colors.Pink,
            System.Windows.Media.Colors.LawnGreen,
            System.Windows.Media.Colors.Purple,
            System.Windows.Media.Colors.Orange,
            System.Windows.Media.Colors.Coral
        };

        public string DisplayNameOfType => "Seeder";
        /// <summary>
        /// Exposes the palette as a read-only list typed view over the same array.
        /// </summary>
        public static IReadOnlyList<System.Windows.Media.Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;


        /// <summary>
        /// Label assigned to FileLabel in initalize.
        /// </summary>
        public const string FILELABEL = "SeederProperty";

        private int _NumRocks;
        /// <summary>
        /// The setter stores and notifies only when the value changes; the "[0,inf)" range is
        /// passed to the display attribute and the setter does not check it.
        /// </summary>
        [DisplayProperty("Number of Rocks", "[0,inf)", Unit.UnitType.UNITLESS, nameof(NumRocks))]
        public int NumRocks
        {
            get { return _NumRocks; }
            set
            {
                if (_NumRocks != value)
                {
                    _NumRocks = value;
                    RaisePropertyChanged(nameof(NumRocks));
                }
            }
        }

        /// <summary>
        /// Chooses whether rocks are counted over all groups or per group; each value carries a
        /// display text and a file label.
        /// </summary>
        public enum RockThrowType
        {
            [DescriptionWithFileLabel("Over All Rock Groups", "Overall")] OVERALL,
            [DescriptionWithFileLabel("Per Rock Group", "PerRockType")] PER_ROCK_TYPE
        };
        private RockThrowType _RockThrowTypeSelection;
        [DisplayProperty("Distribution", "[0,inf)", Unit.UnitType.UNITLESS, nameof(RockThrowTypeSelection))]
        [ComboProperty(typeof(RockThrowType))]
        public RockThrowType RockThrowTypeSelection
        {
            get { return _RockThrowTypeSelection; }
            set
            {
                if (_RockThrowTypeSelection != value)
                {
                    _RockThrowTypeSelection = value;
                    RaisePropertyChanged(nameof(RockThrowTypeSelection));
                }
            }
        }

        /// <summary>
        /// Speed distribution for the launch; its direction comes from the trend and plunge
        /// distributions or from TranslationalVelocityVector, depending on
        /// TranslationalVelocityOrientationDirection.
        /// </summary>
        [DisplayProperty("Translational Velocity", "(-inf,inf)", Unit.UnitType.LENGTH_PER_TIME, nameof(TranslationalVelocityStats))]
        [StatisticalProperty()]
        public StatsDistribution TranslationalVelocityStats { get; set; }
        [DisplayProperty("Trend", "(-360,360)", Unit.UnitType.ANGLE, nameof(TranslationalVelocityTrendStats))]
        [StatisticalProperty()]
        public StatsDistribution TranslationalVelocityTrendStats { get; set; }
        /// <summary>
        /// Returns the same object as TranslationalVelocityTrendStats, so buildTable can show it
        /// under a table label without a second distribution.
        /// </summary>
        [DisplayProperty("Translational Trend", "(-360,360)", Unit.UnitType.ANGLE, nameof(TranslationalVelocityTrendStatsInTable))]
        [StatisticalProperty()]
        public StatsDistribution TranslationalVelocityTrendStatsInTable => TranslationalVelocityTrendStats;
        [DisplayProperty("Plunge", "(-360,360)", Unit.UnitType.ANGLE, nameof(TranslationalVelocityPlungeStats))]
        [StatisticalProperty()]
        public StatsDistribution TranslationalVelocityPlungeStats { get; set; }
        [DisplayProperty("Translational Plunge", "(-360,360)", Unit.UnitType.ANGLE, nameof(TranslationalVelocityPlungeStatsInTable))]
        [StatisticalProperty()]
        public StatsDistribution TranslationalVelocityPlungeStatsInTable => TranslationalVelocityPlungeStats;
        [DisplayProperty("Rotational Velocity", "(-inf,inf)", Unit.UnitType.ANGLE_PER_TIME, nameof(RotationalVelocityStats))]
        [StatisticalProperty()]
        public StatsDistribution RotationalVelocityStats { get; set; }

        /// <summary>
        /// Unlike NumRocks, this setter notifies on every assignment, even of the same value;
        /// buildTree reads it to choose between the vector node and the trend and plunge nodes.
        /// </summary>
        private LinearDirectionType _translationalVelocityOrientationDirection;
        [DisplayProperty("Translational Velocity Orientation", nameof(TranslationalVelocityOrientationDirection))]
        [ComboProperty(typeof(LinearDirectionType), 4, 0)]
        [ResettingProperty()]
        public LinearDirectionType TranslationalVelocityOrientationDirection
        {
            get { return _translationalVelocityOrientationDirection; }
            set
            {
                _translationalVelocityOrientationDirection = value;
                RaisePropertyChanged(nameof(TranslationalVelocityOrientationDirection));
            }
        }

        /// <summary>
        /// Starts as a new vector so the property is not null before any assignment.
        /// </summary>
        private Vector3D _translationalVelocityVector = new Vector3D();
        [DisplayProperty("Vector", nameof(TranslationalVelocityVector))]
        public Vector3D TranslationalVelocityVector
        {
            get { return _translationalVelocityVector; }
            set
            {
                _translationalVelocityVector = value;
                RaisePropertyChanged(nameof(TranslationalVelocityVector));
            }
        }
        /// <summary>
        /// Reads the field directly, so it always matches TranslationalVelocityVector.
        /// </summary>
        [DisplayProperty("Translational Vector", nameof(TranslationalVelocityVectorInTable))]
        public Vector3D TranslationalVelocityVectorInTable => _translationalVelocityVector;

        /// <summary>
        /// Trend of the rotation axis; like the translational trend, it is shown only when the
        /// rotational orientation is not the vector mode.
        /// </summary>
        [DisplayProperty("Trend", "(-360,360)", Unit.UnitType.ANGLE, nameof(RotationalVelocityTrendStats))]
        [StatisticalProperty()]
        public StatsDistribution RotationalVelocityTrendStats { get; set; }
        [DisplayProperty("Rotational Trend", "(-360,360)", Unit.UnitType.ANGLE, nameof(RotationalVelocityTrendStatsInTable))]
        [StatisticalProperty()]
        public StatsDistribution RotationalVelocityTrendStatsInTable => RotationalVelocityTrendStats;
        [DisplayProperty("Plunge", "(-360,360)", Unit.UnitType.ANGLE, nameof(RotationalVelocityPlungeStats))]
        [StatisticalProperty()]
        public StatsDistribution RotationalVelocityPlungeStats { get; set; }
        [DisplayProperty("Rotational Plunge", "(-360,360)", Unit.UnitType.ANGLE, nameof(RotationalVelocityPlungeStatsInTable))]
        [StatisticalProperty()]
        public StatsDistribution RotationalVelocityPlungeStatsInTable => RotationalVelocityPlungeStats;

        /// <summary>
        /// Same notify-on-every-set rule as the translational orientation; it selects the
        /// rotational nodes in buildTree.
        /// </summary>
        private LinearDirectionType _rotationalVelocityOrientationDirection;
        [DisplayProperty("Rotational Velocity Orientation", nameof(RotationalVelocityOrientationDirection))]
        [ComboProperty(typeof(LinearDirectionType), 4, 0)]
        [ResettingProperty()]
        public LinearDirectionType RotationalVelocityOrientationDirection
        {
            get { return _rotationalVelocityOrientationDirection; }
            set
            {
                _rotationalVelocityOrientationDirection = value;
                RaisePropertyChanged(nameof(RotationalVelocityOrientationDirection));
            }
        }

        /// <summary>
        /// Starts as a new vector so the rotational direction is never null on a fresh instance.
        /// </summary>
        private Vector3D _rotationalVelocityVector = new Vector3D();
        [DisplayProperty("Vector", nameof(RotationalVelocityVector))]
        public Vector3D RotationalVelocityVector
        {
            get { return _rotationalVelocityVector; }
            set
            {
                _rotationalVelocityVector = value;
                RaisePropertyChanged(nameof(RotationalVelocityVector));
            }
        }
        [DisplayProperty("Rotational Vector", nameof(RotationalVelocityVectorInTable))]
        public Vector3D RotationalVelocityVectorInTable => _rotationalVelocityVector;

        /// <summary>
        /// Set to true by initalize; copied, saved and loaded like the other scalar settings.
        /// </summary>
        private bool _RandomizeInitialRotation;
        [DisplayProperty("Randomize Initial Rotation", nameof(RandomizeInitialRotation))]
        public bool RandomizeInitialRotation
        {
            get { return _RandomizeInitialRotation; }
            set
            {
                _RandomizeInitialRotation = value;
                RaisePropertyChanged(nameof(RandomizeInitialRotation));
            }
        }

        /// <summary>
        /// Carries no data of its own; buildTree adds it as a node that opens a sub dialog, and
        /// buildTable leaves it out.
        /// </summary>
        [DisplayProperty("All Statistics", "AllStatsLink")]
        [SubDialogProperty()]
        [ResettingProperty()]
        public Object AllStatsLink { get; set; }

        /// <summary>
        /// Filled once by initStatsMap with four distributions: speed, translational trend,
        /// translational plunge and rotational speed.
        /// </summary>
        private StatsDictionary propStatsMap = new StatsDictionary();

        /// <summary>
        /// Order matters: buildGroupTree numbers groups in this order and toXML writes them as
        /// rockGroupID1, rockGroupID2 and so on.
        /// </summary>
        public List<string> RockGroupIDs { get; set; } = new List<string>();


        /// <summary>
        /// If project is null or gives no units, initalize returns at once and the distributions
        /// stay null.
        /// </summary>
        public SeederData(IStagedProject project, string name, System.Windows.Media.Color colour) : base(name, colour, "Seeder", project)
        {
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// Builds an unnamed seeder with opaque black, leaving the palette colour to the caller.
        /// </summary>
        public SeederData(IStagedProject project) : base("", System.Windows.Media.Color.FromArgb(0xFF, 0x00, 0x00, 0x00), "Seeder", project)
        {
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// The base receives the other seeder's name, colour and type; initalize then creates fresh
        /// distributions before copyFrom copies the other seeder's values into this instance.
        /// </summary>
        public SeederData(SeederData other, IStagedProject project) : base (other.Name, other.Colour, other.PropertyType, project)
        {
            initalize(project?.GetUnits());
            copyFrom(other);
        }

        /// <summary>
        /// Clones through the copy constructor, keeping the same project.
        /// </summary>
        public override object Clone()
        {
            return new SeederData(this, StagedProject);
        }

        /// <summary>
        /// Copies when given a SeederData, otherwise makes a default seeder in the same project;
        /// for a null argument the project is null, so the result is left without distributions.
        /// </summary>
        public static PropertyData addPropertyHandler(PropertyData other)
        {
            if (other is SeederData dc)
            {
                return new SeederData(dc, dc.StagedProject);
            }

            return new SeederData(other?.StagedProject);
        }

        /// <summary>
        /// mod should be non-negative, since C# % keeps the sign of the left operand; for example
        /// mod 9 gives 9 % 8 = 1, which is Teal.
        /// </summary>
        public override System.Windows.Media.Color DefaultColour(int mod)
        {
            var index = mod % _DEFAULT_COLOURS.Length;
            return _DEFAULT_COLOURS[index];
        }

        /// <summary>
        /// Sets every default and creates the six distributions; the early return on null units
        /// skips all of it, including FileLabel and the stats map.
        /// </summary>
        private void initalize(Units units)
        {
            if (units == null)
            {
                return;
            }
            FileLabel = FILELABEL;
            
            // These go through the property setters, so change notifications are raised during
            // construction too.
            NumRocks = 1;
            RockThrowTypeSelection = RockThrowType.OVERALL;
            TranslationalVelocityOrientationDirection = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
            RotationalVelocityOrientationDirection = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;

            // Each of the six distributions is a new instance with distribution type
            // STATISTICS_NONE; copyProperties and fromXML later write into these instances.
            TranslationalVelocityStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };
            TranslationalVelocityTrendStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };
            TranslationalVelocityPlungeStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };

            RotationalVelocityStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };
            RotationalVelocityTrendStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };
            RotationalVelocityPlungeStats = new StatsDistribution(0, true) { dist = StatsDistribution.StatsDistributionType.STATISTICS_NONE };

            RandomizeInitialRotation = true;
            // Must come after the distributions are created, because it registers these exact
            // instances and links them back to this seeder.
            initStatsMap();
        }

        /// <summary>
        /// Captures the identity of this seeder before copyProperties overwrites it; the group list
        /// is copied so later edits to RockGroupIDs do not change the backup.
        /// </summary>
        public void BackupBeforeCopy(out string backupName, out string backupID, out System.Windows.Media.Color backupColor, out List<string> backupRockGroupIDs)
        {
            backupName = Name;
            backupID = ID;
            backupColor = Colour;
            backupRockGroupIDs = new List<string>(RockGroupIDs);
        }

        /// <summary>
        /// Takes the ID list first, unlike BackupBeforeCopy, which returns it last; it refills
        /// RockGroupIDs in place and puts back name, ID and colour.
        /// </summary>
        public void RestoreAfterCopy(in List<string> backupIDs, in string backupName, in string backupID, in System.Windows.Media.Color backupColor)
        {
            RockGroupIDs.Clear();
            RockGroupIDs.AddRange(backupIDs);

            Name = backupName;
            ID = backupID;
            Colour = backupColor;
        }

        /// <summary>
        /// Does nothing unless other is a SeederData.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is SeederData sp)
            {
                copyPropertyDataFrom(sp);
                NumRocks = sp.NumRocks;
                RockThrowTypeSelection = sp.RockThrowTypeSelection;
                // A new list, so the two seeders do not share their group IDs.
                RockGroupIDs = new List<string>(sp.RockGroupIDs);

                // CopyFrom writes into the existing instances, so the objects held in
                // propStatsMap, with their prop_name and backing_class, stay in place.
                TranslationalVelocityStats.CopyFrom(sp.TranslationalVelocityStats);
                TranslationalVelocityPlungeStats.CopyFrom(sp.TranslationalVelocityPlungeStats);
                TranslationalVelocityTrendStats.CopyFrom(sp.TranslationalVelocityTrendStats);
                TranslationalVelocityOrientationDirection = sp.TranslationalVelocityOrientationDirection;
                // A new vector for each seeder, so editing one seeder's direction does not change
                // the other.
                TranslationalVelocityVector = new Vector3D(sp.TranslationalVelocityVector);

                RotationalVelocityStats.CopyFrom(sp.RotationalVelocityStats);
                RotationalVelocityPlungeStats.CopyFrom(sp.RotationalVelocityPlungeStats);
                RotationalVelocityTrendStats.CopyFrom(sp.RotationalVelocityTrendStats);
                RotationalVelocityOrientationDirection = sp.RotationalVelocityOrientationDirection;
                RotationalVelocityVector = new Vector3D(sp.RotationalVelocityVector);

                RandomizeInitialRotation = sp.RandomizeInitialRotation;
            }
        }

        /// <summary>
        /// Base fields are read first; each item is looked up by the same property name that toXML
        /// writes.
        /// </summary>
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            NumRocks = xData.Item(nameof(NumRocks), NumRocks);
            RockThrowTypeSelection = xData.Item(nameof(RockThrowTypeSelection), RockThrowTypeSelection);
            RandomizeInitialRotation = xData.Item(nameof(RandomizeInitialRotation), RandomizeInitialRotation);
            // Each of these reads hands the current value to Item together with the name.
            TranslationalVelocityStats = xData.Item(nameof(TranslationalVelocityStats), TranslationalVelocityStats);

            // A nested orientation element, if present, supplies the direction type, the vector
            // and the trend and plunge means; otherwise the flat items written by toXML are used.
            var translationalVelocityOrientation = xData.ObjectElement("TranslationalVelocityOrientation");
            if(translationalVelocityOrientation != null)
            {
                var orientation = new LinearDirection();
                orientation.fromXML(translationalVelocityOrientation, xDoc);
                TranslationalVelocityOrientationDirection = orientation.DirectionType;
                TranslationalVelocityVector = orientation.Vector;
                // Sets only the mean of the existing distributions, so they must already exist,
                // which needs initalize to have run with units.
                TranslationalVelocityPlungeStats.mean = orientation.Plunge;
                TranslationalVelocityTrendStats.mean = orientation.Trend;
            }
            else
            {
                TranslationalVelocityOrientationDirection = xData.Item(nameof(TranslationalVelocityOrientationDirection), TranslationalVelocityOrientationDirection);
                TranslationalVelocityVector = xData.Item(nameof(TranslationalVelocityVector), TranslationalVelocityVector);
                TranslationalVelocityPlungeStats = xData.Item(nameof(TranslationalVelocityPlungeStats), TranslationalVelocityPlungeStats);
                TranslationalVelocityTrendStats = xData.Item(nameof(TranslationalVelocityTrendStats), TranslationalVelocityTrendStats);
            }

            RotationalVelocityStats = xData.Item(nameof(RotationalVelocityStats), RotationalVelocityStats);

            // Same two-format reading as for the translational direction.
            var rotationalVelocityOrientation = xData.ObjectElement("RotationalVelocityOrientation");
            if(rotationalVelocityOrientation != null)
            {
                var orientation = new LinearDirection();
                orientation.fromXML(rotationalVelocityOrientation, xDoc);
                RotationalVelocityOrientationDirection = orientation.DirectionType;
                RotationalVelocityVector = orientation.Vector;
                RotationalVelocityPlungeStats.mean = orientation.Plunge;
                RotationalVelocityTrendStats.mean = orientation.Trend;
            }
            else
            {
                RotationalVelocityOrientationDirection = xData.Item(nameof(RotationalVelocityOrientationDirection), RotationalVelocityOrientationDirection);
                RotationalVelocityVector = xData.Item(nameof(RotationalVelocityVector), RotationalVelocityVector);
                RotationalVelocityPlungeStats = xData.Item(nameof(RotationalVelocityPlungeStats), RotationalVelocityPlungeStats);
                RotationalVelocityTrendStats = xData.Item(nameof(RotationalVelocityTrendStats), RotationalVelocityTrendStats);
            }

            // The count drives the loop; with a count of 0 the rockGroupIDs element is never read.
            var numRockGroups = xData.Item("numRockGroupIDs", 0);
            var rockGroupIDs = xData.ObjectElement("rockGroupIDs");

            for(int i = 0; i < numRockGroups; i++)
            {
                // Keys are 1-based to match toXML; IDs are appended, so IDs already in the list
                // are kept ahead of the loaded ones.
                string id = rockGroupIDs.Item("rockGroupID" + (i+1).ToString(), "");
                RockGroupIDs.Add(id);
            }
        }

        /// <summary>
        /// Writes both the vector and the trend and plunge values whatever the orientation, so
        /// fromXML's flat branch finds all of them.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item(nameof(NumRocks), NumRocks);
            xData.Item(nameof(RockThrowTypeSelection), RockThrowTypeSelection);
            xData.Item(nameof(RandomizeInitialRotation), RandomizeInitialRotation);
            xData.Item(nameof(TranslationalVelocityStats), TranslationalVelocityStats);
            xData.Item(nameof(RotationalVelocityStats), RotationalVelocityStats);
            xData.Item(nameof(TranslationalVelocityOrientationDirection), TranslationalVelocityOrientationDirection);
            xData.Item(nameof(TranslationalVelocityVector), TranslationalVelocityVector);
            xData.Item(nameof(TranslationalVelocityPlungeStats), TranslationalVelocityPlungeStats);
            xData.Item(nameof(TranslationalVelocityTrendStats), TranslationalVelocityTrendStats);
            xData.Item(nameof(RotationalVelocityOrientationDirection), RotationalVelocityOrientationDirection);
            xData.Item(nameof(RotationalVelocityVector), RotationalVelocityVector);
            xData.Item(nameof(RotationalVelocityPlungeStats), RotationalVelocityPlungeStats);
            xData.Item(nameof(RotationalVelocityTrendStats), RotationalVelocityTrendStats);


            // For IDs ["a","b"] this writes numRockGroupIDs = 2, then a rockGroupIDs element
            // holding rockGroupID1 = "a" and rockGroupID2 = "b".
            xData.Item("numRockGroupIDs", RockGroupIDs.Count);
            var rockGroupIDs = new XObjectElement(
                "rockGroupIDs",
                typeof(int),
                xDoc);

            int count = 1;
            foreach(var id in RockGroupIDs)
            {
                // Post-increment, so the first key uses 1 and count ends at the list size plus
                // one.
                rockGroupIDs.Item("rockGroupID" + count++, id);
            }

            xData.Add(rockGroupIDs);

            return xData;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }

        public string GroupName => "Seeders";

        /// <summary>
        /// Registers each distribution under its property name and gives it its name and owner; the
        /// rotational trend and plunge distributions are not registered here.
        /// </summary>
        protected void initStatsMap()
        {            
            propStatsMap.Add(nameof(TranslationalVelocityStats), TranslationalVelocityStats);
            TranslationalVelocityStats.prop_name = nameof(TranslationalVelocityStats);
            TranslationalVelocityStats.backing_class = this;

            propStatsMap.Add(nameof(TranslationalVelocityTrendStats), TranslationalVelocityTrendStats);
            TranslationalVelocityTrendStats.prop_name = nameof(TranslationalVelocityTrendStats);
            TranslationalVelocityTrendStats.backing_class = this;

            propStatsMap.Add(nameof(TranslationalVelocityPlungeStats), TranslationalVelocityPlungeStats);
            TranslationalVelocityPlungeStats.prop_name = nameof(TranslationalVelocityPlungeStats);
            TranslationalVelocityPlungeStats.backing_class = this;

            propStatsMap.Add(nameof(RotationalVelocityStats), RotationalVelocityStats);
            RotationalVelocityStats.prop_name = nameof(RotationalVelocityStats);
            RotationalVelocityStats.backing_class = this;
        }

        /// <summary>
        /// The grid shows the name and colour, the launch velocities (speed, then the direction as
        /// a vector or as trend and plunge, by the chosen orientation) and the rotation options.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(Colour));

            tree.AddNodeToRoot(nameof(TranslationalVelocityStats));
            tree.AddNodeToRoot(nameof(TranslationalVelocityOrientationDirection));
            // Only the vector mode shows the vector; every other direction type shows the trend
            // and plunge distributions.
            if (TranslationalVelocityOrientationDirection == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
            {
                tree.AddNodeToRoot(nameof(TranslationalVelocityVector));
            }
            else
            {
                tree.AddNodeToRoot(nameof(TranslationalVelocityTrendStats));
                tree.AddNodeToRoot(nameof(TranslationalVelocityPlungeStats));
            }

            tree.AddNodeToRoot(nameof(RotationalVelocityStats));
            tree.AddNodeToRoot(nameof(RotationalVelocityOrientationDirection));
            // Same choice for the rotation as for the launch direction above.
            if (RotationalVelocityOrientationDirection == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
            {
                tree.AddNodeToRoot(nameof(RotationalVelocityVector));
            }
            else
            {
                tree.AddNodeToRoot(nameof(RotationalVelocityTrendStats));
                tree.AddNodeToRoot(nameof(RotationalVelocityPlungeStats));
            }
            tree.AddNodeToRoot(nameof(RandomizeInitialRotation));
            // Shown last, after the rotation settings.
            tree.AddNodeToRoot(nameof(AllStatsLink));
            return tree;
        }

        /// <summary>
        /// The table shows every launch value in one row, under the table labels of the direction
        /// values (Translational Trend, Rotational Vector, ...).
        /// </summary>
        public RFCPropertyTree buildTable(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(Name));
            tree.AddNodeToRoot(nameof(Colour));
            tree.AddNodeToRoot(nameof(TranslationalVelocityStats));
            tree.AddNodeToRoot(nameof(TranslationalVelocityOrientationDirection));
            // Vector, trend and plunge all appear whatever the orientation, so every seeder row
            // has the same columns.
            tree.AddNodeToRoot(nameof(TranslationalVelocityVectorInTable));
            tree.AddNodeToRoot(nameof(TranslationalVelocityTrendStatsInTable));
            tree.AddNodeToRoot(nameof(TranslationalVelocityPlungeStatsInTable));
            tree.AddNodeToRoot(nameof(RotationalVelocityStats));
            tree.AddNodeToRoot(nameof(RotationalVelocityOrientationDirection));
            tree.AddNodeToRoot(nameof(RotationalVelocityVectorInTable));
            tree.AddNodeToRoot(nameof(RotationalVelocityTrendStatsInTable));
            tree.AddNodeToRoot(nameof(RotationalVelocityPlungeStatsInTable));
            tree.AddNodeToRoot(nameof(RandomizeInitialRotation));
            return tree;
        }

        // build display tree for distribution of rocks thrown overall (once user has selected overall radio button)
        public RFCPropertyTree buildRockDistTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Distribution mode first, then the rock count, matching the order of the panel.
            tree.AddNodeToRoot(nameof(RockThrowTypeSelection));
            tree.AddNodeToRoot(nameof(NumRocks));

            return tree;
        }

        /// <summary>
        /// Builds one sub-tree for each linked group, in the order of RockGroupIDs.
        /// </summary>
        public RFCPropertyTree buildGroupTree(IStagedProject proj, List<RockGroupData> projGroupData)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // get each of the groups associated with this seeder
            int groupNum = 1;
            foreach(var id in RockGroupIDs)
            {
                // IDs with no matching group are skipped and use no number; for IDs [A, X, B] with
                // X absent, A is "Group 1" and B is "Group 2".
                var group = projGroupData.FirstOrDefault(g => g.ID == id);
                if (group != null)
                {
                    // Writes the header onto the project's own group object, so the label stays on
                    // that group after this call.
                    group.HeaderName = $"Group {groupNum}";
                    tree.AddSubTreeToRoot(group.buildTree(proj));
                    groupNum++;
                }
            }

            return tree;
        }

        // build display tree for rock shapes to be chosen per rock group if user has selected per rock group radio button
        public RFCPropertyTree buildRockShapesTreeForEachGroup(IStagedProject project, IEnumerable<RockGroupData> projGroupData, string id)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            // get each of the groups associated with this seeder
            if(projGroupData.Any())
            {
                tree.AddNodeToRoot(nameof(RockGroupData.Name));
                tree.AddNodeToRoot(nameof(Colour));

                var group = projGroupData.FirstOrDefault(g => g.ID == id);
                // A missing group or a null sub-tree leaves only the name and colour nodes.
                var shapeTreeForGroup = group?.BuildRockShapeSubTree(project);
                if(shapeTreeForGroup != null)
                {
                    tree.AddSubTreeToRoot(shapeTreeForGroup);
                }
            }

            return tree;
        }
    }

    /// <summary>
    /// Base for seeder placement settings: how Z is set, the height above the surface and a
    /// constant elevation, written after the line definition fields.
    /// </summary>
    public abstract class SeederParameters : LineDefinitionParameters
    {
        public const string PARAM_FOR_SEEDER = "SeederParameters";

        public SeederParameters() : base(PARAM_FOR_SEEDER)
        {
            // Defaults to placing by height, 5.0 above the surface; constantElevation stays 0.
            defineZMethod = Rocfall3GeometryNodeExtension.eDefineZMethod.BY_HEIGHT;
            heightAboveSurface = 5.0;
        }

        public Rocfall3GeometryNodeExtension.eDefineZMethod defineZMethod { get; set; }
        public double heightAboveSurface { get; set; }
        public double constantElevation { get; set; }


        #region IRFCSerializable
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            // The write order must match the read order in fromSerialObject: the base fields
            // first, then defineZMethod, heightAboveSurface and constantElevation. Version 1 marks
            // files that hold constantElevation.
            shDoc.addVersionMetadata("ROCFALL3_SEEDER_PARAMS_VERSION_LABEL", 1.0, "F3");
            shObject.WriteEnum(defineZMethod);
            shObject.Write(heightAboveSurface);
            shObject.Write(constantElevation);

            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            // Reads in the same order as toSerialObject writes.
            base.fromSerialObject(shObject, shDoc);

            defineZMethod = shObject.ReadEnum<Rocfall3GeometryNodeExtension.eDefineZMethod>();
            // Without the version label, constantElevation keeps its current value and the next
            // value in the stream belongs to the subclass, for example planeHeight.
            heightAboveSurface = shObject.ReadDouble();
            // Older files, without the version label, hold no constantElevation.
            if (shDoc.getVersionMetadata("ROCFALL3_SEEDER_PARAMS_VERSION_LABEL") >= 1)
                constantElevation = shObject.ReadDouble();
        }
        #endregion


        /// <summary>
        /// Copies base settings first, then the three Z fields only when other is a
        /// SeederParameters.
        /// </summary>
        public override void copy_settings(object other)
        {
            base.copy_settings(other);

            var sp = other as SeederParameters;
            if(sp != null)
            {
                defineZMethod = sp.defineZMethod;
                heightAboveSurface = sp.heightAboveSurface;
                constantElevation = sp.constantElevation;
            }
        }
    }


    /// <summary>
    /// A seeder at one point, held as the first entry of Points.
    /// </summary>
    public class SeederPointParameters : SeederParameters
    {
        public SeederPointParameters()
        {
            Point0 = new Point3D(0, 0, 0);   // after locating on surface, this will get overwritten with exact point
        }

        /// <summary>
        /// The base constructors run first and set their defaults, then copy_settings overwrites
        /// them with other's values.
        /// </summary>
        public SeederPointParameters(SeederPointParameters other)
        {
            copy_settings(other);
        }

        public SeederPointParameters(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            fromSerialObject(shObject, shDoc);
        }

        public override void copy_settings(object other)
        {
            base.copy_settings(other);

            var sp = other as SeederPointParameters;
            if (sp != null)
            {
                // Goes through the Point0 setter below, so the point is copied or shared according
                // to that setter's rule.
                Point0 = sp.Point0;
            }
        }

        // Override the Point0 property to have getter and setter refer to Points[0] instead
        public new Point3D Point0
        {
            get
            {
                // Returns null when Points is empty.
                if (Points.Count > 0)
                {
                    return Points[0];
                }
                else
                {
                    return null;
                }
            }
            set
            {

                // Creates the list when it is missing, so the first set always has a list to hold
                // the point.
                if (Points == null)
                {
                    Points = new List<Point3D>();
                }

                // When the list is empty a new point with the same coordinates is stored;
                // otherwise the given object itself replaces the first entry, so a null value is
                // only accepted in that second case.
                if (Points.Count == 0)
                {
                    Points.Add(new Point3D(value.X, value.Y, value.Z));
                }
                else
                {
                    Points[0] = value;
                }

                RaisePropertyChanged(nameof(Point0));
            }
        }

        #region IRFCSerializable
        /// <summary>
        /// Adds nothing of its own; the point goes through the base serialization.
        /// </summary>
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);
        }
        #endregion
    }

    /// <summary>
    /// A seeder along a line; it overrides neither serialization method, so its serial form is the
    /// SeederParameters one.
    /// </summary>
    public class SeederLineParameters : SeederParameters
    {
        public SeederLineParameters()
        {
            // Default line settings: constant height 5.0, vertical angle 0 and placement by
            // height, with no perpendicular planes.
            heightDefineMethod = eLineHeightMethod.CONSTANT_HEIGHT;
            angleDefineMethod = eLineAngleMethod.CONSTANT_ANGLE;
            constantHeight = 5.0;
            angleFromVertical = 0.0;
            defineZMethod = Rocfall3GeometryNodeExtension.eDefineZMethod.BY_HEIGHT;

            perpendicularPlanes = false;
        }

        /// <summary>
        /// The argument order differs from the assignment order; constElevation comes last among
        /// the numbers and zMethod last of all.
        /// </summary>
        public SeederLineParameters(eLineHeightMethod heightMethod, eLineAngleMethod angleMethod, bool perpPlanes, double constHeight, double angleFromVert, double constElevation, Rocfall3GeometryNodeExtension.eDefineZMethod zMethod)
        {
            heightDefineMethod = heightMethod;
            angleDefineMethod = angleMethod;
            constantHeight = constHeight;
            angleFromVertical = angleFromVert;
            defineZMethod = zMethod;
            perpendicularPlanes = perpPlanes;
            constantElevation = constElevation;
        }

        /// <summary>
        /// The base constructors set their defaults first; copy_settings then replaces them.
        /// </summary>
        public SeederLineParameters(SeederLineParameters other)
        {
            copy_settings(other);
        }

        public SeederLineParameters(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            fromSerialObject(shObject, shDoc);
        }

        /// <summary>
        /// After the base copy, listeners get a notification named "copy_settings" when other is a
        /// line seeder.
        /// </summary>
        public override void copy_settings(object other)
        {
            base.copy_settings(other);

            if(other is SeederLineParameters)
            {
                RaisePropertyChanged(nameof(copy_settings));
            }
        }
    }

    /// <summary>
    /// A seeder plane that adds planeHeight to the line settings, written after all inherited
    /// fields.
    /// </summary>
    public class SeederPlaneParameters : SeederLineParameters
    {
        public SeederPlaneParameters()
        {
            heightDefineMethod = eLineHeightMethod.CONSTANT_HEIGHT;
            angleDefineMethod = eLineAngleMethod.CONSTANT_ANGLE;
            // Unlike the line default, constantHeight starts at 0 and the height goes into
            // planeHeight, 5.0.
            constantHeight = 0.0;
            angleFromVertical = 0.0;
            planeHeight = 5.0;
            defineZMethod = Rocfall3GeometryNodeExtension.eDefineZMethod.BY_HEIGHT;
    
            perpendicularPlanes = false;
        }

        public SeederPlaneParameters(eLineHeightMethod heightMethod, eLineAngleMethod angleMethod, bool perpPlanes, double constHeight, double angleFromVert, double planeHeight_, double constElevation, Rocfall3GeometryNodeExtension.eDefineZMethod zMethod)
        {
            heightDefineMethod = heightMethod;
            angleDefineMethod = angleMethod;
            constantHeight = constHeight;
            angleFromVertical = angleFromVert;
            defineZMethod = zMethod;
            planeHeight = planeHeight_;
            constantElevation = constElevation;
            perpendicularPlanes = perpPlanes;
        }

        public double planeHeight { get; set; }

        public SeederPlaneParameters(SeederPlaneParameters other)
        {
            copy_settings(other);
        }
 
        public SeederPlaneParameters(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            fromSerialObject(shObject, shDoc);
        }

        #region IRFCSerializable
        public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.toSerialObject(shObject, shDoc);

            // Written last, after the SeederParameters fields; fromSerialObject must read it last
            // too.
            shObject.Write(planeHeight);

            return shObject;
        }

        public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            base.fromSerialObject(shObject, shDoc);

            // In files without the seeder version label this value comes straight after
            // heightAboveSurface.
            planeHeight = shObject.ReadDouble();
        }
        #endregion

        /// <summary>
        /// The line copy raises "copy_settings" once, since a plane is also a line seeder; this
        /// override raises it again after planeHeight is set, so the last notice comes once all
        /// values are in place.
        /// </summary>
        public override void copy_settings(object other)
        {
            base.copy_settings(other);

            var sp = other as SeederPlaneParameters;
            if(sp != null)
            {
                planeHeight = sp.planeHeight;
                RaisePropertyChanged(nameof(copy_settings));
            }
        }
    }

}
