using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// Identifies a sample by the Run ID.
    /// </summary>
    public class SlideSampleByRunIDIdentifier : IGraphableSampleIdentifier
    {
        #region Protected member variables

        /// <summary>
        /// The random run number
        /// </summary>
        protected int run_index;

        #endregion

        /// <summary>
        /// Create an an instance of the SlideSampleByRunIDIdentifier
        /// </summary>
        /// <param name="run_index"></param>
        public SlideSampleByRunIDIdentifier(int run_index) : base()
        {
            // The index is kept as given. No range is checked.
            this.run_index = run_index;
        }


        /// <summary>
        /// The type of value stored in this sample.
        /// </summary>
        public string ValueTypeLabel
        {
            get
            {
                // The label is just the run index as text, for example 7 gives "7".
                return string.Format("{0}", run_index);
            }
        }

        /// <summary>
        /// The actual data value. 
        /// </summary>
        public GraphableDataValue DataValue
        {
            // This is a get-only auto-property that no constructor sets here, so it stays at its
            // type default.
            get;
        }
           

        /// <summary>
        /// The number of supplementary info messages
        /// </summary>
        public int NumSupplementaryInfo { get { return 0;  } }  
            
        /// <summary>
        /// gets the type of the supplimentary info
        /// </summary>
        /// <param name="supplementaryInfoIndex"></param>
        /// <returns></returns>
        public string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex)
        {
            return "";
        }

        /// <summary>
        /// Gets the supplimentary info value
        /// </summary>
        /// <param name="supplementaryInfoIndex"></param>
        /// <returns></returns>
        public string getSupplementaryInfoValue(int supplementaryInfoIndex)
        {
            return "";
        }
    }
}
