/*
 * Holds a bolt property for RS3 along with a stored parameter set for each of five bolt types.
 * Each constructor calls initializeLists, which fills the per-type list with defaults before the
 * base list setup; the copy constructor then copies from the source. XML reading and writing store
 * the selected type, the per-type list and the staged flag. buildTree shows the common fields plus
 * the fields of the selected type. RS3Bolt adds an area method to bolt types.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Holds data pertaining to Bolts in Analysis
    /// </summary>
    public class RS3BoltData : BoltData, IRFCProperty
    {
        /// <summary>
        /// Default bolts modulus
        /// </summary>
        public const double DEFAULT_MODULUS = 200000;

        /// <summary>
        /// Default bolt diameter
        /// </summary>
        public const double DEFAULT_DIAMETER = 0.019;

        /// <summary>
        /// Default bolt tensile strength
        /// </summary>
        public const double DEFAULT_TENSILE = 0.1;
        
        /// <summary>
        /// Constructor - sets to unstaged
        /// </summary> 
        /// <param name="name">Name of_boltData</param>
        /// <param name="colour">Colour of_boltData</param>
        public RS3BoltData(IStagedProject project, string name, Color colour) : base(project, name, colour)
        {
            initializeLists();
        }

        public RS3BoltData(RS3BoltData other, IStagedProject project) : base(other, project)
        {
            initializeLists();
            // initializeLists runs first so the per-type list exists before copyFrom takes the
            // source's values.
            this.copyFrom(other);
        }

        public RS3BoltData(IStagedProject project) : base(project)
        {
            initializeLists();
        }

        #region accessors

        public RS3Bolt RS3BoltTypeProps
        {
            get
            {
                // Gives null when no bolt type properties exist or they are not an RS3Bolt, so
                // callers must check before use.
                RS3Bolt props = null;

                var boltProps = BoltTypeProps;
                if (boltProps != null && boltProps is RS3Bolt)
                {
                    props = boltProps as RS3Bolt;
                }
                return props;
            }
        }

        #endregion

        /// <summary>
        /// Polymorphic copy of_boltData
        /// </summary>
        /// <returns>A BoltData object containing duplicate data to_boltData</returns>
        public override object Clone()
        {
            // Cloning goes through the copy constructor and keeps the same staged project.
            return new RS3BoltData(this, StagedProject);
        }

        /// <summary>
        /// Method to get bolt diameter of current bolt type
        /// </summary>
        /// <returns>bolt diameter</returns>
        public double getBoltDiameter()
        {
            // Without bolt type properties, or when they do not implement IBoltDiameter, the
            // result is 0.0.
            double diameter = 0.0;
            if ((BoltTypeProps != null) && (BoltTypeProps is IBoltDiameter))
            {
                diameter = (BoltTypeProps as IBoltDiameter).Diameter;
            }
            return diameter;
        }
        /// <summary>
        /// Set this bolt data parameters from an XML Object
        /// </summary>
        /// <param name="xBoltData">Source XML Bolt Data Object</param>
        /// <param name="xDoc">XML Document</param>
        public override void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xBoltData, xDoc);

            // The current BoltType is passed as the default value for this item.
            BoltType = (BoltType)xBoltData.Item("BoltType", (int)BoltType);

            xBoltData.Item("BoltsTypeCount", _boltTypeList.Length);
            int i = 0;

            // Stored parameter sets are applied by position to the default list built in the
            // constructor, so the element order must match DefaultBoltTypes: the first element
            // goes to the end anchored bolt.
            XObjectElement boltOptions = xBoltData.ObjectElement("BoltTypeList");
            if (boltOptions != null)
            {
                foreach (XObjectElement elem in boltOptions.ObjectElements()) //setting bolt options through base class
                {
                    _boltTypeList[i].fromXML(elem, xDoc);
                    i++;
                }
            }

            _isStaged = xBoltData.Item("IsStaged", _isStaged);
        }
        /// <summary>
        /// Add a fully-populated XML object defining the BoltData with all properties to the given XML Document
        /// </summary>
        /// <param name="xBoltData">XML Bolt Data Object</param>
        /// <param name="xDoc">XMLDocument</param>
        /// <returns></returns>
        public override XObjectElement toXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xBoltData, xDoc);

            xBoltData.Item("BoltType", (int)BoltType);

            xBoltData.Item("BoltsTypeCount", _boltTypeList.Length);
            // Each bolt is written in list order with its runtime type, which is the order fromXML
            // relies on when it reads them back by index.
            XObjectElement boltOptions = new XObjectElement("BoltTypeList", typeof(Bolt[]));
            foreach (Bolt boltType in _boltTypeList) //setting bolt options through base class
            {
                boltOptions.Add(boltType.toXML(new XObjectElement("one_bolttype", boltType.GetType()), xDoc));
            }
            xBoltData.Add(boltOptions);

            xBoltData.Item("IsStaged", _isStaged);

            return xBoltData;
        }

        #region IRFCProperty Methods

        protected override void initializeLists()
        {
            // The bolt list is replaced by fresh defaults before the base setup, so any earlier
            // per-type settings on this object are discarded.
            _boltTypeList = DefaultBolts();

            base.initializeLists();
        }

        public static Bolt[] DefaultBolts()
        {
            // One bolt is created per entry of DefaultBoltTypes in that order; for example, index
            // 0 holds the end anchored bolt and index 4 the tieback bolt.
            var boltTypes = DefaultBoltTypes();

            List<Bolt> defaultBolts = new List<Bolt>();
            foreach (BoltType boltType in boltTypes)
            {
                defaultBolts.Add(GetBolt(boltType));
            }
            return defaultBolts.ToArray();
        }

        public static List<BoltType> DefaultBoltTypes()
        {
            return new List<BoltType>
            {
                BoltType.END_ANCHORED,
                BoltType.FULLY_BONDED,
                BoltType.PLAIN_STRAND_CABLE,
                BoltType.SWELLEX_BOLT,
                BoltType.TIEBACK_BOLT,
            };
        }

        public static Bolt GetBolt(BoltType type)
        {
            Bolt result = null;
            // A type without a case returns null; all five default types have a case, so
            // DefaultBolts holds no null entry.
            switch (type)
            {
                case BoltType.END_ANCHORED:
                    result = new EndAnchoredBolt();
                    break;
                case BoltType.FULLY_BONDED:
                    result = new FullyBondedBolt();
                    break;
                case LORRAVIA.BoltType.PLAIN_STRAND_CABLE:
                    result = new PlainStrandCableBolt();
                    break;
                case LORRAVIA.BoltType.SWELLEX_BOLT:
                    result = new SwellexBolt();
                    break;
                case LORRAVIA.BoltType.TIEBACK_BOLT:
                    result = new TieBackBolt();
                    break;
            }
            return result;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree filteredTree = new RFCPropertyTree(this);

            filteredTree.AddNodeToRoot("Name", eRFCPropertyTreeFilters.NONE);
            filteredTree.AddNodeToRoot("Colour", new RFCPropertyFilter(new eRFCPropertyTreeFilters[] { eRFCPropertyTreeFilters.NONE, eRFCPropertyTreeFilters.NONE }));
            filteredTree.AddNodeToRoot("BoltType", eRFCPropertyTreeFilters.NONE);

            // Only the selected bolt type's subtree is added, so the tree shows just that type's
            // parameters.
            Bolt boltTypeProps = GetBoltByType(BoltType);
            filteredTree.AddSubTreeToRoot(boltTypeProps.buildTree(proj));

            return filteredTree;
        }

        /// <summary>
        /// Each of these typed accessors returns null when the lookup finds nothing or finds a
        /// different bolt class.
        /// </summary>
        public EndAnchoredBolt GetEndAnchoredBolt
        {
            get
            {
                var props = GetBoltByType(BoltType.END_ANCHORED);
                if (props == null || !(props is EndAnchoredBolt))
                {
                    return null;
                }
                return props as EndAnchoredBolt;
            }
        }

        public FullyBondedBolt GetFullyBondedBolt
        {
            get
            {
                var props = GetBoltByType(BoltType.FULLY_BONDED);
                if (props == null || !(props is FullyBondedBolt))
                {
                    return null;
                }
                return props as FullyBondedBolt;
            }
        }

        public PlainStrandCableBolt GetPlainStrandCableBolt
        {
            get
            {
                var props = GetBoltByType(BoltType.PLAIN_STRAND_CABLE);
                if (props == null || !(props is PlainStrandCableBolt))
                {
                    return null;
                }
                return props as PlainStrandCableBolt;
            }
        }

        public SwellexBolt GetSwellexBolt
        {
            get
            {
                var props = GetBoltByType(BoltType.SWELLEX_BOLT);
                if (props == null || !(props is SwellexBolt))
                {
                    return null;
                }
                return props as SwellexBolt;
            }
        }

        public TieBackBolt GetTieBackBolt
        {
            get
            {
                var props = GetBoltByType(BoltType.TIEBACK_BOLT);
                if (props == null || !(props is TieBackBolt))
                {
                    return null;
                }
                return props as TieBackBolt;
            }
        }



        #endregion
    }

    /// <summary>
    /// Base for RS3 bolt types that report a cross-sectional area; RS3BoltTypeProps returns the
    /// selected bolt only when it derives from this class.
    /// </summary>
    public abstract class RS3Bolt : Bolt
    {
        public abstract double getCrossSectionalArea();
    }
}
