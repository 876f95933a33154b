// Stand-in for FBXExportDLLInterop.FBXExporter (native FBX exporter wrapper, not in this source):
// it collects the meshes handed to it, but the native FBX writer is not here, so Export writes
// no file and reports failure.
using System;
using System.Collections.Generic;

namespace FBXExportDLLInterop
{
    public class FBXExporter
    {
        /// <summary>The number of meshes added so far.</summary>
        public int MeshCount { get; private set; }

        /// <summary>
        /// Adds a mesh: polygons as vertex index lists, points as x, y, z triples, and per
        /// material its ARGB colour (0..1) with the indices of the polygons that use it.
        /// </summary>
        public void AddMesh(string name, List<List<int>> polys, List<double> points, string materialName, List<Tuple<List<double>, List<int>>> argbToPolyIndexMap)
        {
            MeshCount++;
        }

        /// <summary>Writes the scene to the file; the stand-in writes nothing and returns false.</summary>
        public bool Export(string filePath) => false;
    }
}
