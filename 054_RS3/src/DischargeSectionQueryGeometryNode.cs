/*
 * Provides the results geometry node of a discharge section query: a constructor that supplies a
 * fresh label at the origin, hooks to signal invalidated values or request a recompute, and the
 * rule that derives its ID from the section node's UID.
 */
using System;
using EntityOperators;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Translators;

namespace RS3
{
    public partial class DischargeSectionQueryGeometryNode : DerivedGeometryNode
    {
        public DischargeSectionQueryGeometryNode(string uid, string name,
            RS3ModelGraph graph, DischargeSectionQueryOperationNode parentOperation, bool initializeLater) : 
            this(uid, name, new DischargeSectionLabelModel(System.Guid.NewGuid().ToString(), new Point3D(0, 0, 0), parentOperation), graph, parentOperation, initializeLater)
        {
           
        }

        public virtual void InvalidateValues()
        {
            RaisePropertyChanged("InvalidateValues");
        }

        public void ForceRecompute()
        {
            if(ForceCompute != null)
            {
                ForceCompute(this, new EventArgs());
            }
        }

        public static string getDischargeSectionQueryGeometryNodeID(DischargeSectionGeometryNode dsNode)
        {
            // Example: a section with UID "ds1" gives "geom-ds1", matching the "op-ds1" ID of its
            // query operation.
            return("geom-" + dsNode.UID);
        }
    }
}
