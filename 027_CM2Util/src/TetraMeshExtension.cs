/*
 * Extension methods giving a tetrahedron's centre as the average of its four corner points in
 * OPts, from either its index in Tets or its four vertex indices; a null mesh, missing lists or
 * out-of-range indices give null.
 */
using devDept.Geometry;
using EntityOperators;

namespace CM2Util
{
    public static class TetraMeshExtension{
        public static Point3D GetTetCentre(this TetraMesh tm, int tetid){
            if (tm?.Tets == null || !tm.Tets.IsValidReadOnlyCollectionIndex(tetid)){
                 return null;
            }
            return tm.GetTetCentre(tm.Tets[tetid]);
        }

        public static Point3D GetTetCentre(this TetraMesh tm, (int, int, int, int) tet){
            if (tm?.OPts == null || !tm.OPts.IsValidReadOnlyCollectionIndex(tet.Item1, tet.Item2, tet.Item3, tet.Item4)){
                return null;
            }
            return CustomVector.Average(tm.OPts[tet.Item1], tm.OPts[tet.Item2], tm.OPts[tet.Item3], tm.OPts[tet.Item4]);
        }
    }
}
