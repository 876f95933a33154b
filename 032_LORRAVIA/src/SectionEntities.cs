/*
 * Pairs two read-only sequences of Eyeshot entities, meshes and outlines. The parameterless
 * constructor sets both to empty sequences, so a default instance enumerates as empty.
 */
using devDept.Eyeshot.Entities;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class SectionEntities
    {
        public readonly IEnumerable<Entity> meshes;
        public readonly IEnumerable<Entity> outlines;

        public SectionEntities()
        {
            this.meshes = System.Linq.Enumerable.Empty<Entity>();
            this.outlines = System.Linq.Enumerable.Empty<Entity>();
        }

        public SectionEntities(IEnumerable<Entity> m, IEnumerable<Entity> lines)
        {
            this.meshes = m;
            this.outlines = lines;
        }
    }
}
