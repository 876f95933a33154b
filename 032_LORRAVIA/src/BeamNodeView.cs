/*
 * Shows a beam geometry node in the viewport as one entity. In simple rendering the entity is a
 * clone of the node's multi-segment path. Otherwise it is a merged mesh with one I-beam or
 * triangular truss piece per path segment. The constructor subscribes to change events from the
 * project view context, the node, its beam application properties, the applied BeamData and the
 * view options, and detach removes those subscriptions. Every event goes through updateBeamView,
 * which rebuilds, recolours or only re-evaluates visibility, then regenerates and redraws the
 * viewport. Symbol size comes from one height shared by all beam views, averaged as each new view
 * is created.
 */
using System;
using System.Linq;
using System.Drawing;
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using EntityOperators;
using LORRAVIA.StageFactors;
using System.Collections.Generic;
using Region = devDept.Eyeshot.Entities.Region;

namespace LORRAVIA
{
   public class BeamNodeView : BoundaryApplicationGeometryNodeView
   {
      private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<BeamNodeView>();

      #region Constructors and Inherited Methods

      public BeamNodeView(GeometryNode selected_geometry, CADProjectViewContext context, CAD3DGraph graph, ILabelFactory labelFactory)
         : base(selected_geometry, context, context, labelFactory)
      {
         _projectViewContext = context;

         _projectViewContext.PropertyChangedExtended += ListenProjectViewContextChanged;

         _cad3DGraph = graph;

         Node = selected_geometry;

         BeamNode.PropertyChangedExtended += this.ListenNodePropertyChanged;

         BeamNode.BeamAppProps.PropertyChangedExtended += this.ListenNodePropertyChanged;

         // The parent operation must be a PropertyApplicatorNode whose applied property is
         // BeamData. Otherwise the as-casts yield null and the subscription on the next line
         // throws.
         _currentProperty = (BeamNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData;

         _currentProperty.PropertyChangedExtended += this.ListenNodePropertyChanged;

         ViewOptions = new BeamViewOptions(context, BeamNode);
         ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;

         // The seed height is 1% of the largest bounding-box dimension of the node's geometry, and
         // count starts at 1 for this seed. For example, a seed of 0.1 and existing beam views at
         // 0.2 and 0.3 average to (0.1 + 0.2 + 0.3) / 3 = 0.2.
         double average_beam_height = ((BeamGeometryNode) Node).CleanEntity.BoxSize.Max * 0.01;
         double count = 1;
         foreach (GeometryNodeView view in _projectViewContext.GeometryViews)
         {
            if (view is BeamNodeView)
            {
               average_beam_height += (view as BeamNodeView).BeamHeight;
               ++count;
            }
         }

         average_beam_height /= count;
         this.beam_height = average_beam_height;

         // The average is pushed to every beam view so that all symbols share one size. The
         // BeamHeight setter rebuilds a view only when its value actually changes.
         foreach (GeometryNodeView view in _projectViewContext.GeometryViews)
         {
            if (view is BeamNodeView)
            {
               (view as BeamNodeView).BeamHeight = average_beam_height;
            }
         }

         // beam_height must be set before this call because construct_beam_symbol sizes its pieces
         // from it. construct_beam returns null for a degenerate path or a stage with no applied
         // property, and then the material colour step is skipped.
         Entity beam_mesh = construct_beam();
         ForceNewViewedGeometry(beam_mesh);
         createMaterialForGeometry();
         if (beam_mesh != null)
            setMaterialForColour(beam_mesh.Color);
      }

      /// <summary>
      /// Mirrors the constructor's subscriptions. It unsubscribes from the current _currentProperty
      /// and BeamAppProps, which the handler below may have swapped since construction.
      /// </summary>
      public override void detach()
      {
         base.detach();
         _projectViewContext.PropertyChangedExtended -= ListenProjectViewContextChanged;

         ((BeamGeometryNode) Node).PropertyChangedExtended -= this.ListenNodePropertyChanged;

         ((BeamGeometryNode) Node).BeamAppProps.PropertyChangedExtended -= this.ListenNodePropertyChanged;

         _currentProperty.PropertyChangedExtended -= this.ListenNodePropertyChanged;

         ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
      }

      #endregion

      #region Event Handlers

      /// <summary>
      /// Keeps subscriptions pointed at live objects. When BeamAppProps is replaced, the handler
      /// moves from the old object to the new one. When AppliedProperties changes, the BeamData is
      /// re-resolved from the parent operation. Every event, whatever its name, is then passed to
      /// updateBeamView.
      /// </summary>
      protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
      {
         if (e.PropertyName == "BeamAppProps")
         {
            if (e.OldValue != null)
               (e.OldValue as BeamApplicationProperties).PropertyChangedExtended -= this.ListenNodePropertyChanged;
            if (e.NewValue != null)
               (e.NewValue as BeamApplicationProperties).PropertyChangedExtended += this.ListenNodePropertyChanged;
         }

         if (e.PropertyName == "AppliedProperties")
         {
            _currentProperty.PropertyChangedExtended -= this.ListenNodePropertyChanged;
            _currentProperty = (((BeamGeometryNode) Node).ParentOperation as PropertyApplicatorNode).AppliedProperty as BeamData;
            _currentProperty.PropertyChangedExtended += this.ListenNodePropertyChanged;
         }

         updateBeamView(e);
      }

      protected void ListenAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
      {
         updateBeamView(e);
      }

      /// <summary>
      /// Context changes also re-evaluate explicit visibility through the base view, in addition to
      /// the rebuild logic.
      /// </summary>
      protected void ListenProjectViewContextChanged(object sender, PropertyChangedExtendedEventArgs e)
      {
         updateBeamView(e);
         update_is_explicitly_visible(e);
      }
      #endregion

      #region Methods

      /// <summary>
      /// Dispatches on the changed property's name. Geometry, rendering, colour, stage and
      /// view-mode changes rebuild the entity. A layout change only refreshes visibility. Selection
      /// and highlight recolour the existing entity without rebuilding it. Any other name falls
      /// through to the viewport regen below.
      /// </summary>
      protected virtual void updateBeamView(PropertyChangedExtendedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case "AppliedProperties":
            case "BeamAppProps":
            case "RmExcavation":
            case "SimpleRendering":
            case "NewExcavation":
            case "GeometryNodeAppliedProperty":
            case "Colour":
            case "BeamType":
               ForceNewViewedGeometry(construct_beam());
               updateViewedEntityVisibility();
               break;
            case "CurrentStage":
            case "CurrentViewMode":
            case "ShowSupportInAllTabViews":
               {
                  ForceNewViewedGeometry(construct_beam());
                  updateViewedEntityVisibility();
               }
               break;
            case "ViewportLayout":
               updateViewedEntityVisibility();
               break;

            case "IsHighlighted":
            case "IsSelected":
               // Selection wins over highlight, so a node that is both gets the selected colour.
               // An unselected, unhighlighted node returns to the translucent form of its property
               // colour.
               if (_currentProperty != null && ViewedGeometry?.Entity != null)
               {
                  Color colour = ColourManagement.ConvertColour(_currentProperty.Colour);
                  if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
                     colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY :
                              GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR;
                  else
                  {
                     Color colour2 = ColourManagement.ConvertColour(_currentProperty.Colour);
                     colour = getTranslucentColor(colour2);
                  }
                  ViewedGeometry.Entity.Color = colour;
               }
               updateViewedEntityVisibility();
               break;
         }

         // The regen and redraw run for every event, including names the switch ignores, as long
         // as a viewport layout exists.
         if (_projectViewContext.ViewportLayout != null)
         {
            _projectViewContext.ViewportLayout.Entities.Regen();
            _projectViewContext.ViewportLayout.Invalidate();
         }
      }
      #endregion

