/*
 * Applies one texture to a set of geometry nodes for one stage as an undoable step. A
 * TextureStatus per node UID records the old and new texture ids and coordinates. Do picks an
 * adding process for a node with no texture on the stage and an updating process for one that has
 * a texture. It checks every node before changing any, so an exception during the checks leaves
 * all nodes unchanged. Undo clears nodes that had no texture before and re-applies the old texture
 * on the rest, reusing one TexturesClearAction per node. Two static helpers copy and remap texture
 * coordinates.
 */
using EntityOperators;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Xml.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
   public class ApplyTextureAction : UndoableAction
   {
      private readonly Stage _stage;
      private readonly CAD3DProject _project;

      private readonly IEnumerable<GeometryNode> _nodes;
      private Dictionary<string, TextureStatus> _status;
      private TextureModel _texture;
      /// <summary>
      /// Cached per node UID so the same clear action is reused on later undos and is handed to the
      /// adding process when the action is done again.
      /// </summary>
      private readonly Dictionary<string, TexturesClearAction> _clearActions = new Dictionary<string, TexturesClearAction>();

      public ApplyTextureAction(CAD3DProject project, Stage stage, IEnumerable<GeometryNode> nodes, TextureModel texture, Dictionary<string, TextureStatus> status)
         : this(project, stage, nodes, texture)
      {
         // Copies the dictionary, so adding or removing keys in the caller's map does not change
         // this action, while the TextureStatus objects themselves are shared.
         _status = new Dictionary<string, TextureStatus>(status);
      }

      private ApplyTextureAction(CAD3DProject project, Stage stage, IEnumerable<GeometryNode> nodes, TextureModel texture)
         : base("")
      {
         // An empty set is rejected. The name below uses the node's own name when there is exactly
         // one node, and "nodes" otherwise.
         if (!nodes.Any())
         {
            throw new ArgumentException("Nodes are empty.");
         }
         Name = $"Apply texture on {(nodes.Count() == 1 ? nodes.First().Name : "nodes")}";
         _project = project;
         _stage = stage;
         _texture = texture;
         _nodes = nodes;

         Affects.Add("Mesh", false);
         Affects.Add("Results", false);
      }

      public Dictionary<string, TextureStatus> Status
      {
         get
         {
            return _status;
         }
         set
         {
            // Null or empty input is ignored, and only UIDs already present are updated, so the
            // setter never adds nodes.
            if (value == null || value.Any() == false)
            {
               return;
            }
            foreach (var uidStatusPair in value)
            {
               if (_status.ContainsKey(uidStatusPair.Key))
               {
                  _status[uidStatusPair.Key] = uidStatusPair.Value;
               }
            }

         }
      }

      public TextureModel DefinedTexture
      {
         get
         {
            return _texture;
         }
         set
         {
            _texture = value;
         }
      }
      
      public override bool Do()
      {
         try
         {
            // Check for every node first whether the texture can be applied, then apply it.
            List<INodeTextureApplicable> applicableNodeActions = new List<INodeTextureApplicable>();
            foreach (GeometryNode node in _nodes)
            {
               // Indexing throws KeyNotFoundException for a node that is missing from the status
               // map, and the catch below turns that into a false result.
               INodeTextureApplicable nodeTexureApplicableState = GetApplicableProcess(node, _status[node.UID]);
               if (nodeTexureApplicableState.TextureApplicableOnNode(_project, _stage, _texture.UID))
               {
                  applicableNodeActions.Add(nodeTexureApplicableState);
               }
            }
            
            // Iterate through the applicable node actions and apply the texture on the node
            foreach (INodeTextureApplicable applicableNodeAction in applicableNodeActions)
            {
               applicableNodeAction.OnApplyTextureOnNode(_project, _stage, _texture.UID, false);
            }
         }
         catch (Exception)
         {
            // Any exception returns false. Nodes already handled in the apply loop keep their new
            // texture.
            return false;
         }
         return true;
      }

      public override bool Undo()
      {
         try
         {
            List<GeometryNode> nodesToClearTextureOn = new List<GeometryNode>();
            List<Tuple<UpdatingTextureModelProcess, string>> nodeTexturesToRestore = new List<Tuple<UpdatingTextureModelProcess, string>>();
            // Nodes without a previous texture are cleared, the others get their previous texture back.
            foreach (GeometryNode node in _nodes)
            {
               TextureStatus textureStatus = _status[node.UID];
               // An empty old node-texture id means the node had no texture on this stage before
               // Do, so the node is cleared rather than restored.
               if (string.IsNullOrEmpty(textureStatus.OldNodeTextureID))
               {
                  nodesToClearTextureOn.Add(node);
                  continue;
               }

               UpdatingTextureModelProcess updatingTextureModelProcess = new UpdatingTextureModelProcess(node, textureStatus.OldNodeTextureID, textureStatus);
               // An old texture that fails this check is not restored, and that node keeps what Do
               // set.
               if (updatingTextureModelProcess.TextureApplicableOnNode(_project, _stage, textureStatus.OldTextureID))
               {
                  nodeTexturesToRestore.Add(Tuple.Create(updatingTextureModelProcess, textureStatus.OldTextureID));
               }

            }

            // All checks have finished before any clear or restore runs.
            foreach (GeometryNode nodeToClearTexture in nodesToClearTextureOn)
            {
               ClearTextureOnNode(nodeToClearTexture);
            }

            foreach (Tuple<UpdatingTextureModelProcess, string> nodeTextureToRestore in nodeTexturesToRestore)
            {
               nodeTextureToRestore.Item1.OnApplyTextureOnNode(_project, _stage, nodeTextureToRestore.Item2, true);
            }
         }

         catch (Exception)
         {
         }

         return true;
      }

      public static PointF[] CloneTextureCoordinates(PointF[] coordinates)
      {
         // Null input gives null. Otherwise each point is copied through DeepCopyClone into a new
         // array of the same length.
         return coordinates?.Select(c => CollectionUtil.DeepCopyClone(c)).ToArray();
      }

      private void ClearTextureOnNode(GeometryNode node)
      {
         if (!_clearActions.ContainsKey(node.UID))
         {
            _clearActions.Add(node.UID, new TexturesClearAction(_project, _stage, node));
         }

         TexturesClearAction clearTexturesAction;
         _clearActions.TryGetValue(node.UID, out clearTexturesAction);
         // Runs the cached action's Do each time this node is cleared, including on repeated
         // undos.
         clearTexturesAction?.Do();

         // update the current Node Texture status for the next texture attempt
         TextureStatus textureStatus;
         if (_status.TryGetValue(node.UID, out textureStatus))
         {
            textureStatus.NewTextureID = string.Empty;
            textureStatus.NewNodeTextureID = string.Empty;
         }
      }

      private INodeTextureApplicable GetApplicableProcess(GeometryNode node, TextureStatus status)
      {
         // A missing entry and an empty id both count as no texture on this stage.
         if (!node.NodeTextures.TryGetValue(_stage, out string nodeTextureId) || string.IsNullOrEmpty(nodeTextureId))
         {
            _clearActions.TryGetValue(node.UID, out TexturesClearAction textureClearAction);
            // Passes the clear action if an earlier Undo created one for this node, and null
            // otherwise.
            return new AddingTextureModelProcess(node, status, textureClearAction);
         }

         return new UpdatingTextureModelProcess(node, nodeTextureId, status);
      }

      /// <summary>
      ///  Maps the original texture coordinates into the given extents.
      /// </summary>
      /// <returns>TextureCoordinates for vertices of each triangle</returns>
      public static PointF[] GenerateTextureCoordinatesByMinMax(Point3D max, Point3D min, double startXRatio, double startYRatio, System.Windows.Rect extents,
         PointF[] originalTextureCoords)
      {
         var deltaX = Math.Abs(max.X - min.X);
         var deltaY = Math.Abs(max.Y - min.Y);

         // The result has one entry per input coordinate, in the same order.
         PointF[] textureCoordinates = new PointF[originalTextureCoords.Length];

         // determine start point from the passed texture coordinates values.
         float texX_min = originalTextureCoords.Min(e => e.X);
         // The bounding box of the original coordinates is the source range that gets mapped into
         // extents.
         float texX_max = originalTextureCoords.Max(e => e.X);

         float texY_min = originalTextureCoords.Min(e => e.Y);
         float texY_max = originalTextureCoords.Max(e => e.Y);

         // use the original coordinates and redefine
         for (int i = 0; i < originalTextureCoords.Length; ++i)
         {
            // transform the original texture points to the new coordinates, so that we redefine the new texture 
            System.Windows.Point index = QuickTransform.ConvertToReal(new System.Windows.Point(originalTextureCoords[i].X - texX_min, originalTextureCoords[i].Y - texY_min),
               extents, texX_max - texX_min, texY_max - texY_min);
            // Example: original X values from 0.2 to 0.6 give a width of 0.4, so a point at 0.4
            // reaches ConvertToReal as 0.2, half that width. Where it lands depends on how
            // ConvertToReal scales into extents.
            textureCoordinates[i].X = (float)index.X;
            textureCoordinates[i].Y = (float)index.Y;
         }

         return textureCoordinates;
      }
   }

   /// <summary>
   /// Per-node record of the texture before and after Do. The ids default to empty strings, which
   /// Undo reads as no previous texture, and the coordinate arrays default to null.
   /// </summary>
   public class TextureStatus
   {
      public string NewNodeTextureID { get; set; } = "";
      public string NewTextureID { get; set; } = "";

      public PointF[] NewTextureCoordinates { get; set; }

      public string OldNodeTextureID { get; set; } = "";
      public string OldTextureID { get; set; } = "";

      public PointF[] OldTextureCoordinates { get; set; }
   }
}
