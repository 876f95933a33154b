/*
 * Checks the Geometry menu's extrude, revolve and surface-to-solid steps by calling the same node
 * and Eyeshot methods directly. A closed square profile is extruded into a prism, a square is
 * revolved into both a mesh and a solid, and a planar mesh is converted to a solid. Each test
 * builds its own square, so no state is shared.
 */
using System;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The Geometry menu's extrude, revolve and extrapolate, from the calls 032's GeometryCommands
    /// make (its command list holds WPF members and does not load under Mono).
    /// </summary>
    public class GeometryMenuTests
    {
        /// <summary>
        /// The square lies in the XZ plane (y = 0) and is shifted 1 along X, so revolving it about
        /// Z never touches the axis. The last point repeats the first to close it.
        /// </summary>
        private static LinearPath Square(double side) => new LinearPath(new[]
        {
            new Point3D(1, 0, 0), new Point3D(1 + side, 0, 0), new Point3D(1 + side, 0, side), new Point3D(1, 0, side), new Point3D(1, 0, 0)
        });

        [Fact]
        public void Extrude_ClosedProfileWithRemesh_GivesTheClosedPrism()
        {
            // As GeometryCommands.ExtrudeLoft.cs:149-150: the closed profile as a face, extruded with remesh on.
            Entity profile = Geometer.ProfileEntity(Square(2), true);

            Assert.True(ExtrusionNode.Extruded(profile, new Vector3D(0, 1, 0), 0, 3, out Mesh m, out _));

            Assert.True(m.IsClosed);
            // A 2 by 2 face extruded 3 along Y gives 12; Abs keeps the check independent of the
            // volume's sign.
            Assert.Equal(2 * 2 * 3, Math.Abs(m.GetVolume(out _)), 6);
        }

        [Fact]
        public void Revolve_SmallProfile_GivesTheRevolvedMeshAsASolid()
        {
            Mesh mesh = RevolveNode.RevolvedMesh(Square(1), 0, 2 * Math.PI, Vector3D.AxisZ, Point3D.Origin, 12, 0.01);
            Solid solid = RevolveNode.RevolvedSolid(Square(1), 0, 2 * Math.PI, Vector3D.AxisZ, Point3D.Origin, 12, 0.01);

            Assert.Single(solid.Portions);
            // Built from the same arguments, the solid should hold exactly the mesh's triangles in
            // its one portion.
            Assert.Equal(mesh.Triangles.Length, solid.Portions[0].Triangles.Length);
            Assert.True(solid.BoxSize.Max > 0);
        }

        [Fact]
        public void ExtrapolateSurface_MeshAsSolid_HasTheMeshTrianglesAndNormals()
        {
            Mesh surface = Mesh.CreatePlanar(Square(2).Vertices, Mesh.natureType.Plain);

            // As GeometryCommands.CopyDeleteDiscard.cs:97-121.
            Solid s = ((Mesh)surface.Clone()).ConvertToSolid();
            // Regenerates the solid so its portions hold the normals read below.
            s.Regen(0);
            var normals = s.Portions.SelectMany(p => p.Normals).ToList();

            Assert.Equal(surface.Triangles.Select(t => (t.V1, t.V2, t.V3)), s.Portions.Single().Triangles.Select(t => (t.V1, t.V2, t.V3)));
            Assert.Equal(surface.Vertices, s.Vertices);
            // Every vertex has y = 0, so each normal is ±Y; Abs accepts either facing.
            Assert.All(normals, n => Assert.Equal(1, Math.Abs(n.Y), 9));
        }
    }
}
