/*
 * Collects the exportable geometry of one viewed geometry node, in one of two ways chosen by the
 * node. Either the entities of the node's viewed components are used as they are, or the node's
 * clean entities are cloned and given the material names of the viewed components at the same
 * index. Each entity goes through GetExportableGeometryFromEntity, which splits block references
 * into their placed block entities and appends everything to one list.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using RFCCollections;
using devDept.Geometry;
using MathNet.Numerics;

namespace LORRAVIA
{
    public class DefaultViewedGeometriesExporter : IViewGeometriesExportable
    {
        public IEnumerable<ExportableViewedGeometry> GetViewedGeometriesToExport(GeometryNodeView view)
        {
            List<ExportableViewedGeometry> exportables = new List<ExportableViewedGeometry>();

            var geometryNode = view.GeometryNode;
            var proj_view = view.CADContext;

            // One wrapper is built per call and becomes the EntityData of every exportable made
            // from this node.
            EntityDataGeometryNodeWrapper wrappedData = new EntityDataGeometryNodeWrapper(geometryNode);

            // When the node asks for its view, the entities drawn in the view are exported
            // directly.
            if (geometryNode.getShouldUseViewForExport())
            {
                if (proj_view.GeometryToViewedGeometry.TryGetValue(geometryNode, out var geomView))
                {
                    // Components without an entity are skipped, and a null view or component list
                    // gives an empty loop.
                    foreach (var geomComp in geomView?.ViewedGeometryList?.Where(c => c?.Entity != null) ?? Enumerable.Empty<GeometryComponentViewModel>())
                    {
                        GetExportableGeometryFromEntity(geomComp.Entity, proj_view, wrappedData, ref exportables);
                    }
                }
            }
            else
            {

                if (geometryNode.getAreAnyCleanEntities())
                {
                    // The count check keeps the index-based material lookup below aligned; if it
                    // fails, or the node has no view or no clean entities, nothing is added and an
                    // empty list is returned.
                    if (proj_view.GeometryToViewedGeometry.TryGetValue(geometryNode, out var geomView) && geomView.doViewedGeometryListAndGeometryModelEntitiesCountsMatch())
                    {
                        for (int geomIndex = 0; geomIndex < geometryNode.CleanEntities.Count; ++geomIndex)
                        {
                            if (geometryNode.CleanEntities[geomIndex] != null)
                            {
                                // The clean entity is cloned so that setting its material name
                                // leaves the node's own entity untouched.
                                var guaranteedExportSourceEntity = geometryNode.CleanEntities[geomIndex].Clone() as Entity;
                                // Materials pair by position: clean entity 2 takes the material
                                // name of viewed component 2.
                                guaranteedExportSourceEntity.MaterialName = geomView?.ViewedGeometryList?.ElementAt(geomIndex)?.Entity?.MaterialName;

                                GetExportableGeometryFromEntity(guaranteedExportSourceEntity, proj_view, wrappedData, ref exportables);
                            }
                        }
                    }
                }
            }

            return exportables;
        }

        /// <summary>
        /// Appends to the caller's list rather than returning one, so results from all entities
        /// accumulate in order.
        /// </summary>
        void GetExportableGeometryFromEntity(Entity entity, CADProjectViewContext viewContext, EntityDataGeometryNodeWrapper wrappedData, ref List<ExportableViewedGeometry> exportables)
        {
            if (entity is devDept.Eyeshot.Entities.BlockReference blockReference)
            {
                // For block references, let's get access to its block entities separately.
                var blockRefViewGeomenetries = GetExportableGeometriesFromBlockReference(blockReference, viewContext, wrappedData);
                exportables.AddRange(blockRefViewGeomenetries);
            }
            else
            {
                // CreateExportableGeometry clones again, applies the global offset, attaches the
                // wrapper and deep-copies the named material.
                var exportable = ExportableViewedGeometry.CreateExportableGeometry(entity, viewContext.ViewportLayout.Materials, wrappedData, viewContext.CAD3DProject.GeomGraph.GlobalOffset);

                exportables.Add(exportable);
            }
        }

        /// <summary>
        /// The block's entities are exported with the reference's own transform and the global
        /// offset, so they are placed where the reference places them.
        /// </summary>
        static List<ExportableViewedGeometry> GetExportableGeometriesFromBlockReference(devDept.Eyeshot.Entities.BlockReference blockReference, CADProjectViewContext viewContext, EntityDataGeometryNodeWrapper wrappedData)
        {
            var viewGeometries = new List<ExportableViewedGeometry>();

            var block = viewContext.ViewportLayout.Blocks[blockReference.BlockName];
            // A block entity that is itself a block reference is not expanded further.
            foreach (var blockEntity in block.Entities)
            {
                // The block entity is cloned so that transforming it does not change the block.
                var placedEntity = (Entity)blockEntity.Clone();
                placedEntity.TransformBy(blockReference.Transformation);
                var exportable = ExportableViewedGeometry.CreateExportableGeometry(placedEntity, viewContext.ViewportLayout.Materials, wrappedData, viewContext.CAD3DProject.GeomGraph.GlobalOffset);

                viewGeometries.Add(exportable);
            }

            return viewGeometries;
        }
    }
}
