using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using Tooler.Utils;

namespace TunnelDesigner
{
    /// <summary>
    /// The properties a tunnel design may use, taken from the project's property library: the
    /// materials of the excavations and the bolt, lining and beam properties of the supports.
    /// </summary>
    public class TunnelPropertyData
    {
        public TunnelPropertyData(List<MaterialProperty> materials, List<BoltData> bolts, List<LiningData> linings, List<BeamData> beams)
        {
            MaterialLibrary = new PropertyLibraryModel(materials);
            BoltLibrary = new PropertyLibraryModel(bolts);
            LiningLibrary = new PropertyLibraryModel(linings);
            BeamLibrary = new PropertyLibraryModel(beams);
        }

        public PropertyLibraryModel MaterialLibrary { get; }
        public PropertyLibraryModel BoltLibrary { get; }
        public PropertyLibraryModel LiningLibrary { get; }
        public PropertyLibraryModel BeamLibrary { get; }

        /// <summary>
        /// A new support takes the first bolt, lining and beam property, and an excavation the first
        /// materials, so a design can only be edited when no library is empty.
        /// </summary>
        public bool IsOK()
        {
            return MaterialLibrary.Items.Any() && BoltLibrary.Items.Any()
                && LiningLibrary.Items.Any() && BeamLibrary.Items.Any();
        }
    }
}
