// Stand-in for devDept.Eyeshot.Entities.IFace (outside library not served by any registry): what every surface
// entity offers: its tessellation as meshes and its plane sections.
namespace devDept.Eyeshot.Entities
{
    public interface IFace
    {
        /// <summary>The entity's faces as triangle meshes.</summary>
        Mesh[] GetPolygonMeshes();

        /// <summary>The curves where the plane crosses the entity.</summary>
        ICurve[] Section(devDept.Geometry.Plane plane, double tolerance);
    }
}
