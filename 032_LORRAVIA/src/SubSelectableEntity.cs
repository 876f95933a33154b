/*
 * Wraps a geometry node's entity for sub-selection: IFace entities get a mesh wrapper and
 * LinearPath entities get a path wrapper. A missing node or any other entity type yields null, and
 * the three-argument overload falls back to the original entity in that case.
 */
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class SubSelectableEntity
    {
        public static Entity Create(Eyeshot3DView.LORRAVIAViewportLayout vl, GeometryNodeView gnv, Entity orig)
        {
            Entity item = Create(vl, gnv);
            if (item != null)
                return item;
            return orig;
        }
        public static Entity Create(Eyeshot3DView.LORRAVIAViewportLayout vl, GeometryNodeView gnv)
        {
            GeometryNode g = gnv?.GeometryNode;
            if (g == null)
                return null;
            Entity item = null;
            if(g.Entity is IFace)
            {
                item = SubSelectableMesh.Create(gnv);
            }
            // The path check comes second, so its result replaces the mesh wrapper for an entity
            // that matches both types.
            if(g.Entity is LinearPath)
            {
                item = SubSelectableLinearPath.Create(gnv);
            }
            return item;
        }
        
    }
}
