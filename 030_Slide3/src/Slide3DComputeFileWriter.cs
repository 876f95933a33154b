/*
 * Writes a project's analysis model to a text compute file as a sequence of labelled sections.
 * SaveSlide3ComputeFile opens the file into the shared writer fw. It then calls
 * initialize_used_properties to collect the used materials and anchors, the leaf surface and
 * region node lists, and the shared vertex index pts_idx. After that it calls a fixed series of
 * section writers that append to fw. GetSoilNumber, GetAnchorNumber and GetGeometryNodeIdentifier
 * turn IDs and nodes into 1-based positions in those collected lists, so their numbers only mean
 * something once initialization has run.
 */
using LORRAVIA;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Mesh = devDept.Eyeshot.Entities.Mesh;
using Point = System.Drawing.Point;
using Solid = devDept.Eyeshot.Entities.Solid;

namespace Slide3
{
   public partial class Slide3DComputeFileWriter
   {
      #region helper_functions
      /// <summary>
      /// Turns a flag into the literal tokens "yes" or "no" used in the file text.
      /// </summary>
      private string YesNoString(bool true_for_yes)
      {
         if (true_for_yes) {
            return "yes";
         }

         return "no";
      }
      #endregion

      #region member_variables

      private SlideProject project;
      private string fileName;
      /// <summary>
      /// Set only inside SaveSlide3ComputeFile's using block, so every write_ method must run
      /// within that block.
      /// </summary>
      private StreamWriter fw;

      private const int IDX_BEGIN = 1;
      /// <summary>
      /// Filled by initialize_used_properties; a material's position plus one is its soil number in
      /// the file.
      /// </summary>
      private List<MaterialData> usedSolidMaterials = new List<MaterialData>();
      /// <summary>
      /// Filled by initialize_used_properties; an anchor's position plus one is its anchor number
      /// in the file.
      /// </summary>
      private List<SlideBoltData> usedAnchors = new List<SlideBoltData>();
      List<GeometryNode> waterSurfaceNodes = new List<GeometryNode>();
      List<GeometryNode> waterSurfacesByLocation = new List<GeometryNode>();
      List<GeometryNode> pwpPointSetNodes = new List<GeometryNode>();
      List<GeometryNode> anisotropicSurfaceNodes = new List<GeometryNode>();
      List<GeometryNode> anisotropicSurfacesByLocation = new List<GeometryNode>();
      /// <summary>
      /// Holds the entity-based anisotropic surfaces first, then the by-location ones, and that
      /// order fixes their 1-based identifiers.
      /// </summary>
      List<GeometryNode> allAnisotropicSurfaces = new List<GeometryNode>();
      List<GeometryNode> tensionCrackSurfaceNodes = new List<GeometryNode>();
      List<GeometryNode> tensionCrackSurfacesByLocation = new List<GeometryNode>();
      /// <summary>
      /// Holds entity-based tension cracks first, then by-location ones; GetGeometryNodeIdentifier
      /// numbers them in this order.
      /// </summary>
      List<GeometryNode> allTensionCrackSurfaces = new List<GeometryNode>();
      List<GeometryNode> weakLayerSurfaceNodes = new List<GeometryNode>();
      List<GeometryNode> weakLayerSurfacesByLocation = new List<GeometryNode>();
      /// <summary>
      /// Holds entity-based weak layers first, then by-location ones; GetGeometryNodeIdentifier
      /// numbers them in this order.
      /// </summary>
      List<GeometryNode> allWeakLayerSurfaces = new List<GeometryNode>();
      List<GeometryNode> userDefinedSurfaceNodes = new List<GeometryNode>();
      List<GeometryNode> slopeLimitNodes = new List<GeometryNode>();
      List<LoadGeometryNode> loadNodes = new List<LoadGeometryNode>();
      List<SurfaceNode> surfaceNodes = new List<SurfaceNode>();
      List<FocusSearchGeometryNode> focusSearchRegionNodes = new List<FocusSearchGeometryNode>();

      /// <summary>
      /// Gives each distinct vertex, in global coordinates, a 0-based index in first-seen order.
      /// Points that are equal under Point3DComparer(5) share one entry, and the current Count is
      /// always the next free index.
      /// </summary>
      private Dictionary<devDept.Geometry.Point3D, int> pts_idx = new Dictionary<devDept.Geometry.Point3D, int>(new EntityOperators.Point3DComparer(5));

