using System;
using System.Linq;
using System.Collections.Generic;
using devDept.Geometry;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;

namespace LORRAVIA.Bolts
{
    /// <summary>
    /// Snaps bolts to a mesh surface so each bolt starts on it, keeping the original length;
    /// per-node results are collected for undo and reporting.
    /// </summary>
    public class SnapBolts
    {
        /// <summary>
        /// Returns imported bolts with new endpoints by snapping them to the closest or to a mesh in the direction of endpoint-startpoint vector of the bolt.
        /// The imported bolts list returned always contains the same number of bolts as the bolts argument
        /// </summary>
        /// <param name="bolts"></param> bolts to be snapped
        /// <param name="rTreeMesh"></param> around which snapped locations can be found
        /// <param name="scaleFactor"></param> based on bolt geometry's length to draw a ray extending the existing bolt. Generally, a scale factor between 0 and 100 can be used 
        /// Based on the snapping geometry (external volumes or curves) being used, this intersection query can be adjusted. If the bolts need to be snapped to to curves,
        /// it is recommended to use the ClosestPoint option for the snapping.
        /// <param name="method"></param> one of closest point method and boltdirection method. The later performs ray intersection; the former finds the closest point in the mesh
        /// <returns></returns>
        public static BoltsSnapResult SnapImportedBoltsData(IEnumerable<ImportedBoltGeometryData> bolts, RTreeQueryableMesh rTreeMesh, double scaleFactor, SnapBoltsType method,
            bool validateBoltDirectionTriangleNormalOpposite = true, bool removeNonIntersectingBolts = false)
        {
            // Any null input fails fast, before a snapper is built or a mesh query is made.
            if (rTreeMesh == null || rTreeMesh.Mesh == null || bolts == null)
            {
                throw new ArgumentNullException("Input cannot be null.");
            }

            // The scale factor is a percentage of bolt length, so 0 to 100 inclusive is accepted.
            if (scaleFactor < 0 || scaleFactor > 100)
            {
                throw new ArgumentOutOfRangeException("scaleFactor", "Scale factor must be between 0 and 100.");
            }

            BoltsSnapResult bSnapResult = new BoltsSnapResult();

            // ClosestPoint selects the nearest-surface snapper; any other method value uses the
            // ray along the bolt direction.
            ISnappingLocationsFindable snapper = method == SnapBoltsType.ClosestPoint ?
                new ClosestPointSnapper() :
                new BoltDirectionSnapper(scaleFactor, validateBoltDirectionTriangleNormalOpposite);

            List<Point3D> intersections = snapper.FindSnappingLoactions(bolts, rTreeMesh);

            // The loop below pairs each bolt with the location at the same index, so the counts
            // must match.
            if (intersections.Count != bolts.Count())
            {
                throw new Exception("The number of snapping locations does not match with the number of bolts");
            }

            int boltNum = 0;
            foreach (var bolt in bolts)
            {
                Point3D boltStart = bolt.Start;
                Point3D boltEnd = bolt.End;

                // The snapped bolt keeps this length; only its start moves.
                double orignalLength = bolt.Length; //the new bolt should have the same length as the original length

                // A location is accepted only within this distance of the original start, e.g.
                // scale 10 on a 20 long bolt gives 2.
                double epsilon = (scaleFactor / 100.0) * orignalLength;
                Vector3D dir = bolt.Direction;

                Point3D intersection = intersections[boltNum];
                
                // A null location, meaning nothing was found, counts as unsnapped just like one
                // that is too far away.
                if (LoacationSnappable(boltStart, intersection, epsilon))
                {
                    // The end is rebuilt from the snapped start along the original direction, so
                    // the length is unchanged.
                    var newBolt = new ImportedBoltGeometryData(intersection.X, intersection.Y, intersection.Z,
                        intersection.X + dir.X * orignalLength, intersection.Y + dir.Y * orignalLength, intersection.Z + dir.Z * orignalLength);
                    bSnapResult.SnappedBoltsData.Add(newBolt);
                    // SnappingLocationFound always gets one entry per input bolt, even when the
                    // bolt itself is dropped.
                    bSnapResult.SnappingLocationFound.Add(true);

                }
                else
                {
                    bSnapResult.SnappingLocationFound.Add(false);
                    bSnapResult.UnsnappedBoltsNum++;

                    if (!removeNonIntersectingBolts)
                    {
                        // An unsnapped bolt is kept as a copy of its original coordinates, so the
                        // bolt list keeps its size.
                        bSnapResult.SnappedBoltsData.Add(new ImportedBoltGeometryData(bolt.StartX, bolt.StartY, bolt.StartZ, bolt.EndX, bolt.EndY, bolt.EndZ));

                    }

                }
                // The index must advance for both branches to stay aligned with intersections.
                boltNum++;
            }
            return bSnapResult;
        }

        private static bool LoacationSnappable(Point3D startPt, Point3D location, double epsilon) =>
            location != null && Point3D.Distance(startPt, location) <= epsilon;

        public List<UndoableSnappedBoltResults> TargetsForSnapping { get; } = new List<UndoableSnappedBoltResults>();
        public List<UnsnappedBoltsByNode> UnsnappedBoltsByNodes { get; } = new List<UnsnappedBoltsByNode>();
        public List<ImportedBoltGeometryNode> ImportedBoltsNodesToDelete { get;} = new List<ImportedBoltGeometryNode>();

        public bool SnapBoltsInNodes(CAD3DProject proj, IEnumerable<ImportedBoltGeometryNode> boltsNodes, RTreeQueryableMesh rTreeMesh, SnapBoltsSettingVM snapSettings, 
            bool validateBoltDirectionTriangleNormalOpposite, out string errorMsg)
        {
            errorMsg = string.Empty;

            // The first exception stops the loop; nodes already handled stay in the result lists.
            try
            {
                foreach (var b in boltsNodes)
                {
                    SnapBoltsInNode(b, rTreeMesh, snapSettings, validateBoltDirectionTriangleNormalOpposite);
                }

            }
            catch (Exception ex)
            {
                errorMsg = $"Snapping Bolts failed. Reason: {ex.Message}";
                return false;
            }
            return true;

        }
        protected virtual void SnapBoltsInNode(ImportedBoltGeometryNode boltNode, RTreeQueryableMesh rTreeMesh, SnapBoltsSettingVM snapSettings, bool validateBoltDirectionTriangleNormalOpposite)
        {
            var result = SnapImportedBoltsData(boltNode.BoltGeometryDataList, rTreeMesh, snapSettings.SnapTolerance, snapSettings.SnapMethod, validateBoltDirectionTriangleNormalOpposite, snapSettings.RemoveUnsnappedBolts);
            
            // A node left with no bolts after removal is marked for deletion instead of being
            // given an empty list.
            if (snapSettings.RemoveUnsnappedBolts && result.SnappedBoltsData.Empty())
            {
                ImportedBoltsNodesToDelete.Add(boltNode);
            }
            else
            {
                TargetsForSnapping.Add(new UndoableSnappedBoltResults(boltNode, result.SnappedBoltsData));
            }

            // Counted from the flags, so bolts are reported even when they were removed.
            var unsnappedNum = result.SnappingLocationFound.Count(snapped => !snapped);
            if (unsnappedNum > 0)
            {
                UnsnappedBoltsByNodes.Add(new UnsnappedBoltsByNode(boltNode, unsnappedNum));
            }
        }
    }
}
