/*
 * Builds an inset mesh from a grid of result columns and uses it to cut the surrounding volume
 * nodes of the model graph. getInsetMesh turns each active cell that has at least one active edge
 * neighbour into a fan-triangulated bottom facet, wall quads on edges with no active neighbour,
 * and a top facet. Before that, UnifyBottomPoints lowers each shared corner to the smallest height
 * among the neighbouring active cells. buildInsetEntities stores that model, derives from it a
 * cutting mesh and a cleaned display model, and records uncut copies of the related nodes. The
 * boolean cuts run lazily in the ExternalCuts getter, which caches them in the project's cached
 * results per analysis method, and also per mode index in multi-modal projects.
 */
using System.Collections.Concurrent;
using CM2Util;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using System;
using System.Windows.Media;
using System.Drawing;
using System.Threading.Tasks;
using DesignStandards;

using EntityOperators.Map;
using Solid = devDept.Eyeshot.Entities.Solid;
using Point3D = devDept.Geometry.Point3D;
using Color = System.Drawing.Color;

namespace Slide3
{
  /// <summary>
  /// A graph node in the result role whose stamp meshes come from a SurfaceResults grid and are
  /// used to cut geology nodes.
  /// </summary>
  public class SurfaceResultNode : GeometryNode
  {
    public static int GLOBAL_MIN_All_RESULT_ID = -2;
    private LORRAVIA.PropertyData _resultProperty;
    private List<InsetEntityData> _external_cuts;
    private List<InsetEntityData> _external_empty_cuts;
    /// <summary>
    /// Raw model returned by getInsetMesh; BuildStampCutFromModal and BuildStampMeshFromModal both
    /// read it through StampMeshModel.
    /// </summary>
    private InsetMeshModal _stampMeshModel;
    /// <summary>
    /// Display model rebuilt from _stampMeshModel by BuildStampMeshFromModal, keeping each
    /// triangle's colours.
    /// </summary>
    private InsetMeshModal _stampMesh;
    /// <summary>
    /// Cutting mesh whose vertices use each inset point's AltZ rather than its Z; PerformInsetCuts
    /// does nothing while it is null or has no vertices.
    /// </summary>
    private Mesh _stampMesh_cut;
    
    public SurfaceResultNode(string uid, string name, string group_name, int result_id, int mmo_index, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater)
      : base(uid, name, origEnt, cleanEnt, null, graph, false, initializeLater, null, null)
    {
      Role = LORRAVIA.CAD3DGraph.RESULT_ROLE;
      GroupName = group_name;
      ResultId = result_id;
      MMO_Index = mmo_index;
      FileLabel = "SurfaceResultNode";
    }

    /// <summary>
    /// Unconditionally true for result nodes.
    /// </summary>
    public override bool getShouldUseViewForExport()
    {
      return true;
    }

    public int ResultId { get; set; }
    public int MMO_Index { get; set; }

    /// <summary>
    /// The group role of a result node is the group name passed to the constructor.
    /// </summary>
    public override string GetGroupRole()
    {
      return GroupName;
    }


    public string GroupName { get; set; }

    public PropertyData resultProperty
    {
      get { return _resultProperty; }
      set
      {
        // Change notification is raised only when the new value differs from the stored one by !=,
        // so reassigning the same object is silent.
        if (value != _resultProperty)
        {
          _resultProperty = value;
          RaisePropertyChanged("AppliedProperty");
        }
      }
    }

