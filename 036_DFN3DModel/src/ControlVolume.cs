using System.Collections.Generic;

namespace DFN3DModel
{
    /// <summary>
    /// A control volume a DFN is applied in: the geometry node that bounds the fractures and the
    /// material volume nodes the fractures inside it are cropped to.
    /// </summary>
    public class ControlVolume
    {
        public ControlVolume(string controlVolumeNodeID, IReadOnlyList<string> materialNodeIDs)
        {
            ControlVolumeNodeID = controlVolumeNodeID;
            MaterialNodeIDs = materialNodeIDs;
        }

        /// <summary>
        /// ID of the control volume's geometry node
        /// </summary>
        public string ControlVolumeNodeID { get; private set; }

        /// <summary>
        /// IDs of the material volume nodes bound to the control volume
        /// </summary>
        public IReadOnlyList<string> MaterialNodeIDs { get; private set; }
    }
}
