using System;
using System.Linq;
using LORRAVIA;
using Rocfall3;
using Xunit;

namespace Tests.Rocfall3
{
    /// <summary>
    /// An impact type is written by its file label and read back as the first member with that
    /// label (EnumViewConverter.GetEnumValueFromFileLabel, a WPF value converter, so the same
    /// lookup is made here on the labels themselves).
    /// </summary>
    public class ImpactEventTests
    {
        [Fact]
        public void Every_impact_type_reads_back_from_its_file_label()
        {
            var types = Enum.GetValues(typeof(ImpactEvent.eImpactType)).Cast<ImpactEvent.eImpactType>().ToArray();
            Func<ImpactEvent.eImpactType, string> label = t => t.GetAttribute<DescriptionWithFileLabelAttribute>().FileLabel;

            Assert.Equal(types, types.Select(t => types.First(u => label(u) == label(t))).ToArray());
        }
    }
}
