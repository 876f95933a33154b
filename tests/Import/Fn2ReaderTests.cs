/*
 * Checks that the normal/shear function file reader takes the function's name from its header and,
 * on each data line, keeps the two numbers while skipping the unit words after them.
 */
using System.IO;
using System.Text;
using LORRAVIA;
using Xunit;

namespace Tests.Import
{
    public class Fn2ReaderTests
    {
        /// <summary>
        /// Data lines are value, unit, value, unit; the points are the two values.
        /// </summary>
        [Fact]
        public void ReadFN2File_TakesValuesNotUnits()
        {
            string text = "SLIDE3D NORMAL/SHEAR FUNCTION - VERSION 5.8.0\n"
                        + "\n"
                        + "FUNCTION NAME: rock joint\n"
                        + "\n"
                        + "num: 2 units: kPa\n"
                        + "0 kPa 0 kPa\n"
                        + "100 kPa 75.5 kPa\n";
            using (var sr = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))))
            {
                // Item1 and Item2 of each point are the first and second numbers of its line, so
                // the last line gives (100, 75.5).
                Fn2Reader.FN2Function f = Fn2Reader.readFN2File(sr);

                Assert.Equal("rock joint", f.name);
                Assert.Equal(2, f.points.Count);
                Assert.Equal(100.0, f.points[1].Item1);
                Assert.Equal(75.5, f.points[1].Item2);
            }
        }
    }
}
