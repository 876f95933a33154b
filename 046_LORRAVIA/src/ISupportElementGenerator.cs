using devDept.Geometry;
using CM2Util;

namespace LORRAVIA
{
    /**
    Using this class, strategies to generate continuum support elements 
    passed in as argument to other methods are executed
    */
    public interface ISupportElementGenerator
    {
        /// <summary>
        /// Gives access to the generator behind this object. detach and attach come as a pair to
        /// unhook it and hook it back on.
        /// </summary>
        SupportElementGenerator SupportElements { get;}

        void detach();
        void attach();
    }
}
