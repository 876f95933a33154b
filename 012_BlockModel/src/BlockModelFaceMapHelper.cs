/*
 * Builds an Eyeshot mesh of exposed block faces in world coordinates, two triangles per face. The
 * mesh is cleaned and stripped of unused vertices. When faces are inset, the shell goes through
 * FillHoles, which tetrahedralizes it and rebuilds a surface from one domain. Optional
 * retriangulation remeshes the result, and any failing step makes BuildMesh return null.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using EntityOperators;
using devDept.Geometry;
using devDept.Eyeshot;
using System;

namespace BlockModel
{


    public static class BlockModelFaceMapHelper
    {
        public static devDept.Eyeshot.Entities.Mesh BuildMesh(BlockModelFaceMap map, IBlockModelCoordinateSystem coords, IIndexableBlockModelQuery bm, double insetRatio, bool retriangulate = false, LORRAVIA.RFCBackgroundWorker bw = null)
        {
            var indices = map.IndicesInQuery();
            var pts = new List<devDept.Geometry.Point3D>();
            var tris = new List<devDept.Geometry.IndexTriangle>();

            foreach (var ind in indices)
            {
                foreach (var face in map.GetValue(ind))
                {
                    // i is this face's first vertex index. The two triangles use i..i+3, so each
                    // face must add exactly four corners, ordered so that (0,1,2) and (2,1,3)
                    // cover the quad.
                    int i = pts.Count;
                    if (insetRatio == 0)
                    {
                        foreach (var p in face.GetFaceCorners(ind))
                        {
                            var (cx, cy, cz) = coords.BlockModelSpaceToWorldSpace(p);
                            pts.Add(new devDept.Geometry.Point3D(cx, cy, cz));
                        }
                    }
                    else
                    {
                        // Inset corners come from the index-free corner list, and each is shifted
                        // by GetInshiftedCorner with insetRatio, bm and the block index before the
                        // world transform.
                        foreach (var p in face.GetFaceCorners())
                        {
                            var (cx, cy, cz) = coords.BlockModelSpaceToWorldSpace(p.GetInshiftedCorner(insetRatio, bm, ind));
                            pts.Add(new devDept.Geometry.Point3D(cx, cy, cz));
                        }
                    }

                    tris.Add(new devDept.Geometry.IndexTriangle(i, i + 1, i + 2));
                    tris.Add(new devDept.Geometry.IndexTriangle(i + 2, i + 1, i + 3));
                }
            }

            int[] vertexMap = null;
            // Cleaning and vertex filtering run in sequence, each replacing pts and tris.
            if (!MeshUtility.CleanMesh(pts, tris, ref pts, ref tris))
                return null;
            if (!Filter.FilterOutUnusedVertices(tris, pts, out tris, out pts, out vertexMap))
                return null;
            if (insetRatio != 0)
            {
                var filled = FillHoles(pts, tris, bw);
                if (filled == null)
                    return null;
                (pts, tris) = filled;
            }

            if (retriangulate)
            {
                RemeshSettings s = new RemeshSettings(RemeshSettings.Mode.Full, RemeshSettings.FeaturePreservation.High);
                PatchAngleLimitBreaker canniotest = new PatchAngleLimitBreaker(tris, pts, s);
                // SetMinH or SetMinMaxH with factor 1.414 is called depending on AutoResolution.
                if (s.AutoResolution)
                {
                    s.SetMinH(pts);
                }
                else
                {
                    s.SetMinMaxH(pts, 1.414);
                }
                EntityOperators.Map.KeyedHashset<int, int> patches = null;
                if (!canniotest.Retriangulate(out tris, out pts, out patches, null, null))
                    return null;
            }

            return new devDept.Eyeshot.Entities.Mesh(pts, tris);
        }

        private static Tuple<List<Point3D>, List<IndexTriangle>> FillHoles(IList<Point3D> ps, IList<IndexTriangle> tris, LORRAVIA.RFCBackgroundWorker bw = null)
        {
            LORRAVIA.GeomProcArgs a = new LORRAVIA.GeomProcArgs(VolumeSkin.PartitionSettings.Quality.Default);
            var pcb = LORRAVIA.GeomProcArgs.ProgressUpdateCallBack(bw);
            // The single input mesh goes through Concat to produce the triangle and point lists
            // and the closedIdx2Col map that cleanup and TetraMesh consume.
            CM2Util.Misc.Concat(Enumerable.Repeat(new Tuple<IList<IndexTriangle>, IList<Point3D>>(tris, ps), 1), out List<IndexTriangle> closedTris, out List<Point3D> closedPts, out var closedIdx2Col);
            if (!Repair.BasicCleanUp(closedTris, out closedTris, closedPts, out closedPts, closedIdx2Col, out closedIdx2Col, a.Msg))
                return null;

            //Translate to a sensible location
            var offset = CM2Util.Misc.GetBoundingBoxCentre(closedPts);
            if (offset != null)
                closedPts = closedPts.Select(pt => pt - offset).ToList();

            TetraMesh tetM = new TetraMesh(closedTris, closedPts)
            {
                Idx2Colr = closedIdx2Col
            };
            if (!tetM.Run(a, pcb))
                return null;


            List<Point3D> outPts = tetM.OPts.ToList();
            if (offset != null)
                outPts = outPts.Select(pt => pt + offset).ToList();



            //Associate tets with volume
            var domainIndices = tetM.Dom2Tets;
            var domainMaxVol = MeshUtility.Dom.DomainToVolume(domainIndices, tetM.OPts.ToArray(), true);

            List<IndexTriangle> finalIdx = null;
            List<Point3D> finalPts = null;
            List<IndexTriangle> newidx = null;
            List<Point3D> newpts = null;
            Point3D dummypt = null;
            // Each domain's tetrahedra are turned into a surface. The last domain in enumeration
            // order that succeeds and has an entry in domainMaxVol becomes the result, replacing
            // earlier ones.
            foreach (var d in domainIndices)
            {
                var retri = CM2Util.Boolean.ProcessDomains(d.Value, out newidx, outPts, out newpts, out dummypt);
                if (retri && domainMaxVol.TryGetValue(d.Key, out var mvol))
                {
                    finalIdx = newidx;
                    finalPts = newpts;
                }
            }

            // Returns null when no domain qualified, which BuildMesh passes on as a null mesh.
            return (finalIdx == null || finalPts == null) ? null : new Tuple<List<Point3D>, List<IndexTriangle>>(finalPts, finalIdx);


        }
    }
}
