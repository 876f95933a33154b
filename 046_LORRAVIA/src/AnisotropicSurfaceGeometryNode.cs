using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Linq.Expressions;

namespace LORRAVIA
{
    /// <summary>
    /// Graph node for an anisotropic surface derived from a parent operation node
    /// </summary>
    public class AnisotropicSurfaceGeometryNode : DerivedGeometryNode
    {
        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="uid">dtree uid</param>
        /// <param name="name">file name of 3DItem</param>
        /// <param name="dummy">clean surface/polyline</param>
        /// <param name="surface">dirty surface/polyline</param>
        /// <param name="parent">parent operation node</param>
        /// <param name="graph">CAD3Dcontrol</param>
        /// <param name="initializeLater">not used</param>
        public AnisotropicSurfaceGeometryNode(string uid, String name, Entity dummy, Entity surface, OperationNode parent, CAD3DGraph graph, bool initializeLater) : base(uid, name, dummy, surface, parent, graph, false, true)
        {
            // The file label is the type tag written to project files. Renaming it stops saved
            // nodes of this kind from matching on load.
            base.FileLabel = "AnisotropicSurfaceGeometryNode";
            this.Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE;
        }

        /// <summary>
        /// Overload that also takes a label. Both constructors fix the file label and role after
        /// the base call, so a loaded node and a newly built one serialize under the same label.
        /// </summary>
        public AnisotropicSurfaceGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LabelModel label, OperationNode parent, CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, parent, graph, false, true)
        {
            base.FileLabel = "AnisotropicSurfaceGeometryNode";
            this.Role = CAD3DGraph.ANISOTROPICSURFACE_ROLE;
        }
        /// <summary>
        /// Reads the properties applied at the first stage of the staged project only. The result
        /// is null when that entry is not AnisotropicSurfaceData.
        /// </summary>
        public AnisotropicSurfaceData current_property
        {
            get
            {
                return this.AppliedProperties[GeomGraph.StagedProject.Stages[0]] as AnisotropicSurfaceData;
            }
        }
    }
}
