/*
 * A field-point node whose points are drawn as a single point cloud. The cloud is built once from
 * the given points and passed to FieldPointNode as the clean entity. Because of that, field-point
 * construction has nothing left to do, and invalidation leaves the cloud in place.
 */
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Serialization;
using devDept.Eyeshot.Translators;

namespace LORRAVIA
{
    public class FieldPointCloudNode : FieldPointNode
    {
        #region Constants
        private const double LABEL_OVERLAP_DISTANCE = 0.15f;
        #endregion

        #region Static Methods
        /// <summary>
        /// Both builders flatten the points into x, y, z float triples, narrowing each coordinate
        /// from double to float, so two points give a six-element array. They differ only in the
        /// cloud type they return, and line weight and colour follow the layer.
        /// </summary>
        public static RFCFastPointCloud GetNewPointCloudEntity(List<Point3D> points)
        {
            float[] vertexList = new float[points.Count * 3];
            for (int i = 0; i < points.Count; i++)
            {
                vertexList[i * 3] = (float)points[i].X;
                vertexList[i * 3 + 1] = (float)points[i].Y;
                vertexList[i * 3 + 2] = (float)points[i].Z;
            }
            return new RFCFastPointCloud(vertexList) { LineWeight = 9, LineWeightMethod = colorMethodType.byLayer, ColorMethod = colorMethodType.byLayer };
        }

        public static FastPointCloud GetNewBasePointCloudEntity(List<Point3D> points)
        {
            float[] vertexList = new float[points.Count * 3];
            for (int i = 0; i < points.Count; i++)
            {
                vertexList[i * 3] = (float)points[i].X;
                vertexList[i * 3 + 1] = (float)points[i].Y;
                vertexList[i * 3 + 2] = (float)points[i].Z;
            }
            return new FastPointCloud(vertexList) { LineWeight = 9, LineWeightMethod = colorMethodType.byLayer, ColorMethod = colorMethodType.byLayer };
        }
        #endregion

        #region Constructors

        /// <summary>
        /// The original entity is null and the cloud serves as the clean entity. Assigning
        /// FieldPoints afterwards also derives CleanFieldPoints from the graph offset.
        /// </summary>
        public FieldPointCloudNode(string uid, string name, List<Point3D> fieldPoints, CAD3DGraph graph,
    bool initializeLater, string role)
            : base(uid, name, null, GetNewBasePointCloudEntity(fieldPoints), graph, initializeLater, role)
        {
            FileLabel = "FieldPointCloudNode";
            FieldPoints = fieldPoints;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The cloud already holds the points, so nothing is built here.
        /// </summary>
        public override void ConstructFieldPoints() { }

        protected override void InvalidateFieldPointVisualizations()
        {
            //Keep the cloud visible when it's invalidated
        }
        #endregion    
    }
}