    public List<InsetEntityData> ExternalCuts
    {
      get
      {
        // Without a graph or a SlideProject there is no cache to consult, so the stored list is
        // returned as is and no cut is run.
        if (GeomGraph == null || !(GeomGraph.StagedProject is SlideProject))
          return _external_cuts;
        var project = GeomGraph.StagedProject as SlideProject;
        // ResultId is reinterpreted as an AnalysisMethod and used as the cache key.
        var method = (AnalysisMethod) ResultId;

        if (!project.SurfOptions.pswrm_is_multi_modal)
        {
          // Both the cut list and the stamp mesh must be cached for the method; if only one is,
          // the cuts are recomputed and both entries are overwritten.
          if (project.CachedResults.CutEntities.ContainsKey(method) && project.CachedResults.StampMeshes.ContainsKey(method))
            _external_cuts = project.CachedResults.CutEntities[method];
          else
          {
            string errorMessage = "";
            // If the cutting mesh is missing or empty, PerformInsetCuts leaves _external_cuts
            // unchanged, and that value, possibly null, is what gets cached.
            PerformInsetCuts();
            project.CachedResults.CutEntities[method] = _external_cuts;
            project.CachedResults.StampMeshes[method] = StampMeshModel;
            // Passing ExternalCuts re-enters this getter, which now finds both entries set just
            // above and returns the cached list, so those two assignments must stay before this
            // call; -1 is the mode index passed in the single-modal case.
            project.CachedResults.WriteInsetCuts(method, StampMeshModel, ExternalCuts, out errorMessage, -1);
          }
        }
        else if (project.SurfOptions.pswrm_is_multi_modal && project.CachedResults.GlobalMinResultsMM.Any())
        {
          // The inner dictionaries are keyed by mode index, so each index is looked up directly
          // and may be present whether or not lower indices are cached.
          if (project.CachedResults.CutEntitiesMMO.ContainsKey(method) &&  project.CachedResults.CutEntitiesMMO[method].ContainsKey(MMO_Index) && project.CachedResults.StampMeshesMMO.ContainsKey(method) && project.CachedResults.StampMeshesMMO[method].ContainsKey(MMO_Index))
            _external_cuts = project.CachedResults.CutEntitiesMMO[method][MMO_Index];
          else
          {
            string errorMessage = "";
            PerformInsetCuts();
            // Inner dictionaries are created on the first mode cached for a method, because
            // assigning into a missing outer key would throw.
            if (!project.CachedResults.CutEntitiesMMO.ContainsKey(method))
              project.CachedResults.CutEntitiesMMO[method] = new Dictionary<int, List<InsetEntityData>>();
            if (!project.CachedResults.StampMeshesMMO.ContainsKey(method))
              project.CachedResults.StampMeshesMMO[method] = new Dictionary<int, InsetMeshModal>();
            project.CachedResults.CutEntitiesMMO[method][MMO_Index] = _external_cuts;
            project.CachedResults.StampMeshesMMO[method][MMO_Index] = StampMeshModel;
            // As in the single-modal branch, ExternalCuts re-enters the getter and is served from
            // the entries stored on the two lines above.
            project.CachedResults.WriteInsetCuts(method, StampMeshModel, ExternalCuts, out errorMessage, MMO_Index);
          }
        }

        // In a multi-modal project whose GlobalMinResultsMM is empty, neither branch runs and the
        // field is returned without cutting or caching.
        return _external_cuts;
      }
      set { _external_cuts = value; }
    }

    public List<InsetEntityData> ExternalEmptyCuts
    {
      get
      {
        return _external_empty_cuts;
      }
      set { _external_empty_cuts = value; }
    }

    public InsetMeshModal StampMeshModel
    {
      get { return _stampMeshModel; }
      set { _stampMeshModel = value; }
    }

    public InsetMeshModal StampMesh
    {
      get { return _stampMesh; }
      set { _stampMesh = value; }
    }

    public devDept.Eyeshot.Entities.Mesh StampMeshCut
    {
      get { return _stampMesh_cut; }
    }

