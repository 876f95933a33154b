/*
 * Runs a dialog that creates several section planes in one batch over a preview of the project's
 * cuttable geometry. The constructor builds a two-viewport preview layout (a flat plan view above
 * a dimetric overview) and puts it in a WinForms host. Once the layout's handle exists, the dialog
 * gathers the visible geometry, clones it into the preview with translucent materials, measures
 * its bounding box and seeds the initial section data. A path is then either drawn in the plan
 * view (screen pixels) or typed into the points grid (world coordinates).
 * MultiSectionPlaneNodeViewModel turns the path into section endpoint pairs, which the preview
 * actions display. On OK, each pair becomes a SectionPlaneNodeData with a midpoint position and a
 * strike, appended to section_plane_node_datas.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using Eyeshot3DView;
using MathNet.Numerics.Random;
using Render;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using Point = System.Drawing.Point;


namespace LORRAVIA
{
	/// <summary>
	/// Dialog view model for batch section creation; DialogWidth, DialogHeight and isResizable
	/// supply the resizable-dialog contract.
	/// </summary>
	public class SectionPlaneNodeBatchCreationViewModel : DialogViewModelBase, IResizableDialogViewModel
	{
		/// <summary>
		/// Exposes the bounding box built in _load_preview_entities_to_viewport; it stays at its
		/// default until the layout handle is created, and is all zeros when the preview holds no
		/// entities.
		/// </summary>
		public Point3D model_bounding_min
		{
			get 
			{
				return _model_bounding_min;
			}
		}
		public Point3D model_bounding_max
		{
			get
			{
				return _model_bounding_max;
			}
		}

		/// <summary>
		/// Taken from the active project once, at construction.
		/// </summary>
		public Units units { get; }

		/// <summary>
		/// Alpha value given to the ambient and specular colours of copied materials; the diffuse
		/// colour takes its alpha from the theme instead.
		/// </summary>
		private const int ModelTransparency = 80;
		public readonly CADProjectViewContext project_view_context;
		protected readonly CAD3DGraph _graph;
		/// <summary>
		/// Name of the main layout's first layer, or an empty string when it has no layers; every
		/// cloned preview entity is added under this name.
		/// </summary>
		private readonly string _main_viewport_layout_default_layer;
		
		public BaseViewportLayout model_preview_viewport_layout { get; private set; }
		private Point3D _model_bounding_min;
		private Point3D _model_bounding_max;
		/// <summary>
		/// Centre of the bounding box: the anchor of every ScreenToPlane plane, the Z given to grid
		/// points and the default section position.
		/// </summary>
		protected Point3D _model_bounding_middle;
		
		/// <summary>
		/// Computed from the creation method, so the section_creation_method setter raises its
		/// change notification by hand.
		/// </summary>
		public System.Windows.Visibility multi_section_draw_visibility
		{
			get
			{
				// Shown for both drawn and per-segment methods.
				return _section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.DEFINED_AS_DRAWN || 
					   _section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT
					? System.Windows.Visibility.Visible
					: System.Windows.Visibility.Collapsed;
			}
		}
		public System.Windows.Visibility multi_section_creation_parameters_visibility
		{
			get
			{
				// Spacing/count parameters only matter when sections are generated per segment.
				return _section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT
					? System.Windows.Visibility.Visible
					: System.Windows.Visibility.Collapsed;
			}
		}

		public System.Windows.Visibility preview_warning_visibility
		{
			get
			{
				return _preview_warning_visibility;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _preview_warning_visibility, value);
			}
		}
		public System.Windows.Visibility section_data_grid_visibility
		{
			get
			{
				return _section_data_grid_visibility;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _section_data_grid_visibility, value);
			}
		}

		public System.Windows.Visibility multi_section_data_grid_visibility
		{
			get
			{
				return _multi_section_data_grid_visibility;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _multi_section_data_grid_visibility, value);
			}
		}

		public System.Windows.Visibility visibility_options_visible
		{
			get
			{
				return _visibility_options_visible;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _visibility_options_visible, value);
			}
		}

		private System.Windows.Visibility _preview_warning_visibility;
		private MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods _section_creation_method;
		private bool _is_currently_drawing;
		private bool _add_sections_to_endpoints;

		/// <summary>
		/// Both data grids start Hidden rather than Collapsed, so they keep their layout space.
		/// </summary>
		private System.Windows.Visibility _section_data_grid_visibility = System.Windows.Visibility.Hidden;
		private System.Windows.Visibility _multi_section_data_grid_visibility = System.Windows.Visibility.Hidden;
		private System.Windows.Visibility _visibility_options_visible = System.Windows.Visibility.Collapsed;

		/// <summary>
		/// Starts at the enum's zero value until define_by_num_sections is set, and decides whether
		/// spacing or count drives per-segment generation.
		/// </summary>
		MultiSectionPlaneNodeViewModel.ePerSegmentMethods per_segment_method;
		public MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods section_creation_method
		{
			get
			{
				return _section_creation_method;
			}
			set
			{
				// The old value is read before the setter stores the new one, so the reset below
				// runs only on a real change.
				MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods last_value = section_creation_method;
				_set_field_and_notify_if_changed(ref _section_creation_method, value);
				
				// A method switch throws away any work in progress: both preview actions are
				// disabled, the world preview output is cleared, the layout is unlocked, the grid
				// gets an empty collection and the warning is hidden.
				if (_section_creation_method != last_value)
				{
					NotifyPropertyChanged("multi_section_draw_visibility");
					NotifyPropertyChanged("multi_section_creation_parameters_visibility");
					model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().disable();
					model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().disable();
					model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().set_output_points(new List<Tuple<Point3D, Point3D>>());
					model_preview_viewport_layout.ActionList.get<MaximizeViewport>().unlock_layout();
					dataGridUserControlViewModel.points = new DelayedObservableCollection<MultiSectionPoint>();
					model_preview_viewport_layout.Focus();
					preview_warning_visibility = Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Default spacing of 20 world units between sections; update_preview_in_viewport turns it
		/// into a pixel distance.
		/// </summary>
		double _spacing_of_multi_sections = 20;
		int _number_of_multi_sections = 2;
		public double spacing_of_multi_sections
		{
			get
			{
				return _spacing_of_multi_sections;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _spacing_of_multi_sections, value);
			}
		}
		public int number_of_multi_sections
		{
			get
			{
				return _number_of_multi_sections;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _number_of_multi_sections, value);
			}
		}

		public bool is_currently_drawing
		{
			get
			{
				return _is_currently_drawing;
			}
			set
			{
				// Any real change restarts the 700 ms preview timer before the new value is
				// stored, so the preview refreshes after drawing starts or ends.
				if (_is_currently_drawing != value)
				{
					_start_update_timer_to_preview_sections();
				}

				_set_field_and_notify_if_changed(ref _is_currently_drawing, value);
			}
		}

		public bool add_sections_to_endpoints
		{
			get
			{
				return _add_sections_to_endpoints;
			}
			set
			{
				_set_field_and_notify_if_changed(ref _add_sections_to_endpoints, value);
				// The preview refreshes on every set, even when the value is unchanged, and
				// cancels any pending timer.
				_update_section_previews_3d_and_2d(currently_selected_section_data);
			}
		}
		public bool define_by_num_sections
		{
			get
			{
				// Maps the enum onto a bool: only NUMBER_OF_SECTIONS reads as true.
				return per_segment_method == MultiSectionPlaneNodeViewModel.ePerSegmentMethods.NUMBER_OF_SECTIONS;
			}
			set
			{
				// Acts only when the enum is not already at its target, so setting false switches
				// to DISTANCE from any other member.
				if (( value && per_segment_method != MultiSectionPlaneNodeViewModel.ePerSegmentMethods.NUMBER_OF_SECTIONS) ||
					(!value && per_segment_method != MultiSectionPlaneNodeViewModel.ePerSegmentMethods.DISTANCE))
				{
					per_segment_method = value ? 
						       MultiSectionPlaneNodeViewModel.ePerSegmentMethods.NUMBER_OF_SECTIONS : 
						       MultiSectionPlaneNodeViewModel.ePerSegmentMethods.DISTANCE;
					// No bool backs this property, so the notification is raised by hand.
					NotifyPropertyChanged("define_by_num_sections");
					_update_section_previews_3d_and_2d(currently_selected_section_data);
				}
			}
		}
		/// <summary>
		/// The constructor replaces this initial list with the caller's list; new sections are
		/// appended to that same instance, which GetNextSectionName also scans.
		/// </summary>
		public List<SectionPlaneNodeData> section_plane_node_datas { get; } = new List<SectionPlaneNodeData>();
		public MultiSectionPathPointsDataGridViewModel dataGridUserControlViewModel { get; set; }

		public SectionPlaneNodeBatchCreationViewModel(CAD3DGraph graph, CADProjectViewContext project_view_context, List<SectionPlaneNodeData> node_datas, bool show_visibility_options)
		{
			this.units = Workspace.This.ActiveProject.Units;
			_graph = graph;
			this.project_view_context = project_view_context;
			// Falls back to an empty layer name when the main layout has no layers.
			_main_viewport_layout_default_layer = project_view_context.ViewportLayout.Layers.FirstOrDefault()?.Name ?? "";
			visibility_options_visible = show_visibility_options ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			// Maps each column key to (header, column index, visible): X is column 0 and Y is
			// column 1.
			Dictionary<string, Tuple<string, int, bool>> lbl_width_col_num_visible = new Dictionary<string, Tuple<string, int, bool>>(){
				{"X", new Tuple<string, int, bool>("X", 0, true) },
				{"Y", new Tuple<string, int, bool>("Y", 1, true) }
			};
			// The grid gets the graph's global offset; refreshPreviewedSections subtracts the same
			// offset from grid points before previewing.
			dataGridUserControlViewModel = new MultiSectionPathPointsDataGridViewModel(lbl_width_col_num_visible, new DelayedObservableCollection<MultiSectionPoint>(), "multi_section_points", graph.GlobalOffset.AsPoint);
			// Grid edits re-run the world-space preview, and a cut/paste only refocuses the
			// layout.
			dataGridUserControlViewModel.RefreshPlot += refreshPreviewedSections;
			dataGridUserControlViewModel.CutPastePostProcessEvent += forcePreviewUpdate;

			this.section_plane_node_datas = node_datas;

			// The layout must exist before its UI elements are compiled; geometry loading and node
			// seeding wait for HandleCreated.
			_initialize_viewport_layouts();
			model_preview_viewport_layout.CompileUserInterfaceElements();
			model_preview_viewport_layout.HandleCreated += (_, _) => _on_model_preview_viewport_layout_handle_created();
		}
		/// <summary>
		/// Seeds the current section at the bounding-box middle with zero strike, so it must run
		/// after _load_preview_entities_to_viewport. Each random component comes from NextInt64 %
		/// 255, giving 0 to 254, inside an opaque colour.
		/// </summary>
		protected virtual void initialize_node_data()
		{
			Random rng = new Random();
			byte alpha_channel = (byte)(rng.NextInt64() % 255);
			byte red_channel = (byte)(rng.NextInt64() % 255);
			byte blue_channel = (byte)(rng.NextInt64() % 255);
			currently_selected_section_data = new MultiSectionPlaneNodeViewModel
			{
				display_name = GetNextSectionName(),
				transform_data = (_model_bounding_middle.X, _model_bounding_middle.Y, 0.0),
				color = System.Drawing.Color.FromArgb(255, alpha_channel, red_channel, blue_channel)
			};
		}

		/// <summary>
		/// The order matters: visible nodes feed the entity load, and the entity load sets the
		/// middle that initialize_node_data uses.
		/// </summary>
		protected void _on_model_preview_viewport_layout_handle_created()
		{
			GetInitialVisibleNodes();
			_load_preview_entities_to_viewport();
			initialize_node_data();
		}

		/// <summary>
		/// Copies line types and cuttable entities into the preview, then computes the bounding
		/// box. If the main layout or its materials are null, it returns before touching the box,
		/// which keeps its default values.
		/// </summary>
		private void _load_preview_entities_to_viewport()
		{
			Eyeshot3DView.LORRAVIAViewportLayout view_port = project_view_context.ViewportLayout;
			MaterialKeyedCollection materials = view_port?.Materials;

			if (materials is null)
			{
				return;
			}

			// Line types are copied over so cloned entities that refer to them by pattern still
			// render; the Contains check skips duplicates.
			foreach (LinePattern line_type in view_port.LineTypes)
			{
				if (!model_preview_viewport_layout.LineTypes.Contains(line_type))
				{
					model_preview_viewport_layout.LineTypes.Add(line_type);
				}
			}

			foreach (var geom_view in visible_geometries)
			{
				foreach (LinePattern line_type in geom_view.CADContext.ViewportLayout.LineTypes)
				{
					if (!model_preview_viewport_layout.LineTypes.Contains(line_type))
					{
						model_preview_viewport_layout.LineTypes.Add(line_type);
					}
				}

				foreach (Entity entity in geom_view.GetCutableEntities())
				{
					// The material is set up before cloning, so a GUID name assigned here is
					// written onto the source entity and carried by the clone.
					_create_or_copy_material_to_viewport_layout(entity, materials, model_preview_viewport_layout);

					// The preview holds its own copy, and the copy is forced visible whatever the
					// source's visibility.
					Entity entity_clone = (Entity)entity.Clone();
					model_preview_viewport_layout.Entities.Add(entity_clone, _main_viewport_layout_default_layer);
					entity_clone.Visible = true;
				}
			}

			// With no entities the box collapses to the origin, so later screen projections and
			// the default section position all sit at (0,0,0).
			if (model_preview_viewport_layout.Entities.Count <= 0)
			{
				_model_bounding_min = new Point3D(0.0, 0.0, 0.0);
				_model_bounding_max = new Point3D(0.0, 0.0, 0.0);
				_model_bounding_middle = new Point3D(0.0,0.0, 0.0);
				return;
			}

			// Regen runs first because the bounding box is computed from the regenerated entities.
			model_preview_viewport_layout.Entities.Regen();

			EntityOperators.Custom.BoundingBoxOfEntities(
				model_preview_viewport_layout.Entities.Cast<Entity>(),
				ref _model_bounding_min,
				ref _model_bounding_max
			);
			// For example, min (0,0,0) and max (100,40,10) give a middle of (50,20,5).
			_model_bounding_middle = (_model_bounding_min + _model_bounding_max) / 2.0;

			model_preview_viewport_layout.ZoomFitOnAllViewports();
			model_preview_viewport_layout.Invalidate();
		}

		/// <summary>
		/// Builds a translucent preview material under the entity's material name and adds or
		/// replaces it in the target layout; entities that share a material simply overwrite the
		/// same entry.
		/// </summary>
		void _create_or_copy_material_to_viewport_layout(Entity entity, MaterialKeyedCollection materials, BaseViewportLayout viewport_layout)
		{
			if (materials is null && viewport_layout is null)
			{
				return;
			}

			string entity_material_name = entity.MaterialName;
			// An entity with no material gets a fresh GUID name, stored back on the entity so its
			// clone can find the material.
			if (entity_material_name is null)
			{
				entity_material_name = Guid.NewGuid().ToString();
				entity.MaterialName = entity_material_name;
			}
			Material entity_material = new Material(entity_material_name);

			// A known material keeps its shininess, texture and RGB values, with only the alpha of
			// each colour replaced.
			if (materials.Contains(entity_material_name))
			{
				Material copied_entity_material = materials[entity_material_name];
				System.Drawing.Color copied_ambient = copied_entity_material.Ambient;
				System.Drawing.Color copied_diffuse = copied_entity_material.Diffuse;
				System.Drawing.Color copied_specular = copied_entity_material.Specular;

				entity_material.Shininess = copied_entity_material.Shininess;
				entity_material.Ambient = System.Drawing.Color.FromArgb(ModelTransparency, copied_ambient.R, copied_ambient.G, copied_ambient.B);
				entity_material.Diffuse = System.Drawing.Color.FromArgb(ThemeControl.CurrentModelTransparency, copied_diffuse.R, copied_diffuse.G, copied_diffuse.B);
				entity_material.Specular = System.Drawing.Color.FromArgb(ModelTransparency, copied_specular.R, copied_specular.G, copied_specular.B);
				entity_material.TextureImage = copied_entity_material.TextureImage;
			}
			else
			{
				// An unknown material is built from default shading settings, using the entity's
				// own colour and ModelTransparency.
				CADMaterialShadingSettings shading_settings = new CADMaterialShadingSettings();
				CADMaterialShadingSettings.ApplyShadingSettingsToMaterial(ref entity_material, shading_settings, entity.Color, ModelTransparency);
			}

			viewport_layout.Materials.AddOrReplace(entity_material);
		}

		/// <summary>
		/// Null until the layout handle is created; AddNewSections copies its colour onto every new
		/// section.
		/// </summary>
		public SectionPlaneNodeData currently_selected_section_data { get; private set; }

		private void _start_update_timer_to_preview_sections()
		{
			// An existing timer is torn down and the method calls itself once with the field now
			// null, so each call restarts the full 700 ms countdown; rapid changes collapse into
			// one refresh.
			if (_update_section_preview_model_timer is not null)
			{
				_update_section_preview_model_timer.Tick -= _on_update_section_preview_model_timer_tick;
				_update_section_preview_model_timer.Stop();
				_update_section_preview_model_timer = null;
				_start_update_timer_to_preview_sections();
				return;
			}
			
			// While paused no new timer is created, although any running one has already been
			// stopped above.
			if (this._pause_plane_update_timer)
			{
				return;
			}
			_update_section_preview_model_timer = new DispatcherTimer()
			{
				Interval = TimeSpan.FromMilliseconds(700)
			};
			_update_section_preview_model_timer.Tick += _on_update_section_preview_model_timer_tick;
			_update_section_preview_model_timer.Start();
		}

		private void _on_update_section_preview_model_timer_tick(object sender, EventArgs args)
		{
			// The update stops the timer, so each timer fires at most once.
			_update_section_previews_3d_and_2d(currently_selected_section_data);
		}
		private void _update_section_previews_3d_and_2d(SectionPlaneNodeData section_data)
		{
			// A direct call also cancels any pending tick, so the preview never refreshes twice
			// for one change.
			if (_update_section_preview_model_timer is not null)
			{
				_update_section_preview_model_timer.Tick -= _on_update_section_preview_model_timer_tick;
				_update_section_preview_model_timer.Stop();
				_update_section_preview_model_timer = null;
			}

			// Only the per-segment method re-previews from the grid; drawn paths are previewed
			// once, when the line finishes.
			if (_section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT)
			{
				refreshPreviewedSections();
			}
		}

		private DispatcherTimer _update_section_preview_model_timer = null;
		private bool _pause_plane_update_timer = false;

		private void _initialize_viewport_layouts()
		{
			// Overlay drawers and actions are registered here and enabled on demand; the draw
			// action stays disabled until DrawMultiPlaneCommand.
			model_preview_viewport_layout = new BaseViewportLayout();
			model_preview_viewport_layout.OverlayDrawerList.add<DrawMultiPlaneLine>(false);
			model_preview_viewport_layout.OverlayDrawerList.add<PreviewMultiPlaneLine>(false);
			model_preview_viewport_layout.OverlayDrawerList.add<PreviewWorldMultiPlaneLine>(false);
			model_preview_viewport_layout.ActionList.add<ActivateViewportUnderMouse>(false);
			model_preview_viewport_layout.ActionList.add<MaximizeViewport>(false);
			model_preview_viewport_layout.ActionList.add<ResizeLayout>(false);
			DrawMultiPlaneAction draw_plane_action = model_preview_viewport_layout.ActionList.add<DrawMultiPlaneAction>(false);
			draw_plane_action.disable();
			draw_plane_action.LineFinished += _on_multi_line_finished;
			draw_plane_action.ShowContextMenu += ShowDoneCancelContextMenu;
			model_preview_viewport_layout.ActionList.add<PreviewMultiPlaneAction>(false).disable();
			model_preview_viewport_layout.ActionList.add<PreviewWorldMultiPlaneAction>(false).disable();

			// Viewport 0 is the flat plan view facing the XY plane; maximize_viewport(0) and the Y
			// flip in AddNewSections depend on it being index 0.
			Viewport3D model_viewport = model_preview_viewport_layout.add_viewport3d().as_nonrotatable_orthographic();
			model_viewport.InitialView = viewType.Front;
			model_viewport.face_xy_plane();
			Viewport3D overview_viewport = model_preview_viewport_layout.add_viewport3d();
			overview_viewport.InitialView = viewType.Dimetric;

			model_viewport.set_toolbar(ButtonType.Pan | ButtonType.ZoomWindow | ButtonType.Zoom);
			overview_viewport.set_toolbar(ButtonType.Pan | ButtonType.Zoom);
			model_viewport.CoordinateSystemIcon.Visible = true;
			
			// A two-cell grid with one cell per viewport, plan view first.
			GridLayout grid_layout = new GridLayout(2, 1);
			grid_layout.set_item(0, 0, 0);
			grid_layout.set_item(1, 1, 0);
			
			model_preview_viewport_layout.Layout = grid_layout;
			// The host is created by its property initializer before this runs, so it is already
			// non-null here.
			ModelPreviewViewportLayoutHost.Child = model_preview_viewport_layout;
		}

		private void ShowDoneCancelContextMenu(object sender, EventArgs e)
		{
			// Offers Done and Cancel entries over the viewport host while a line is being drawn.
			Workspace.This.show_context_menu(ModelPreviewViewportLayoutHost, "DoneContextMenuViewParam+CancelContextMenuViewParam");
		}

		private void _on_multi_line_finished(object sender, EventArgs e)
		{
			// Clearing the flag also schedules the debounced refresh, and requerying makes bound
			// commands re-check CanExecute.
			is_currently_drawing = false;
			CommandManager.InvalidateRequerySuggested();

			DrawMultiPlaneAction draw_action = model_preview_viewport_layout.ActionList.get<DrawMultiPlaneAction>();
			update_preview_in_viewport(draw_action.get_points());
		}

		/// <summary>
		/// Previews a drawn path in screen space. The section spacing becomes a pixel length, the
		/// model box becomes a screen rectangle, and the resulting endpoint pairs go to the screen
		/// preview action while the world equivalents go to the grid.
		/// </summary>
		private void update_preview_in_viewport(List<Point> input_points)
		{
			model_preview_viewport_layout.Invalidate();
			Point3D model_screen_min = model_preview_viewport_layout.WorldToScreen(_model_bounding_min);
			Point3D model_screen_max = model_preview_viewport_layout.WorldToScreen(_model_bounding_max);
			Point3D temp = new Point3D(_model_bounding_min.X + spacing_of_multi_sections, _model_bounding_min.Y, _model_bounding_min.Z);
			Point3D screen_spacing_value = model_preview_viewport_layout.WorldToScreen(temp);
			// A pixel distance measured along world X from the box minimum; for example, 20 world
			// units that project 60 px apart give 60.
			double number_value = Point3D.Distance(model_screen_min, screen_spacing_value);

			List<Point2D> model_polygon = new List<Point2D>();
			// The rectangle is used only when both projected corners exist; otherwise it stays
			// empty.
			if (model_screen_min != null && model_screen_max != null)
			{
				model_polygon = new List<Point2D>()
				{
					new Point2D(model_screen_min.X, model_screen_min.Y),
					new Point2D(model_screen_min.X, model_screen_max.Y),
					new Point2D(model_screen_max.X, model_screen_max.Y),
					new Point2D(model_screen_max.X, model_screen_min.Y)
				};
			}

			// Points are projected onto the horizontal plane through the model middle, and the
			// grid receives them before any filtering below.
			List<Point3D> world_input_points = new List<Point3D>();

			foreach (Point proj_input_point in input_points)
			{
				Point3D world_input_point; 
				model_preview_viewport_layout.ScreenToPlane(proj_input_point, new PlaneEquation(_model_bounding_middle, Vector3D.AxisZ), out world_input_point);
				world_input_points.Add(world_input_point);
			}

			if (section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.DEFINED_AS_DRAWN)
			{
				// Remove drawn lines which do not intersect with the model visible
				List<Point> proj_input_points_list = new List<Point>(input_points);
				// Iterates a copy so removals from input_points don't shift indices. When segment
				// i→i+1 misses the model rectangle, its start point is removed; for A,B,C where
				// A–B misses, B,C remain. The caller's list is changed in place.
				for (int i = 0; i < proj_input_points_list.Count - 1; i++)
				{
					List<Point2D> temp_line_points = new List<Point2D>();
					temp_line_points.Add(new Point2D(proj_input_points_list[i].X, proj_input_points_list[i].Y));
					temp_line_points.Add(new Point2D(proj_input_points_list[i + 1].X, proj_input_points_list[i + 1].Y));

					if (!Geometer.DoPolygonsIntersect(temp_line_points, model_polygon))
					{
						input_points.Remove(proj_input_points_list[i]);
					}
				}
			}

			// Only one preview action is active at a time; the screen-space one is chosen here.
			model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().disable();
			var preview_action = model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>();
			model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().enable();
			List<Tuple<Point3D, Point3D>> output_points = MultiSectionPlaneNodeViewModel.GetListCreatedSections(
				input_points,
				section_creation_method,
				per_segment_method,
				number_value,
				number_of_multi_sections,
				_add_sections_to_endpoints,
				model_screen_min,
				model_screen_max,
				out List<Tuple<Point3D, Point3D>> invalid_points
			);
			// The warning shows whenever any section pair was produced.
			preview_warning_visibility = output_points.Any() ? Visibility.Visible : Visibility.Collapsed;

			if (section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT)
			{
				// Per-segment pairs are pruned in place against the screen rectangle.
				clean_output_points(output_points, model_screen_min, model_screen_max);
			}

			preview_action.set_input_points(input_points);
			preview_action.set_output_points(output_points);
			preview_action.set_invalid_points(invalid_points);
			dataGridUserControlViewModel.SetPoints(world_input_points);
			preview_action.set_model_middle(_model_bounding_middle);
		}

		/// <summary>
		/// The world-space counterpart of update_preview_in_viewport, fed from grid points and
		/// bounded by the world box instead of pixels.
		/// </summary>
		private void update_preview_in_viewport_from_world_points(List<Point3D> input_points)
		{
			model_preview_viewport_layout.Invalidate();

			Point3D world_spacing_point3 = new Point3D(_model_bounding_min.X + spacing_of_multi_sections, _model_bounding_min.Y, _model_bounding_min.Z);
			// The distance along X, so it equals the spacing's magnitude: 20 gives 20.
			double world_spacing_value = Point3D.Distance(_model_bounding_min, world_spacing_point3);

			// Drawn mode has no world-space preview: the layout is invalidated and existing
			// previews are left as they are.
			if (section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.DEFINED_AS_DRAWN)
			{
				return;
			}

			model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().disable();
			var preview_action = model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>();
			model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().enable();
			// The count and the endpoint flag feed generation exactly as in the screen path; only
			// the units differ.
			List<Tuple<Point3D, Point3D>> output_points = MultiSectionPlaneNodeViewModel.UpdateWorldPoints(
				input_points,
				section_creation_method,
				per_segment_method,
				world_spacing_value,
				number_of_multi_sections,
				_add_sections_to_endpoints,
				_model_bounding_min,
				_model_bounding_max,
				out List<Tuple<Point3D, Point3D>> invalid_points
			);
			preview_warning_visibility = output_points.Any() ? Visibility.Visible : Visibility.Collapsed;

			if (section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT)
			{
				clean_output_points(output_points, _model_bounding_min, _model_bounding_max);
			}

			preview_action.set_input_points(input_points);
			preview_action.set_output_points(output_points);
			preview_action.set_invalid_points(invalid_points);
			preview_action.set_model_middle(_model_bounding_middle);
		}

		/// <summary>
		/// Removes from op_points, in place, every pair whose segment crosses no edge of the
		/// min/max rectangle; a copy is iterated so removals don't disturb the loop.
		/// </summary>
		public void clean_output_points(List<Tuple<Point3D, Point3D>> op_points, Point3D min_to_use, Point3D max_to_use)
		{
			List<Tuple<Point3D, Point3D>> op_points_list = new List<Tuple<Point3D, Point3D>>(op_points);
			for(int i = 0; i < op_points_list.Count; ++i)
			{
				bool intersects = does_line_intersect_model(op_points_list[i].Item1, op_points_list[i].Item2, min_to_use, max_to_use);
				if (!intersects)
                {
					op_points.Remove(op_points_list[i]);
                }
			}
		}

		/// <summary>
		/// Tests the segment against the box's four edges in XY (left, top, right, bottom) and ORs
		/// the results; Z is ignored and the parameter outputs are discarded.
		/// </summary>
		public static bool does_line_intersect_model(Point3D line_point_one, Point3D line_point_two, Point3D model_min, Point3D model_max)
		{
			bool intersects = false;
			double param1, param2;

			intersects |= BCGeometry.CanLinesIntersect(line_point_one.X, line_point_one.Y, line_point_two.X, line_point_two.Y, model_min.X, model_min.Y, model_min.X, model_max.Y, out param1, out param2);
			intersects |= BCGeometry.CanLinesIntersect(line_point_one.X, line_point_one.Y, line_point_two.X, line_point_two.Y, model_min.X, model_max.Y, model_max.X, model_max.Y, out param2, out param1);
			intersects |= BCGeometry.CanLinesIntersect(line_point_one.X, line_point_one.Y, line_point_two.X, line_point_two.Y, model_max.X, model_max.Y, model_max.X, model_min.Y, out param1, out param2);
			intersects |= BCGeometry.CanLinesIntersect(line_point_one.X, line_point_one.Y, line_point_two.X, line_point_two.Y, model_max.X, model_min.Y, model_min.X, model_min.Y, out param2, out param1);

			return intersects;
		}

		public void forcePreviewUpdate()
		{
			// Refocusing the layout is the whole update after a grid paste.
			model_preview_viewport_layout.Focus();
		}
		/// <summary>
		/// Re-previews the grid path in world space. With two or more points the plan viewport is
		/// maximised and locked, so the preview stays in view.
		/// </summary>
		public void refreshPreviewedSections()
		{
			List<MultiSectionPoint> data_grid_points = dataGridUserControlViewModel.points.ToList();
			if (data_grid_points.Count > 1)
			{
				MaximizeViewport maximizeAction = model_preview_viewport_layout.ActionList.get<MaximizeViewport>();
				if (!maximizeAction.viewport_is_currently_maximized)
				{
					maximizeAction.maximize_viewport(0);
					model_preview_viewport_layout.Focus();
				}

				maximizeAction.lock_layout();
			}

			List<Point3D> temp_point3D_list = new List<Point3D>();
			foreach(var point2D in data_grid_points)
            {
				// Grid values are offset coordinates: (1050, 2030) with an offset of (1000, 2000)
				// becomes (50, 30), placed at the model middle's Z.
				Point3D offset_point = new Point3D(point2D.X - _graph.GlobalOffset.X, point2D.Y - _graph.GlobalOffset.Y);
				temp_point3D_list.Add(new Point3D(offset_point.X, offset_point.Y, _model_bounding_middle.Z));
			}

			// Runs even with zero or one grid point, letting generation decide what to show.
			update_preview_in_viewport_from_world_points(temp_point3D_list);
		}

		/// <summary>
		/// A single static generator is shared across instances, so instances created back to back
		/// don't repeat colours from the same seed.
		/// </summary>
		private static readonly Random _section_color_rng = new Random();

		/// <summary>
		/// A random opaque colour for the next new section.
		/// </summary>
		public static System.Drawing.Color get_next_section_color()
		{
			// Next(256) yields 0 to 255 for each colour channel.
			return System.Drawing.Color.FromArgb(255, _section_color_rng.Next(256), _section_color_rng.Next(256), _section_color_rng.Next(256));
		}

		/// <summary>
		/// A virtual hook for subclasses; AddNewSections then overwrites the colour, name and
		/// transform it returns.
		/// </summary>
		protected virtual SectionPlaneNodeData CreateNewNodeData()
		{
			return new SectionPlaneNodeData
			{
				display_name = GetNextSectionName(),
				transform_data = (_model_bounding_middle.X, _model_bounding_middle.Y, 0.0),
				color = SectionPlaneNodeBatchCreationViewModel.get_next_section_color()
			};
		}

		/// <summary>
		/// Converts the active preview's endpoint pairs into new section nodes, then resets the
		/// grid, the warning and the layout for every creation method.
		/// </summary>
		private void AddNewSections()
		{
			if (section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.DEFINED_AS_DRAWN ||
				section_creation_method == MultiSectionPlaneNodeViewModel.eSectionDefinitionMethods.SECTIONS_PER_SEGMENT)
			{
				// The screen action's pairs are used when it is enabled, otherwise the world
				// action's.
				List<Tuple<Point3D, Point3D>> op_points = 
					model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().enabled ?
					model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().get_output_points() : 
					model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().get_output_points();

				// The base name is fixed before the loop, so one batch is named "Section 3-1",
				// "Section 3-2", and so on.
				string current_name = GetNextSectionName();
				for (int plane_num = 0; plane_num < op_points?.Count; plane_num++)
				{
					Point3D proj_pos_one = op_points[plane_num].Item1;
					Point3D proj_pos_two = op_points[plane_num].Item2;
					// Subtracting π/2 gives the direction perpendicular to the pair; for example,
					// (0,0)→(10,0) gives −π/2, or −90°, before constraining.
					double strike = Math.Atan2(proj_pos_two.Y - proj_pos_one.Y, proj_pos_two.X - proj_pos_one.X) - Math.PI / 2;

					// Screen pairs are pixel coordinates: they are truncated to ints, projected
					// onto the model-middle plane, and the strike is recomputed from the integer
					// pixels.
					if (model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().enabled)
					{
						// Preview in 2D plane
						Point int_pos_one = new Point((int)op_points[plane_num].Item1.X, (int)op_points[plane_num].Item1.Y);
						Point int_pos_two = new Point((int)op_points[plane_num].Item2.X, (int)op_points[plane_num].Item2.Y);

						model_preview_viewport_layout.ScreenToPlane(int_pos_one, new PlaneEquation(_model_bounding_middle, Vector3D.AxisZ), out proj_pos_one);
						model_preview_viewport_layout.ScreenToPlane(int_pos_two, new PlaneEquation(_model_bounding_middle, Vector3D.AxisZ), out proj_pos_two);

						strike = Math.Atan2((double)int_pos_two.Y - int_pos_one.Y, (double)int_pos_two.X - int_pos_one.X) - Math.PI / 2;
					}
					else
					{
						// Preview in 3D space
						Point3D proj_pos_one_temp = model_preview_viewport_layout.WorldToScreen(op_points[plane_num].Item1);
						Point3D proj_pos_two_temp = model_preview_viewport_layout.WorldToScreen(op_points[plane_num].Item2);

						// Correct the y-value from the height
						proj_pos_one_temp.Y = model_preview_viewport_layout.Viewports[0].Size.Height - proj_pos_one_temp.Y;
						proj_pos_two_temp.Y = model_preview_viewport_layout.Viewports[0].Size.Height - proj_pos_two_temp.Y;
						model_preview_viewport_layout.ScreenToPlane(new Point((int)proj_pos_one_temp.X, (int)proj_pos_one_temp.Y), new PlaneEquation(_model_bounding_middle, Vector3D.AxisZ), out proj_pos_one);
						model_preview_viewport_layout.ScreenToPlane(new Point((int)proj_pos_two_temp.X, (int)proj_pos_two_temp.Y), new PlaneEquation(_model_bounding_middle, Vector3D.AxisZ), out proj_pos_two);

						strike = Math.Atan2(proj_pos_two_temp.Y - proj_pos_one_temp.Y, proj_pos_two_temp.X - proj_pos_one_temp.X) - Math.PI / 2;
					}

					// The section sits at the midpoint of its two projected endpoints.
					Point3D proj_pos = (proj_pos_one + proj_pos_two) / 2.0;
					SectionPlaneNodeData node_data = CreateNewNodeData();
					// Every section in the batch shares the current section's colour.
					node_data.color = currently_selected_section_data.color;
					node_data.display_name = string.Format("{0}-{1}", current_name, plane_num + 1);
					// The strike is converted to degrees and passed through ConstrainStrike before
					// it is stored.
					double constrained_strike = SectionPlaneObjectManipulator.ConstrainStrike(strike.ToDegrees());
					node_data.transform_data = (proj_pos.X, proj_pos.Y, constrained_strike);

					section_plane_node_datas.Add(node_data);
				}

				// Disable the preview to reset the interaction
				model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().disable();
			    model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().disable();
			}

			// Clear out the Data table and reset the status bar
			dataGridUserControlViewModel.points = new DelayedObservableCollection<MultiSectionPoint>();
			preview_warning_visibility = Visibility.Collapsed;

			MaximizeViewport maximize_action = model_preview_viewport_layout.ActionList.get<MaximizeViewport>();
			maximize_action.unlock_layout();
			if (maximize_action.viewport_is_currently_maximized)
			{
				maximize_action.reset_to_original_layout();
			}
		}

		/// <summary>
		/// Returns the first "Section N" that no existing name contains. Because the test is
		/// Contains, an existing "Section 10" or "Section 1-2" also rules out "Section 1".
		/// </summary>
		public string GetNextSectionName()
		{
			int section_displ_num = 1;
			string disp_name = $"Section {section_displ_num}";
			while (section_plane_node_datas.Any(d => d.display_name.Contains(disp_name)))
			{
				section_displ_num++;
				disp_name = $"Section {section_displ_num}";
			}
			return disp_name;
		}

		private RelayCommand _refresh_previewed_sections_command;
		public RelayCommand RefreshPreviewedSectionsCommand
		{
			get
			{
				// Created lazily on first access and always executable; it refreshes at once and
				// cancels any pending timer.
				return _refresh_previewed_sections_command ??
					   (_refresh_previewed_sections_command = new RelayCommand(
							param =>
							{
								_update_section_previews_3d_and_2d(currently_selected_section_data);
							},
							param => true));
			}
		}
		private RelayCommand _draw_multi_plane_command;

		public RelayCommand DrawMultiPlaneCommand
		{
			get
			{
				// Starts drawing: the flag is set, viewport 0 is maximised and locked, both
				// previews are turned off, actions ranked below the draw action are disabled and
				// the draw action is enabled last.
				return _draw_multi_plane_command ??
					(_draw_multi_plane_command = new RelayCommand(
						 param =>
						 {
							 is_currently_drawing = true;
							 model_preview_viewport_layout.ActionList.get<DrawMultiPlaneAction>().disable();

							 MaximizeViewport maximizeAction = model_preview_viewport_layout.ActionList.get<MaximizeViewport>();
							 if (!maximizeAction.viewport_is_currently_maximized)
							 {
								 maximizeAction.maximize_viewport(0);
							 }
							 maximizeAction.lock_layout();

							 model_preview_viewport_layout.ActionList.get<PreviewMultiPlaneAction>().disable();
							 model_preview_viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>().disable();

							 model_preview_viewport_layout.ActionList.disable_lower_priority<DrawMultiPlaneAction>();
							 model_preview_viewport_layout.ActionList.get<DrawMultiPlaneAction>().enable();
						 },
						 param => true
					));
			}
		}

		public double DialogWidth
        {
            get
            {
				// A fixed initial size of 800 by 550 for the resizable dialog.
				return 800;
            }
        }
        public double DialogHeight
        {
            get
            {
				return 550;
            }
        }

		private RelayCommand _visibility_options_command;
		public RelayCommand VisibilityOptionsCommand
		{
			get
			{
				return _visibility_options_command ??
					(_visibility_options_command = new RelayCommand(
						 param =>
						 {
							 // Forwards to the virtual hook, which does nothing unless a subclass
							 // overrides it.
							 this.VisibilityOptionsClicked();
						 },
						 param => true
					));
			}
		}

		public override void OnOkay(object parameter)
		{
			// Sections are added to the shared list before the base closes the dialog.
			AddNewSections();
			base.OnOkay(parameter);
		}

		/// <summary>
		/// Null until GetInitialVisibleNodes runs from the handle-created callback.
		/// </summary>
		protected List<GeometryNodeView> visible_geometries;
		public virtual void GetInitialVisibleNodes()
        {
			// Only cuttable nodes of the graph are considered, resolved to their views in this
			// project context.
			visible_geometries = SectionViewerHelper.GetGeometryNodeViews(project_view_context, _graph.GetCutableNodes()).ToList();
		}

		protected bool _suppress_updating_model_from_ui = false;
		/// <summary>
		/// An empty hook that subclasses can override.
		/// </summary>
		public virtual void VisibilityOptionsClicked()
        {
		}

		/// <summary>
		/// Escape cancels an active drawing and reports it as handled; otherwise it returns false
		/// so the dialog can act on it.
		/// </summary>
		public bool HandledEscapeKeyPressed()
		{
			if (model_preview_viewport_layout.ActionList.get<DrawMultiPlaneAction>().enabled)
			{
				model_preview_viewport_layout.ActionList.get<DrawMultiPlaneAction>().Cancel();
				return true;
			}

			return false;
		}

		public override string DefaultTitle => "Batch Section Creator";
		public bool isResizable => true;
		/// <summary>
		/// Built at field initialisation so _initialize_viewport_layouts can assign its child
		/// during construction.
		/// </summary>
		public System.Windows.Forms.Integration.WindowsFormsHost ModelPreviewViewportLayoutHost { get; } = new System.Windows.Forms.Integration.WindowsFormsHost();
	}
}
