/*
 * Draws bolt force diagrams as strips of half-translucent planar quadrilaterals beside each bolt.
 * Each strip's offset width is proportional to the force at each result point, and its colour
 * follows the point's mode. The static builder returns a map from each quad mesh to the BFDPoint
 * it came from. updateBoltForceDiagram fills that map for the first bolt start location only.
 * recreate_bolt_force_diagrams removes the old meshes, builds one diagram per start location that
 * has a result, and adds the new meshes to the viewed list and the viewport. Subclasses supply the
 * colour lookup and say whether the bolt type supports diagrams.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.StageFactors;

namespace LORRAVIA
{
   public abstract class BoltForceDiagramView : BoltLEView
   {
      /// <summary>
      /// Maps each quad mesh to its source point, so colours can be refreshed without a rebuild and
      /// the meshes can be found again for removal.
      /// </summary>
      protected Dictionary<Entity, BFDPoint> _boltForceDiagramDict = new Dictionary<Entity, BFDPoint>();
      /// <summary>
      /// Keyed by each bolt's mesh list, which is compared by reference, and holds the start and
      /// end locations of that bolt.
      /// </summary>
      protected Dictionary<List<Entity>, Tuple<Point3D, Point3D>> _boltForceDiagramInfo = new Dictionary<List<Entity>, Tuple<Point3D, Point3D>>();

      public BoltForceDiagramView(GeometryNode selected_geometry, CADProjectViewContext context) : base(selected_geometry, context)
      {
      }

      public const double BOLT_FORCE_DIAGRAM_WIDTH_MIN = 0.01;
      public const double BOLT_FORCE_DIAGRAM_WIDTH_MAX = 2.0;

      protected abstract iBoltForceDiagramToColor bfdToColor { get; }
      protected abstract bool isBoltTypeBoltForceDiagramCompatible();

      /// <summary>
      /// The width is 2 × force / maxForce, with a floor of the minimum. For example, force 5 with
      /// max 20 gives 0.5, force 20 gives 2.0, and force 0 gives 0.01.
      /// </summary>
      public static double get_bolt_force_diagram_width_for_force(double force, double maxForce)
      {
         double normalizedWidth = 2.0 * (force / maxForce);
         if (normalizedWidth < BOLT_FORCE_DIAGRAM_WIDTH_MIN)
         {
            normalizedWidth = BOLT_FORCE_DIAGRAM_WIDTH_MIN;
         }

         return normalizedWidth;
      }

      /// <summary>
      /// Returns false only for a null result. A zero maximum force, an empty point list, or
      /// coinciding bolt ends all succeed with an empty dictionary.
      /// </summary>
      public static bool construct_bolt_force_diagram(BoltGeometryNode BoltNode, SingleBoltResult result, iBoltForceDiagramToColor colorLookup, out Dictionary<Entity, BFDPoint> boltForceDiagram)
      {
         boltForceDiagram = new Dictionary<Entity, BFDPoint>();

         if (result == null) return false;

         // Find reference -- maximum force on any face.
         double maxForce = result.bfd.Select((pt) => pt.force).DefaultIfEmpty(0.0).Max();
         // An all-zero or empty result counts as success with an empty diagram.
         if (maxForce.Equals(0.0)) return true;

         // Get the location of the bolt for drawing 
         Point3D start = result.bolt_start;
         Point3D end = result.bolt_end;
         if (CustomVector.AreTheSame(start, end, 1e-06))
         {
            return true;
         }

         // Figure out bolt direction
         double angle = 0.0;

         // The angle is the bolt's slope in the XZ plane minus 90°, giving the offset direction
         // perpendicular to the bolt. A bolt along X gives -π/2, so the offsets point toward -Z.
         // When the X values are equal, the angle stays 0 and the offsets go along +X.
         if (start.X != end.X)
         {
            angle = Math.Atan((end.Z - start.Z) / (end.X - start.X)) - (Math.PI / 2.0);
         }

         // Create a bolt force diagram
         double prevWidth = BOLT_FORCE_DIAGRAM_WIDTH_MIN;
         foreach (BFDPoint bfdPt in result.bfd)
         {
            // Skip the location 
            end = bfdPt.pt;
            if (CustomVector.AreTheSame(start, end, 1e-06))
            {
               prevWidth = get_bolt_force_diagram_width_for_force(bfdPt.force, maxForce);
               continue;
            }

            double width = get_bolt_force_diagram_width_for_force(bfdPt.force, maxForce);

            Point3D bfdPtStart = new Point3D();
            bfdPtStart.X = start.X + (Math.Cos(angle) * prevWidth);
            bfdPtStart.Y = start.Y;
            bfdPtStart.Z = start.Z + (Math.Sin(angle) * prevWidth);

            Point3D bfdPtEnd = new Point3D();
            bfdPtEnd.X = end.X + (Math.Cos(angle) * width);
            bfdPtEnd.Y = end.Y;
            bfdPtEnd.Z = end.Z + (Math.Sin(angle) * width);

            prevWidth = width;

            List<Point3D> points = new List<Point3D>() { start, bfdPtStart, bfdPtEnd, end, start };
            Mesh mesh = Mesh.CreatePlanar(points, Mesh.natureType.PlainMesh);
            // Alpha 128 makes each quad half translucent over the bolt.
            mesh.Color = Color.FromArgb(128, colorLookup.modeToColor(bfdPt.mode));
            mesh.ColorMethod = colorMethodType.byEntity;
            boltForceDiagram.Add(mesh, bfdPt);

            start = end;
         }

         return true;
      }

      protected void update_bolt_force_diagram_color(iBoltForceDiagramToColor colorLookup)
      {
         // Recolours the existing meshes in place from each one's stored mode.
         if (_boltForceDiagramDict != null)
         {
            foreach (Entity entity in _boltForceDiagramDict.Keys)
            {
               BFDPoint pt = _boltForceDiagramDict[entity];
               entity.Color = colorLookup.modeToColor(pt.mode);
            }
         }
      }

      protected void updateBoltForceDiagram(BoltForceDiagramGeometryNode bfdgn)
      {
         // Handles only the first start location and does not touch the viewport. If construction
         // fails, the map stays empty after the clear.
         if (_boltForceDiagramDict == null)
         {
            _boltForceDiagramDict = new Dictionary<Entity, BFDPoint>();
         }

         _boltForceDiagramDict.Clear();

         if (isBoltTypeBoltForceDiagramCompatible())
         {
            if (BoltNode.StartLocations.Count > 0 && bfdgn.BoltForceDiagram.ContainsKey(BoltNode.StartLocations[0]))
            {
               SingleBoltResult result = bfdgn.BoltForceDiagram[BoltNode.StartLocations[0]];

               Dictionary<Entity, BFDPoint> tempBfd = null;
               if (construct_bolt_force_diagram(BoltNode, result, bfdToColor, out tempBfd))
               {
                  _boltForceDiagramDict = tempBfd;
               }
            }
         }
      }

      protected void recreate_bolt_force_diagrams(BoltForceDiagramGeometryNode bfdgn)
      {
         // The old meshes are copied out before the clear, because the map is the only record of
         // which entities to remove from the viewed list and the viewport.
         List<Entity> oldDiagrams = _boltForceDiagramDict.Keys.ToList();

         HashSet<Entity> oldSet = new HashSet<Entity>(oldDiagrams);

         Predicate<GeometryComponentViewModel> pred = (c) => { return (c?.Entity != null && oldSet.Contains(c.Entity)); };
         removeAllInViewedGeometryList(pred);

         oldDiagrams.ForEach(en => CADContext.ViewportLayout.Entities.Remove(en));

         _boltForceDiagramInfo.Clear();
         _boltForceDiagramDict.Clear();

         if (BoltNode.StartLocations != null && BoltNode.StartLocations.Count > 0)
         {
            // create bolt force diagram

            for (int index = 0; index < BoltNode.StartLocations.Count; ++index)
            {
               if (bfdgn.BoltForceDiagram.ContainsKey(BoltNode.StartLocations[index]))
               {

                  SingleBoltResult result = bfdgn.BoltForceDiagram[BoltNode.StartLocations[index]];
                  Point3D start = BoltNode.StartLocations[index];
                  Point3D end = BoltNode.GetEndLocation(index);

                  Dictionary<Entity, BFDPoint> tempBfd = null;
                  if (construct_bolt_force_diagram(BoltNode, result, bfdToColor, out tempBfd))
                  {
                     _boltForceDiagramInfo.Add(tempBfd.Keys.ToList(), Tuple.Create(start, end));
                     foreach (Entity bfdEntity in tempBfd.Keys)
                     {
                        // The guard skips a mesh already in the map, so Add cannot throw on a
                        // duplicate key.
                        if (!_boltForceDiagramDict.ContainsKey(bfdEntity))
                        {
                           _boltForceDiagramDict.Add(bfdEntity, tempBfd[bfdEntity]);
                        }
                     }

                  }
               }
            }
         }

         addRangeInViewedGeometryList(_boltForceDiagramDict.Keys);
         // Needs a viewport layout, as does the removal step above.
         CADContext.ViewportLayout.Entities.AddRange(_boltForceDiagramDict.Keys);
      }
   }
}
