using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using LORRAVIA;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility = devDept.Geometry.Utility;
using DFN3DModel;
using devDept.Eyeshot.Translators;
using System.IO.Compression;

namespace RS3
{
  /// <summary>
  /// An undoable action that applies a DFN to the model
  /// </summary>
  public partial class ApplyDFNAction : UndoableAction, IAsyncAction
  {
    RFCBackgroundWorker _bw;
    RS3Project _proj;
    DFNApplicationSettings _dfn_settings;
    IReadOnlyList<DFNData> _dfn_data;
    IList<DFNSetNode> _DFNSubTree;
    public ApplyDFNAction(RS3Project proj, DFNApplicationSettings dfn_args, IReadOnlyList<DFNData> dfn_data)
      : base("Apply DFN")
    {
      _proj = proj;
      _dfn_settings = dfn_args;
      _dfn_data = dfn_data;
      Log = "";
      this.Affects.Add("Mesh", true);
      this.Affects.Add("Results", true);
    }
    public override bool Do()
    {
      bool ok = false;
      Log = "";
      // A first run creates the subtree; later runs add the same stored nodes back into the graph.
      if (_DFNSubTree == null)
      {
        // Add dfn operation establishes spatial reference through UI, so it runs on the GUI thread if possible
        RFCBackgroundWorker.RunOnGUIIfPossible(() =>
        { _DFNSubTree = _proj.RS3ModelGraph.addDFN(_dfn_settings, _dfn_data); }, _bw);
        ok = _DFNSubTree != null;
      }
      else
      {
        // The nodes are added back all together, and their visibility is then set one node at a
        // time below.
        ok = _proj.RS3ModelGraph.addExistingNodes(_DFNSubTree.Cast<CAD3DNode>());

        // foreach to avoid redrawing using the first visibility toggle
        foreach (DFNSetNode n in _DFNSubTree)
        {
          // using isvisible and isvisibleoverride so as to avoid an unnecessary coalesce when the geometry visibility is changed here
          n.IsVisibleOverride = false;
        }

        if (!ok)
        {
          Log = "Unable to add dfn";
        }
      }
      return ok;
    }
    public override bool Undo()
    {
      Log = "";
      bool ok = true;
      // Undo assumes that Do has already created the subtree; each set is removed from the graph
      // separately.
      foreach (DFNSetNode n in _DFNSubTree)
      {
        ok &= _proj.RS3ModelGraph.removeSubTreeFromGraph(n);
      }

      if (!ok)
      {
        Log = "Failed to remove DFN";
      }
      return ok;
    }

    public RFCBackgroundWorker Worker
    {
      get
      {
        return _bw;
      }
      set
      {
        _bw = value;
      }
    }
    /// <summary>
    /// This is the same creation step as in Do, only without dispatching to the GUI thread.
    /// </summary>
    void AddDFNSubTree()
    {
      _DFNSubTree = _proj.RS3ModelGraph.addDFN(_dfn_settings, _dfn_data);
    }
  }

  /// <summary>
  /// Class that represents an x-y data set with the time in the x position
  /// </summary>
  public class TransientPoint
  {
    /// <summary>
    /// There is no check on order or range, so a series may hold negative or unsorted times.
    /// </summary>
    private double time_;

    private double value_;

    public double time
    {
      get
      {
        return time_;
      }
      set
      {
        time_ = value;
      }
    }
    public double value
    {
      get
      {
        return value_;
      }
      set
      {
        value_ = value;
      }
    }

    public TransientPoint()
    {
      time = 0.0;
      value = 0.0;
    }

    public TransientPoint(double time_, double value_)
    {
      time = time_;
      value = value_;
    }

    public TransientPoint(TransientPoint b)
    {
      time = b.time;
      value = b.value;
    }
  }
}
