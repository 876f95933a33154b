/*
 * Represents a discharge section as an operation node. perform clears the children and takes the
 * single geometry parent. If that parent's entity is an open surface, it adds one discharge
 * section geometry child carrying the water property for all stages. Otherwise it returns false
 * and leaves no children.
 */
using DFN3DModel;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using Serilog;
using System;
using System.Linq;
using Utility = devDept.Geometry.Utility;

namespace LORRAVIA
{
  /// <summary>
  /// OperationNode used to represent a discharge section
  /// </summary>
  public class DischargeSectionOperationNode : OperationNode
  {
    /// <summary>
    /// Applied to the generated child for every stage; replaced through WaterProperty.
    /// </summary>
    private PropertyData _waterProperty;

    #region Log String

    public string Log;

    #endregion

    /// <summary>
    /// Construction with connecting geometry and entity
    /// </summary>
    public DischargeSectionOperationNode(string uid, string name, GeometryNode surface, PropertyData property, CAD3DGraph graph) : base(uid, name, graph)
    {
      this.FileLabel = "DischargeSectionOperationNode";
      addParent(surface);

      this._waterProperty = property;
    }

    /// <summary>
    /// Construction with connecting geometry, no entity yet
    /// </summary>
    public DischargeSectionOperationNode(string uid, string name, PropertyData property, CAD3DGraph graph) : base(uid, name, graph)
    {
      this.FileLabel = "DischargeSectionOperationNode";
      this._waterProperty = property;

    }

    public override bool perform()
    {
      // Clearing first means rerunning perform replaces the earlier section instead of adding a
      // second one.
      clearChildren();

      GeometryNode node = Parents.SingleOrDefault() as GeometryNode;
      if (node == null)
      {
        return false;
      }
      devDept.Eyeshot.Entities.Entity parentEntity = node.CleanEntity;
      if (!Geometer.IsOpenSurface(parentEntity))
      {
        return false;
      }

      //create the discharge section
      string uid = Guid.NewGuid().ToString();
      // The name is the parent's name plus " Discharge Section", made unique under a fresh GUID
      // key.
      string nodeName = GeomGraph.NodeNames.AddOrMakeUniqueName(uid, node.Name + " Discharge Section");
      GeometryNode DischargeSectionNode = new LORRAVIA.DischargeSectionGeometryNode(uid, nodeName, null, parentEntity, this, GeomGraph, false);
      DischargeSectionNode.ApplyPropertyForAllStages(_waterProperty);
      addChild(DischargeSectionNode);

      return true;
    }

    public PropertyData WaterProperty
    {
      get
      {
        return _waterProperty;
      }
      set
      {
        // Change notification fires only for a different reference, and under the name
        // "AppliedProperty".
        if (value != _waterProperty)
        {
          _waterProperty = value;
          RaisePropertyChanged("AppliedProperty");
        }
      }
    }
  }
}
