/*
 * Resamples a polyline into a given number of points spaced evenly by path length. It walks a
 * running offset vector from the first vertex, one segment after another. On the way it records in
 * an OutlineSampleVertexMapping which original vertices were passed after each sample, so the
 * outline's corners between samples can be recovered.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public static class DiscretizePolylineExts
    {
        /// <summary>
        /// Fewer than two vertices give null and a null mapping; a count of 1 gives only the first
        /// vertex and 0 an empty list.
        /// </summary>
        public static List<Point3D> SamplePath(this List<Point3D> pathOutline, int numSamplesToGenerate, out OutlineSampleVertexMapping mapping)
        {
            mapping = null;
            if(pathOutline.Count < 2)
            {
                return null;
            }

            List<Point3D> newPathSamples = new List<Point3D>(numSamplesToGenerate);
            LinearPath linearPath = new LinearPath(pathOutline);
            mapping = new OutlineSampleVertexMapping();
            // With two samples only the endpoints are kept, and every interior vertex is mapped to
            // sample 0.
            if (numSamplesToGenerate == 2)
            {
                newPathSamples.Add(pathOutline.First());
                newPathSamples.Add(pathOutline.Last());
                if (pathOutline.Count > 2)
                {
                    mapping.AddOutlineVertices(0, pathOutline.GetRange(1, pathOutline.Count - 2));
                }
                return newPathSamples;
            }

            // Example: for (0,0,0),(3,0,0),(3,4,0) and three samples the step is 7/2 = 3.5. The
            // first step overshoots segment 0 by 0.5, so the offset is pulled back to (3,0,0),
            // that vertex is mapped to sample 0, and the offset moves 0.5 along segment 1. The
            // samples are (0,0,0), (3,0.5,0) and (3,4,0).
            double idealLineSegmentLength = linearPath.GetPathLength() / (numSamplesToGenerate - 1);
            Vector3D currentDistance = new Vector3D(0, 0, 0);
            double segmentRemainder = 0;
            int currentSegment = 0;
            while (numSamplesToGenerate > 0)
            {
                Point3D newPoint = linearPath.Vertices.First() + currentDistance;
                newPathSamples.Add(newPoint);
                numSamplesToGenerate -= 1;
                if (numSamplesToGenerate == 0)
                {
                    break;
                }
                segmentRemainder += idealLineSegmentLength;
                currentDistance += idealLineSegmentLength * linearPath.GetSegmentUnitVector(currentSegment);
                // The small tolerance keeps rounding error at the final vertex from stepping
                // currentSegment past the last segment. A step longer than several short segments
                // crosses each in turn and maps every passed vertex to the same sample.
                while (segmentRemainder - linearPath.GetSegmentLength(currentSegment) > 1.490116119385e-8)
                {
                    segmentRemainder -= linearPath.GetSegmentLength(currentSegment);
                    currentDistance -= segmentRemainder * linearPath.GetSegmentUnitVector(currentSegment);
                    currentSegment += 1;
                    mapping.AddOutlineVertex(newPathSamples.Count - 1, pathOutline[currentSegment]);
                    currentDistance += segmentRemainder * linearPath.GetSegmentUnitVector(currentSegment);
                }
            }

            return newPathSamples;
        }
    }
    /// <summary>
    /// Maps a sample index to the outline vertices that lie between that sample and the next one.
    /// </summary>
    public class OutlineSampleVertexMapping
    {
        private Dictionary<int, List<Point3D>> _mapping;
        public OutlineSampleVertexMapping()
        {
            _mapping = new Dictionary<int, List<Point3D>>();
        }

        public void AddOutlineVertex(int sampleIndex, Point3D outlineVertex)
        {
            if(_mapping.TryGetValue(sampleIndex, out var verticesInSample)){
                verticesInSample.Add(outlineVertex);
            }else{
                _mapping.Add(sampleIndex, new List<Point3D>() { outlineVertex });
            }
        }

        public void AddOutlineVertices(int sampleIndex, List<Point3D> outlineVertices)
        {
            if (_mapping.TryGetValue(sampleIndex, out var verticesInSample))
            {
                verticesInSample.AddRange(outlineVertices);
            } else {
                // Stores the caller's list itself, so later additions for this index also change
                // that list.
                _mapping.Add(sampleIndex, outlineVertices);
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, or null when no vertex follows that sample.
        /// </summary>
        public List<Point3D> GetOutlineVerticesAfter(int sampleIndex)
        {
            if (_mapping.TryGetValue(sampleIndex, out var outlineVertices))
            {
                return outlineVertices;
            }
            return null;
        }

        public Dictionary<int, List<Point3D>> GetInternalMapping()
        {
            return _mapping;
        }
    }
}
