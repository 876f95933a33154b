/*
 * Exports the viewed geometry of selected nodes to one file: nodes implementing
 * INotExportableGeometryNode are dropped, each remaining node's viewed components with an entity
 * become exportables, and the list goes to GeometryExporter.ExportEnt, whose result and log are
 * returned.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public static class TexturedGeometryExporter
    {
        // This method exports the textured geometries that are pertinent to the selected nodes to a file with the specified file path
        public static bool ExportTexturedGeometries(IEnumerable<GeometryNode> nodesToExport, CADDocumentViewModel doc_view, string filePath, out string log)
        {
            log = "";
            var proj_context = doc_view?.CADProjectViewContext;
            
            // Without a project context, or with no exportable nodes, false is returned and the
            // log stays empty.
            if (proj_context == null)
                return false;

            var gnodes_exportable = nodesToExport.Where(gn => (gn as INotExportableGeometryNode) == null);

            if ((gnodes_exportable == null) || (!(gnodes_exportable.Any())))
                return false;

            var view_geoms_exportable = new List<ExportableViewedGeometry>();

            foreach (var gnode_exportable in gnodes_exportable)
            {
                // Nodes with no viewed geometry in the context are skipped.
                if (proj_context.GeometryToViewedGeometry.TryGetValue(gnode_exportable, out var view))
                {
                    if (view?.ViewedGeometryList != null)
                    {
                        foreach (var view_geom in view?.ViewedGeometryList)
                        {
                            if (view_geom?.Entity != null)
                            {
                                // The viewed component itself is attached as the entity data of
                                // the exportable.
                                var exportable_geom = ExportableViewedGeometry.CreateExportableGeometry(view_geom.Entity, proj_context.ViewportLayout.Materials, view_geom, proj_context.CAD3DProject.GeomGraph.GlobalOffset);
                                view_geoms_exportable.Add(exportable_geom);
                            }
                        }
                    }
                }
            }

            return GeometryExporter.ExportEnt(view_geoms_exportable, doc_view, filePath, out log);
        }
    }
}
