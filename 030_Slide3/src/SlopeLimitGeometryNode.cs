/*
 * Base node for slope limit geometry. It fixes the file label and role, and offers a static helper
 * that turns a node's clean entity into a flat outline for display. construct_surface meshes the
 * entity and takes its bounding paths. It lifts every boundary vertex to just above the graph's
 * bounding box and styles the single resulting line by the limit type and colour of the node's
 * first applied property. Two dash pattern arrays are exposed with matching names so that line
 * types can be registered under the names construct_surface assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace Slide3
{
    public class SlopeLimitGeometryNode : LORRAVIA.GeometryNode
    {
        /// <summary>
        /// Dash arrays paired with the pattern names below; construct_surface refers to them only
        /// by name.
        /// </summary>
        public static readonly float[] SlopeLimitOutsidePattern = { 0.5f, -0.5f };
        public static readonly float[] SlopeLimitIntersectingPattern = { 0.5f, -0.25f, 0.0f, -0.25f };

        public const string FILE_LABEL = "SlopeLimitGeometryNode";
        public const string SlopeLimitOutsidePatternName = "SlopeLimitOutsidePattern";
        public const string SlopeLimitIntersectingPatternName = "SlopeLimitIntersectingPattern";

        public SlopeLimitGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity dummy, devDept.Eyeshot.Entities.Entity surface, LORRAVIA.OperationNode parent, LORRAVIA.CAD3DGraph graph, bool initializeLater)
            : base(uid, name, dummy, surface, graph, false, true)
        {
            FileLabel = FILE_LABEL;
            Role = LORRAVIA.CAD3DGraph.SLOPELIMIT_ROLE;
        }

        public SlopeLimitGeometryNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, LORRAVIA.LabelModel label, LORRAVIA.OperationNode parent, LORRAVIA.CAD3DGraph graph, bool initializeLater)
            : base(uid, name, origEnt, cleanEnt, label, graph, false, true, null, null)
        {
            FileLabel = FILE_LABEL;
            Role = LORRAVIA.CAD3DGraph.SLOPELIMIT_ROLE;
        }

        /// <summary>
        /// Reads the property applied at the first stage; the cast yields null when that property
        /// is not SlopeLimitData.
        /// </summary>
        public SlopeLimitData current_property { get { return AppliedProperties[GeomGraph.StagedProject.Stages[0]] as SlopeLimitData; } }
        /// <summary>
        /// The getter is always true. Assigning any value just raises a "DummyProperty" change
        /// notification.
        /// </summary>
        public bool dummyPropertyChangeRaiser { get { return true; } set { RaisePropertyChanged("DummyProperty"); } }

        //helper static methods
        public static devDept.Eyeshot.Entities.Entity construct_surface(SlopeLimitGeometryNode node, bool use_global_offset_entity)
        {
            // One unit above the graph's highest Z, so the outline sits over the model.
            var max_z = node.GeomGraph.BoxMax.Z + 1;

            List<Point2D> vertices2D = new List<Point2D>();

            var entity = use_global_offset_entity ? node.GeomGraph.ApplyGlobalOffset(node.CleanEntity, true) : node.CleanEntity;

            // A Solid with no top-level vertices has its vertices gathered from its portions
            // instead.
            if (entity.Vertices == null && entity is Solid)
            {
                Solid solid = entity as Solid;
                if (solid.Portions != null)
                {
                    for (int i = 0; i < solid.Portions.Count; i++)
                    {
                        foreach (Point3D vertice3d in solid.Portions[i].Vertices)
                        {
                            vertices2D.Add(new Point2D(vertice3d.X, vertice3d.Y));
                        }
                    }
                }
            }
            else
            {
                foreach (Point3D vertice3d in entity.Vertices)
                {
                    vertices2D.Add(new Point2D(vertice3d.X, vertice3d.Y));
                }
            }




            // The collected vertices are used only to test that the entity has any; with none, no
            // outline is built.
            if (vertices2D.Count == 0)
                return null;


            //construction 
            List<LinearPath> boundaries;

            // Any exception from meshing or boundary extraction makes the method return null
            // instead of a line.
            try
            {
                //try to get mesh of the model. 
                boundaries = LORRAVIA.Geometer.getBoundingLinearPaths(LORRAVIA.Geometer.ConvertToMesh(entity, null, false, true));
            }
            catch (Exception e)
            {
                var errMessage = e.Message;
                return null;
            }


            List<Point3D> coords = new List<Point3D>();
            foreach (LinearPath path in boundaries)
            {
                foreach (Point2D coord in path.Vertices)
                {
                    // All boundary paths are concatenated into one list of points, each at the
                    // same height max_z.
                    coords.Add(new Point3D(coord.X, coord.Y, max_z));
                }
            }

            //create linear path. 
            LinearPath line = new LinearPath(coords);

            // Uses the first applied property. The inside type keeps the default line type; the
            // outside and intersecting types get the named dash patterns.
            var prop = node.AppliedProperties.FirstOrDefault().Value as SlopeLimitData;
            if (prop != null)
            {
                switch (prop.LimitType)
                {
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INSIDE:
                        break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_OUTSIDE:
                        line.LineTypeName = SlopeLimitOutsidePatternName;
                        break;
                    case SlopeLimitData.SlopeLimitType.SLOPE_LIMIT_INTERSECTING:
                        line.LineTypeName = SlopeLimitIntersectingPatternName;
                        break;
                }
            }




            // Colour is set only when some property is applied; otherwise the line keeps its
            // default colour.
            if (node.AppliedProperties.Count > 0)
                line.Color = LORRAVIA.ColourManagement.ConvertColour(node.AppliedProperties.First().Value.Colour);
            // Both line type and colour are taken from the entity itself.
            line.LineTypeMethod = colorMethodType.byEntity;
            line.ColorMethod = colorMethodType.byEntity;
            return line;
        }
    }
}
