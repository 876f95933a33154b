/*
 * Turns a sequence of bolt geometry records into one PreviewedBoltsCollectionEntity. Each record
 * becomes two consecutive vertices and two matching colours, so the record at position i fills
 * slots 2i and 2i+1 in both arrays. A null record keeps its position as a zero-length segment with
 * the invalid (transparent) colour, which the entity leaves out when drawing. The second overload
 * applies a transformation after the entity is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA.Bolts
{
    public class PreviewBoltsCollectionEntityCreator
    {
        public static PreviewedBoltsCollectionEntity CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color entityColor)
        {
            // Null entries (invalid rows) sit on the first valid bolt's start, so they never stretch
            // the bounding box.
            var firstValid = boltEntriesData.FirstOrDefault(entry => entry != null);
            // If no entry is valid, the origin is used as the filler point instead.
            var linePoints = GetBoltsEntityLineVertices(boltEntriesData, firstValid != null ? CreatePointsFromBoltGeometryData(firstValid).startPoint : Point3D.Origin);
            var vertexColors = GetBoltsEntityLinesVertexColors(boltEntriesData, entityColor);

            var boltsCollectionEntity = new PreviewedBoltsCollectionEntity(linePoints, vertexColors);
            return boltsCollectionEntity;
        }


        /// <summary>
        /// The entity is built in its own coordinates first and then moved as a whole by the
        /// transformation.
        /// </summary>
        public static PreviewedBoltsCollectionEntity CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color entityColor, devDept.Geometry.Transformation transform)
        {
            var boltsCollectionEntity = CreatePreviewedBoltsCollectionEntityFromBoltsGeometryData(boltEntriesData, entityColor);
            boltsCollectionEntity.TransformBy(transform);
            return boltsCollectionEntity;
        }

        private static Point3D[] GetBoltsEntityLineVertices(IEnumerable<ImportedBoltGeometryData> boltEntriesData)
        {
            var linePoints = new Point3D[boltEntriesData.Count() * 2];
            var lineArrIndex = 0;
            foreach (var entry in boltEntriesData)
            {
                var (startPoint, endPoint) = CreatePointsFromBoltGeometryData(entry);
                linePoints[lineArrIndex] = startPoint;
                linePoints[lineArrIndex + 1] = endPoint;
                lineArrIndex += 2;
            }
            return linePoints;
        }

        /// <summary>
        /// Example: entries [A, null, B] with filler d give six vertices: A.start, A.end, d, d,
        /// B.start, B.end.
        /// </summary>
        public static Point3D[] GetBoltsEntityLineVertices(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Point3D defaultPt)
        {
            // The sequence is enumerated twice (Count, then foreach), so it must yield the same
            // items in the same order each time.
            var linePoints = new Point3D[boltEntriesData.Count() * 2];
            var lineArrIndex = 0;
            foreach (var entry in boltEntriesData)
            {
                if (entry != null)
                {
                    var (startPoint, endPoint) = CreatePointsFromBoltGeometryData(entry);
                    linePoints[lineArrIndex] = startPoint;
                    linePoints[lineArrIndex + 1] = endPoint;
                }
                else
                {
                    linePoints[lineArrIndex] = defaultPt;
                    linePoints[lineArrIndex + 1] = defaultPt;
                }

                lineArrIndex += 2;
            }
            return linePoints;
        }

        /// <summary>
        /// Produces a colour array parallel to the vertex array: a null entry gets InvalidColor on
        /// both of its slots, and any other entry gets propColor.
        /// </summary>
        public static Color[] GetBoltsEntityLinesVertexColors(IEnumerable<ImportedBoltGeometryData> boltEntriesData, Color propColor)
        {
            var vertexColors = new Color[boltEntriesData.Count() * 2];
            var vertexColorsArrIndex = 0;
            foreach (var entry in boltEntriesData)
            {
                // A transparent slot is what FinalizeDrawers treats as hidden, so null entries are
                // left out of the drawn lines.
                var colorForBolt = entry != null ? propColor : PreviewedBoltsCollectionEntity.InvalidColor;
                vertexColors[vertexColorsArrIndex] = colorForBolt;
                vertexColors[vertexColorsArrIndex + 1] = colorForBolt;
                vertexColorsArrIndex += 2;
            }
            return vertexColors;
        }

        /// <summary>
        /// Maps the six coordinates of a record onto start and end points; it is called here only
        /// with non-null records.
        /// </summary>
        private static (Point3D startPoint, Point3D endPoint) CreatePointsFromBoltGeometryData(ImportedBoltGeometryData bolt)
        {
            var startPt = new Point3D(bolt.StartX, bolt.StartY, bolt.StartZ);
            var endPt = new Point3D(bolt.EndX, bolt.EndY, bolt.EndZ);
            return (startPt, endPt);
        }
    }
}
