/*
 * Runs the per-triangle passes over a restored mesh: imprinter grouping always, and mapping back
 * to the original mesh when requested. Both builders are created in the constructor and then fed
 * triangle indices 0 to n-1 by PeformPostProcess.
 */
using System;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;

namespace LORRAVIA.Imprinting
{
    public class PostProcessor
    {
        private readonly Mesh _restored;

        public ToHostMappingBuilder ToHostMapping { get; private set; }
        public ComponentsToMeshIndexBuilder ComponentsToMeshIndexMapping { get; private set; }

        public bool ToHostMappingAvailable => ToHostMapping != null;

        public PostProcessor(Mesh restored,
                             IEnumerable<Mesh> imprinters,
                             bool doToHostMapping = false,
                             Mesh original = null)
        {
            _restored = restored;
            ComponentsToMeshIndexMapping = new ComponentsToMeshIndexBuilder(restored, imprinters);
            
            // The to-host mapping needs the original mesh, so asking for it without one throws at
            // construction.
            if (doToHostMapping)
            {
                if (original == null)
                    throw new ArgumentNullException("Original Mesh cannot be null when doint To-Host-Mapping is required.");

                ToHostMapping = new ToHostMappingBuilder(original, restored);
            }
        }

        public void PeformPostProcess()
        {
            // Going in ascending order matters: ToHostMapping appends one entry per call, so its
            // list position equals the restored triangle index.
            for (int i = 0; i < _restored.Triangles.Length; i++)
            {
                ComponentsToMeshIndexMapping.FindImprinterByIndex(i);

                if (ToHostMappingAvailable)
                    ToHostMapping.FindMappedTriangleOnOriginal(i);
            }
        }
    }
}