      /// <summary>
      /// Translates the project's interpolation codes into the engine's codes; the 3D and 2D tables
      /// are separate and map the same key differently.
      /// </summary>
      Dictionary<int, int> map_interpolation3D_to_engine = new Dictionary<int, int>();
      Dictionary<int, int> map_interpolation2D_to_engine = new Dictionary<int, int>();
      #endregion

      public Slide3DComputeFileWriter(string file_name, SlideProject proj)
      {
         fileName = file_name;
         project = proj;

         // For example, a 3D code of 1 is written as 4, while the same code 1 in the 2D table
         // becomes 7.
         map_interpolation3D_to_engine.Add(2, 0);
         map_interpolation3D_to_engine.Add(3, 1);
         map_interpolation3D_to_engine.Add(5, 2);
         map_interpolation3D_to_engine.Add(1, 4);
         map_interpolation3D_to_engine.Add(4, 3);

         map_interpolation2D_to_engine.Add(2, 0);
         map_interpolation2D_to_engine.Add(6, 1);
         map_interpolation2D_to_engine.Add(5, 4);
         map_interpolation2D_to_engine.Add(4, 6);
         map_interpolation2D_to_engine.Add(1, 7);
      }

      /// <summary>
      /// Searches usedSolidMaterials in order and returns the 1-based position of the first
      /// matching ID, so the third material gives 3. An unmatched ID gives 0 for the two special
      /// IDs tested below and 1 for anything else. Derived materials are never in the list, so an
      /// ID of "Derived Material" always reaches the fallback and gives 0.
      /// </summary>
      private int GetSoilNumber(string mat_id)
      {
         for (int a = 0; a < usedSolidMaterials.Count; ++a) {
            if (usedSolidMaterials[a].ID == mat_id) {
               return a + 1;
            }
         }

         if (mat_id == "ThisIsANoMaterialID" || mat_id == "Derived Material") {
            return 0;
         } else {
            return 1;
         }
      }

      /// <summary>
      /// Returns the 1-based position of the matching anchor, or 1 when the ID is not found, so an
      /// unknown anchor falls back to the first one.
      /// </summary>
      private int GetAnchorNumber(string anchor_id)
      {
         for (int a = 0; a < usedAnchors.Count; ++a) {
            if (usedAnchors[a].ID == anchor_id) {
               return a + 1;
            }
         }

         return 1;
      }

      /// <summary>
      /// The node's type picks which list it is numbered in. IndexOf gives -1 for a node of the
      /// right type that was never collected, so the result is 0. A type outside these families
      /// gives -1.
      /// </summary>
      private int GetGeometryNodeIdentifier(LORRAVIA.GeometryNode gn)
      {
         if (gn is AnisotropicSurfaceByLocationNode || gn is AnisotropicSurfaceGeometryNode) {
            return allAnisotropicSurfaces.IndexOf(gn) + 1;
         } else if (gn is TensionCrackByLocationNode || gn is TensionCrackGeometryNode) {
            return allTensionCrackSurfaces.IndexOf(gn) + 1;
         } else if (gn is WeakLayerSurfaceByLocationNode || gn is WeakLayerSurfaceGeometryNode) {
            return allWeakLayerSurfaces.IndexOf(gn) + 1;
         } else if (gn is UserDefinedSurfaceGeometryNode) {
            return userDefinedSurfaceNodes.IndexOf(gn) + 1;
         }

         return -1;
      }

      /// <summary>
      /// Searches by UID through the anisotropic, then tension crack, then weak layer lists, and
      /// the first match wins. The number returned does not say which family matched, and
      /// user-defined surfaces are not searched.
      /// </summary>
      private int GetGeometryNodeIdentifier(string uid)
      {
         foreach (GeometryNode gn in allAnisotropicSurfaces) {
            if (gn.UID == uid) {
               return allAnisotropicSurfaces.IndexOf(gn) + 1;
            }
         }

         foreach (GeometryNode gn in allTensionCrackSurfaces) {
            if (gn.UID == uid) {
               return allTensionCrackSurfaces.IndexOf(gn) + 1;
            }
         }
         foreach (GeometryNode gn in allWeakLayerSurfaces) {
            if (gn.UID == uid) {
               return allWeakLayerSurfaces.IndexOf(gn) + 1;
            }
         }

         return -1;
      }

