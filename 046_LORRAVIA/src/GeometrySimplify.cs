/*
 * Simplifies face entities. Each entity whose original geometry is a face is turned into a
 * triangle mesh, reduced by InteropTriangleMeshSimplify to a target triangle count, and the result
 * is stored as its FixedEntity. A second pass gives each fixed entity an ID and name, reorients
 * and regenerates mesh results, and clears the fixed fields on all other entities. Progress goes
 * to the optional background worker, which is also checked for cancellation. The method returns
 * whether any entity ended up fixed.
 */
using Alphaleonis.Win32.Filesystem;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Geometry_Backend_Interop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Geometry_Backend_Interop;

namespace LORRAVIA
{
    public static class GeometrySimplify
    {
        /// <summary>
        /// Simplify geometry faces
        /// </summary>
        /// <param name="geomSettings"></param>
        /// <param name="toSimplify"></param>
        /// <param name="bw"></param>
        /// <returns>whether or not any of the geometry faces were fixed by the greedy triangle mesh simplification program</returns>
        public static bool simplify(GeometrySettings geomSettings, IList<EntityToFix> toSimplify, RFCBackgroundWorker bw)
        {
            // Set only by the second pass; cancellation or any exception forces it back to false.
            bool fixed_somewhere = false;

            // Every exception is caught below, including the TaskCanceledException thrown for
            // cancellation, so callers only ever see the boolean result.
            try
            {
                // Check to throw cancel exception
                if (bw != null && bw.CancellationPending)
                    throw new TaskCanceledException();

                // Simplify faces
                if (toSimplify != null)
                {
                    // The extra 1 keeps the loop below 100% and avoids dividing by zero on an
                    // empty list. For example, with 3 entities the loop reports 0, 25 and 50, then
                    // post-processing reports 3*100/4 = 75.
                    int denom = toSimplify.Count + 1;
                    int numerator = 0;

                    // Simplify faces
                    foreach (EntityToFix entity in toSimplify)
                    {
                        // Check to throw cancel exception
                        if (bw != null)
                        {
                            // Check to throw cancel exception
                            if (bw.CancellationPending)
                                throw new TaskCanceledException();

                            // Progress is reported before numerator is incremented, so the first
                            // entity reports 0.
                            bw.ReportProgress(numerator * 100 / denom, "Simplifying " + entity.Name);
                        }
                        // Incremented before the skip below, so entities that are already fixed
                        // still advance the progress.
                        numerator++;

                        // Don't fix twice
                        if (entity.FixedEntity != null)
                            continue;

                        // Simplify geometry (only faces)
                        bool success = false;
                        Entity origEntity = entity.getOriginalGeometry();
                        // Entities that are not faces get no FixedEntity here, so the second pass
                        // clears their fixed fields.
                        if (origEntity is IFace)
                        {
                            Mesh mesh_in = Geometer.ConvertToMesh(origEntity);
                            IList<double> initialVertices;
                            IList<int> initialTriIndices;
                            // These vertex and triangle-index lists are the input the simplifier
                            // is built from.
                            Geometer.getFacesFromMesh(mesh_in as Mesh, out initialVertices, out initialTriIndices);
                            InteropTriangleMeshSimplify simplifier = new InteropTriangleMeshSimplify(initialVertices, initialTriIndices);

                            List<double> newVertices = new List<double>();
                            List<int> newTriIndices = new List<int>();

                            // Simplify settings
                            int num_tris = mesh_in.Triangles.Length;
                            // The settings derive the target from the mesh's current triangle
                            // count.
                            int target_tri_count = geomSettings.SimplifySettings.getTargetTriangleCount(num_tris);
                            InteropTriangleMeshSimplify.Scheme priority = InteropTriangleMeshSimplify.Scheme.Accurate;
                            // Fast maps to the Greedy scheme; any other value falls through to
                            // Accurate.
                            switch (geomSettings.SimplifySettings.SimplificationPriority)
                            {
                                default:
                                case SimplificationScheme.Accurate:
                                    priority = InteropTriangleMeshSimplify.Scheme.Accurate;
                                    break;
                                case SimplificationScheme.Fast:
                                    priority = InteropTriangleMeshSimplify.Scheme.Greedy;
                                    break;
                            }

                            Stopwatch simplifyTime = new Stopwatch();
                            try
                            {
                                simplifyTime.Start();
                                // The simplifier fills newVertices and newTriIndices, which are
                                // turned back into a mesh below.
                                simplifier.simplify(priority, target_tri_count, newVertices, newTriIndices);
                                simplifyTime.Stop();
                                success = true;
                            }
                            catch (Exception)
                            {
                                // A failed simplification leaves this entity's FixedEntity unset,
                                // and the loop moves on to the next entity.
                                success = false;
                            }

                            if (success)
                                entity.FixedEntity = Geometer.getMeshFromFaces(newVertices, newTriIndices);
                        }
                    }

                    // Check to throw cancel exception
                    if (bw != null)
                    {
                        // Check to throw cancel exception
                        if (bw.CancellationPending)
                            throw new TaskCanceledException();

                        // Reports the same ratio the loop would reach next, which stays below 100
                        // because of the extra 1 in denom.
                        bw.ReportProgress(numerator * 100 / denom, "Post-processing entities");
                    }

                    // Set fixed entity id and name
                    foreach (EntityToFix entity in toSimplify)
                    {
                        // An entity counts as fixed only if it has a result that is a different
                        // object from its original geometry. Entities skipped as already fixed in
                        // the first pass are included here too.
                        bool ent_fixed = entity.FixedEntity != null && entity.FixedEntity != entity.getOriginalGeometry();
                        if (ent_fixed)
                        {
                            // Set fixed id
                            if (entity.FixedID == null)
                            {
                                // An existing ID or name is kept; only missing ones are generated.
                                Guid fixedID = Guid.NewGuid();
                                entity.FixedID = fixedID.ToString();
                            }
                            // Set fixed name
                            if (entity.FixedName == null)
                            {
                                // The name is built by NameUtility from the entity's name with
                                // "simplified", "node" and "_".
                                string fixed_name = NameUtility.AppendedName(null, entity.Name, "simplified", "node", "_");
                                entity.FixedName = fixed_name;
                            }
                            // Only mesh results are reoriented and regenerated.
                            Mesh entity_fixed = entity.FixedEntity as Mesh;
                            if (entity_fixed != null)
                            {
                                // Check if the triangles are properly oriented; invert them if not
                                EntityOperators.MeshUtility.OrientTriangles(entity_fixed.Triangles, EntityOperators.MeshUtility.OrientMeshMethod.ReverseNormals_Outside);

                                // No Mesh transformation needed; we know the entity_fixed is a mesh, meaning it satisfies all geometry settings because the
                                // Simplify command does not modify the meshes of models that are not Faces nor have face descendents.
                                entity_fixed.Regen(0d);
                            }
                        }
                        else
                        {
                            // All three fields are cleared together, so an unfixed entity keeps no
                            // stale ID, name or geometry.
                            entity.FixedID = null;
                            entity.FixedName = null;
                            entity.FixedEntity = null;
                        }
                        // Accumulates whether any entity in the list was fixed.
                        fixed_somewhere |= ent_fixed;
                    }
                }
            }
            catch (TaskCanceledException)
            {
                // Returns false even though FixedEntity may already be set on entities processed
                // before the cancellation.
                fixed_somewhere = false;
            }
            catch (Exception)
            {
                fixed_somewhere = false;
            }

            return fixed_somewhere;
        }
    }
}
