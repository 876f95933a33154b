// Stand-in for dwPolyline (outside library not served by any registry): a polyline entity of a
// DUF file, as its list of vertices.
using System.Collections.Generic;
using Deswik.Entities;

namespace Deswik.Entities.Cad
{
    public class dwPolyline : BaseEntity
    {
        public List<dwVertex> VertexList { get; } = new List<dwVertex>();
    }
}
