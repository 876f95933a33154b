using LORRAVIA;
using System.Windows.Media;

namespace Examine3
{
    /// <summary>
    /// This class stores host rock data including the stiffness and
    /// strength criteria
    /// </summary>
    public class HostRockMaterialData : MaterialData
    {
        /// <summary>
        /// Always flagged as host rock. The name is fixed as "Host Rock".
        /// </summary>
        public HostRockMaterialData(IStagedProject project, Color colour)
            : base(project, "Host Rock", colour)
        { MaterialIsHostRock=true; }
    }
}
