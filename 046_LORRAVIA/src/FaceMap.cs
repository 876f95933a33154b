using EntityOperators.Map;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// The values are explicit, so the numbers stay fixed if members are reordered.
    /// </summary>
    public enum CoincidentGeometryMapType
    {
        MTtoCoincidentMT = 0,
        MTtoCoincidentFace = 1,
        FaceToCoincidentFace = 2,
        MTtoCoincidentLabel = 3
    }

    /// <summary>
    /// Interface for Nodes expose Mapped Faces
    /// </summary>
    public interface IFaceMapped
    {
        /// <summary>
        /// GetMappedFaces of this CGP
        /// </summary>
        /// <returns>Whether the Map is Valid</returns>
        bool GetMappedFaces(Dictionary<string, IGraphGeometryNode> uid2ign);
        /// <summary>
        /// Overload that also returns the map built, matching the FMap type.
        /// </summary>
        bool GetMappedFaces(Dictionary<string, IGraphGeometryNode> uid2ign, out KeyedHashset<(string uid, int fid), (string uid, int fid)> fmap);
        /// <summary>
        /// Faces Mapped to Children
        /// </summary>
        KeyedHashset<(string uid, int fid), (string uid, int fid)> FMap { get; }

        /// <summary>
        /// Whether the Map is Valid, to be called after GetMappedFaces
        /// </summary>
        bool IsFaceMapValid { get; }
    }
}
