/*
 * Applies a load boundary condition to geometry nodes as an undoable graph edit. Do first removes
 * an optional load being replaced. On its first run it creates the load operation node through the
 * model graph's AddLoad and registers its property data; on later runs it reinstalls the node it
 * made before. Undo removes that node and then reinstalls the replaced load. RemovePrevLoad and
 * ReinstallPrevLoad mirror each other over the graph, the magnitude map, the project's property
 * data and the hidden parent nodes.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;
using Serilog;
using System.Collections.Generic;
using System.Windows;
using DFN3DModel;
using Utility = devDept.Geometry.Utility;

namespace RS3
{
  /// <summary>
  /// An undoable action representing the application of a load BC to a set of geometry nodes 
  /// </summary>
  public class AddLoadAction : UndoableAction
  {
    BCApplicationWizardParameters _params;
    private GeometryNode _imprint_operand = null;
    /// <summary>
    /// After the first successful Do, the UIDs of these nodes are copied into
    /// _params.geom_node_ids.
    /// </summary>
    private List<GeometryNode> _imprint_operand0 = null;
    private LoadOperationNode _replacement_node;
    private RS3Project _project;
    private List<GeometryNode> _parentNodes;
    private IList<EntityPiece> _faces;
    private IList<EntityPiece> _edges;
    private IList<EntityPiece> _vertices;
    private RS3LoadConditions _appliedProperty;
    private LORRAVIA.BoundaryApplicationDuration _duration;
    /// <summary>
    /// Null until the first successful Do and kept after that, so a redo reinstalls this same node
    /// instead of building a new one.
    /// </summary>
    private OperationNode _newNode;
    public OperationNode op_node { get { return _newNode; } }

    public AddLoadAction(RS3Project project, IEnumerable<GeometryNode> parentNodes, IList<EntityPiece> faces, IList<EntityPiece> edges, IList<EntityPiece> vertices,
      RS3LoadConditions appliedProperty, LORRAVIA.BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_operand0 = null,
      BCApplicationWizardParameters params_ = null, LoadOperationNode replacement_node_ = null)
      : base("Add Load")
    {
      _params = params_;
      _imprint_operand = imprint_operand;
      _imprint_operand0 = imprint_operand0;
      _replacement_node = replacement_node_;
      _project = project;
      _parentNodes = new List<GeometryNode>(parentNodes);
      _faces = faces;
      _edges = edges;
      _vertices = vertices;
      _appliedProperty = appliedProperty;
      _duration = duration;
      _newNode = null;

      // An imprint operand marks the mesh as affected; results are marked affected in both
      // branches.
      if (_imprint_operand != null)
      {
        this.Affects.Add("Mesh", true);
        this.Affects.Add("Results", true);
      }
      else
      {
        this.Affects.Add("Mesh", false);
        this.Affects.Add("Results", true);
      }
    }

    /// <summary>
    /// Calls "Remove" on each child, drops the load's magnitude entry and subtree, and removes its
    /// property data. It also removes parents flagged hide_from_visibility_tree, which
    /// ReinstallPrevLoad adds back.
    /// </summary>
    private bool RemovePrevLoad(LoadOperationNode old_load)
    {
      bool ok = true;
      Log = "";

      foreach (var n in old_load.Children)
      {
        (n as LoadGeometryNode).Call("Remove", null);
      }

      _project.RS3ModelGraph.Magnitudes.Remove(old_load.UID);
      ok = _project.RS3ModelGraph.removeSubTreeFromGraph(old_load);

      RS3LoadConditions old_loadCond = old_load.AppliedProperty as RS3LoadConditions;
      if (old_loadCond != null)
      {
        ok &= _project.RemovePropertyData(old_loadCond);
      }
      // Only hidden helper parents go with the load; ordinary geometry parents stay in the graph.
      foreach (var n in old_load.Parents)
      {
        if ((n as GeometryNode)?.hide_from_visibility_tree ?? false)
        {
          ok &= _project.RS3ModelGraph.removeSubTreeFromGraph(n as GeometryNode);
        }
      }

      // Scale factors are recomputed after the magnitude entry is gone, so they reflect only the
      // loads that remain.
      _project.RS3ModelGraph.computeScaleFactors(true);

      return ok;
    }

    /// <summary>
    /// Hidden parents are re-added before the load node itself. The magnitude entry is rebuilt from
    /// greatestMagnitude(true), and scale factors are recomputed last.
    /// </summary>
    private bool ReinstallPrevLoad(LoadOperationNode old_load)
    {
      bool ok = true;
      // some property parents, like nodal neighborhood, are not added to the graph upon loading project
      // because they serve no meaning during recovery. Their children however are intact so we should restore the node
      foreach (var n in old_load.Parents)
      {
        if ((n as GeometryNode)?.hide_from_visibility_tree ?? false)
        {
          ok &= _project.RS3ModelGraph.addExistingNode(n);
        }
      }
      ok &= _project.RS3ModelGraph.addExistingNode(old_load);
      RS3LoadConditions loadCond = old_load.AppliedProperty as RS3LoadConditions;
      if (loadCond != null)
      {
        ok &= _project.AddPropertyData(loadCond);
      }
      _project.RS3ModelGraph.Magnitudes[old_load.UID] = loadCond.greatestMagnitude(true);
      _project.RS3ModelGraph.computeScaleFactors(true);

      return ok;
    }

    public override bool Do()
    {
      bool ok = true;

      Log = "";
      // The replaced load is removed before the new one is added, so the two never coexist in the
      // graph.
      if (_replacement_node != null)
      {
        //some loads cannot be applied on top of each other, so the old load is removed first
        ok &= RemovePrevLoad(_replacement_node);
      }
      if (_newNode == null)
      {
        _newNode = _project.RS3ModelGraph.AddLoad(_parentNodes, _faces, _edges, _vertices, _appliedProperty, _duration, _imprint_operand, _imprint_operand0, _params);
        if (_newNode == null)
        {
          ok = false;
          // With parents A and B, the log reads "Failed to apply X on\n\tA\tB".
          Log = "Failed to apply " + _appliedProperty.Name + " on\n";
          foreach (var node in _parentNodes)
          {
            Log += "\t" + node.Name;
          }
        }
        else
        {
          _project.AddPropertyData(_appliedProperty);
          if (_imprint_operand0 != null)
          {
            _params.geom_node_ids.Clear();
            foreach (var g in _imprint_operand0)
            {
              _params.geom_node_ids.Add(g.UID);
            }
            // An empty operand list stores the not_direct_host marker, so geom_node_ids is never
            // left empty here.
            if (_imprint_operand0.Count == 0)
            {
              _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
            }
          }
        }
      }
      else
      {
        // On a redo, the node created by the first Do is reinstalled.
        ok &= ReinstallPrevLoad(_newNode as LoadOperationNode);
        if (!ok)
        {
          Log = "Failed to apply " + _appliedProperty.Name + " on\n";
          foreach (var node in _parentNodes)
          {
            Log += "\t" + node.Name;
          }
        }
      }
      return ok;
    }
    /// <summary>
    /// Reverses Do in the opposite order: the new load comes out before the replaced load is
    /// reinstalled.
    /// </summary>
    public override bool Undo()
    {
      bool ok = true;
      Log = "";

      if (_newNode != null)
      {
        ok &= RemovePrevLoad(_newNode as LoadOperationNode);
      }

      if (_replacement_node != null)
      {
        ok &= ReinstallPrevLoad(_replacement_node);
      }

      if (!ok)
      {
        Log += " Failed to remove " + _newNode.Name;
      }

      return ok;
    }
  }
}
