/*
 * Holds the settings for one rock group: mass and density as statistical distributions, plus the
 * list of shape IDs its rocks use. Each constructor calls initalize, which sets unit-converted
 * defaults, picks one default shape from the project settings and registers both distributions in
 * the stats map. The copy constructor then overwrites these values through copyProperties. toXML
 * and fromXML save and load the distributions and the shape IDs as numbered items, and fromXML
 * keeps only IDs that exist in the project's shapes library. BuildRockShapeSubTree picks which
 * display properties appear in the property tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System.Windows.Media;

namespace Rocfall3
{
public class RockGroupData : PropertyData, IRFCProperty, IRFCStatsProperty, IGroupableProperty
    {
        #region Constants
        /// <summary>
        /// Label assigned to FileLabel in initalize.
        /// </summary>
        public const string FILELABEL = "Rock Group Property";
        #endregion

        /// <summary>
        /// Read-only view of the palette that DefaultColour cycles through.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS
        {
            get { return _DEFAULT_COLOURS; }
        }

        #region Backing Variables
        /// <summary>
        /// Maps stats property names to their distributions; initStatsMap fills it and GetStatsMap
        /// hands it out.
        /// </summary>
        private StatsDictionary propStatsMap = new StatsDictionary();
        #endregion
        #region Properties


        /// <summary>
        /// IDs of shapes from the project's shapes library; initalize adds one, and fromXML ensures
        /// there is at least one after loading.
        /// </summary>
        public List<string> ShapeIDs { get; set; } = new List<string>();

        /// <summary>
        /// The default rock colours
        /// </summary>


        private static readonly Color[] _DEFAULT_COLOURS =
        {
        Colors.MistyRose,
        Colors.MintCream,
        Colors.PapayaWhip,
        Colors.CornflowerBlue,
        Colors.Bisque,
        Colors.LemonChiffon,
        Colors.Gainsboro,
        };

        #endregion

        #region Constructors

        public RockGroupData(IStagedProject project, string name, Color colour) :
            base(name, colour, "Group", project)
        {
            // With no project the units are null, and initalize then leaves the distributions,
            // shapes and stats map unset.
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="project"></param>
        public RockGroupData(IStagedProject project) : base("", Color.FromArgb(255, 0, 0, 0), "Rock Group", project)
        {
            // Starts with an empty name, opaque black and the type "Rock Group"; the defaults come
            // from initalize.
            initalize(project?.GetUnits());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="other">Property to make a copy of</param>
        /// <param name="project">The Stage project to put the new property in</param>
        public RockGroupData(RockGroupData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            // Runs before copyProperties so the distributions exist to copy into; copyProperties
            // then replaces the shape ID added here with the source group's list.
            initalize(project?.GetUnits());
            copyProperties(other);
        }

        #endregion
        #region Object Factory
        /// <summary>
        /// Factory that copies the group when given a RockGroupData, otherwise makes a new default
        /// group.
        /// </summary>
        public static PropertyData addPropertyHandler(PropertyData other)
        {
            if(other is RockGroupData)
            {
                RockGroupData toCopy = other as RockGroupData;
                return new RockGroupData(toCopy, toCopy.StagedProject);
            }

            // Any other property type, or null, gives a new group in that property's project; a
            // null argument gives a null project, so initalize does nothing.
            return new RockGroupData(other?.StagedProject);
        }
        #endregion

        public override Color DefaultColour(int mod)
        {
            // Wraps the index over the seven colours, e.g. mod 9 gives 9 % 7 = 2, which is
            // PapayaWhip.
            int i = mod % (_DEFAULT_COLOURS.Length);
            return _DEFAULT_COLOURS[i];
        }

        private void initalize(Units units)
        {
            if(units == null)
            {
                return;
            }

            FileLabel = FILELABEL;

            // Mass and density are set up as normal distributions whose mean is the converted
            // default.
            MassStats = new StatsDistribution();
            // Defaults are given in SI (1000 mass, 2700 density) and converted into the project's
            // unit system, unrounded (-1 decimals).
            MassStats.set_all_values(units.convert_mass(1000.0, -1), StatsDistribution.StatsDistributionType.STATISTICS_NORMAL, 0.0, true);

            DensityStats = new StatsDistribution();
            DensityStats.set_all_values(units.convert_density(2700.0, -1), StatsDistribution.StatsDistributionType.STATISTICS_NORMAL, 0.0, true);

            //Should only be one shape, rocklib only supports one shape type
            var id = ((StagedProject as Rocfall3Project).ProjectSettings.useSlidingSpheres) ? ShapeData.Icosphere32.ID : ShapeData.Sphere.ID;
            // Icosphere32 is used when useSlidingSpheres is set, otherwise Sphere.
            ShapeIDs.Add(id);

            // Must run after both distributions are created, because it registers those exact
            // instances.
            initStatsMap();
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the means are converted, to 3 decimals, through the Mass and Density setters,
            // which also raise change notifications.
            Mass = Units.SpecialConversions(Mass, oldUnit, newUnit, Unit.UnitType.MASS, 3);
            Density = Units.SpecialConversions(Density, oldUnit, newUnit, Unit.UnitType.DENSITY, 3);
        }

        /// <summary>
        /// Backup this property so that the name, colour and shape IDs
        /// aren't copied to the cloned one.  When a user creates a new 
        /// property through the property tree.  This method will be called 
        /// and then the restore will be called.
        /// </summary>
        /// <param name="backupName"></param>
        /// <param name="backupID"></param>
        /// <param name="backupColor"></param>
        /// <param name="backupShapeIDs"></param>
        public void BackupBeforeCopy(out string backupName,
            out string backupID,
            out System.Windows.Media.Color backupColor,
            out List<string> backupShapeIDs)
        {
            backupName = Name;
            backupID = ID;
            backupColor = Colour;
            // A new list, so later edits to ShapeIDs do not change the backup.
            backupShapeIDs = new List<string>(ShapeIDs);
        }

        /// <summary>
        /// Pairs with BackupBeforeCopy: after values have been copied in, it puts back this group's
        /// saved shape IDs, name, ID and colour.
        /// </summary>
        public void RestoreAfterCopy(in List<string> backupIDs, in string backupName,
                                        in string backupID, in Color backupColor)
        {
            // Refills the existing list instead of replacing it.
            ShapeIDs.Clear();
            ShapeIDs.AddRange(backupIDs);


            Name = backupName;
            ID = backupID;
            Colour = backupColor;
        }

        /// <summary>
        /// Returns a copy of the shape IDs, for later use with RestoreRockGroupIDsFromBackup.
        /// </summary>
        public List<string> GetBackupShapeIDs()
        {
            return new List<string>(ShapeIDs);
        }

        public void RestoreRockGroupIDsFromBackup(List<string> backupIDs)
        {
            ShapeIDs.Clear();
            ShapeIDs.AddRange(backupIDs);
        }

        /// <summary>
        /// Does nothing when the other property is not a RockGroupData.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (other is RockGroupData another)
            {
                copyPropertyDataFrom(another);

                // Copies into the existing distributions, so the instances registered in the stats
                // map stay the same objects.
                MassStats.CopyFrom(another.MassStats);

                DensityStats.CopyFrom(another.DensityStats);

                // A new list, so the two groups do not share shape IDs.
                ShapeIDs = new List<string>(another.ShapeIDs);
            }
        }

        public override object Clone()
        {
            // The clone goes into the same project through the copy constructor.
            return new RockGroupData(this, StagedProject);
        }

        public void restoreDefaults(Units units)
        {

        }
        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);

            MassStats = xData.Item("MassStats", MassStats);
            DensityStats = xData.Item("DensityStats", DensityStats);

            // Shape IDs are stored as a count plus a ShapeIDs element holding shapeID1, shapeID2
            // and so on, as written by toXML.
            int numShapeID = xData.Item("numShapeIDs", 0);
            XObjectElement xShape = xData.ObjectElement("ShapeIDs");

            ShapeIDs.Clear();
            for (int i = 0; i < numShapeID; i++)
            {
                var id = xShape.Item("shapeID" + (i + 1), "");

                var proj = StagedProject as Rocfall3Project;
                // IDs that are not in the project's shapes library are dropped.
                if (proj.ShapesLibrary.Any(s => s.ID == id))
                {
                    ShapeIDs.Add(id);
                }
            }
            // If no IDs were saved or all were dropped, Sphere is used so the group always has a
            // shape.
            if(!ShapeIDs.Any())
            {
                ShapeIDs.Add(ShapeData.Sphere.ID);
            }
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("MassStats", MassStats);
            xData.Item("DensityStats", DensityStats);

            // For example, two IDs write numShapeIDs 2 and items shapeID1 and shapeID2; the
            // 1-based keys match what fromXML reads.
            xData.Item("numShapeIDs", ShapeIDs.Count);
            XObjectElement xRef = new XObjectElement("ShapeIDs", typeof(int), xDoc);
            int count = 1;
            foreach (var id in ShapeIDs)
            {
                xRef.Item("shapeID" + (count++), id);
            }
            xData.Add(xRef);

            return xData;
        }

        public StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }

        public string GroupName
        {
            get { return "Rock Groups"; }
        }

        protected void initStatsMap()
        {
            // The keys and prop_name match the property names in the DisplayProperty attributes,
            // and backing_class links each distribution back to this group.
            propStatsMap.Add("MassStats", MassStats);
            MassStats.prop_name = "MassStats";
            MassStats.backing_class = this;

            propStatsMap.Add("DensityStats", DensityStats);
            DensityStats.prop_name = "DensityStats";
            DensityStats.backing_class = this;

        }

        public RFCPropertyTree BuildRockShapeSubTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            tree.AddNodeToRoot("HeaderName");
            // Lump-mass projects show the fixed Particle entry instead of the shape selection
            // link; each node name is the second argument of a DisplayProperty attribute.
            if ((proj as Rocfall3Project).ProjectSettings.IsLumpMass)
            {
                tree.AddNodeToRoot("LumpMassShapes");
            }
            else
            {
                tree.AddNodeToRoot("SelectShapesLink");
            }
            tree.AddNodeToRoot("MassStats");
            tree.AddNodeToRoot("DensityStats");

            return tree;
        }

        [DisplayProperty("Mass", "[0,inf)", Unit.UnitType.MASS, "MassStats")]
        [StatisticalProperty]
        [SubDialogProperty("Calculator")]
        public StatsDistribution MassStats { get; set; }
        public double Mass
        {
            // Mass is the mean of MassStats; the setter raises PropertyChanged only when the value
            // actually changes.
            get { return MassStats.mean; }
            set
            {
                if (MassStats.mean != value)
                {
                    MassStats.mean = value;
                    RaisePropertyChanged("Mass");
                }
            }
        }


        [DisplayProperty("Density", "[0,inf)", Unit.UnitType.DENSITY, "DensityStats")]
        [StatisticalProperty]
        [SubDialogProperty("PickList")]
        public StatsDistribution DensityStats { get; set; }
        public double Density
        {
            // Density is the mean of DensityStats, with the same change check as Mass.
            get { return DensityStats.mean; }
            set
            {
                if (DensityStats.mean != value)
                {
                    DensityStats.mean = value;
                    RaisePropertyChanged("Density");
                }
            }
        }

        [DisplayProperty("Shapes", "LumpMassShapes")]
        [ListSelectionPreviewWithSubDialogProperty]
        public string LumpMassShapes
        {
            get
            {
                // Lump-mass groups always show this fixed text.
                return "Particle";
            }
        }


        [DisplayProperty("Shapes", "SelectShapesLink")]
        [ListSelectionPreviewWithSubDialogProperty]
        public string SelectShapesLink
        {
            get
            {
                // Joins the library names of the shapes with "; ", e.g. two IDs give "NameA;
                // NameB"; an ID missing from the library leaves an empty segment, and an empty
                // list gives "".
                string items = "";
                if (ShapeIDs.Count > 0)
                {
                    var proj = StagedProject as Rocfall3Project;
                    items = proj.ShapesLibrary.Where(s => s.ID == ShapeIDs[0]).FirstOrDefault()?.Name;

                    for (int i = 1; i < ShapeIDs.Count; i++)
                    {
                        items = $"{items}; {proj.ShapesLibrary.Where(s => s.ID == ShapeIDs[i]).FirstOrDefault()?.Name}";
                    }
                }

                return items;
            }
            set { }
        }


        [DisplayProperty("Group Name", "HeaderName")]
        [StatisticalProperty]
        [SelfDeleteProperty]
        [ResettingProperty]
        public string HeaderName
        {
            // Shows the group's Name under "Group Name"; the setter writes only when the value
            // changes.
            get { return Name; }
            set
            {
                if (Name != value)
                {
                    Name = value;
                }
            }
        }

        /// <summary>
        /// The group shows its name, shapes, mass and density (see BuildRockShapeSubTree).
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            return BuildRockShapeSubTree(proj);
        }
    }
}
