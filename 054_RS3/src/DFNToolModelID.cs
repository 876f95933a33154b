using System.Collections.Generic;
using System.Linq;

using DFN3DModel;

namespace RS3
{
    /// <summary>
    /// Short summary of DFNToolModelID.
    /// </summary>
    public class DFNToolModelID
    {
        /// <summary>
        /// The parts list is kept by reference, so later changes by the caller to that list show up
        /// here.
        /// </summary>
        public DFNToolModelID(string setID, string dfnID, IReadOnlyList<DFNModel.DFNPartType> partTypes)
        {
            this.SetID  = setID;
            this.DFNID  = dfnID;
            this.Parts  = partTypes;
        }

        /// <summary>
        /// The parts list is copied into a new list, unlike the other constructor; a null source
        /// throws here.
        /// </summary>
        public DFNToolModelID(DFNToolModelID d)
        {
            this.SetID  = d.SetID;
            this.DFNID  = d.DFNID;
            this.Parts  = new List<DFNModel.DFNPartType>(d.Parts);
        }

        /// <summary>
        /// Parts are compared as sets, so order and repeated entries make no difference.
        /// </summary>
        public bool IsEqualTo(DFNToolModelID d)
        {
            return this.SetID == d.SetID && this.DFNID == d.DFNID && IsPartsEqual(d.Parts);
        }

        /// <summary>
        /// This function has an optimized check on the sensitivity of
        /// the order of the part items.
        /// 
        /// For example: [A, B, C] and [B, A, C] will still be considerd
        /// equal because the order does not really matter.
        /// </summary>
        public bool IsPartsEqual(IReadOnlyList<DFNModel.DFNPartType> p)
        {
            // Both empty counts as equal without building any sets; a null argument throws.
            if (!Parts.Any() && !p.Any()) return true;

            var left  = new HashSet<DFNModel.DFNPartType>(this.Parts);
            var right = new HashSet<DFNModel.DFNPartType>(p);
            // Duplicates collapse, so [A, A, B] equals [B, A].
            return right.SetEquals(left);
        }

        public IReadOnlyList<DFNModel.DFNPartType> Parts { get; private set; } = new List<DFNModel.DFNPartType>();

        /// <summary>
        /// id in the set
        /// </summary>
        public string SetID { get; private set; }

        /// <summary>
        /// DFNluster
        /// </summary>
        public string DFNID { get; private set; }
    } // end class DFNToolModelID
} // end namespace RS3