    /// <summary>
    /// Returns vertices carrying two heights (Z for display, AltZ for cutting), coloured triangles
    /// and an outline of the open wall edges; the include flags select which facets each cell
    /// emits.
    /// </summary>
    public static InsetMeshModal getInsetMesh(SurfaceResults results, IEnumerable<MaterialData> usedProps, bool includeBottom, bool includeSides, bool includeTop)
    {
      // The result entity must be a Mesh for this cast; its vertices are used only to find the Z
      // range.
      var vtm = (devDept.Eyeshot.Entities.Mesh) results.Ent;
      var verts = new List<InsetPoint3D>();
      var tris = new List<InsetColourTriangle>();
      var insetOutline = new List<Point3D>();

      // out_index is the index the next added vertex will get, so triangles can refer to vertices
      // before they are added.
      int out_index = verts.Count;
      // The grid is indexed grid[x][y]: the outer list runs along x and each inner list along y.
      var grid = results.ColumnInfo;
      // rows
      int cols = grid.Count();
      //columns
      int rows = cols > 0 ? grid[0].Count() : 0;

      double maxZTMP = vtm.Vertices.Max(pts => pts.Z);
      double minZTMP = vtm.Vertices.Min(pts => pts.Z);
      // Example: with Z from 0 to 100, scaledZ is 1 and surfaceZ is 101, so the cutter's top sits
      // flat 1 unit above the highest point and its bottom sits 1 unit below each Zbase.
      double surfaceZ = maxZTMP + ((maxZTMP - minZTMP) * 0.01);
      double scaledZ = (maxZTMP - minZTMP) * 0.01;

      for (int x = 0; x < cols; x++)
      {
        for (int y = 0; y < rows; y++)
        {
          ColumnInfo col = grid[x][y];
          // Defaults: gray for solid parts and red for the material colour unless the cell's block
          // colour is found.
          Color side_color = Color.Gray;
          Color mat_color = Color.Red;

          {
            try
            {
              // blockId is used as a position in usedProps. Any exception, such as an index past
              // the end, is swallowed and leaves the red default.
              var blockId = col.base_blockid;
              if (blockId != -1)
                mat_color = ColourManagement.ConvertColour(usedProps.ElementAt(blockId).Colour);
            }
            catch (Exception)
            {
            }
          }

          // The colour is worked out before this check, so inactive cells still pay for the lookup
          // but emit nothing.
          if (!col.m_isActive)
            continue;

          // cell_index is this cell's first bottom vertex (the centre); the wall triangles below
          // reach cell_index+1 to cell_index+4 as the bottom corners.
          int cell_index = out_index;
          // sides without an active neighbour
          bool topEmpty = y + 1 == rows || !grid[x][y + 1].m_isActive;
          bool rightEmpty = x + 1 == cols || !grid[x + 1][y].m_isActive;
          bool bottomEmpty = y == 0 || !grid[x][y - 1].m_isActive;
          bool leftEmpty = x == 0 || !grid[x - 1][y].m_isActive;

          // A cell with no active edge neighbour is dropped entirely, not emitted as a lone
          // column.
          if (topEmpty && rightEmpty && bottomEmpty && leftEmpty)
            continue;

          // From the edges used below, tc[0] is the centre, tc[1] is at low x and low y, tc[2] at
          // high x and low y, tc[3] at high x and high y, and tc[4] at low x and high y.
          UnifyBottomPoints(grid, x, y, out ColumnCorners[] tc);

          // bottom facet
          if (includeBottom)
          {
            // Bottom vertices display at Zbase, while their AltZ is pushed down by scaledZ so the
            // cutter reaches slightly below the base.
            verts.Add(new InsetPoint3D(tc[0].X, tc[0].Y, tc[0].Zbase, tc[0].Zbase - scaledZ));
            for (int off = 0; off < 4; off++)
              verts.Add(new InsetPoint3D(tc[off + 1].X, tc[off + 1].Y, tc[off + 1].Zbase, tc[off + 1].Zbase - scaledZ));


            // Fan of four triangles from the centre: (0,1,2), (0,2,3), (0,3,4) and (0,4,1); when
            // off is 3 the last index wraps back to 1.
            for (int off = 0; off < 4; off++)
              tris.Add(new InsetColourTriangle(out_index, out_index + off + 1, out_index + (off == 3 ? 1 : off + 2), side_color, mat_color));
            // Five vertices, the centre and four corners, are consumed per facet.
            out_index += 5;
          }

          if (includeSides)
          {
            // Each open edge adds two surface-height vertices and two triangles joining them to
            // the matching bottom corners, and appends both edge ends to the outline, so adjacent
            // open edges repeat their shared corner there.
            if (topEmpty)
            {
              // For the top edge, out_index becomes tc[3] and out_index+1 becomes tc[4] at the
              // surface. The wall quad is bottom 3, bottom 4, top 4, top 3.
              verts.Add(new InsetPoint3D(tc[3].X, tc[3].Y, tc[3].Zsurf, surfaceZ));
              verts.Add(new InsetPoint3D(tc[4].X, tc[4].Y, tc[4].Zsurf, surfaceZ));
              tris.Add(new InsetColourTriangle(cell_index + 3, cell_index + 4, out_index + 1, side_color, mat_color));
              tris.Add(new InsetColourTriangle(out_index + 1, out_index, cell_index + 3, side_color, mat_color));
              out_index += 2;

              insetOutline.Add(new Point3D(tc[3].X, tc[3].Y, tc[3].Zsurf));
              insetOutline.Add(new Point3D(tc[4].X, tc[4].Y, tc[4].Zsurf));
            }

            if (leftEmpty)
            {
              verts.Add(new InsetPoint3D(tc[1].X, tc[1].Y, tc[1].Zsurf, surfaceZ));
              verts.Add(new InsetPoint3D(tc[4].X, tc[4].Y, tc[4].Zsurf, surfaceZ));
              tris.Add(new InsetColourTriangle(cell_index + 4, cell_index + 1, out_index, side_color, mat_color));
              tris.Add(new InsetColourTriangle(out_index, out_index + 1, cell_index + 4, side_color, mat_color));
              out_index += 2;

              insetOutline.Add(new Point3D(tc[1].X, tc[1].Y, tc[1].Zsurf));
              insetOutline.Add(new Point3D(tc[4].X, tc[4].Y, tc[4].Zsurf));
            }

            if (bottomEmpty)
            {
              verts.Add(new InsetPoint3D(tc[1].X, tc[1].Y, tc[1].Zsurf, surfaceZ));
              verts.Add(new InsetPoint3D(tc[2].X, tc[2].Y, tc[2].Zsurf, surfaceZ));
              tris.Add(new InsetColourTriangle(cell_index + 1, cell_index + 2, out_index + 1, side_color, mat_color));
              tris.Add(new InsetColourTriangle(out_index + 1, out_index, cell_index + 1, side_color, mat_color));
              out_index += 2;

              insetOutline.Add(new Point3D(tc[1].X, tc[1].Y, tc[1].Zsurf));
              insetOutline.Add(new Point3D(tc[2].X, tc[2].Y, tc[2].Zsurf));
            }

            if (rightEmpty)
            {
              verts.Add(new InsetPoint3D(tc[2].X, tc[2].Y, tc[2].Zsurf, surfaceZ));
              verts.Add(new InsetPoint3D(tc[3].X, tc[3].Y, tc[3].Zsurf, surfaceZ));
              tris.Add(new InsetColourTriangle(cell_index + 2, cell_index + 3, out_index + 1, side_color, mat_color));
              tris.Add(new InsetColourTriangle(out_index + 1, out_index, cell_index + 2, side_color, mat_color));
              out_index += 2;

              insetOutline.Add(new Point3D(tc[2].X, tc[2].Y, tc[2].Zsurf));
              insetOutline.Add(new Point3D(tc[3].X, tc[3].Y, tc[3].Zsurf));
            }
          }
          // The top facet uses the same fan as the bottom at Zsurf; every top vertex's AltZ is
          // surfaceZ, so the cutter's top is a flat plane.
          if (includeTop)
          {
            // top point
            for (int off = 0; off <= 4; off++)
              verts.Add(new InsetPoint3D(tc[off].X, tc[off].Y, tc[off].Zsurf, surfaceZ));

            // top facet
            for (int off = 0; off < 4; off++)
              tris.Add(new InsetColourTriangle(out_index, out_index + off + 1, out_index + (off == 3 ? 1 : off + 2), side_color, mat_color));
            out_index += 5;
          }
        }
      }


      return new InsetMeshModal(verts, tris, insetOutline);
    }

