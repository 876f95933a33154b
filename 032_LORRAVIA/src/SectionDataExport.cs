using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// This class provides services to export the sections data shown in the 3D view, to data as is needed by the CSharpGrasshopperComponents
    /// We may change the SectionPlaneToolTreeItem class in the future, this class should be able to provide exactly the same data (or converting) as in the SectionPlaneNodeData
    /// </summary>
    public class SectionDataExport
    {
        /// <summary>
        /// A service to build section tree items, with the 2D contours of each geometry node, for exporting data.
        /// </summary>
        /// <param name="sectionNodes"></param>
        /// <param name="lstGeometryNodeViews"></param>
        /// <returns></returns>
        public static List<SectionPlaneToolTreeItem> GetSectionPlaneToolTreeItemsFromNodes(
            IList<CAD3DNode> sectionNodes, IReadOnlyList<GeometryNodeView> lstGeometryNodeViews)
        {
            IList<SectionPlaneNodeData> sections_in_use = SectionDataExport.CollectUsedSectionData(sectionNodes);

            IList<SectionPlaneToolTreeItem> allFeasibleItems = new List<SectionPlaneToolTreeItem>();
            foreach (var section_data in sections_in_use)
            {
                allFeasibleItems.Add(new SectionPlaneToolTreeItem(section_data));
            }

            // The list is copied so the returned list is separate from the one built above.
            List<SectionPlaneToolTreeItem> treeItems = new List<SectionPlaneToolTreeItem>(allFeasibleItems);
            foreach (var item in treeItems) //Select all
            {
                if (item != null)
                {
                    //We are really rebuilding the 3d section curves, this may be easier and
                    // more efficient by just getting those set already somehow and not regenerating 
                    // them (we don't have to pass through selection by launch section frame form)
                    devDept.Geometry.Transformation trans =
                        item.Data.get_transformation3(0d, false);


                    // Starts as null and is filled by the rebuild through the ref argument.
                    IDictionary<GeometryNodeView, IList<LinearPath>> dictionaryLines = null;
                    SectionViewerHelper.Rebuild3DSectionCurves(lstGeometryNodeViews, trans, ref dictionaryLines, false,
                        false);

                    IDictionary<GeometryNodeView, List<PolygonWithHoles>> dictionaryPolyWithHolesViews;
                    bool contoursResult;
                    SectionViewerHelper.Create2DContoursFrom3DPaths(dictionaryLines, trans,
                        out dictionaryPolyWithHolesViews, out contoursResult, false);
                    // When no contours come back, the item keeps whatever contour dictionary it
                    // already had.
                    if (item.Data != null && dictionaryPolyWithHolesViews != null)
                    {
                        IDictionary<GeometryNode, List<PolygonWithHoles>> dictionaryPolyWithHolesGeoms = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
                        foreach (var pair in dictionaryPolyWithHolesViews)
                        {
                            // Keys are moved from views to their geometry nodes; two views sharing
                            // one node would make Add throw on the duplicate key.
                            dictionaryPolyWithHolesGeoms.Add(pair.Key.GeometryNode, pair.Value);
                        }

                        item.Data.GeometryTo2DContoursDictionary = dictionaryPolyWithHolesGeoms;
                    }

                }
            }

            return treeItems;
        }

        /// <summary>
        /// Get SectionPlaneNodeData for each section plane node among the given nodes
        /// </summary>
        /// <param name="sectionNodes">A given section nodes</param>
        /// <returns></returns>
        public static IList<SectionPlaneNodeData> CollectUsedSectionData(IList<CAD3DNode> sectionNodes)
        {
            IList<SectionPlaneNodeData> sections_in_use = new List<SectionPlaneNodeData>();
            foreach (CAD3DNode section in sectionNodes)
            {
                SectionPlaneNode planeSection = section as SectionPlaneNode;
                if (planeSection != null)
                {
                    SectionPlaneNodeData section_data = planeSection.section_data;
                    sections_in_use.Add(section_data);
                }
            }

            return sections_in_use;
        }
    }
}
