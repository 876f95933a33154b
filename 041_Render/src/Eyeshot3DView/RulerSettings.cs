/*
 * Holds global, mutable ruler appearance settings shared by every Ruler. Line widths, label format
 * and arrow length are constants, while band size, tick lengths and tick spacing are static
 * properties. The property setters ignore zero or negative values and keep the previous value.
 */
namespace Eyeshot3DView
{
    public static class RulerSettings
    {
        /// <summary>
        /// Labels show up to two decimals, so 3.456 becomes "3.46" and 2 stays "2".
        /// </summary>
        public const string NUMBER_FORMAT = @"{0:0.##}";
        public const float TICK_WIDTH = 0.5f;
        public const float ARROW_WIDTH = 5f;
        public const float ARROW_LENGTH = 10f;

        private static int s_size = 20;
        private static int s_ticks_between_majors = 5;
        /// <summary>
        /// Every tick count is divisible by 1, so with this default every non-major tick uses the
        /// minor tick size.
        /// </summary>
        private static int s_ticks_between_minors = 1;
        private static int s_major_tick_size = 20;
        private static int s_minior_tick_size = 10;
        private static int s_tick_size = 5;

        /// <summary>
        /// Width of the ruler band in pixels, also used as the inset for axes, arrows and labels.
        /// Changing it affects every ruler from the next draw.
        /// </summary>
        public static int Size
        {
            get => s_size;
            set
            {
                if (value > 0)
                    s_size = value;
            }
        }

        /// <summary>
        /// Also controls which ticks get labels, because labels are taken from major ticks only.
        /// </summary>
        public static int TicksBetweenMajors
        {
            get => s_ticks_between_majors;
            set
            {
                if (value > 0)
                    s_ticks_between_majors = value;
            }
        }

        public static int TicksBetweenMinors
        {
            get => s_ticks_between_minors;
            set
            {
                if (value > 0)
                    s_ticks_between_minors = value;
            }
        }

        public static int MajorTickSize
        {
            get => s_major_tick_size;
            set
            {
                if (value > 0)
                    s_major_tick_size = value;
            }
        }

        public static int MinorTickSize
        {
            get => s_minior_tick_size;
            set
            {
                if (value > 0)
                    s_minior_tick_size = value;
            }
        }

        public static int TickSize
        {
            get => s_tick_size;
            set
            {
                if (value > 0)
                    s_tick_size = value;
            }
        }
    }
}
