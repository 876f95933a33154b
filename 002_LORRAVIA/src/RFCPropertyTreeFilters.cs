/*
 * Builds a filter byte from tree-filter flags, either by setting the chosen bits or by starting
 * from all bits set and toggling the chosen ones.
 */
namespace LORRAVIA
{
    //Filter helpers, will likely not change all that often but easier to type
    public abstract class RFCFilter
    {
        public byte filter { get; set; }
    }
    public class RFCPropertyFilter : RFCFilter
    {
        /// <summary>
        /// ORs the flags together. For example, flags with bits 0x01 and 0x04 give 0x05. With no
        /// flags, the result is 0.
        /// </summary>
        public RFCPropertyFilter(params eRFCPropertyTreeFilters[] filters)
        {
            filter = 0;
            foreach (var f in filters)
                filter = (byte)(filter | (byte)f);
        }
    }
    public class RFCPropertyNotFilter : RFCFilter
    {
        public RFCPropertyNotFilter(params eRFCPropertyTreeFilters[] filters)
        {
            // XOR clears each listed flag from 0xFF. Listing the same flag twice sets its bit
            // again.
            filter = 0xFF;
            foreach (var f in filters)
                filter = (byte)(filter ^ (byte)f);
        }
    }
}