      private void write_multiplanar_settings()
      {
         // The section is written only when settings exist and the slip surface type is WEDGE;
         // otherwise nothing is emitted, not even the blank line.
         if (project.MultiPlanarSettings != null && project.SurfOptions.surfaceType == SurfaceOptions.SurfaceType.WEDGE) {
            fw.WriteLine("");
            fw.WriteLine("multiplanar settings:");
            WriteMultiPlanarSettings(fw, project.MultiPlanarSettings);
         }
      }

      /// <summary>
      /// Unlike the multiplanar section, this one is written every time, with no check on the
      /// settings.
      /// </summary>
      private void write_automatic_tension_crack_settings()
      {
         fw.WriteLine("");
         fw.WriteLine("automatic tension crack:");
         WriteAutomaticTensionCrackSettings(fw, project.AutomaticTensionCrackSettings);
      }

      /// <summary>
      /// Entry point. Creates or overwrites fileName and writes every section in a fixed order; the
      /// reader of the file depends on this sequence.
      /// </summary>
      public void SaveSlide3ComputeFile()
      {
         using (fw = new System.IO.StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(fileName))) {
            // Must run before any writer, because the writers depend on the collected lists, the
            // material and anchor numbering, and pts_idx.
            initialize_used_properties();

            write_header();
            write_materials();
            write_multiplanar_settings();
            write_material_functions();
            write_anchor_props();
            write_statistics();
            write_surface_props();
            write_taper_props();
            write_user_defined_surfaces();

            write_geometry();
            write_slope_limits();
            write_focus_search();

            write_tension_crack_surfaces();
            write_automatic_tension_crack_settings();
            write_weak_layer_surfaces();
            write_anisotropic_surfaces();
            write_water_surfaces();
            write_pwp_point_sets();
            write_forces();
            write_anchor_geometry();
            write_geosynthetics();
            write_data_output();
            write_design_standards();
            write_gen_aniso_advanced_options();

            fw.Close();
         }
      }

