/*
 * Pairs a material ID string with a numeric factor, the entry type of ShansepStrength's vertical
 * stress point list, and supports copying and XML read and write under two fixed keys.
 */
#region

using LORRAVIA;

#endregion

namespace RS3
{
    public class ShansepVerticalStressPoints : PropertyChangedRaiser, IXMLConvertible
    {
        #region Properties

        public string MaterialID { get; set; }
        public double VerticalStressFactor { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty material ID and a factor of 1.0; the two-argument constructor sets
        /// both values directly instead.
        /// </summary>
        public ShansepVerticalStressPoints()
        {
            restoreDefault();
        }

        public ShansepVerticalStressPoints(string id, double factor)
        {
            MaterialID = id;
            VerticalStressFactor = factor;
        }

        #endregion

        #region Methods

        public ShansepVerticalStressPoints clone()
        {
            ShansepVerticalStressPoints ans = new ShansepVerticalStressPoints();
            ans.MaterialID = MaterialID;
            ans.VerticalStressFactor = VerticalStressFactor;
            return ans;
        }

        public void restoreDefault()
        {
            MaterialID = "";
            VerticalStressFactor = 1.0;
        }

        /// <summary>
        /// Reads the same two keys toXML writes, passing the current values as the second argument.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            MaterialID = xStageFactors.Item("MaterialID", MaterialID);
            VerticalStressFactor = xStageFactors.Item("VerticalStressFactor", VerticalStressFactor);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("MaterialID", MaterialID);
            xStageFactors.Item("VerticalStressFactor", VerticalStressFactor);
            return xStageFactors;
        }

        /// <summary>
        /// Has no body, so both values stay as they are when units change.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
        }


        #endregion
    }
}
