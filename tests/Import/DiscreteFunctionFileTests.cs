/*
 * Checks that reading a function file into the discrete-function grid view model parses its
 * numbers with a dot decimal separator even when the current culture uses a comma.
 */
using System.IO;
using System.Text;
using LORRAVIA;
using Xunit;

namespace Tests.Import
{
    public class DiscreteFunctionFileTests
    {
        /// <summary>
        /// A Slide 2D function file (.fn6) writes dot decimals, whatever the machine's culture.
        /// </summary>
        [Fact]
        public void ReadSlide2DFile_ReadsDotDecimalsUnderACommaDecimalCulture()
        {
            string text = "Function: sand\n"
                        + "strength type:     drained\n"
                        + "num points: 1\n"
                        + "x 1.5 z 2.25 c 10.5 phi 30.5\n";
            // The body runs under the German culture, where culture-sensitive parsing treats '.'
            // as a group separator rather than a decimal point.
            TestCulture.In("de-DE", () =>
            {
                var points = new DelayedObservableCollection<DiscreteFunctionPoints>();
                var vm = new DiscreteFunctionDataGridViewModel(null, null, points, "");
                using (var sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))))
                {
                    // The view model's points collection is filled from the reader, so the point
                    // checks read the same collection passed in above.
                    Assert.True(vm.readSlide2DFile(sr));
                }

                Assert.Equal(1.5, points[0].X);
                Assert.Equal(2.25, points[0].Z);
                Assert.Equal(30.5, points[0].Phi);
            });
        }
    }
}
