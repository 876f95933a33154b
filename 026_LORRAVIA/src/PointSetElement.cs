/*
 * A doubly linked list node carrying an int P, which starts at -1 when no value is given.
 */
namespace LORRAVIA
{   
    public class PointSetElement
    {
        public PointSetElement()
        {
            P = -1;
        }

        public PointSetElement(int _P)
        {
            P = _P;
        }

        public int P { get; set; }
        public PointSetElement Previous { get; set; }
        public PointSetElement Next { get; set; }
    }
}