      /// <summary>
      /// Collects everything the writers need, in a fixed order that decides numbering. Vertex
      /// indices in pts_idx are handed out by source in this order: geology and limit volumes, load
      /// operation pieces, water, anisotropic, tension crack, weak layer, user-defined, load and
      /// focus search geometry. Only leaf nodes (no children) are taken from the surface node
      /// collections.
      /// </summary>
      private void initialize_used_properties()
      {
         SlideProject proj = project;
         // Refreshed first so the material and anchor lists below reflect the project's current
         // usage.
         proj.UsedProperties.Refresh();

         // used solid materials
         usedSolidMaterials = proj.UsedProperties.OfType<MaterialData>().Where((m) => !m.isDerivedMaterial).ToList();

         usedAnchors = proj.UsedProperties.OfType<SlideBoltData>().ToList();

         // pts indexes
         List<GeometryNode> gns = proj.SlideModelGraph.getVolumeLeaves().ToList();
         // Only Solid or Mesh volumes with a geology, pre-divided geology, slope-limit or
         // applicable cutting-plane role add vertices; other volume leaves are skipped.
         foreach (GeometryNode gn in gns) {
            devDept.Eyeshot.Entities.Mesh m;

            if (gn.CleanEntity is devDept.Eyeshot.Entities.Solid || gn.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
               if (gn.Role == CAD3DGraph.GEOLOGY_ROLE ||
                   gn.Role == LORRAVIA.CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED ||
                   gn.Role == LORRAVIA.CAD3DGraph.SLOPELIMITNPSURFACE_ROLE ||
                   gn.Role == LORRAVIA.CAD3DGraph.SLOPELIMITZSURFACE_ROLE ||
                   gn.Role == LORRAVIA.CAD3DGraph.SLOPELIMITENTITY_ROLE ||
                   proj.GetApplicableCuttingPlaneSpecialLayers().Contains(gn.Role)) {
                  m = Geometer.ConvertToMesh(gn.CleanEntity);

                  foreach (devDept.Geometry.Point3D p_in in m.Vertices) {
                     // The global offset is added so every stored key is in the same global frame.
                     devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                     if (!pts_idx.ContainsKey(p)) {
                        // For example, the first new point gets 0 and the next distinct one gets
                        // 1, while a later near-copy reuses an existing index.
                        pts_idx[p] = pts_idx.Count;
                     }
                  }
               }
            }
         }

         List<CAD3DNode> loadOperationNodes = proj.SlideModelGraph.getLoadOperationNodes().ToList();
         // Nodes that are not LoadOperationNode are skipped. Each piece uses its own Vertices when
         // present and otherwise a converted mesh; null entities and null vertices are ignored.
         foreach (CAD3DNode cADNode in loadOperationNodes) {
            LoadOperationNode loadNode = cADNode as LoadOperationNode;
            if (loadNode != null) {
               foreach (EntityPiece entity in loadNode.SubEntityPieces) {
                  if (entity.Entity != null) {

                     if (entity.Entity.Vertices != null) {
                        foreach (var v in entity.Entity.Vertices)
                           if (v != null) {
                              var t = v + project.GeomGraph.GlobalOffset;
                              if(!pts_idx.ContainsKey(t)) {
                                 pts_idx[t] = pts_idx.Count;
                              }
                           }
                     }
                     else {
                        var m = LORRAVIA.Geometer.ConvertToMesh(entity.Entity);
                        if (m != null && m.Vertices != null) { 
                        foreach (var v in m.Vertices) {
                           if (v != null) {
                              var t = v + project.GeomGraph.GlobalOffset;
                              if (!pts_idx.ContainsKey(t)) {
                                 pts_idx[t] = pts_idx.Count;
                              }
                           }
                        }
                     }
                     }
                     
                  }
                  
               }
            }
         }

         // node lists

         waterSurfaceNodes = proj.SlideModelGraph.WaterSurfaceNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();
         // Only Solid water surfaces add vertices here; the node list itself keeps every leaf
         // water surface.
         foreach (GeometryNode waterNode in waterSurfaceNodes) {
            if (waterNode.CleanEntity is devDept.Eyeshot.Entities.Solid) {
               var mesh = LORRAVIA.Geometer.ConvertToMesh(waterNode.CleanEntity);
               foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                  devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                  if (!pts_idx.ContainsKey(p)) {
                     pts_idx[p] = pts_idx.Count;
                  }
               }
            }
         }

         // By-location water surfaces take their points from the first stage's applied properties.
         // These points are used as stored, with no GlobalOffset added.
         waterSurfacesByLocation = proj.SlideModelGraph.WaterSurfaceByLocationNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();
         foreach (GeometryNode waterByLocationNode in waterSurfacesByLocation) {
            WaterSurfaceByLocationData data = ((WaterSurfaceByLocationNode)waterByLocationNode).AppliedProperties[proj.Stages.First()] as WaterSurfaceByLocationData;

            foreach (var p_in in data.points) {
               devDept.Geometry.Point3D p = new devDept.Geometry.Point3D(p_in.X, p_in.Y, p_in.Z);
               if (!pts_idx.ContainsKey(p)) {
                  pts_idx[p] = pts_idx.Count;
               }
            }

         }

         // PWP point sets are only listed here; none of their points go into pts_idx.
         pwpPointSetNodes = proj.SlideModelGraph.GeometryNodeEnumerator.Where(n => n is PWPPointSetNode && n.Children.Any() == false).ToList();

         anisotropicSurfaceNodes = proj.SlideModelGraph.AnisotropicSurfaceNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();

