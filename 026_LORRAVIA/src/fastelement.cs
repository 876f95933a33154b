/* Class fastelement is a structure which describes a 2D element 
 * 
 */
namespace LORRAVIA
{
    /// <summary>
    /// Holds up to eight node indices for one element, plus the triangle it was built from.
    /// </summary>
    public class fastelement
    {
        public fastelement()
        {
            nodes = new int[8];
        }
        public int[] nodes { get; set; }

        public Triangle pTriangle { get; set; }
    }
}
