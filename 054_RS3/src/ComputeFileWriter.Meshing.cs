/*
 * Decides whether one tetrahedral mesh element should take the SSR elastic material. It finds the
 * element's centroid, tests it against the SSR areas, and reads the role of the first area to
 * decide whether inside or outside counts. The result is false unless the material is non-null,
 * SRF is switched on, at least one area exists and the material has UseSSR set.
 */
using LORRAVIA;
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using Dallatix;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        private bool use_SSR_Elastic_Material(MaterialData mat, IMesh3D m, int ei)
        {
            bool is_SSR_elastic = false;
            IReadOnlyList<int> elem = m.Elements[ei];

            if (mat != null)
            {
                if (project.SSRSetting.SRF_is_on && ssrAreas.Any())
                {

                    //check to see if this element is in the srf area
                    Point3D c = new Point3D(0, 0, 0);
                    // The centroid is the mean of the first four node positions; for example,
                    // nodes at x = 0, 0, 0 and 4 give x = 1. Any other element shape throws.
                    if (m.Settings.IsTetMesh())
                    {
                        c = c + m.Nodes[elem[0]];
                        c = c + m.Nodes[elem[1]];
                        c = c + m.Nodes[elem[2]];
                        c = c + m.Nodes[elem[3]];
                        c /= 4;
                    }
                    else
                    {
                        throw new Exception("Error: unhandled element shape.");
                    }

                    bool is_in_SSR_area = false;
                    foreach (var area in ssrAreas)
                    {
                        if ((area.CleanEntity is Mesh && (area.CleanEntity as Mesh).IsPointInside(c))
                            || (area.CleanEntity is Solid && (area.CleanEntity as Solid).IsPointInside(c)))
                        {
                            is_in_SSR_area = true;
                            break;
                        }
                    }

                    // Only the first area's role is read. With the exclude role, elements inside
                    // any area qualify; with the area role, elements outside all areas qualify.
                    if ((is_in_SSR_area && ssrAreas.First().Role == CAD3DGraph.SSR_EXCLUDE_AREA_ROLE)
                        || (!is_in_SSR_area && ssrAreas.First().Role == CAD3DGraph.SSR_AREA_ROLE))
                    {
                        if (mat.UseSSR)
                        {
                            is_SSR_elastic = true;
                        }
                    }
                }
            }
            return is_SSR_elastic;
        }
    }
}
