/*
 * Holds one time and value pair, set through plain get/set properties, with default, value and
 * copy constructors.
 */
namespace LORRAVIA
{
    public class TransientPoint
    {
        private double time_;
        private double value_;

        public double time
        {
            get
            {
                return time_;
            }
            set
            {
                time_ = value;
            }
        }

        public double value
        {
            get
            {
                return value_;
            }
            set
            {
                value_ = value;
            }
        }

        //default constructor creates a default point at time 0 with value of 0 (units based on parent measure)
        public TransientPoint()
        {
            this.time = 0.0;
            this.value = 0.0;
        }
        /// <summary>
        /// The parameters are named like the backing fields but are assigned through the
        /// properties.
        /// </summary>
        public TransientPoint(double time_, double value_)
        {
            this.time = time_;
            this.value = value_;
        }
        /// <summary>
        /// Copies both values from b; a null b throws NullReferenceException.
        /// </summary>
        public TransientPoint(TransientPoint b)
        {
            this.time = b.time;
            this.value = b.value;
        }
    }
}