    /// <summary>
    /// Order matters: the model must be stored before the two Build methods, which both read
    /// StampMeshModel. The inset cuts are not run here but on the first read of ExternalCuts.
    /// </summary>
    public void buildInsetEntities(SurfaceResults results, IEnumerable<MaterialData> usedProps)
    {
      // BuildStampCutFromModal replaces this mesh again with its own vertices and triangles.
      _stampMesh_cut = new devDept.Eyeshot.Entities.Mesh();
      
      _stampMeshModel = getInsetMesh(results, usedProps, true, true, true);
      BuildStampCutFromModal();
      BuildStampMeshFromModal();

      // The empty cuts do not depend on the stamp meshes built above.
      PerformEmptyCuts();
    }

    /// <summary>
    /// Returns the five corners of cell (x,y), with each outer corner's Zbase and Zsurf lowered to
    /// the minimum over the active neighbours that share that corner, so adjacent columns meet at
    /// one height.
    /// </summary>
    public static void UnifyBottomPoints(List<List<ColumnInfo>> grid, int x, int y, out ColumnCorners[] corners)
    {
      // rows
      int cols = grid.Count();
      //columns
      int rows = cols > 0 ? grid[0].Count() : 0;

      // arrays for neighbors in case they don't exist
      ColumnCorners[] tl = null;
      ColumnCorners[] tp = null;
      ColumnCorners[] tr = null;
      ColumnCorners[] rp = null;
      ColumnCorners[] lp = null;
      ColumnCorners[] bl = null;
      ColumnCorners[] bp = null;
      ColumnCorners[] br = null;

      // neighbours
      bool left = y + 1 < rows && x > 0 && grid[x - 1][y + 1].m_isActive;
      // left, top and right test the row at y+1; lefte and righte test the same row; leftb, bottom
      // and rightb test the row at y-1. A neighbour's corners are read only when its flag is true.
      bool top = y + 1 < rows && grid[x][y + 1].m_isActive;
      bool right = y + 1 < rows && x + 1 < cols && grid[x + 1][y + 1].m_isActive;
      bool lefte = x > 0 && grid[x - 1][y].m_isActive;
      bool righte = x + 1 < cols && grid[x + 1][y].m_isActive;
      bool leftb = y > 0 && x > 0 && grid[x - 1][y - 1].m_isActive;
      bool bottom = y > 0 && grid[x][y - 1].m_isActive;
      bool rightb = y > 0 && x + 1 < cols && grid[x + 1][y - 1].m_isActive;

      // side neighbor corners
      if (left)
        tl = grid[x - 1][y + 1].corners;
      if (top)
        tp = grid[x][y + 1].corners;
      if (right)
        tr = grid[x + 1][y + 1].corners;
      if (lefte)
        lp = grid[x - 1][y].corners;
      if (righte)
        rp = grid[x + 1][y].corners;
      if (leftb)
        bl = grid[x - 1][y - 1].corners;
      if (bottom)
        bp = grid[x][y - 1].corners;
      if (rightb)
        br = grid[x + 1][y - 1].corners;

      // copy corners for editing
      corners = new ColumnCorners[5];
      // The result starts as the cell's own five corners; index 0, the centre, is never lowered.
      Array.Copy(grid[x][y].corners, corners, 5);

      // find smallest bot, compare to self and others
      if (left)
      {
        // Corner 4 is the same point as the top-left neighbour's corner 2, the top neighbour's
        // corner 1 and the left neighbour's corner 3. Example: own Zbase 5, top 3, left 4 gives 3.
        corners[4].Zbase = Math.Min(corners[4].Zbase, tl[2].Zbase);
        corners[4].Zsurf = Math.Min(corners[4].Zsurf, tl[2].Zsurf);
      }

      if (top)
      {
        corners[4].Zbase = Math.Min(corners[4].Zbase, tp[1].Zbase);
        corners[4].Zsurf = Math.Min(corners[4].Zsurf, tp[1].Zsurf);
      }

      if (lefte)
      {
        corners[4].Zbase = Math.Min(corners[4].Zbase, lp[3].Zbase);
        corners[4].Zsurf = Math.Min(corners[4].Zsurf, lp[3].Zsurf);
      }

      // Corner 3 matches the top-right neighbour's corner 1, the top neighbour's corner 2 and the
      // right neighbour's corner 4.
      if (right)
      {
        corners[3].Zbase = Math.Min(corners[3].Zbase, tr[1].Zbase);
        corners[3].Zsurf = Math.Min(corners[3].Zsurf, tr[1].Zsurf);
      }

      if (top)
      {
        corners[3].Zbase = Math.Min(corners[3].Zbase, tp[2].Zbase);
        corners[3].Zsurf = Math.Min(corners[3].Zsurf, tp[2].Zsurf);
      }

      if (righte)
      {
        corners[3].Zbase = Math.Min(corners[3].Zbase, rp[4].Zbase);
        corners[3].Zsurf = Math.Min(corners[3].Zsurf, rp[4].Zsurf);
      }

      // Corner 1 matches the bottom-left neighbour's corner 3, the left neighbour's corner 2 and
      // the bottom neighbour's corner 4.
      if (leftb)
      {
        corners[1].Zbase = Math.Min(corners[1].Zbase, bl[3].Zbase);
        corners[1].Zsurf = Math.Min(corners[1].Zsurf, bl[3].Zsurf);
      }

      if (lefte)
      {
        corners[1].Zbase = Math.Min(corners[1].Zbase, lp[2].Zbase);
        corners[1].Zsurf = Math.Min(corners[1].Zsurf, lp[2].Zsurf);
      }

      if (bottom)
      {
        corners[1].Zbase = Math.Min(corners[1].Zbase, bp[4].Zbase);
        corners[1].Zsurf = Math.Min(corners[1].Zsurf, bp[4].Zsurf);
      }

      // Corner 2 matches the bottom-right neighbour's corner 4, the right neighbour's corner 1 and
      // the bottom neighbour's corner 3.
      if (rightb)
      {
        corners[2].Zbase = Math.Min(corners[2].Zbase, br[4].Zbase);
        corners[2].Zsurf = Math.Min(corners[2].Zsurf, br[4].Zsurf);
      }

      if (righte)
      {
        corners[2].Zbase = Math.Min(corners[2].Zbase, rp[1].Zbase);
        corners[2].Zsurf = Math.Min(corners[2].Zsurf, rp[1].Zsurf);
      }

      if (bottom)
      {
        corners[2].Zbase = Math.Min(corners[2].Zbase, bp[3].Zbase);
        corners[2].Zsurf = Math.Min(corners[2].Zsurf, bp[3].Zsurf);
      }
    }