      #region Properties

      /// <summary>
      /// A beam shows when its role matches the current interaction role. Every beam also shows
      /// while the compute tab is active.
      /// </summary>
      public override bool IsVisibleInCurrentTab
      {
         get
         {
            string rol = CADContext.CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction;
            return CAD3DGraph.RoleTypesAreTheSame(GeometryNode.Role, rol) || (rol == CAD3DGraph.COMPUTE_TAB);
         }
      }

      protected override void updateViewedEntityVisibility()
      {
         // The base visibility update needs a viewport, so before the layout exists this method
         // does nothing.
         if (CADContext.ViewportLayout == null)
         {
            return;
         }

         base.updateViewedEntityVisibility();
      }

      /// <summary>
      /// Creates the mesh for single beam
      /// </summary>
      /// <param name="beamVector"></param>
      /// <returns>Beam mesh entity</returns>
      private Mesh createSingleBeam(Vector3D beamVector, double beam_height, double beam_thickness, double beam_extension)
      {
         // Builds an I-section with its length along +Y, centred on the X and Z axes. For height
         // 0.2 and thickness 0.04, the web spans z -0.1 to 0.1, and flanges 0.2 wide span z -0.14
         // to -0.1 and 0.1 to 0.14. The length is the segment length plus the extension, shifted
         // back by half the extension so it overhangs both ends equally.
         List<Solid> list_solids = new List<Solid>();

         // central web
         Solid solid_center = Solid.CreateBox(beam_thickness, beamVector.Length + beam_extension, beam_height);
         solid_center.Translate(-beam_thickness / 2, -beam_extension / 2, -beam_height / 2);
         list_solids.Add(solid_center);
         // bottom flange
         Solid solid_bottom = Solid.CreateBox(beam_height, beamVector.Length + beam_extension, beam_thickness);
         solid_bottom.Translate(-beam_height / 2, -beam_extension / 2, -(beam_height / 2 + beam_thickness));
         list_solids.Add(solid_bottom);
         // top flange
         Solid solid_top = Solid.CreateBox(beam_height, beamVector.Length + beam_extension, beam_thickness);
         solid_top.Translate(-beam_height / 2, -beam_extension / 2, beam_height / 2);
         list_solids.Add(solid_top);

         Solid[] united_solid = Solid.Union(list_solids);
         // If the union yields nothing, no mesh is returned and construct_beam_symbol skips this
         // segment. Otherwise only the first resulting solid is meshed.
         if (!united_solid.Any())
            return null;

         Mesh mesh = united_solid.First().ConvertToMesh(true);

         return mesh;
      }


