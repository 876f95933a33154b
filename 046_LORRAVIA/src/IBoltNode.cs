/*
 * Exposes a bolt node's property data, application settings, duration and bolt counts, plus
 * per-bolt queries by index for start point, direction, length, whether the head lies on a
 * boundary, and the associated (uid, fid) face.
 */
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for Bolt and Bolt applications.
    /// </summary>
    public interface IBoltNode
    {
        string UID { get; }
        BoltData BoltProperty { get; }
        BoltApplicationProperties BoltAppProps { get; }
        BoundaryApplicationDuration Duration { get; }
        int BoltCount { get; }
        int BoltInvalidAndValidCount { get; }

        IEnumerable<int> GetValidBoltIdxs();
        bool IsBoltHeadOnBoundary(int bolt_idx);
        Point3D StartLocation(int bolt_idx);
        Vector3D GetDirection(int bolt_idx);
        double GetLength(int bolt_idx);
        (string uid, int fid) GetAssociatedFaceID(int bolt_idx);
    }
}
