using System;
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Rocfall3
{
  /// <summary>
  /// Reads saved graph nodes for the Rocfall3 model. Node types the base reader recognises are
  /// handled there first; this class only builds the Rocfall3-specific node types. Each loader
  /// reads the shared node fields first, then its own extra fields in a fixed order, then builds
  /// the node through the project's GUI action handler.
  /// </summary>
  public class Rocfall3NodeReader : LORRAVIA.NodeReader
  {
    /// <summary>
    /// Typed view of the base reader's project; it is null if that project is not a
    /// Rocfall3Project. Only the barrier results loader uses it.
    /// </summary>
    public Rocfall3Project RocFall3Project => project as Rocfall3Project;

    public Rocfall3NodeReader(LORRAVIA.Project project_) : base(project_)
    {
    }

    ~Rocfall3NodeReader() { }

    /// <summary>
    /// Supplies the Rocfall3 root label when the caller passes null. A label given by the caller is
    /// passed to the base reader unchanged.
    /// </summary>
    protected override void ReadHeader(System.IO.Stream stream, string rootLabel, out string log)
    {
      if (rootLabel == null)
      {
        rootLabel = "ROCFALL3_MODEL_GRAPH";
      }
      base.ReadHeader(stream, rootLabel, out log);
    }

    /// <summary>
    /// Returns true on every path. Whether the caller should drop the node is reported through
    /// skipNode instead, which is set for unknown types and for rock path nodes saved in old files.
    /// Any geometry node that is built has its applied properties archived with Arxive, whichever
    /// reader built it.
    /// </summary>
    protected override bool ReadNode(string nodeType, out LORRAVIA.CAD3DNode newn, out bool skipNode, out List<string> parents, out List<string> children, LORRAVIA.NodeReader.GeometryNodesReadArgs readArgs)
    {
      // These assignments satisfy the out parameters early, but the base call below assigns them
      // again before they are read.
      parents = new List<string>();
      children = new List<string>();
      newn = null;

      // Gives the base reader the first chance at every type, so a type it recognises never
      // reaches the switch below.
      if (base.ReadNode(nodeType, out newn, out skipNode, out parents, out children, readArgs) == true)
      {
        // The base reader recognised this node type, so it is reported as handled, and any
        // geometry node it built has its applied properties archived, as below.
        if (newn != null)
        {
          if (newn is LORRAVIA.GeometryNode)
          {
            (newn as LORRAVIA.GeometryNode).AppliedProperties.Arxive();
          }
        }
        return true;
      }

      // Reset because the base call assigned skipNode; the cases below keep it false unless they
      // decide otherwise.
      skipNode = false;

      switch (nodeType)
      {
        case "PredividedExternalPieceNode":
          newn = LoadPredividedExternalPieceNode(out parents, out children);
          break;
        case "PolylineQueryNode":
          newn = LoadPolylineQueryNode(out parents, out children);
          break;
        case "SeederNode":
          newn = LoadSeederNode(out parents, out children);
          break;
        case "BarrierNode":
          newn = LoadBarrierNode(out parents, out children);
          break;
        case "RocfallSlopeNode":
          newn = LoadSlopeGeometryNode(out parents, out children);
          break;
        case "RocfallSlopeOperationNode":
          newn = LoadSlopeOperationNode(out parents, out children);
          break;
        case "ContourPlaneNode":
          newn = LoadContourPlaneNode(out parents, out children);
          break;
        case "HeatMapNode":
          newn = LoadHeatMapNode(out parents, out children);
          break;
        case "MaterialRegionNode":
          newn = LoadMaterialRegionNode(out parents, out children);
          break;
        case "AutoAssignedMaterialRegionNode":
          newn = LoadAutoAssignedMaterialRegionNode(out parents, out children);
          break;
        // The stored type name differs from the loader's name. This is the only case whose loader
        // can itself set skipNode, depending on the file version.
        case "SurfaceResultNode":
          newn = LoadRockPathsNode(out parents, out children, out skipNode);
          break;
        case "BarrierResultNode":
          newn = LoadBarrierResultsNode(out parents, out children);
          break;
        // An unrecognised type builds no node and reads nothing further here; the caller learns of
        // it only through skipNode.
        default:
          skipNode = true;
          break;
      }
      
      // Same archiving step as in the base-handled branch, so nodes built here end up in the same
      // state.
      if (newn != null)
      {
        if (newn is LORRAVIA.GeometryNode)
        {
          (newn as LORRAVIA.GeometryNode).AppliedProperties.Arxive();
        }
      }
      return true;
    }

    /// <summary>
    /// The only loader that reads the common data overload with a volume. It also rebuilds
    /// sub-entities and restores the volume after the node exists.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadPredividedExternalPieceNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub,
          out double volume);
      // The string read here is discarded. The read still moves the node object past that field so
      // the following reads line up.
      _shCurrentNodeObject.ReadString();

      LORRAVIA.PredividedExternalPieceNode n = null;
      // n is assigned inside the action and used after ExecOnGUI returns, so this code needs the
      // action to have run by then.
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        n = new LORRAVIA.PredividedExternalPieceNode(UID, Name, origEntity, cleanEntity, label, cad_project.GeomGraph, true);

        LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);
        LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
        n.Role = Role;
        // There is no stages.Contains check here, unlike the slope loader, so every stored stage
        // key must already be in stages. An entry whose property id equals NULL_UID applies null
        // instead of a propertyData lookup.
        foreach (var entry in appliedProperties)
        {
          n.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
        }
        n.IsSelected = isSelected;
      }));

      // Runs outside the GUI action, against the node's own Sub list, using the shared document
      // for lookup.
      n.Sub.BuildFromVersion(sub, _shDoc);
      
      n.UpdateVolume(volume);

      return n;
    }

    /// <summary>
    /// Passes cleanEntity before origEntity to the RocfallSlopeNode constructor. That is the
    /// opposite order from the predivided piece loader, so check the constructor before changing
    /// it.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadSlopeGeometryNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      RocfallSlopeNode n = null;

      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        n = new RocfallSlopeNode(UID, Name, cleanEntity, origEntity, cad_project.GeomGraph, true);
        LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);
        n.Role = Role;

        // Entries whose stage key is no longer in stages are skipped rather than failing the load.
        foreach (var entry in appliedProperties)
        {
          if (stages.Contains(entry.Item1))
          {
            n.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
          }
        }
        n.IsSelected = isSelected;
      }));

      return n;
    }
    
    /// <summary>
    /// Operation nodes carry no geometry, so only the common node fields are read.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadSlopeOperationNode(out List<string> parents, out List<string> children)
    {
      LoadCommonNodeData(out string UID, out string Name, out string role, out parents, out children);

      RocfallSlopeOperationNode nn = null;
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        nn = new RocfallSlopeOperationNode(UID, Name, cad_project.GeomGraph);
      }));

      return nn;
    }

    /// <summary>
    /// The seeder parameters element is optional. When it is missing, the type stays POINT and the
    /// node is built with null parameters.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadSeederNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      SeederNode.eSeederType type = SeederNode.eSeederType.POINT;
      var seederParametersElement = _shCurrentNodeObject.ReadObjectElement();
      type = seederParametersElement?.ReadEnum<SeederNode.eSeederType>() ?? type;
      SeederParameters seederParameters = null;

      // Each type gets its own parameter class, built from the same element. A type that matches
      // none of the four branches also leaves seederParameters null.
      if (seederParametersElement != null)
      {
        if (type == SeederNode.eSeederType.POINT)
        {
          seederParameters = new SeederPointParameters(seederParametersElement, _shDoc);
        }
        else if (type == SeederNode.eSeederType.LINE)
        {
          seederParameters = new SeederLineParameters(seederParametersElement, _shDoc);
        }
        else if (type == SeederNode.eSeederType.PLANE)
        {
          seederParameters = new SeederPlaneParameters(seederParametersElement, _shDoc);
        }
        else if (type == SeederNode.eSeederType.AREA)
        {
          seederParameters = new SeederAreaParameters(seederParametersElement, _shDoc);
        }
      }

      SeederNode n = null;

      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        // The node is built from its parameters with null entity arguments. Of the common data,
        // only the applied properties are restored afterwards.
        n = new SeederNode(UID, Name, null, seederParameters, null, cad_project.GeomGraph, true);

        foreach (var entry in appliedProperties)
        {
          if (stages.Contains(entry.Item1))
          {
            n.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
          }
        }
      }));

      return n;
    }

    private LORRAVIA.CAD3DNode LoadBarrierNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      // The barrier parameters element is optional; when it is absent the node gets null
      // parameters.
      var barrierParametersElement = _shCurrentNodeObject.ReadObjectElement();
      BarrierParameters barrierParameters = null;
      
      if (barrierParametersElement != null)
      {
        barrierParameters = new BarrierParameters(barrierParametersElement, _shDoc);
      }

      BarrierNode n = null;

      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        // Unlike the seeder, the barrier keeps the stored original entity.
        n = new BarrierNode(UID, Name, origEntity, null, barrierParameters, null, cad_project.GeomGraph, true);

        foreach (var entry in appliedProperties)
        {
          if (stages.Contains(entry.Item1))
          {
            n.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
          }
        }

      }));

      return n;
    }

    private LORRAVIA.CAD3DNode LoadPolylineQueryNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      // The vertex list, result material, sample type and sample count are read in that fixed
      // order after the common data. They must match the order in which they were saved.
      List<Point3D> verts = new List<Point3D>();
      var binReader = new LORRAVIA.EyeshotBinReader(_shDoc, _shCurrentNodeObject);
      LORRAVIA.LORRAVIAEntityFactoryReader.LoadPointList(verts, _shCurrentNodeObject, _shDoc);
      int resultMaterial = _shCurrentNodeObject.ReadInt32();
      // The stored integer is cast straight to the enum with no range check.
      var sampleGenerationLocation = (LORRAVIA.PolylineQueryNode.SampleType)_shCurrentNodeObject.ReadInt32();
      int numSamples = _shCurrentNodeObject.ReadInt32();
      LORRAVIA.PolylineQueryNode n = null;

      project.LongActionHandler.ExecOnGUI(new System.Action(() =>
      {
        n = new LORRAVIA.PolylineQueryNode(UID, Name, verts, sampleGenerationLocation, numSamples, label, cad_project.GeomGraph, resultMaterial, true);

        LORRAVIA.GeometryNode.SetEntityData(cleanEntity, n);
        LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
        n.Role = Role;
        // Like the predivided piece loader, this loop assumes every stage key exists in stages.
        foreach (var entry in appliedProperties)
        {
          n.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
        }
        n.IsSelected = isSelected;
      }));

      return n;
    }

    /// <summary>
    /// The contour data element is optional and becomes null when absent.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadContourPlaneNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      LORRAVIA.ContourPlaneNodeData data = null;
      var dataEle = _shCurrentNodeObject.ReadObjectElement();
      if (dataEle != null)
      {
        data = new LORRAVIA.ContourPlaneNodeData(dataEle, _shDoc);
      }

      LORRAVIA.ContourPlaneNode newNode = null;
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        // The stored UID is not passed to this constructor. The graph is cast with as, so a graph
        // that is not a Rocfall3ModelGraph reaches the constructor as null.
        newNode = new LORRAVIA.ContourPlaneNode(Name, cad_project.GeomGraph as Rocfall3ModelGraph, data);

        LORRAVIA.CAD3DGraph.SetIsExternalDivided(newNode, isExternalDivided);
        newNode.Role = Role;
        foreach (var entry in appliedProperties)
        {
          if (stages.Contains(entry.Item1))
          {
            newNode.ApplyProperty(stages[entry.Item1], entry.Item2 == LORRAVIA.NodeReader.NULL_UID ? null : propertyData[entry.Item2]);
          }
        }
        newNode.IsSelected = isSelected;
      }));
      return newNode;
    }

    /// <summary>
    /// Heat map nodes carry no extra fields: only the label and the selection state are restored
    /// from the common data.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadHeatMapNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      HeatMapQueryNode newNode = null;
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        newNode = new HeatMapQueryNode(UID, Name, label, this.cad_project.GeomGraph as Rocfall3ModelGraph, false);
        newNode.IsSelected = isSelected;
      }));
      return newNode;
    }

    

    /// <summary>
    /// Reads rock path nodes only from files whose ROCFALL3_FILE_VERSION metadata is above 1.001.
    /// For example, 1.001 is skipped and 1.002 is read.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadRockPathsNode(out List<string> parents, out List<string> children, out bool skipNode)
    {
      RockPathsNode newNode = null;
      // For older files the common data is not read at all, and the method returns a null node.
      if (_shDoc.getVersionMetadata("ROCFALL3_FILE_VERSION") > 1.001)
      {
        LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
            out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
            out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);
        project.LongActionHandler.ExecOnGUI(new Action(() =>
        {
          newNode = new RockPathsNode(UID, Name, this.cad_project.GeomGraph as Rocfall3ModelGraph, false);
          newNode.IsSelected = isSelected;
        }));
        skipNode = false;
      }
      else
      {
        // Tells ReadNode to drop this node. The parents and children lists come back null in this
        // branch instead of empty.
        skipNode = true;
        parents = null;
        children = null;
      }
      return newNode;
    }

    /// <summary>
    /// Unlike the other loaders, this one reads its data element inside the GUI action, and it
    /// hands the typed project to both the data and the node.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadBarrierResultsNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      BarrierResultsNode newNode = null;

      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        var nodeDataObject = _shCurrentNodeObject.ReadObjectElement();
        BarrierResultsNodeData nodeData = null;
        if (nodeDataObject != null)
        {
          // RocFall3Project is null when the project is not a Rocfall3Project, and that null is
          // passed along unchanged.
          nodeData = new BarrierResultsNodeData(RocFall3Project, nodeDataObject, _shDoc);
        }
        newNode = new BarrierResultsNode(nodeData, UID, Name, this.cad_project.GeomGraph as Rocfall3ModelGraph, false, RocFall3Project);
        newNode.IsSelected = isSelected;
      }));

      return newNode;
    }

    /// <summary>
    /// Like the heat map loader, this builds the node from the common label and selection state
    /// only.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadMaterialRegionNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      MaterialRegionNode newNode = null;
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        newNode = new MaterialRegionNode(UID, Name, label, this.cad_project.GeomGraph as Rocfall3ModelGraph, false);
        newNode.IsSelected = isSelected;
      }));
      return newNode;
    }
    /// <summary>
    /// The auto-assignment data element is optional. It is read before the GUI action, and null is
    /// passed to the node when it is absent.
    /// </summary>
    private LORRAVIA.CAD3DNode LoadAutoAssignedMaterialRegionNode(out List<string> parents, out List<string> children)
    {
      LoadCommonGeometryNodeData(out string UID, out string Name, out string Role, out parents, out children,
          out Entity origEntity, out Entity cleanEntity, out LORRAVIA.LabelModel label,
          out bool isExternalDivided, out List<Tuple<string, string>> appliedProperties, out bool isSelected, out LORRAVIA.SubEntityList sub);

      AutoAssignedMaterialRegionData data = null;
      var nodeDataEle = _shCurrentNodeObject.ReadObjectElement();
      if (nodeDataEle != null)
      {
        data = new AutoAssignedMaterialRegionData(nodeDataEle, _shDoc);
      }

      AutoAssignedMaterialRegionNode newNode = null;
      project.LongActionHandler.ExecOnGUI(new Action(() =>
      {
        newNode = new AutoAssignedMaterialRegionNode(UID, Name, label, this.cad_project.GeomGraph as Rocfall3ModelGraph, false, data);
        newNode.IsSelected = isSelected;
      }));

      return newNode;
    }
  }
}