      /// <summary>
      /// Creates the mesh for single truss
      /// </summary>
      /// <param name="beamVector"></param>
      /// <returns>Beam mesh entity</returns>
      private Mesh createSingleTruss(Vector3D beamVector, double beam_height, double beam_extension)
      {
         // Closed triangle in the XZ plane, with its base of width beam_height at z = -h/2 and its
         // apex at z = h/2. The last point repeats the first to close the outline.
         Region reg = new Region(new LinearPath(new List<Point3D>()
            {
               new Point3D(- beam_height / 2, 0, -beam_height / 2),
               new Point3D(beam_height / 2, 0, -beam_height / 2),
               new Point3D(0, 0, beam_height / 2),
               new Point3D(- beam_height / 2, 0, -beam_height / 2)
            }));

         // The extrusion runs along +Y by the segment length plus the extension and is then
         // centred like the I-beam, so both shapes share one local frame.
         Mesh mesh = (Mesh) reg.ExtrudeAsMesh(new Vector3D(0, beamVector.Length + beam_extension, 0), 0.1, Mesh.natureType.PlainMesh);
         mesh.Translate(0, -beam_extension/2, 0);

         return mesh;
      }



      /// <summary>
      /// Constructs the a mesh beam and applies the "color method" amongst others
      /// </summary>
      /// <returns>devDept Mesh Beam</returns>
      public Entity construct_beam()
      {

         // Returns null when the clean entity is not a MultiLinearPath, or when there is no
         // applied property for the parent operation's installation stage. That stage is used
         // here, not the context's CurrentStage.
         if (((BeamGeometryNode) Node).CleanEntity as MultiLinearPath == null)
         {
            _logger.Error("Error in RFC.BeamNodeView: the node's MultiLinearPath geometry is degenerate");
            return null;
         }

         Stage currentStage = ((PropertyApplicatorNode) ((BeamGeometryNode) Node).ParentOperation).Duration.InstallationStage;

         if (((BeamGeometryNode) Node).AppliedProperties[currentStage] == null)
         {
            return null;
         }

         Entity entity = null;

         if (ViewOptions.SimpleRendering)
         {
            entity = construct_beam_simple();
         }
         else
         {
            entity = construct_beam_symbol();
         }
         
         // apply color method
         if (entity != null)
         {
            // The base colour is the translucent property colour. Selection and highlight colours
            // replace it without the translucency step, with selected taking precedence.
            if (_currentProperty != null)
            {
               Color colour = ColourManagement.ConvertColour(_currentProperty.Colour);
               colour = getTranslucentColor(colour);

               if (GeometryNode.IsSelected || GeometryNode.IsHighlighted)
               {
                  colour = GeometryNode.IsSelected && GeometryNode.IsHighlighted ? ColourManagement.SELECTED_COLOUR_ENTITY :
                           GeometryNode.IsSelected ? ColourManagement.SELECTED_COLOUR_ENTITY : ColourManagement.HIGHLIGHT_COLOUR;
               }
               entity.Color = colour;
            }

            // byEntity makes the entity's own Color show instead of its layer's colour. The layer
            // name is null when there is no viewport layout.
            entity.ColorMethod = colorMethodType.byEntity;
            entity.LayerName = _projectViewContext?.ViewportLayout?.DefaultLayerName;
         }

         return entity;
      }