    /// <summary>
    /// When there is no usable cutting mesh, _external_cuts keeps whatever it held before.
    /// </summary>
    public void PerformInsetCuts()
    {
      if (_stampMesh_cut != null && _stampMesh_cut.Vertices.Count() != 0)
        CutInsets(_stampMesh_cut, out _external_cuts);
    }

    /// <summary>
    /// Subtracts the cutting mesh from every related geology node and returns one entry per
    /// resulting piece.
    /// </summary>
    private void CutInsets(Mesh stampMesh_cut, out List<InsetEntityData> externalCuts)
    {
      var nodes = GetRelatedInsetCuttableNodes();
      var InsetEntitiesCut = new ConcurrentBag<InsetEntityData>();

      // Nodes are processed in parallel and collected in a ConcurrentBag, so the order of the
      // returned list can change between runs.
      Parallel.ForEach(nodes, ext_node =>
       {
         // Nodes in any role other than geology are skipped here, unlike in CutEmpty.
         if (ext_node.Role != CAD3DGraph.GEOLOGY_ROLE)
           return;

         Mesh intMesh = null;

         // The type must match exactly, so subclasses of Mesh or Solid are skipped. A Solid is
         // cloned before conversion, but a Mesh is used as is.
         if (ext_node.CleanEntity.GetType() == typeof(Mesh))
           intMesh = (ext_node.CleanEntity as Mesh);
         else if (ext_node.CleanEntity.GetType() == typeof(Solid))
           intMesh = (ext_node.CleanEntity.Clone() as Solid).ConvertToMesh(true);

         if (intMesh == null)
           return;

         // try internal first as it is faster
         Mesh[] meshes = null;

         {
           // The geology mesh minus the stamp cutter, using default partition settings.
           var meshColl = CM2Util.Boolean.Difference(intMesh, stampMesh_cut, new VolumeSkin.PartitionSettings());
           if (meshColl != null)
             meshes = meshColl.ToArray();
         }

         if (meshes != null)
         {
           foreach (var res in meshes)
           {
             var color = Color.Gray;
             var data = new InsetEntityData(res, color, ext_node);
             var stage = GeomGraph.StagedProject.Stages[0];

             // The colour comes from the first stage's applied property only when it is a
             // MaterialData or an ExcavationMaterial; otherwise it stays gray.
             if (ext_node.AppliedProperties[stage] is MaterialData ||
                 ext_node.AppliedProperties[stage] is ExcavationMaterial)
             {
               var converted_color = ext_node.AppliedProperties[stage].Colour;
               color = Color.FromArgb(converted_color.A, converted_color.R, converted_color.G, converted_color.B);
             }

             data.Colour = color;
             InsetEntitiesCut.Add(data);
           }
         }
         else
         {
           // When Difference returns null, the whole uncut mesh is recorded for the node instead
           // of being dropped.
           var color = Color.Gray;
           var stage = GeomGraph.StagedProject.Stages[0];
           var data = new InsetEntityData(intMesh, color, ext_node);
           var ent = intMesh.Clone() as Entity;

           if (ext_node.AppliedProperties[stage] is MaterialData ||
               ext_node.AppliedProperties[stage] is ExcavationMaterial)
           {
             var converted_color = ext_node.AppliedProperties[stage].Colour;
             color = Color.FromArgb(converted_color.A, converted_color.R, converted_color.G, converted_color.B);
           }

           data.Colour = color;
           InsetEntitiesCut.Add(data);
         }
       }
     );

      externalCuts = new List<InsetEntityData>(InsetEntitiesCut);
    }

