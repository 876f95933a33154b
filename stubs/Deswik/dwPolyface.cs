// Stand-in for dwPolyface (outside library not served by any registry): a polyface entity of a
// DUF file, of which the suite reads the list of vertices.
using System.Collections.Generic;
using Deswik.Entities;

namespace Deswik.Entities.Cad
{
    public class dwPolyface : BaseEntity
    {
        public List<dwVertex> VertexList { get; } = new List<dwVertex>();
    }
}
