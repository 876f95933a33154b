/*
 * Converts loaded DUF entities into Eyeshot entities and collects them in one list that grows with
 * each Loaded call. Polylines become linear paths through their vertices. Polyfaces become a
 * smooth mesh triangulated from their vertex list. Any other entity type is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using Deswik.Entities;
using Deswik.Entities.Cad;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using PointDevDept = devDept.Geometry.Point3D;

namespace LORRAVIA.IO.DUF
{
    public class OutputDestination
    {
        readonly List<devDept.Eyeshot.Entities.Entity> entities = new List<devDept.Eyeshot.Entities.Entity>();
        public List<devDept.Eyeshot.Entities.Entity> DUFEnts => entities;

        public void Loaded(BaseEntity item)
        {
            List<PointDevDept> points = new List<PointDevDept>();
            switch (item)
            {
                case dwPolyline line:
                    points.AddRange(line.VertexList.Select((vertex) => { return new PointDevDept(vertex.X, vertex.Y, vertex.Z); }));
                    entities.Add(new LinearPath(points));
                    break;
                case dwPolyface face:
                    points.AddRange(face.VertexList.Select((vertex) => { return new PointDevDept(vertex.X, vertex.Y, vertex.Z); }));
                    // Only the polyface's vertices are read; the mesh's triangles come from
                    // triangulating those points.
                    entities.Add(UtilityEx.Triangulate(points, Mesh.natureType.Smooth));
                    break;
            }
        }
    }
}
