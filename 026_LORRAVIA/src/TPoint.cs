/* class TPoint is a minimalist Cartesian node structure including a given index
 */

namespace LORRAVIA
{
    /// <summary>
    /// A 2D point with a copy of its coordinates in Xstr and Ystr, set at construction to the same
    /// values.
    /// </summary>
    public class TPoint
    {
        private double x;
        private double y;
        public readonly bool midside_node;

        public double X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        public double Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }
        public double Xstr { get; set; }
        public double Ystr { get; set; }

        public TPoint()
        {
            Xstr = Ystr = x = y = 0.0;
            midside_node = false;
        }

        public TPoint(double xx, double yy)
        {
            x = Xstr = xx;
            y = Ystr = yy;
            midside_node = false;
        }

        public TPoint(double xx, double yy, bool midflag, TEdge ed = null)
        {
            x = Xstr = xx;
            y = Ystr = yy;
            midside_node = midflag;
            TEdges = ed;
        }

        /*!
        \brief quicknode is our specialized grid region structure, so we can
          store our quicknode x and y values in one byte for space efficiency.
        */
        public byte quicknode { get; set; }
        //To get the bit packed variables in the byte
        public byte get_quicknode_x() { return (byte)(quicknode >> 4); }
        /// <summary>
        /// The low four bits hold y and the high four bits hold x, each in the range 0 to 15; for
        /// example qx=3 and qy=5 give 0x35.
        /// </summary>
        public byte get_quicknode_y() { return (byte)(quicknode & 15); }
        //Puts the two pieces back together
        public void set_quicknode(byte qx, byte qy) { quicknode = (byte)((qx << 4) + (byte)(qy & 15)); }

        /*!
        \brief TEdges is our pointer to the edge this point resides on,
        for drawing purposes, and for easy linkage with boundary nodes
        */
        public TEdge TEdges { get; set; }

        /*! Used internally for algorithmic purposes to ignore active points in many
        circumstances.
        */
        public bool flag { get; set; }
    }
}
