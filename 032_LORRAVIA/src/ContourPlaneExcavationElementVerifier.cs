using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// An <see cref="Verifier"/> for a <see cref="ContourPlane"/>
    /// that checks for a <see cref="GeometryNode"/> that is marked to 
    /// be excavated by an <see cref="ExcavationNode"/> in the analysis
    /// </summary>
    public class ContourPlaneExcavationElementVerifier
    {
        /// <summary>
        /// Hash set of excavated UID's
        /// </summary>
        private readonly HashSet<string> _excavatedUIDs;
        /// <summary>
        /// List of UIDs corresponding with triangles at the same index
        /// in the triangulation
        /// </summary>
        private readonly string[] _tirangleToUIDs;

        /// <summary>
        /// <see cref="LORRAVIACancellationToken"/> instance which is used for checking
        /// whether the compute has been cancelled
        /// </summary>
        private readonly RFCCancellationToken _token;

        /// <summary>
        /// Both collections are kept by reference, not copied, so later changes to the set or the
        /// array show up in every check.
        /// </summary>
        public ContourPlaneExcavationElementVerifier(HashSet<string> excavatedUIDs, string[] triangleToUIDs, RFCCancellationToken token)
        {
            if (excavatedUIDs == null || triangleToUIDs == null)
            {
                throw new ArgumentNullException("Null arguments.");
            }

            if (token != null)
            {
                Console.WriteLine("Why it is not null.");
            }

            _excavatedUIDs = excavatedUIDs;
            _tirangleToUIDs = triangleToUIDs;
            _token = token;
        }

        /// <summary>
        /// Returns whether the triangle with the given index can be found
        /// in the set of excavated UID's
        /// </summary>
        /// <param name="triangle_index"></param>
        /// <returns></returns>
        public bool IsTriangleContourable(int triangle_index)
        {
            // A cancelled compute makes every triangle report as not contourable, so a cancelled
            // pass draws nothing rather than a partial contour.
            if (_token.NullSafeCancellationRequested())
            {
                return false;
            }

            // The index must lie within the array given to the constructor; an index outside it
            // throws rather than returning false.
            string uid = _tirangleToUIDs[triangle_index];
            // A triangle is contourable only when its UID is absent from the excavated set;
            // duplicate UIDs in the array simply map several triangles to the same answer.
            return !_excavatedUIDs.Contains(uid);
        }
    }
}
