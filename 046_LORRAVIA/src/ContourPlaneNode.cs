/*
 * Wraps a ContourPlaneNodeData in a graph node that has a fresh GUID as its identifier, the query
 * role and its own file label. The node does no contour work itself. InvalidateValues and
 * ForceRecompute only fire the InvalidateContours and Recompute delegates that other code
 * attaches, and do nothing while those are unset.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;  // reading and writing functions for several file types
using devDept.Graphics;             // graphics related functions and class
using devDept.Geometry;                 // geometry (point, line, etc.) functions and class
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using Geometry = devDept.Geometry;

namespace LORRAVIA
{
	public class ContourPlaneNode : GeometryNode
	{
        #region Constants
        public const string NodeFileLabel = "ContourPlaneNode";
        #endregion

        #region Events
        /// <summary>
        /// These are public delegate fields, so any holder can replace or clear them with a plain
        /// assignment.
        /// </summary>
        public Action InvalidateContours;
        public Action Recompute;
        #endregion

        #region Properties
        public ContourPlaneNodeData PlaneData
        {
            get
            {
                return _planeData;
            }
        }
        #endregion

        #region Construction and Destruction
        public ContourPlaneNode(string name, CAD3DGraph graph, ContourPlaneNodeData data):
            base(System.Guid.NewGuid().ToString(), name, null, null, graph, false, false)
        {
            _planeData = data;
            Role = CAD3DGraph.QUERY_ROLE;
            FileLabel = NodeFileLabel;
        }
        #endregion

        public void InvalidateValues()
        {
            InvalidateContours?.Invoke();
        }
        public void ForceRecompute()
        {
            Recompute?.Invoke();
        }

        #region Fields
        /// <summary>
        /// Set once in the constructor, while the data object itself stays changeable through its
        /// properties.
        /// </summary>
        private readonly ContourPlaneNodeData _planeData = null;
        #endregion
    }
}