    public void PerformEmptyCuts()
    {
      CutEmpty(out _external_empty_cuts);
    }

    /// <summary>
    /// Records an uncut copy of each related node, in graph order, with the same colour rule as
    /// CutInsets. There is no role filter, and the is checks accept subclasses.
    /// </summary>
    private void CutEmpty(out List<InsetEntityData> externalCuts)
    {
      var nodes = GetRelatedInsetCuttableNodes();
      var InsetEntitiesCut = new ConcurrentBag<InsetEntityData>();

      foreach (var ext_node in nodes)
      {
        Entity cut_ent = null;

        if (ext_node.CleanEntity is Mesh)
          cut_ent = (ext_node.CleanEntity.Clone() as Entity);
        else if (ext_node.CleanEntity is Solid)
          cut_ent = (ext_node.CleanEntity.Clone() as Solid).ConvertToMesh(true);

        if (cut_ent != null)
        {
          var color = Color.Gray;
          var stage = GeomGraph.StagedProject.Stages[0];
          var data = new InsetEntityData(cut_ent, color, ext_node);

            if (ext_node.AppliedProperties[stage] is MaterialData ||
                ext_node.AppliedProperties[stage] is ExcavationMaterial)
            {
              var converted_color = ext_node.AppliedProperties[stage].Colour;
              color = Color.FromArgb(converted_color.A, converted_color.R, converted_color.G, converted_color.B);
            }

          data.Colour = color;
          InsetEntitiesCut.Add(data);
        }
      }

      externalCuts = new List<InsetEntityData>(InsetEntitiesCut);
    }

