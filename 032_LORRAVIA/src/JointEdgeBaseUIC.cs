/*
 * Base for commands that assign a joint open/closure condition to selected edges. Execute has the
 * subclass validate and build the LinerBCData, then maps each selected edge to a geometry node.
 * getApplicableNodes indexes the endpoints of edges on the subclass's applicable faces by their
 * owning node, and getEdge2GNs pairs each selected entity- or edge-level piece with a node shared
 * by both of its endpoints. performAction then applies the condition while the project's
 * ActiveOperation holds the command name, which is set back to "Idle" afterwards even when the
 * action fails.
 */
using devDept.Eyeshot.Entities;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using UIC = LORRAVIA.UICommandList;
using devDept.Geometry;
using EntityOperators.Map;

namespace LORRAVIA
{
  public abstract class JointEdgeBaseUIC : UIC.WithSelectionUIC
  {
    protected abstract bool validate(out LinerBCData prop);

    protected abstract bool getUID2GNs(out Dictionary<string, GeometryNode> uid2gns);

    protected abstract bool getApplicableFaces(out HashSet<EntityPiece> faces);

    protected abstract bool performAction(KeyedHashset<EntityPiece, GeometryNode> epc2gns, LinerBCData prop);

    protected JointEdgeBaseUIC(Workspace context, string name, LinerBCType type) : base(context, name, -1) { Type = type; }

    public LinerBCType Type { get; protected set; }

    /// <inheritdoc />
    public override bool CanExecute(object parameter)
    {
      if (base.CanExecute(parameter))
      {
        if (GeomGraph?.External != null)
        {
          // The command is enabled only when the base allows it, the graph has an External object,
          // and at least one selected view item is at ENTITY level.
          return IVIEWs.Any(iview => iview.EntityLevel == EntityLevel.ENTITY);
        }
      }

      return false;
    }

    /// <inheritdoc />
    public override void Execute(object parameter)
    {
      if (!validate(out var prop))
      {
        MessageBox.Show("Error assigning the joint condition");
        return;
      }

      if (!getEdge2GNs(out var epc2gns, out string errmsg))
      {
        MessageBox.Show(errmsg);
        return;
      }

      (this.ICADProj as Project).ActiveOperation = this.CommandName;

      if (!performAction(epc2gns, prop))
      {
        MessageBox.Show("Error assigning the joint condition");
      }

      (this.ICADProj as Project).ActiveOperation = "Idle";
    }

    protected bool getEdge2GNs(out KeyedHashset<EntityPiece, GeometryNode> epc2gns, out string errmsg)
    {
      epc2gns = null;
      errmsg = null;

      if (!getApplicableNodes(out var pt2gns))
      {
        errmsg = "The model does not contain any divided joint surface or interfaces that can be assigned a open/closure condition to the joint nodes.";
        return false;
      }

      epc2gns = new KeyedHashset<EntityPiece, GeometryNode>();
      var savpieces = IVIEWs.OfType<EntityPiece>().Where(pc =>
      {
        if (pc?.Node?.Sub != null)
        {
          if (pc.EntityLevel == EntityLevel.ENTITY || pc.EntityLevel == EntityLevel.EDGE)
          {
            return pc.Node?.UID != null;
          }
        }
        return false;
      });
      foreach (var pc in savpieces)
      {
        // Example: if P0 maps to [A, B] and P1 maps to [B, C], Intersect gives [B] and the edge is
        // paired with B. With several shared nodes, First takes the earliest one in P0's list, and
        // a node repeated in a list counts once. Edges with no shared node are skipped without a
        // message.
        var seg = pc.Node.Sub.GetEdgeSegment(pc.RefID);
        // Both endpoints must be found as dictionary keys, so a match depends on Point3D equality
        // between the selected edge's endpoints and the endpoints collected from the faces.
        if (pt2gns.TryGetValue(seg.P0, out var list0) && pt2gns.TryGetValue(seg.P1, out var list1))
        {
          var com = list0.Intersect(list1);
          if (com.Any())
          {
            epc2gns.Add(pc, com.First());
          }
        }
      }

      if (!epc2gns.Any()) { errmsg = "None of the selected edges is on a joint/interface geometry"; }

      return epc2gns.Any();
    }

    protected bool getApplicableNodes(out Dictionary<Point3D, List<GeometryNode>> pt2gns)
    {
      pt2gns = null;

      if (!getApplicableFaces(out var faces))
      {
        return false;
      }

      pt2gns = new Dictionary<Point3D, List<GeometryNode>>();
      foreach (var pc in faces)
      {
        var eds = pc.GetEdgesOnFace();
        if (eds != null && eds.Any())
        {
          // Each endpoint of each instanced edge on a face maps to that edge's view-independent
          // node; the node is added once per edge, so a list can repeat it.
          foreach (var ed in eds.WhereInstanced())
          {
            var sub = ed.ViewIndependentNode?.Sub;
            if (sub != null)
            {
              var seg = sub.GetEdgeSegment(ed.RefID);
              if (seg?.P0 != null && seg?.P1 != null)
              {
                foreach (var pt in endPoints(seg))
                {
                  if (!pt2gns.TryGetValue(pt, out var list))
                  {
                    pt2gns.Add(pt, list = new List<GeometryNode>());
                  }
                  list.Add(ed.ViewIndependentNode);
                }
              }
            }
          }
        }
      }

      // False when no face yields a usable edge, which getEdge2GNs reports as a model with no
      // joint surface.
      return pt2gns.Any();
    }

    internal static IEnumerable<Point3D> endPoints(Segment3D seg)
    {
      yield return seg.P0;
      yield return seg.P1;
    }
  }
}
