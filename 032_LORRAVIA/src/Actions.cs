/*
 * Implements undoable actions that add nodes to a CAD3DGraph: imported window geometry, point
 * cloud data, displayed seismic data and Sensemetrics files. Each action's first Do builds its
 * node or nodes through the graph or the geometry importer and keeps them. Later Do calls re-add
 * those same kept nodes instead of building new ones, and Undo removes them again with
 * removeSubTreeFromGraph. Every Do and Undo reports success as a bool and leaves a message in Log,
 * empty or describing the failure.
 */
using AlphaFS = Alphaleonis.Win32.Filesystem;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators;
using LORRAVIA.Model;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LORRAVIA
{
  /// <summary>
  /// Action to import window geometry
  /// </summary>
  public class ImportWindowGeomAction : ImportGeometryActionBase
  {
    CAD3DGraph _graph;
    string _file;
    Entity[] _entities;
    string[] _roles;
    string[] _names;

    IList<PrimitiveGeomNode> _newNodes;

    /// <summary>
    /// The action's display name uses only the file-name part of the path, so a file at
    /// C:\data\win.dxf gives "Import Geometry from win.dxf"; the roles are also handed to the base
    /// class.
    /// </summary>
    public ImportWindowGeomAction(CAD3DGraph graph, string file, Entity[] entities, string[] names, string[] roles) : base(graph,roles,"Import Geometry from " + Alphaleonis.Win32.Filesystem.Path.GetFileName(file))
    {
      _graph = graph;
      _file = file;
      _entities = entities;
      _names = names;
      _roles = roles;
      _newNodes = null;
    }

    public override bool Do()
    {
      bool ok = false;

      // The importer assigns _newNodes through its out parameter, so after the first call this
      // branch runs again only if the importer left the list null.
      if (_newNodes == null)
      {
        var proj = _graph.StagedProject as Project;
        // The begin and end calls always bracket the first import; the re-add branch and Undo
        // bracket their loops only when the graph asks for it for the node count.
        _graph.beginLongNodeListOperation();
        ok = GeometryImporter.importWindowGeometry(proj, _graph, _file, _entities, _names, _roles,
            out _newNodes, out string output, true);
        _graph.endLongNodeListOperation();
        Log = output;
      }
      else
      {
        ok = true;
        Log = "";
        // The same flag decides both the begin and the end call, so end is called exactly when
        // begin was.
        var beginRangeOp = _graph.getShouldBeginLongNodeListOperation(_newNodes.Count);
        if (beginRangeOp)
        {
          _graph.beginLongNodeListOperation();
        }
        foreach (var node in _newNodes)
        {
          // Because the loop breaks at the first failure, ok is true on entry to each pass; nodes
          // added before the failure stay in the graph and Log names only the failing node.
          ok = ok && _graph.addExistingNode(node);
          if (!ok)
          {
            Log = "Failed to add " + node.Name;
            break;
          }
        }
        if (beginRangeOp)
        {
          _graph.endLongNodeListOperation();
        }
      }

      return ok;
    }

    public override bool Undo()
    {
      bool ok = true;
      Log = "";
      var beginRangeOp = _graph.getShouldBeginLongNodeListOperation(_newNodes.Count);
      if (beginRangeOp)
      {
        _graph.beginLongNodeListOperation();
      }
      // Nodes are removed in the reverse of their insertion order. Because _newNodes is typed as
      // IList, Reverse here is the LINQ extension, which yields a reversed sequence and leaves the
      // stored list unchanged for the next redo.
      foreach (var node in _newNodes.Reverse())
      {
        ok = ok && _graph.removeSubTreeFromGraph(node, null);
        if (!ok)
        {
          Log = "Failed to remove " + node.Name;
          break;
        }
      }
      if (beginRangeOp)
      {
        _graph.endLongNodeListOperation();
      }

      return ok;
    }

    /// <summary>
    /// The newly created GeometryNode
    /// </summary>
    public IList<PrimitiveGeomNode> NewNodes
    {
      // Null until Do has run the importer.
      get { return _newNodes; }
    }

  }

  /// <summary>
  /// Action to import point cloud
  /// </summary>
  public class ImportPointCloudDataAction : UndoableAction
  {
    private string _unit;
    CAD3DGraph _graph;
    Point4D[] _unfilteredLocationsAndValues;
    double _filteredMin;
    double _filteredMax;
    string _nodeName;
    string _dataTitle;
    string _dataType;
    DateTime? _startDate;
    DateTime? _endDate;

    DigitalTerrainModelNode _newNode;

    public ImportPointCloudDataAction(string name, CAD3DGraph graph, Point4D[] unfilteredLocationsAndValues, double filteredMin, double filteredMax, string nodeName, string dataTitle, string dataType, DateTime? startDate, DateTime? endDate, string unit = "") : base(name)
    {
      _graph = graph;
      _unfilteredLocationsAndValues = unfilteredLocationsAndValues;
      _filteredMin = filteredMin;
      _filteredMax = filteredMax;
      _nodeName = nodeName;
      _dataTitle = dataTitle;
      _dataType = dataType;
      _startDate = startDate;
      _endDate = endDate;
      _newNode = null;
      _unit = unit;

      Affects.Add("Mesh", false);
      Affects.Add("Results", false);
    }

    public override bool Do()
    {
      bool ok = false;

      // On the first Do, a null or empty array fails with "No data." and a null node from the
      // graph fails too; both leave _newNode null, so a later Do tries to create it again.
      if (_newNode == null)
      {
        ok = false;
        if (_unfilteredLocationsAndValues == null || _unfilteredLocationsAndValues.Length == 0)
        {
          Log = "No data.";
        }
        else
        {
          _newNode = _graph.addPointCloudData(_unfilteredLocationsAndValues, _filteredMin, _filteredMax, _nodeName, _dataTitle, _dataType, _startDate, _endDate, _unit);
          if (_newNode == null)
          {
            Log = "Failed to add point cloud data.";
          }
          else
          {
            ok = true;
          }
        }
      }
      else
      {
        // On redo the node built earlier is re-added as it is; the stored points are not passed to
        // the graph again.
        ok = true;
        Log = "";
        ok = ok && _graph.addExistingNode(_newNode);
        if (!ok)
        {
          Log = "Failed to add " + _newNode.Name;
        }
      }

      return ok;
    }

    public override bool Undo()
    {
      int numChanges = 1;
      Log = "";
      // Removes the node together with its subtree.
      bool ok = numChanges > 0 && _graph.removeSubTreeFromGraph(_newNode, null);
      if (!ok)
      {
        Log = "Failed to remove " + _newNode.Name;
      }

      return ok;
    }



  }

  public class DisplaySeismicDataAction : UndoableAction
  {
    CAD3DGraph _graph;
    string _nodeName;

    SeismicDataNode _newNode;
    SeismicData _nodeData;

    public DisplaySeismicDataAction(CAD3DGraph graph, SeismicData nodeData, string nodeName) : base("Display Seismic Data")
    {
      _graph = graph;
      _nodeName = nodeName;
      _newNode = null;
      _nodeData = nodeData;
      // These display flags are written into the caller's SeismicData object at construction,
      // before Do runs: clusters shown, points contoured, clusters not contoured.
      _nodeData.ClustersShouldBeShown = true;
      _nodeData.ContourClusters = false;
      _nodeData.ContourPoints = true;
      Affects.Add("Mesh", false);
      Affects.Add("Results", false);
    }

    public override bool Do()
    {
      bool ok = false;

      if (_newNode == null)
      {
        ok = false;
        // A null or empty filtered list fails without touching the graph; the failure message
        // below reuses the point-cloud wording.
        if (_nodeData.FilteredLocationsAndValues == null || _nodeData.FilteredLocationsAndValues.Count <= 0)
        {
          Log = "No data.";
        }
        else
        {
          _newNode = _graph.addSeismicPointData(_nodeName, _nodeData);
          if (_newNode == null)
          {
            Log = "Failed to add point cloud data.";
          }
          else
          {
            ok = true;
          }
        }
      }
      else
      {
        ok = true;
        Log = "";
        ok = ok && _graph.addExistingNode(_newNode);
        if (!ok)
        {
          Log = "Failed to add " + _newNode.Name;
        }
      }

      return ok;
    }

    public override bool Undo()
    {
      int numChanges = 1;
      Log = "";
      bool ok = numChanges > 0 && _graph.removeSubTreeFromGraph(_newNode, null);
      if (!ok)
      {
        Log = "Failed to remove " + _newNode.Name;
      }

      return ok;
    }
  }

  public class ImportSensemetricsDataAction : UndoableAction
  {
    CAD3DGraph _graph;
    string[] _files;

    DigitalTerrainModelNode _newNode;

    public ImportSensemetricsDataAction(CAD3DGraph graph, string[] files) : base("Import Sensemetrics Data")
    {
      _graph = graph;
      _files = files;
      _newNode = null;

      Affects.Add("Mesh", false);
      Affects.Add("Results", false);
    }

    public override bool Do()
    {
      bool ok = false;

      if (_newNode == null)
      {
        ok = false;
        // A null or empty file list fails without touching the graph; otherwise the new node is
        // always named "Sensemetrics Data".
        if (_files == null || _files.Length == 0)
        {
          Log = "No files.";
        }
        else
        {
          _newNode = _graph.addSensemetricsData(_files, "Sensemetrics Data");
          if (_newNode == null)
          {
            Log = "Failed to add Sensemetrics data.";
          }
          else
          {
            ok = true;
          }
        }
      }
      else
      {
        ok = true;
        Log = "";
        ok = ok && _graph.addExistingNode(_newNode);
        if (!ok)
        {
          Log = "Failed to add " + _newNode.Name;
        }
      }

      return ok;
    }

    public override bool Undo()
    {
      int numChanges = 1;
      Log = "";
      bool ok = numChanges > 0 && _graph.removeSubTreeFromGraph(_newNode, null);
      if (!ok)
      {
        Log = "Failed to remove " + _newNode.Name;
      }

      return ok;
    }



  }
}
