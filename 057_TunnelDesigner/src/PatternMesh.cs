using devDept.Eyeshot.Entities;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace TunnelDesigner
{
    /// <summary>
    /// The region a face support covers in the 2D view, kept with the index of the hatch pattern
    /// it is marked with (0 for linings, 1 for loads) so the two kinds can be told apart.
    /// </summary>
    public class PatternMesh : Mesh
    {
        public PatternMesh(Mesh copy, int pattern) : base(copy)
        {
            Pattern = pattern;
        }

        public int Pattern { get; }

        public override object Clone() { return new PatternMesh(this, Pattern); }
    }
}
