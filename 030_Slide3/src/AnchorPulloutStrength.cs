/*
 * Holds the pull-out strength values of one anchor: bond strength, adhesion and friction angle. It
 * also holds the soil the anchor sits in, kept both as a position in a material list and as that
 * material's ID. Every property setter raises a change notification, even when the value is
 * unchanged. toXML and fromXML carry all five values under fixed keys. The two Sync methods
 * convert the soil reference between position and ID against a given material list, and each
 * reports whether it found a match.
 */
using LORRAVIA;
using System.ComponentModel;
using System.Collections.Generic;

namespace Slide3
{
    public class AnchorPulloutStrength : PropertyChangedRaiser, IXMLConvertible
    {
        private double _bond_strength;
        private double _adhesion;
        private double _friction_angle;

        private int _soil_index;
        private string _soilID;

        /// <summary>
        /// All strengths start at zero, and soil_index 0 points at the first material; soilID stays
        /// null until fromXML or a Sync method sets it.
        /// </summary>
        public AnchorPulloutStrength():base()
        {
            bond_strength = adhesion = 0;
            friction_angle = 0;
            soil_index = 0;
        }

        public AnchorPulloutStrength(double bs, double a, double fa):base()
        {
            bond_strength = bs;
            adhesion = a;
            friction_angle = fa;
            soil_index = 0;
        }

        public AnchorPulloutStrength(double bs, double a, double fa, int index) : base()
        {
            bond_strength = bs;
            adhesion = a;
            friction_angle = fa;
            soil_index = index;
        }

        /// <summary>
        /// Writes into the element the caller passes and returns that same element.
        /// </summary>
        public XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("bond_strength", bond_strength);
            xBoltType.Item("adhesion", adhesion);
            xBoltType.Item("friction_angle", friction_angle);
            xBoltType.Item("soil_index", soil_index);
            xBoltType.Item("soilID", soilID);

            return xBoltType;
        }

        /// <summary>
        /// Each Item call gets the current value as its fallback argument.
        /// </summary>
        public void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            bond_strength = xBoltData.Item("bond_strength", bond_strength);
            adhesion = xBoltData.Item("adhesion", adhesion);
            friction_angle = xBoltData.Item("friction_angle", friction_angle);
            soil_index = xBoltData.Item("soil_index", soil_index);
            soilID = xBoltData.Item("soilID", soilID);
        }

        public bool SyncSoilIndexWithID(List<MaterialData> materials)
        {
            // soilID is cleared first, so a soil_index outside 0..Count-1 leaves it empty and the
            // method returns false. For example, -1, or 5 with three materials, both give false.
            soilID = string.Empty;
            for (int i = 0; i < materials.Count; i++)
            {
                if (i == soil_index)
                {
                    soilID = materials[i].ID;
                    break;
                }
            }
            // Also false when the material at that position has a null or empty ID.
            return !((string.IsNullOrEmpty(soilID)));
        }

        public bool SyncIDWithSoilIndex(List<MaterialData> materials)
        {
            // Starting at -1 makes the result false when nothing matches. The loop stops at the
            // first equal ID, so duplicate IDs resolve to the lowest index.
            soil_index = -1;
            for (int i = 0; i < materials.Count; i++)
            {
                if (soilID == materials[i].ID)
                {
                    soil_index = i;
                    break;
                }
            }
            return !(soil_index == -1);
        }

        public static List<string> AllowedEntries
        {
            get
            {
                // A new list is built on every get, so one caller's changes never reach another.
                // The entries repeat the DisplayName labels of the four properties below.
                List<string> allowed = new List<string>();
                allowed.Clear();
                allowed.Add("Material");
                allowed.Add("Bond Strength");
                allowed.Add("Adhesion");
                allowed.Add("Friction Angle");
                return allowed;
            }
        }

        [DisplayName("Bond Strength")]
        public double bond_strength { get { return _bond_strength; } set { _bond_strength= value; RaisePropertyChanged("bond_strength"); } }
        [DisplayName("Adhesion")]
        public double adhesion { get { return _adhesion; } set { _adhesion = value; RaisePropertyChanged("adhesion"); } }
        [DisplayName("Friction Angle")]
        public double friction_angle { get { return _friction_angle; } set { _friction_angle = value; RaisePropertyChanged("friction_angle"); } }

        /// <summary>
        /// Labelled "Material" because it picks a material by its position in the list.
        /// </summary>
        [DisplayName("Material")]
        public int soil_index { get { return _soil_index; } set { _soil_index = value; RaisePropertyChanged("soil_index"); } }
        public string soilID { get { return _soilID; } set { _soilID = value; RaisePropertyChanged("soilID"); } }

    }
}