      private MultiLinearPath construct_beam_simple()
      {
         return (MultiLinearPath) ((((BeamGeometryNode) Node).CleanEntity) as MultiLinearPath).Clone();
      }

      /// <summary>
      /// Places one mesh piece per consecutive vertex pair of every path segment, so a path with n
      /// vertices gives n - 1 pieces. Thickness is a fifth of the height, for example 0.2 gives
      /// 0.04. An extension of 0 makes pieces end exactly at the vertices.
      /// </summary>
      private Mesh construct_beam_symbol()
      {

         Stage currentStage = ((PropertyApplicatorNode) ((BeamGeometryNode) Node).ParentOperation).Duration.InstallationStage;
         BeamData beam_data = ((BeamGeometryNode) Node).AppliedProperties[currentStage] as BeamData;

         List<Mesh> mesh_beams = new List<Mesh>();

         double beam_thickness = beam_height / 5;
         double beam_extension = 0;

         MultiLinearPath multilinePath = ((BeamGeometryNode) Node).CleanEntity as MultiLinearPath;

         for (int i = 0; i < multilinePath.Line_segments.Count; i++)
         {
            LinearPath linearpath = multilinePath.Line_segments[i];

            // For each line segment of each beam, create a solid box representing the "beam". It is then translated
            // by the vertices of the beam in order to reflect the shape and position of the original beam.
            for (int j = 0; j < linearpath.Vertices.Length - 1; j++)
            {
               Point3D vertex1 = linearpath.Vertices[j];
               Point3D vertex2 = linearpath.Vertices[j + 1];

               // The vector's length sets the piece length, so it must be taken before the vector
               // is normalized below.
               Vector3D beam_vec = new Vector3D(vertex1, vertex2);

               // STANDARD draws an I-beam; every other beam type draws a truss.
               Mesh mesh = beam_data.BeamType == BeamType.STANDARD ?
                  createSingleBeam(beam_vec, beam_height, beam_thickness, beam_extension) : createSingleTruss(beam_vec, beam_height, beam_extension);

               if (mesh == null)
                  continue;

               // Each piece is built along +Y. A rotation about Z first turns +Y toward the
               // segment's horizontal projection, and Yaxis follows that rotation. A vertical
               // segment has no projection, so the piece is instead turned a quarter-turn about Y.
               beam_vec.Normalize();
               Vector3D Yaxis = Vector3D.AxisY;

               Vector2D v = new Vector2D(Point2D.Origin, Plane.XY.Project(beam_vec).AsPoint);
               v.Normalize();
               if (!v.IsZero)
               {
                  Rotation rotation_angle = new Rotation(Vector2D.AngleBetween(Vector2D.AxisY, v), Vector3D.AxisZ);
                  mesh.TransformBy(rotation_angle);
                  Yaxis.TransformBy(rotation_angle);
               }
               else
               {
                  mesh.Rotate(Math.PI / 2, Vector3D.AxisY);
               }

               // A second rotation about the axis perpendicular to both Yaxis and the segment
               // tilts the piece up or down onto the segment. A NaN angle is treated as no
               // rotation.
               Vector3D rot_axis = Vector3D.Cross(Yaxis, beam_vec);
               double angle = Geometer.getRotationAngle(Yaxis, beam_vec);
               mesh.Rotate(double.IsNaN(angle) ? 0.0 : angle, rot_axis);

               // The piece starts at the local origin, so moving it by vertex1 puts its start on
               // the segment's first vertex.
               mesh.Translate(vertex1.X, vertex1.Y, vertex1.Z);

               mesh_beams.Add(mesh);
            }
         }

         // The first non-null piece becomes the accumulator and the rest merge into it. With no
         // pieces the result is null, which construct_beam passes through.
         Mesh transformed_mesh = null;
         // Merge all single beam meshes together

         foreach (Mesh beam_mesh in mesh_beams)
         {
            if (beam_mesh != null)
            {
               if (transformed_mesh == null)
               {
                  transformed_mesh = beam_mesh;
               }
               else
               {
                  transformed_mesh.MergeWith(beam_mesh, true);
               }
            }
         }

         return transformed_mesh;
      }

