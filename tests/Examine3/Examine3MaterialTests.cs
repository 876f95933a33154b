using Examine3;
using Xunit;

namespace Tests.Examine3
{
    /// <summary>
    /// 005's material strengths as a copied material takes them over (MaterialData.copyProperties
    /// clones each strength). Their XML goes through WPF types, which Mono does not load.
    /// </summary>
    public class Examine3MaterialTests
    {
        [Fact]
        public void GeneralizedHoekBrown_DefinedByMbSA_StaysSoInACopy()
        {
            var strength = new GeneralizedHoekBrownStrength(null) { UsingGSI_MI_D_Calc = false };

            var copy = (GeneralizedHoekBrownStrength)strength.clone(null);

            Assert.False(copy.UsingGSI_MI_D_Calc);
        }
    }
}
