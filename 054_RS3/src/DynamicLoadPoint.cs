using LORRAVIA;
using LORRAVIA.IO.CSV;

namespace RS3
{
    /// <summary>
    /// A single (time, value) sample of a dynamic load curve; it can be imported from and exported
    /// to files.
    /// </summary>
    public class DynamicLoadPoint : IExportablePoint
    {
        private double time_;
        private double value_;

        /// <summary>
        /// Time step (seconds) of pt.
        /// </summary>
        [ImportExportPropertyAttribute("Time", "time")]
        public double time
        {
            set
            {
                time_ = value;
            }
            get
            {
                return time_;
            }
        }

        /// <summary>
        /// Value of the property, eg Acceleration, Velocity, Force
        /// </summary>
        [ImportExportPropertyAttribute("Acceleration", "value")]
        public double value
        {
            set
            {
                value_ = value;
            }
            get
            {
                return value_;
            }
        }

        /// <summary>
        /// A dynamic load point. Only has time and value (depending on type)
        /// </summary>
        public DynamicLoadPoint()
        {
            // The default point sits at time 0 with value 0.
            time = 0.0;
            value = 0.0;
        }

        public DynamicLoadPoint(double time_, double value_)
        {
            time = time_;
            value = value_;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public DynamicLoadPoint(DynamicLoadPoint b)
        {
            time = b.time;
            value = b.value;
        }

        /// <summary>
        /// Gets the file name for export.
        /// </summary>
        public string GetExportFileName()
        {
            return "DynamicLoadForce";
        }

        /// <summary>
        /// Generates a property tree for this point, filtering nothing.
        /// </summary>
        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree toRet = new RFCPropertyTree("DynamicLoadPoint");
            toRet.AddNodeToRoot("time", eRFCPropertyTreeFilters.NONE);
            toRet.AddNodeToRoot("value", eRFCPropertyTreeFilters.NONE);
            return toRet;
        } // end of function buildTree
    }// end of class DynamicLoadPoint
}
