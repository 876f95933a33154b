/*
 * A surface-query node for the material region view that keeps the stored region polygons in step
 * with the graph's global offset. When that offset changes, it walks every material layer, region
 * and polygon of the project and shifts each point by the difference between the old and new
 * offsets. Only the X and Y of the 3D offset are used.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using Rocfall3;
using LORRAVIA;
using System.Drawing;
using System.Xml.Linq;

namespace Rocfall3
{
    public class MaterialRegionNode : SurfaceQueryNode
    {
        public const string NodeFileLabel = "MaterialRegionNode";

        #region Constructor
        public MaterialRegionNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, label, graph, -1, false, initializeLater)
        {
            FileLabel = NodeFileLabel;
        }

        #endregion Constructor

        #region CADNode overrides

        /// <summary>
        /// Mesh intersection does nothing for this node.
        /// </summary>
        public override void IntersectWithMesh()
        {
        }

        #endregion CADNode overrides

        #region Public Properties
        public string Name => "Material Region View";
        #endregion Public Properties

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.OnGraphGlobalOffsetChanged(sender, args);

            // Worked example: with old offset (100, 50), new offset (120, 50) and point (10, 5),
            // adding the old offset gives (110, 55) and subtracting the new one gives (-10, 5). If
            // the old or new value is not a Vector3D, that half of the shift is skipped.
            if (args.PropertyName == CAD3DGraph.GLOBAL_OFFSET)
            {
                var layers = (this._stagedProject as Rocfall3Project).MaterialLayers;
                Vector2D oldGlobalOffset = null;
                if (args.OldValue is Vector3D ogo) oldGlobalOffset = new Vector2D(ogo.X, ogo.Y);

                Vector2D newGlobalOffset = null;
                if (args.NewValue is Vector3D ngo) newGlobalOffset = new Vector2D(ngo.X, ngo.Y);

                for (int i = 0; i < layers.Count; i++)
                {
                    foreach (var r in layers[i].regionList)
                    {
                        foreach(var p in r.polyList)
                        {
                            for(int j = 0; j < p.points.Count; j++)
                            {
                                if (oldGlobalOffset != null) p.points[j] += oldGlobalOffset;
                                if (newGlobalOffset != null) p.points[j] -= newGlobalOffset;
                            }
                        }
                    }
                }
            }
        }
    }
}
