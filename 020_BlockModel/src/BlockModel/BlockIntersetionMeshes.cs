/*
 * Turns a block model into black point clouds for display. One builder places a point at the
 * centre of each face the face map reports for the queried blocks; the other places one point at
 * the centroid of every block in the full query. Positions are converted to world coordinates
 * through the supplied coordinate system. Both builders hand their points to
 * PointCloudBuildingUtility, which pairs each point with one RGB colour triple.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EyeshotExtensions;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BlockModel
{
    class BlockFacesAsPointCloudBuilder : IEntityBuilder
    {
        public Entity BuildEntityByProeprtyData(IBlockModelQuery allBlocks, (string, IIndexableBlockModelQuery) stringIndexable, IBlockModelCoordinateSystemNamedWithNamedBlockPositions coords)
        {
            // When the indexable query is also an IBlockModelQuery, it limits the face map;
            // otherwise the map covers all blocks.
            var indQuery = stringIndexable.Item2 as IBlockModelQuery;
            var faceMap = new BlockModelFaceMap(indQuery ?? allBlocks, stringIndexable.Item2);
            var source = faceMap.IndicesInQuery();
            var points = new List<Point3D>();
            foreach (var ind in source)
            {
                var faces = faceMap.GetValue(ind);
                foreach (var f in faces)
                {
                    // Face centres are computed in block-model space from the block index and then
                    // mapped to world space.
                    var wPos = coords.BlockModelSpaceToWorldSpace(f.GetFaceCenter(ind));
                    points.Add(new Point3D(wPos.Item1, wPos.Item2, wPos.Item3));
                }
            }
            return PointCloudBuildingUtility.BuildColouredPointCloud(points, Color.Black);
        }
    }

    class BlockCentroidAsPointCloudBuilder : IEntityBuilder
    {
        public Entity BuildEntityByProeprtyData(IBlockModelQuery allBlocks, (string, IIndexableBlockModelQuery) stringIndexable, IBlockModelCoordinateSystemNamedWithNamedBlockPositions coords)
        {
            return PointCloudBuildingUtility.BuildColouredPointCloud(allBlocks.IndicesInQuery().Select(x => coords.IndexToWorldPosition(x, NamedBlockPositions.Centeroid)).Select((block)=>new Point3D(block.Item1,block.Item2,block.Item3)), Color.Black);
        }
    }

    static class PointCloudBuildingUtility
    {
        public static Entity BuildColouredPointCloud(IEnumerable<Point3D> pts, Color colour)
        {
            // One three-byte RGB triple is stored per point and the triples are flattened; for 4
            // points this gives 12 bytes.
            var colorBytes = Enumerable.Repeat(new byte[] { colour.R, colour.G, colour.B }, pts.Count()).SelectMany(c => c).ToArray();
            var RFCFastPointCloud = new LORRAVIA.RFCFastPointCloud(pts.Serialize().Select(d => (float)d).ToArray(), colorBytes);
            RFCFastPointCloud.LineWeightMethod = colorMethodType.byLayer;
            RFCFastPointCloud.ColorArray = colorBytes;
            return RFCFastPointCloud;
        }
    }
}
