using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Pullout strength parameters of an anchor for one soil material
    /// </summary>
    public class AnchorPulloutStrength : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// Pullout parameters for one soil material. The material is identified by soil_index and
        /// soilID, kept in step through the Sync methods.
        /// </summary>
        double _bond_strength;
        double _adhesion;
        double _friction_angle;
        double _friction_factor;
        double _coefficient_of_interaction;

        int _soil_index;
        string _soilID;

        #region Ctor

        public AnchorPulloutStrength()
        {
            // Defaults to all zeros with the first material (index 0) selected and no soilID.
            bond_strength = adhesion = 0.0;
            friction_angle = friction_factor = coefficient_of_interaction = 0.0;
            soil_index = 0;
        }

        public AnchorPulloutStrength(double bs, double a, double fa, double ff, double cof)
        {
            bond_strength = bs;
            adhesion = a;
            friction_angle = fa;
            // This overload always points at material 0; use the overload with an index for any
            // other material.
            soil_index = 0;
            friction_factor = ff;
            coefficient_of_interaction = cof;
        }

        public AnchorPulloutStrength(double bs, double a, double fa, int index, double ff, double cof)
        {
            bond_strength = bs;
            adhesion = a;
            friction_angle = fa;
            soil_index = index;
            friction_factor = ff;
            coefficient_of_interaction = cof;
        }

        #endregion

        #region xml

        /// <summary>
        /// soilID is saved with the index so fromXML can restore it; call SyncIDWithSoilIndex
        /// afterwards if the material list may have been reordered.
        /// </summary>
        public XObjectElement toXML(XObjectElement xBoltType, XDocumentWithMetadata xDoc)
        {
            xBoltType.Item("bond_strength", bond_strength);
            xBoltType.Item("adhesion", adhesion);
            xBoltType.Item("friction_angle", friction_angle);
            xBoltType.Item("soil_index", soil_index);
            xBoltType.Item("soilID", soilID);
            xBoltType.Item("friction_factor", friction_factor);
            xBoltType.Item("coefficient_of_interaction", coefficient_of_interaction);
            return xBoltType;
        }

        public void fromXML(XObjectElement xBoltData, XDocumentWithMetadata xDoc)
        {
            bond_strength = xBoltData.Item("bond_strength", bond_strength);
            adhesion = xBoltData.Item("adhesion", adhesion);
            friction_angle = xBoltData.Item("friction_angle", friction_angle);
            soil_index = xBoltData.Item("soil_index", soil_index);
            soilID = xBoltData.Item("soilID", soilID);
            friction_factor = xBoltData.Item("friction_factor", friction_factor);
            coefficient_of_interaction = xBoltData.Item("coefficient_of_interaction", coefficient_of_interaction);
        }

        #endregion

        #region id/index switching

        /// <summary>
        /// Updates the stored ID of the material based on the index of the material
        /// </summary>
        /// <param name="materials"></param>
        /// <returns>True if still valid, False otherwise</returns>
        public bool SyncSoilIndexWithID(List<PropertyData> materials)
        {
            // Cleared first so an index outside the list leaves soilID empty and the method
            // returns false. For example, index 3 with 2 materials gives false.
            soilID = string.Empty;
            for (int i = 0; i < materials.Count; i++)
            {
                if(i == soil_index)
                {
                    soilID = materials[i].ID;
                    break;
                }
            }
            // A material whose ID is null or empty also counts as invalid.
            return !string.IsNullOrEmpty(soilID);
        }

        /// <summary>
        /// Updates the index of the material based on the ID of the material
        /// </summary>
        /// <param name="materials"></param>
        /// <returns>True if still valid, False otherwise</returns>
        public bool SyncIDWithSoilIndex(IList<PropertyData> materials)
        {
            // -1 marks "not found", so a soilID missing from the list returns false and leaves the
            // index at -1.
            soil_index = -1;
            for (int i = 0; i < materials.Count; i++)
            {
                // The first match wins, so duplicate IDs resolve to the lowest index.
                if (soilID == materials[i].ID)
                {
                    soil_index = i;
                    break;
                }
            }
            return soil_index != -1;
        }

        #endregion

        #region static entry variables
        /// <summary>
        /// Names of the entries shown for the pullout strength table
        /// </summary>
        public static List<string> AllowedEntries
        {
            get
            {
                // A new list is built on every call, so callers may change it without affecting
                // others. Its order sets the order of the table columns.
                List<String> returnValue = new List<string>();
                returnValue.Clear();
                returnValue.Add("Material");
                returnValue.Add("Bond Strength");                
                returnValue.Add("Adhesion");
                returnValue.Add("Friction Angle");
                returnValue.Add("Friction Factor");
                returnValue.Add("Coefficient of Interaction");

                return returnValue;
            }
        }
        #endregion

        #region Props

        /// <summary>
        /// Bond Strength - the value of the bond strength
        /// </summary>
        [DisplayName("Bond Strength")]
        public double bond_strength
        {
            get { return _bond_strength; }
            set
            {
                // These setters raise a change on every assignment, even when the value is the
                // same.
                _bond_strength = value;
                RaisePropertyChanged("bond_strength");
            }
        }

        /// <summary>
        /// Adhesion - the value of the adhesive strength
        /// </summary>
        [DisplayName("Adhesion")]
        public double adhesion
        {
            get { return _adhesion; }
            set
            {
                _adhesion = value;
                RaisePropertyChanged("adhesion");
            }
        }

        /// <summary>
        /// Friction Angle - the friction angle between different soil units
        /// </summary>
        [DisplayName("Friction Angle")]
        public double friction_angle
        {
            get { return _friction_angle; }
            set
            {
                _friction_angle = value;
                RaisePropertyChanged("friction_angle");
            }
        }

        /// <summary>
        /// Friction Factor - the friction factor in the resistance 
        /// </summary>
        [DisplayName("Friction Factor")]
        public double friction_factor
        {
            get { return _friction_factor; }
            set
            {
                _friction_factor = value;
                RaisePropertyChanged("friction_factor");
            }
        }

        /// <summary>
        /// Coefficient of Interaction - the coefficient of interaction above and below soil nail
        /// </summary>
        [DisplayName("Coefficient of Interaction")]
        public double coefficient_of_interaction
        {
            get { return _coefficient_of_interaction; }
            set
            {
                _coefficient_of_interaction = value;
                RaisePropertyChanged("coefficient_of_interaction");
            }
        }

        /// <summary>
        /// Soil Index - the index of the material used
        /// </summary>
        [DisplayName("Material")]
        public int soil_index
        {
            get { return this._soil_index; }
            set
            {
                this._soil_index = value;
                RaisePropertyChanged("soil_index");
            }
        }

        /// <summary>
        /// The id of the material used
        /// </summary>
        public string soilID
        {
            get { return _soilID; }
            set
            {
                _soilID = value;
                RaisePropertyChanged("soilID");
            }
        }

        #endregion

    }
}