      #endregion

      #region Overrides
      /// <summary>
      /// New beam views start fully at the default transparency of 1.0.
      /// </summary>
      protected override double defaultTransparency => 1.0;

      public override double Transparency
      {
         get
         {
            return _transparency;
         }

         set
         {
            // The change event is raised only when the value actually differs.
            if (value != _transparency)
            {
               _transparency = value;
               RaisePropertyChanged(TRANSPARENCY, _transparency, value);
            }
         }
      }
      #endregion

      #region Fields & Properties

      protected CADProjectViewContext _projectViewContext;

      /// <summary>
      /// Shared across beam views by the averaging in the constructor. It also sets the symbol
      /// thickness as one fifth of this value.
      /// </summary>
      private double beam_height;

      protected BeamGeometryNode BeamNode => Node as BeamGeometryNode;

      protected CAD3DGraph _cad3DGraph { get; private set; }

      public BeamViewOptions ViewOptions { get; protected set; }

      protected BeamData _currentProperty { get; private set; }

      protected Stage CurrentStage
      {
         get
         {
            return _projectViewContext.CurrentStage;
         }
      }

      /// <summary>
      /// The setter rebuilds the entity and redraws only on a real change, so pushing an unchanged
      /// average to a view costs nothing.
      /// </summary>
      protected double BeamHeight
      {
         get
         {
            return beam_height;
         }
         set
         {
            if (value != beam_height)
            {
               beam_height = value;
               ForceNewViewedGeometry(construct_beam());
               if (_projectViewContext.ViewportLayout != null)
                  _projectViewContext.ViewportLayout.Invalidate();
            }
         }
      }

      #endregion
   }

   /// <summary>
   /// View options for a beam node. Simple rendering starts on, so a new beam shows as its plain
   /// path until a user switches it off.
   /// </summary>
   public class BeamViewOptions : BoundaryApplicationViewOptions
   {
      #region Constructors

      public BeamViewOptions(CADProjectViewContext context, GeometryNode node) : base(context, node)
      {
         SimpleRendering = true;
      }

      #endregion

      #region Properties

      [System.ComponentModel.Category("View Options")]
      [System.ComponentModel.DisplayName("Simple Rendering")]
      public bool SimpleRendering
      {
         get
         {
            return _simpleRendering;
         }
         set
         {
            if (_simpleRendering != value)
            {
               bool simple_rendering_old_val = _simpleRendering;
               _simpleRendering = value;
               // The event name "SimpleRendering" matches a rebuild case in updateBeamView, which
               // switches between the path and the mesh symbol.
               RaisePropertyChanged(nameof(SimpleRendering), simple_rendering_old_val, value);
            }
         }
      }

      [System.ComponentModel.Category("View Options")]
      [System.ComponentModel.DisplayName("Show Mesh Node IDs")]
      public virtual bool ShowNodeID
      {
         get => _showNodeIDS;
         set
         {
            if (_showNodeIDS != value)
            {
               _showNodeIDS = value;
               // "ShowNodeID" has no case in updateBeamView, so this change only triggers the
               // viewport regen and redraw there.
               RaisePropertyChanged(nameof(ShowNodeID));
            }
         }
      }
      #endregion

      #region Fields

      private bool _simpleRendering;
      private bool _showNodeIDS;

      #endregion
   }
}
