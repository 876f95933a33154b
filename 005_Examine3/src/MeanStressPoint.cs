using System.ComponentModel;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// This class is for an [eps-p->vol. plastic strain/sigma-m-> mean mean stress] point 
    /// for a material that exhibits ... behavior pre-peak.  
    ///  
    /// As a precondition, stress must have same units as minimum stress.
    /// </summary>
    public class MeanStressPoint
    {
        #region Fields

        /// <summary>
        /// plastic strain
        /// </summary>
        [DisplayName("Vol. Plastic Strain")]
        public double PlasticStrain { get; set; }

        /// <summary>
        /// mean stress
        /// </summary>
        [DisplayName("msp : Mean Stress (%u) : %pressure")]
        public double MeanStress { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Both values start at 1.
        /// </summary>
        public MeanStressPoint()
        {
            restoreDefault();
        }

        public MeanStressPoint clone()
        {
            return new MeanStressPoint()
            {
                MeanStress = MeanStress,
                PlasticStrain = PlasticStrain
            };
        }

        #endregion

        public void restoreDefault()
        {
            PlasticStrain = 1;
            MeanStress = 1;
        }

        public void fromXML(XObjectElement xMeanStress,
            XDocumentWithMetadata xDoc)
        {
            PlasticStrain = xMeanStress.Item("PlasticStrain", PlasticStrain);
            MeanStress = xMeanStress.Item("MeanStress", MeanStress);
        }

        public XObjectElement toXML(XObjectElement xMeanStress,
            XDocumentWithMetadata xDoc)
        {
            xMeanStress.Item("PlasticStrain", PlasticStrain);
            xMeanStress.Item("MeanStress", MeanStress);
            return xMeanStress;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // plastic strain is dimensionless and is not converted
            MeanStress = Units.SpecialConversions(MeanStress, oldUnit, newUnit,
                Unit.UnitType.PRESSURE, 3);
        }
    }
}