         // Entity-based anisotropic surfaces need Solid or Mesh geometry. They are added to
         // allAnisotropicSurfaces before any by-location node, so they take the lowest
         // identifiers.
         foreach (GeometryNode anisoNode in anisotropicSurfaceNodes) {
            if (anisoNode.CleanEntity is devDept.Eyeshot.Entities.Solid || anisoNode.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
               if (!(anisoNode is AnisotropicSurfaceByLocationNode)) {

                  allAnisotropicSurfaces.Add(anisoNode);

                  var mesh = Geometer.ConvertToMesh(anisoNode.CleanEntity);
                  foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                     devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                     if (!pts_idx.ContainsKey(p)) {
                        pts_idx[p] = pts_idx.Count;
                     }
                  }
               }
            }
         }

         anisotropicSurfacesByLocation = proj.SlideModelGraph.AnisotropicSurfaceByLocationNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();
         // By-location nodes read their points from the first stage, add GlobalOffset, and are
         // appended after every entity-based surface.
         foreach (AnisotropicSurfaceByLocationNode anisoNode in anisotropicSurfacesByLocation) {
            AnisotropicSurfaceByLocationData anisoData = anisoNode.AppliedProperties[proj.Stages.First()] as AnisotropicSurfaceByLocationData;

            foreach (var p_in in anisoData.points) {
               devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
               if (!pts_idx.ContainsKey(p)) {
                  pts_idx[p] = pts_idx.Count;
               }
            }

            // Added even if none of its points were new to pts_idx.
            allAnisotropicSurfaces.Add(anisoNode);
         }

         tensionCrackSurfaceNodes = proj.SlideModelGraph.TensionCrackNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();

         // Same pattern as the anisotropic surfaces: entity-based cracks with Solid or Mesh
         // geometry are numbered first.
         foreach (GeometryNode gn in tensionCrackSurfaceNodes) {
            if (gn.CleanEntity is devDept.Eyeshot.Entities.Solid || gn.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
               if (!(gn is TensionCrackByLocationNode)) {

                  allTensionCrackSurfaces.Add(gn);

                  var mesh = Geometer.ConvertToMesh(gn.CleanEntity);
                  foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                     devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                     if (!pts_idx.ContainsKey(p)) {
                        pts_idx[p] = pts_idx.Count;
                     }
                  }
               }
            }
         }

         tensionCrackSurfacesByLocation = proj.SlideModelGraph.TensionCrackByLocationNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();
         // By-location tension cracks use first-stage points plus GlobalOffset and follow the
         // entity-based ones.
         foreach (TensionCrackByLocationNode tensionNode in tensionCrackSurfacesByLocation) {
            TensionCrackByLocationData tensionData = tensionNode.AppliedProperties[proj.Stages.First()] as TensionCrackByLocationData;

            foreach (var p_in in tensionData.points) {
               devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
               if (!pts_idx.ContainsKey(p)) {
                  pts_idx[p] = pts_idx.Count;
               }
            }

            allTensionCrackSurfaces.Add(tensionNode);
         }

         weakLayerSurfaceNodes = proj.SlideModelGraph.WeakLayerSurfaceNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();

         // Entity-based weak layers with Solid or Mesh geometry are numbered first in
         // allWeakLayerSurfaces.
         foreach (GeometryNode weakNode in weakLayerSurfaceNodes) {
            if (weakNode.CleanEntity is devDept.Eyeshot.Entities.Solid || weakNode.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
               if (!(weakNode is WeakLayerSurfaceByLocationNode)) {

                  allWeakLayerSurfaces.Add(weakNode);

                  var mesh = Geometer.ConvertToMesh(weakNode.CleanEntity);
                  foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                     devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                     if (!pts_idx.ContainsKey(p)) {
                        pts_idx[p] = pts_idx.Count;
                     }
                  }
               }
            }
         }

         weakLayerSurfacesByLocation = proj.SlideModelGraph.WeakLayerSurfaceByLocationNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();
         // By-location weak layers use first-stage points plus GlobalOffset and are appended last.
         foreach (WeakLayerSurfaceByLocationNode weakNode in weakLayerSurfacesByLocation) {
            WeakLayerSurfaceByLocationData weakData = weakNode.AppliedProperties[proj.Stages.First()] as WeakLayerSurfaceByLocationData;

            foreach (var p_in in weakData.points) {
               devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
               if (!pts_idx.ContainsKey(p)) {
                  pts_idx[p] = pts_idx.Count;
               }
            }

            allWeakLayerSurfaces.Add(weakNode);
         }

         userDefinedSurfaceNodes = proj.SlideModelGraph.UserDefinedSurfaceNodes.Cast<GeometryNode>().Where(w => w.Children.Any() == false).ToList();

         // User-defined surfaces add vertices but join no combined list; they are numbered by
         // their place in userDefinedSurfaceNodes.
         foreach (GeometryNode userNode in userDefinedSurfaceNodes) {
            if (userNode.CleanEntity is devDept.Eyeshot.Entities.Solid || userNode.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
               var mesh = Geometer.ConvertToMesh(userNode.CleanEntity);
               foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                  devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                  if (!pts_idx.ContainsKey(p)) {
                     pts_idx[p] = pts_idx.Count;
                  }
               }
            }
         }

         // Load nodes come from getLeaves(false), not from a dedicated collection like the
         // surfaces above.
         loadNodes = proj.SlideModelGraph.getLeaves(false).OfType<LoadGeometryNode>().ToList();
         foreach (LoadGeometryNode ln in loadNodes) {
            if (ln.CleanEntity is devDept.Eyeshot.Entities.Solid) {
               List<List<devDept.Geometry.Point3D>> points;
               List<List<devDept.Geometry.IndexTriangle>> triangles;
               List<devDept.Geometry.Vector3D> normals;

               // A Solid load adds vertices only when its face geometry can be extracted and has
               // at least one triangle; the extracted points and normals are not used here.
               if (getFaceGeometryAndNormals(ln, out points, out triangles, out normals)) {
                  if (triangles.Any()) {
                     var mesh = Geometer.ConvertToMesh(ln.CleanEntity);
                     foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                        devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                        if (!pts_idx.ContainsKey(p)) {
                           pts_idx[p] = pts_idx.Count;
                        }
                     }
                  }
               }
            }
         }

         focusSearchRegionNodes = proj.SlideModelGraph.FocusSearchRegionNodes.Cast<FocusSearchGeometryNode>().Where(w => w.Children.Any() == false).ToList();

         foreach (FocusSearchGeometryNode fsNode in focusSearchRegionNodes) {
            // Only ENTITY and SURFACE focus regions add vertices; other geometry types stay in the
            // list but contribute no points.
            if (fsNode.settings.geometry_type == FocusSearchSettings.GeometryType.ENTITY || fsNode.settings.geometry_type == FocusSearchSettings.GeometryType.SURFACE) {
               if (fsNode.CleanEntity is devDept.Eyeshot.Entities.Solid || fsNode.CleanEntity is devDept.Eyeshot.Entities.Mesh) {
                  var mesh = Geometer.ConvertToMesh(fsNode.CleanEntity);
                  foreach (devDept.Geometry.Point3D p_in in mesh.Vertices) {
                     devDept.Geometry.Point3D p = p_in + project.GeomGraph.GlobalOffset;
                     if (!pts_idx.ContainsKey(p)) {
                        pts_idx[p] = pts_idx.Count;
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Writes the result output filters, with booleans as 1 or 0, first for minimum surfaces and
      /// then for maximum surfaces. The max block has no converged-only line.
      /// </summary>
      private void write_data_output()
      {
         AnalysisSettings analysis_setting = project.AnalysisSetting;

         fw.WriteLine("data output:");

         fw.WriteLine("\t" + "min output: " + (analysis_setting.min_data_output.output_data ? 1 : 0).ToString());
         fw.WriteLine("\t" + "min only fs below: " + (analysis_setting.min_data_output.only_FS_below ? 1 : 0).ToString());
         fw.WriteLine("\t" + "min fs below: " + analysis_setting.min_data_output.FS_below.ToString());
         fw.WriteLine("\t" + "min only num lowest: " + (analysis_setting.min_data_output.only_lowest ? 1 : 0).ToString());
         fw.WriteLine("\t" + "min num lowest: " + analysis_setting.min_data_output.num_lowest.ToString());
         fw.WriteLine("\t" + "min converged only: " + (analysis_setting.min_data_output.converged_only ? 1 : 0).ToString());

         fw.WriteLine("\t" + "max output: " + (analysis_setting.max_data_output.output_data ? 1 : 0).ToString());
         fw.WriteLine("\t" + "max only fs below: " + (analysis_setting.max_data_output.only_FS_below ? 1 : 0).ToString());
         fw.WriteLine("\t" + "max fs below: " + analysis_setting.max_data_output.FS_below.ToString());
         fw.WriteLine("\t" + "max only num lowest: " + (analysis_setting.max_data_output.only_lowest ? 1 : 0).ToString());
         fw.WriteLine("\t" + "max num lowest: " + analysis_setting.max_data_output.num_lowest.ToString());

         // The "\n" plus WriteLine's own line terminator ends the section with a blank line.
         fw.WriteLine("\n");
      }
   }
}