    /// <summary>
    /// Uses AltZ as the height, so the cutting mesh gets the lowered bottom and the flat top at
    /// surfaceZ; triangle indices are copied unchanged.
    /// </summary>
    private void GetStampCutFromModal(List<InsetPoint3D> verts, List<InsetColourTriangle> tris, out List<Point3D> cut_pts, out List<IndexTriangle> cut_tris)
    {
      cut_pts = new List<Point3D>(verts.Count());
      foreach (var p in verts)
      {
        cut_pts.Add(new Point3D(p.X, p.Y, p.AltZ));
      }

      cut_tris = new List<IndexTriangle>(tris.Count());
      foreach (var t in tris)
      {
        cut_tris.Add(new IndexTriangle(t.V1, t.V2, t.V3));
      }

    }

    /// <summary>
    /// Needs StampMeshModel to be set; the mesh takes the points and triangles returned by
    /// Utility.CleanTriangles, not the raw lists.
    /// </summary>
    public void BuildStampCutFromModal()
    {
      _stampMesh_cut = new devDept.Eyeshot.Entities.Mesh();

      var tris = StampMeshModel.Tris;
      var verts = StampMeshModel.Verts;

      GetStampCutFromModal(verts.ToList(), tris.ToList(),out var orig_pts, out var orig_tris);


      Utility.CleanTriangles(orig_tris, orig_pts, out var clean_tris, out var clean_pts);
      _stampMesh_cut.Vertices = clean_pts.ToArray();
      _stampMesh_cut.Triangles = clean_tris.ToArray();
    }

