using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DesignStandards;
using LORRAVIA;
using Xunit;

namespace Tests.DesignStandards
{
    /// <summary>
    /// 051's partial-factor sets: a user-defined set saved with a project and read back (each kind
    /// keeps its own factors), and the user-defined copies and export rows of the AASHTO and AS 4678
    /// sets. The built-in sets of ManageDesignStandards.CreateDefaultDesignStandards take their
    /// names from EnumViewConverter (a WPF value converter), so they are not built here.
    /// </summary>
    public class PartialFactorSetTests
    {
        /// <summary>
        /// Saves the set as 030's DesignStandardSettings does (toXML into a new element) and reads
        /// it into a fresh set of the same kind from the element as loaded.
        /// </summary>
        private static T SaveAndReload<T>(T saved) where T : DesignStandard, new()
        {
            var element = new XObjectElement("DesignStandard", typeof(DesignStandard));
            saved.toXML(element, new XDocumentWithMetadata());
            var loaded = new XObjectElement(XElement.Parse(element.ToString()));
            var read = new T();
            read.fromXML(loaded, new XDocumentWithMetadata());
            return read;
        }

        /// <summary>
        /// Every factor of the set, base factors first, so two sets compare factor by factor.
        /// </summary>
        private static double[] Factors(DesignStandard s, params double[] own)
        {
            return new[]
            {
                s.EffectiveCohesion, s.UndrainedStrength, s.MaterialShearStrength, s.EarthResistance, s.TensilePlateStrength,
                s.AnchorageShearStrength, s.CompressiveStrength, s.BondStrength, s.SeismicCoefficient,
            }.Concat(own).ToArray();
        }

