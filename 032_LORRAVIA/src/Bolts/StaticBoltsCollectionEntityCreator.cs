using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Bolts
{
    public static class StaticBoltsCollectionEntityCreator
    {
        public static StaticBoltsCollectionEntity CreateStaticBoltsCollectionEntity(IEnumerable<ImportedBoltGeometryData> boltEntriesData, System.Drawing.Color color, float lineWeight)
        {
            // Each bolt contributes two vertices. An empty input gives an empty but valid entity.
            var vertices = GetBoltsEntityLineVertices(boltEntriesData);
            return new StaticBoltsCollectionEntity(vertices)
            {
                ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity,
                Color = color,
                LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byEntity,
                LineWeight = lineWeight
            };
        }

        public static StaticBoltsCollectionEntity CreateStaticBoltsCollectionEntity(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Transformation transform, System.Drawing.Color color, float lineWeight)
        {
            var entity = CreateStaticBoltsCollectionEntity(boltEntriesData, color, lineWeight);
            // The heads are derived from the vertices, so they are rebuilt after the transform
            // moves them.
            entity.TransformBy(transform);
            entity.SetupBoltHeadVertices();
            return entity;
        }

        /// <summary>
        /// Each Bolt Geometry Data (which represents a entry in a bolts'  line geometry file) consist of 2 points.
        /// iterate through the list of geometry data, get their start and end points, and assign them indices.
        /// </summary>
        /// <param name="boltEntriesData">A given bolt entries list that we want to get the lines' vertices of.</param>
        /// <returns>array of Point3D that represent each bolt entity lines</returns>
        public static Point3D[] GetBoltsEntityLineVertices(IEnumerable<ImportedBoltGeometryData> boltEntriesData)
        {
            // Count() plus the loop below enumerate the input twice, so a lazy source must give
            // the same items both times.
            var vertices = new Point3D[boltEntriesData.Count() * 2];
            int i = 0;
            foreach (var data in boltEntriesData)
            {
                // order matters:
                // remember, each line will take two vertices, so we must include the first and 
                // second vertices before doing the vertex pair.
                vertices[i] = new Point3D(data.StartX, data.StartY, data.StartZ);
                // Bolt n occupies slots 2n and 2n+1, the layout that the head setup and the
                // preview indexing rely on.
                vertices[i + 1] = new Point3D(data.EndX, data.EndY, data.EndZ);
                i += 2;
            }
            return vertices;
        }

    }
}