    /// <summary>
    /// Builds the display model at the real Z heights; cut_map translates each original vertex
    /// index into an index in the cleaned list.
    /// </summary>
    public void BuildStampMeshFromModal()
    {
      var tris = StampMeshModel.Tris;
      var verts = StampMeshModel.Verts;
      var outline = StampMeshModel.InsetOutline;

      List<IndexTriangle> cut_tris;
      List<Point3D> cut_pts;
      int[] cut_map;


      Utility.CleanTriangles(orig_tris: tris.Cast<IndexTriangle>().ToList(),
        orig_pts: verts.Select(x => new Point3D(x.X, x.Y, x.Z)).ToList(),
        out cut_tris, out cut_pts, out cut_map);


      List<InsetColourTriangle> tlist = new List<InsetColourTriangle>(cut_tris.Count());
      // Placeholder vertices with AltZ 0; entries referenced by a triangle are overwritten below
      // with the original inset points, which keep their AltZ.
      List<InsetPoint3D> vlist = cut_pts.Select(x => new InsetPoint3D(x.X, x.Y, x.Z,0)).ToList();

      for (int i = 0; i < tris.Count(); i++)
      {
        // simplify
        var tr_init = tris[i];
        var tr = new InsetColourTriangle();

        var i_v1 = tr_init.V1;
        var i_v2 = tr_init.V2;
        var i_v3 = tr_init.V3;
        // Each triangle is re-indexed through cut_map and keeps both of its original colours.
        tr.V1 = cut_map[i_v1];
        tr.V2 = cut_map[i_v2];
        tr.V3 = cut_map[i_v3];
        vlist[tr.V1] = verts[i_v1];
        vlist[tr.V2] = verts[i_v2];
        vlist[tr.V3] = verts[i_v3];

        Color solid_color = tr_init.SolidColor;
        Color nonsolid_color = tr_init.MaterialColor;

        tlist.Add(new InsetColourTriangle(tr.V1, tr.V2, tr.V3, solid_color, nonsolid_color));
      }

      _stampMesh = new InsetMeshModal(vlist.Distinct().ToList(), tlist.Distinct().ToList(), outline);
    }

    /// <summary>
    /// Returns the graph's external volume leaves minus nodes in the construction role and nodes
    /// whose first-stage property is named "No Material".
    /// </summary>
    public List<GeometryNode> GetRelatedInsetCuttableNodes()
    {
      var nodes = (base.GeomGraph.getExternalVolumeLeaves() as List<GeometryNode>);
      Stage noMaterialStage = base.GeomGraph.StagedProject.Stages.First();
      nodes.RemoveAll((GeometryNode gn) => gn.Role == CAD3DGraph.CONSTRUCTION_ROLE || gn.AppliedProperties[noMaterialStage].Name == "No Material");
      return nodes;
    }
  }
}
