using IGLUtil;
using LORRAVIA;
using System;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Abstract base class for graphable samples with a 3D location
    /// </summary>
    public abstract class Graphable3DSampleWithLocationIdentifier : IGraphableSampleWithLocationIdentifier, IGraphableSampleIdentifier
    {
        #region PROPERTIES
        /// <summary>
        /// the location of the measurement
        /// </summary>
        public abstract GraphableDataValue LocationX { get; }
        /// <summary>
        /// The X, Y and Z location values are supplied by the derived class.
        /// </summary>
        public abstract GraphableDataValue LocationY { get; }
        public abstract GraphableDataValue LocationZ { get; }

        public abstract string getSupplementaryInfoValue(int supplementaryInfoIndex);

        #region COLLAR
        public string LocationString { get => Location?.ToString(); }
        #endregion

        #region UCSF_ATTRIBUTES
        /// <summary>
        /// the location of the measurement
        /// </summary>
        public devDept.Geometry.Point3D Location
        { get; protected set; }

        /// <summary>
        /// descriptive label for the type of sample value being measured
        /// </summary>
        public virtual String ValueTypeLabel { get; set; }

        /// <summary>
        /// the value of the measurement
        /// </summary>
        public GraphableDataValue DataValue { get; protected set; }
        #endregion

        #region STATISTIC_ATTRIBUTES
        /// <summary>
        /// a unique identifier indicating which node in the mesh is closes to this sample
        /// </summary>
        public int NodeID { get; protected set; }
        #endregion
        #endregion
        #region INTERFACE METHODS
        /// <summary>
        /// Reports X, Y and Z, plus NodeID unless NodeID is int.MaxValue, which marks it as unset;
        /// that gives 3 or 4 entries.
        /// </summary>
        public virtual int NumSupplementaryInfo
        {
            get
            {
                // X, Y, Z
                int n_supp_info = 3;
                // node ID
                if (NodeID != int.MaxValue)
                    n_supp_info++;

                return n_supp_info;
            }
        }

        /// <summary>
        /// Indexes 0 to 3 map to X, Y, Z and NodeID; any other index returns null.
        /// </summary>
        public virtual string getSupplementaryInfoTypeLabel(int supplementaryInfoIndex)
        {
            string ret = null;
            switch (supplementaryInfoIndex)
            {
                case 0: ret = "X";
                    break;
                case 1: ret = "Y";
                    break;
                case 2: ret = "Z";
                    break;
                case 3: ret = "NodeID";
                    break;
            }
            return ret;
        }

        public virtual string getSupplementaryInfoValue(int supplementaryInfoIndex, string numberFormat)
        {
            string ret = null;
            switch (supplementaryInfoIndex)
            {
                // Location must be set before this is called, because Point3D members are accessed
                // directly without a null check.
                case 0: ret = Location.X.ToString(numberFormat);
                    break;
                case 1: ret = Location.Y.ToString(numberFormat);
                    break;
                case 2: ret = Location.Z.ToString(numberFormat);
                    break;
                case 3: ret = NodeID.ToString();
                    break;
            }
            return ret;
        }
        #endregion
    }
}