        [Fact]
        public void UserDefinedSets_SavedWithTheProject_ReadBackFactorByFactor()
        {
            var eurocode = new EurocodeDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_EUROCODE, "EC user",
                1.35, 0.9, 1.5, 0.1, 1.25, 1.3, 1.4, 1.05, 1.2, 1.1, 1.15, 1.16, 1.17, 1.18, 1.01, "ec-guid")
            {
                ConsequenceFactorResistance = 1.02, ConsequenceFactorMaterial = 1.03, ConsequenceFactorLoad = 1.04,
            };
            var bs = new BSDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_BS8006, "BS user",
                1.5, 0.95, 1.2, 0.97, 1.3, 0.98, 1.6, 1.05, 1.07, 1.08, 1.25, 1.5, 1.51, 1.52, 1.3, 1.02, "bs-guid");
            var aashto = new AASHTODesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO, "AASHTO user",
                1.5, 0.9, 1.75, 0.2, 0.8, 0.81, 0.82, 0.83, 1.01, 0.65, 0.75, 0.6, 0.7, "aashto-guid");
            var australian = new AustralianDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678, "AS user",
                1.25, 0.8, 1.5, 0.3, 0.7, 0.9, 0.5, 0.75, 0.6, 0.61, 0.62, 0.63, 1.02, "as-guid");
            var canadian = new CanadianDesignStandard
            {
                Name = "CHBDC user", GUID = "ca-guid", EffectiveCohesion = 1.3, SeismicCoefficient = 1.1,
                PermanentUnfavourable = 1.25, PermanentFavourable = 0.8, LiveUnfavourable = 1.7, LiveFavourable = 0.1, ConsequenceFactor = 1.15,
            };

            EurocodeDesignStandard ec2 = SaveAndReload(eurocode);
            BSDesignStandard bs2 = SaveAndReload(bs);
            AASHTODesignStandard aashto2 = SaveAndReload(aashto);
            AustralianDesignStandard as2 = SaveAndReload(australian);
            CanadianDesignStandard ca2 = SaveAndReload(canadian);

            Assert.Equal(new[] { "EC user", "ec-guid" }, new[] { ec2.Name, ec2.GUID });
            Assert.Equal(Factors(eurocode, 1.35, 0.9, 1.5, 0.1, 1.3, 1.05, 1.02, 1.03, 1.04),
                Factors(ec2, ec2.PermanentUnfavourable, ec2.PermanentFavourable, ec2.VariableUnfavourable, ec2.VariableFavourable,
                    ec2.CoefficientShearingResistance, ec2.WeightDensity, ec2.ConsequenceFactorResistance, ec2.ConsequenceFactorMaterial, ec2.ConsequenceFactorLoad));
            Assert.Equal(new[] { "BS user", "bs-guid" }, new[] { bs2.Name, bs2.GUID });
            Assert.Equal(Factors(bs, 1.5, 0.95, 1.2, 0.97, 1.3, 0.98, 1.05),
                Factors(bs2, bs2.SoilUnfavourable, bs2.SoilFavourable, bs2.ExternalDeadUnfavourable, bs2.ExternalDeadFavourable,
                    bs2.ExternalLiveUnfavourable, bs2.ExternalLiveFavourable, bs2.EffectiveFriction));
            Assert.Equal(Factors(aashto, 1.5, 0.9, 1.75, 0.2, 0.75),
                Factors(aashto2, aashto2.PermanentUnfavourable, aashto2.PermanentFavourable, aashto2.LiveUnfavourable, aashto2.LiveFavourable, aashto2.EffectiveFriction));
            Assert.Equal(Factors(australian, 1.25, 0.8, 1.5, 0.3, 0.9, 0.75),
                Factors(as2, as2.PermanentUnfavourable, as2.PermanentFavourable, as2.VariableUnfavourable, as2.VariableFavourable, as2.SlidingResistance, as2.EffectiveFriction));
            Assert.Equal(Factors(canadian, 1.25, 0.8, 1.7, 0.1, 1.15),
                Factors(ca2, ca2.PermanentUnfavourable, ca2.PermanentFavourable, ca2.LiveUnfavourable, ca2.LiveFavourable, ca2.ConsequenceFactor));
        }

        /// <summary>
        /// A file written before a factor existed leaves that factor as the set had it.
        /// </summary>
        [Fact]
        public void FactorMissingFromAnOlderFile_KeepsItsValue()
        {
            var loaded = new XObjectElement(XElement.Parse(
                "<DesignStandard><Name>Old</Name><EffectiveCohesion>1.25</EffectiveCohesion><PermanentUnfavourable>1.35</PermanentUnfavourable></DesignStandard>"));
            var set = new EurocodeDesignStandard { GUID = "kept", WeightDensity = 1.1, BondStrength = 1.2 };

            set.fromXML(loaded, new XDocumentWithMetadata());

            Assert.Equal("Old", set.Name);
            Assert.Equal("kept", set.GUID);
            Assert.Equal(new[] { 1.25, 1.35, 1.1, 1.2 }, new[] { set.EffectiveCohesion, set.PermanentUnfavourable, set.WeightDensity, set.BondStrength });
        }

        /// <summary>
        /// The user-defined copy of a code set is editable, has a fresh identity and keeps every
        /// factor in its place; the export row has the fixed 18-slot layout (favourable load
        /// factors, unfavourable ones, material, reinforcement, seismic), 1 where the set has no
        /// factor.
        /// </summary>
        [Fact]
        public void CodeSets_UserDefinedCopyAndExportRow()
        {
            var aashto = new AASHTODesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1, "AASHTO",
                1.5, 0.9, 1.75, 0.2, 0.8, 0.81, 0.82, 0.83, 1.01, 0.65, 0.75, 0.6, 0.7, "SLIDE_DESIGN_STANDARD_AASHTO_2020_STRENGTH_1");
            var australian = new AustralianDesignStandard(DesignStandardType.SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A, "AS",
                1.25, 0.8, 1.5, 0.3, 0.7, 0.9, 0.5, 0.75, 0.6, 0.61, 0.62, 0.63, 1.02, "SLIDE_DESIGN_STANDARD_AS4678_2002_STRENGTH_A");

            var aashtoCopy = (AASHTODesignStandard)aashto.CreateNewUserDefined();
            var australianCopy = (AustralianDesignStandard)australian.CreateNewUserDefined();

            Assert.False(aashto.editable);
            Assert.True(aashtoCopy.editable);
            Assert.Equal(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AASHTO, aashtoCopy.DesignType);
            Assert.NotEqual(aashto.GUID, aashtoCopy.GUID);
            Assert.False(string.IsNullOrEmpty(aashtoCopy.GUID));
            var aashtoRow = new List<double> { 0.9, 0.2, 1.5, 1.75, 0.65, 0.75, 0.6, 1, 0.7, 1, 0.8, 0.81, 0.82, 0.83, 1.01, 1, 1, 1 };
            Assert.Equal(aashtoRow, aashto.GetPartialFactorValuesForExport());
            Assert.Equal(aashtoRow, aashtoCopy.GetPartialFactorValuesForExport());

            Assert.False(australian.editable);
            Assert.True(australianCopy.editable);
            Assert.Equal(DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_AS4678, australianCopy.DesignType);
            Assert.NotEqual(australian.GUID, australianCopy.GUID);
            var australianRow = new List<double> { 0.8, 0.3, 1.25, 1.5, 0.7, 0.75, 0.5, 1, 1, 1, 0.6, 0.61, 0.62, 0.63, 1.02, 1, 1, 0.9 };
            Assert.Equal(australianRow, australian.GetPartialFactorValuesForExport());
            Assert.Equal(australianRow, australianCopy.GetPartialFactorValuesForExport());
        }
    }
}
