/*
 * Drives a dialog where the user lays out a bolt pattern on a 2D shape (box, cylinder or
 * polyline), places that shape on a projection plane in the model, and previews the resulting bolt
 * positions. The constructor copies or creates the wizard parameters, fills the bolt property
 * list, builds the polyline data grid, optionally builds a small embedded Eyeshot view, and then
 * subscribes to the main viewport's mouse events and the polyline point collection. Almost every
 * property setter writes into `params_` or `bolt_application_prop` and then calls `updatePreview`.
 * `updatePreview` rebuilds the 3D shape preview in the project's temporary geometry and redraws
 * the embedded 2D view with the bolt grid and its labels. `UpdateBoltPreviewLocations` generates
 * the grid and sets two validity flags, which both the viewport drag modes and `OnOkay` check. On
 * OK the orientation is copied back into `bolt_application_prop` and the event handlers are
 * removed; `RestartFlow` attaches them again.
 */
using System;
using Eyeshot3DView;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using LORRAVIA;
using System.ComponentModel;

using LORRAVIA.GenericViewModel;
using System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Eyeshot;
using Render;
using LORRAVIA.UserInterface;
using Region = devDept.Eyeshot.Entities.Region;

namespace LORRAVIA
{
	public class AddBoltPatternUCVM : DialogViewModelBase, ILaunchBoltPropertiesDialog
	{
		/// <summary>
		/// Upper limit on the estimated bolt count. When `UpdateBoltPreviewLocations` estimates
		/// more bolts than this, it empties both point clouds and marks the data size invalid, and
		/// `OnOkay` then refuses to close. The field is static and mutable, so a change affects
		/// every instance.
		/// </summary>
		public static int BOLT_NUM_THRESHOLD = 10000;

		/// <summary>
		/// Grid model for the polyline vertices, entered as U/V pairs. It forwards edits to whoever
		/// subscribes to `DataGridEdited` and can replace all points from a delimited text file.
		/// </summary>
		public class BCPointsDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<BCPoint>
		{
			/// <summary>
			/// The column map and the file-dialog filter go to the base class. The units are kept
			/// so that the import dialog can label its columns with the same unit text that the
			/// grid uses.
			/// </summary>
			public BCPointsDataGridViewModel(Dictionary<string, Tuple<string, int, bool>> columns, DelayedObservableCollection<BCPoint> data_points, bool enable, Units units_)
				: base(data_points, columns, "", enable, "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*")
			{
				units = units_;
			}

			public Units units { get; protected set; }

			/// <summary>
			/// Set by the outer view model in `initDataGrid` so that edits refresh the preview. It
			/// stays null if nothing subscribes.
			/// </summary>
			public Action DataGridEdited;

			/// <summary>
			/// Override called from the base grid model on edits. It only forwards to
			/// `DataGridEdited` when that is set.
			/// </summary>
			public override void DataGridEditing()
			{
				if (DataGridEdited != null)
				{
					DataGridEdited();
				}
			}

			/// <summary>
			/// Shows a column-mapping dialog for the file and reads the chosen U and V columns as X
			/// and Y. It then replaces every grid point. If the user cancels the mapping dialog,
			/// the existing points are left untouched.
			/// </summary>
			public override void LoadPointsFromFile(string file_name)
			{
				// These two header strings are also the keys passed to `GetColumnIndex` below, so
				// the strings given to the importer and the lookups must stay identical.
				string ucol = "U (" + units.length(Units.LabelLength.SHORT) + ")";
				string vcol = "V (" + units.length(Units.LabelLength.SHORT) + ")";

				LORRAVIA.CSVControls.CSVImporterConstructor columns_manager = new LORRAVIA.CSVControls.CSVImporterConstructor(file_name, 1, new string[] { ucol, vcol });
				// Adds a rule that accepts only numeric values in the mapped columns.
				columns_manager.ValidationRules.Add(LORRAVIA.CSVControls.CSVImporterConstructor.DoubleOnlyRule);

				RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(columns_manager);

				if (!columns_manager.DialogResult)
				{
					return;
				}

				// The delimiters, column indices and skipped row count all come from the dialog
				// the user just confirmed, so the reader parses the file exactly as it was
				// previewed.
				ReadCSVDataAsPoint3D reader = new ReadCSVDataAsPoint3D(file_name);

				reader.SetDelimiters(columns_manager.Delimiters);

				reader.AssignColumnToX(columns_manager.GetColumnIndex(ucol));
				reader.AssignColumnToY(columns_manager.GetColumnIndex(vcol));
				reader.NumberOfLinesToSkip = columns_manager.RowsToSkip;

				// The wait cursor sits in a `using` block so it is restored even if reading the
				// file throws.
				using (LORRAVIA.UserInterface.WaitCursor cursor = new LORRAVIA.UserInterface.WaitCursor())
				{
					List<PointXYZ> pts_3d = new List<PointXYZ>();

					reader.GetDataFromFile(pts_3d);

					// `ClearAndAddRange` swaps out the whole list at once. Each row becomes
					// `BCPoint(X, Y, 0, 0)`, so any third column the reader produced is dropped.
					points.ClearAndAddRange(pts_3d
						.Select(pt => new BCPoint(pt.X, pt.Y, 0, 0)));
				}
			}
		}

		/// <summary>
		/// While this is true, `updatePreview` returns false at once. The constructor keeps it set
		/// so that the many setters it calls while parameters are only half built draw nothing.
		/// `Points_CollectionChanged` also toggles it briefly.
		/// </summary>
		protected bool _skipPreview = true;
		/// <summary>
		/// The order of steps matters. The bolt property list must be filled before `initParams`
		/// picks `selected_bolt_prop` from it. `initDataGrid` needs the `params_` that `initParams`
		/// creates. `Subscribe` hooks the polyline collection of that same `params_`. Passing false
		/// for `initEyeshotViewport` leaves `viewport_layout` null, so `updatePreview` then draws
		/// nothing in the embedded view.
		/// </summary>
		public AddBoltPatternUCVM(LORRAVIAViewportLayout vl_, CAD3DProject proj_, BCApplicationWizardParameters bc_params, BoltData bolt_prop_, BoltApplicationProperties bolt_application_prop_, BoundaryApplicationDuration duration, Stage afterLastStage, bool isStaging_, bool initEyeshotViewport = true) : base()
		{
			_skipPreview = true;

			afterLastStage_ = afterLastStage;
			isStaging = isStaging_;

			mainwindow_viewportLayout = vl_;
			proj = proj_;
			units = proj.Units;

			// With no duration given, the default runs from the project's first stage (null if
			// there are no stages) to `AFTER_LAST`. Otherwise a new instance is built from the one
			// passed in, and `OnDefineStaging` later replaces `duration_` itself.
			if (duration == null)
			{
				duration_ = new BoundaryApplicationDuration();
				duration_.InstallationStage = proj.Stages.FirstOrDefault();
				duration_.RemovalStage = Stage.AFTER_LAST;
			}
			else
			{
				duration_ = new BoundaryApplicationDuration(duration);
			}

			// Defaults the picked volume to the first external leaf, or null when the project has
			// none.
			volume_leafs = new List<GeometryNode>(proj.GeomGraph.getExternalVolumeLeaves());
			picked_geometry_node = volume_leafs.FirstOrDefault();

			// These setters are not blocked here because both validity flags start true. They
			// therefore run `finishViewportAction`, whose `updatePreview` call does nothing while
			// `_skipPreview` is set.
			viewport_translate = false;
			viewport_rotate = false;

			UpdateBoltPropCollection();

			// `initParams` returns true only when existing wizard parameters were passed in.
			IsEdit = initParams(bc_params, bolt_application_prop_, duration, bolt_prop_);

			initDataGrid();

			// In edit mode this restores the picked volume by matching the UID of the first stored
			// node id. If no leaf matches, the first leaf is kept, and the change notification is
			// raised either way.
			if (IsEdit && params_.geom_node_ids.Count > 0)
			{
				string search_for_node = params_.geom_node_ids.First();
				var sub_volumes = volume_leafs.Where(i => i.UID == search_for_node).ToList();

				if(sub_volumes.Count > 0)
				{
					picked_geometry_node = sub_volumes.First();
				}

				NotifyPropertyChanged("picked_geometry_node");
			}
			if (initEyeshotViewport)
			{
				InitializeEyeshotControl();
			}
			// The preview flag is cleared only after every handler is attached. The constructor
			// itself never calls `updatePreview` after that, so the first drawing comes from a
			// later setter or event.
			Subscribe();
			_skipPreview = false;
		}

		public Units units { get; set; }
		public bool isStaging { get; set; }

		/// <summary>
		/// False only in `Surface` mode. It is refreshed through `update_view` when
		/// `applicationMode` changes.
		/// </summary>
		public bool isViewEnabled { get { return params_.mode != BCGeometryApplicationMode.Surface; } }

		public List<GeometryNode> volume_leafs { get; set; }

		/// <summary>
		/// The translation input for an axis is shown only while the translate drag mode is active
		/// and that axis is visible.
		/// </summary>
		public bool z_visible_translate { get { return z_visible && viewport_translate; } }
		public bool x_visible_translate { get { return x_visible && viewport_translate; } }
		public bool y_visible_translate { get { return y_visible && viewport_translate; } }

		public bool angle_visible_rotate { get { return viewport_rotate; } }

		/// <summary>
		/// Hidden for `ArbitraryPlane` and `HorizontalPlaneElevation`, and shown for
		/// `TerrainProjection`. In other modes it is hidden only when looking along Z (Top or
		/// Bottom). For example, the Front view hides Y and shows X and Z.
		/// </summary>
		public bool z_visible
		{
			get
			{
				if (params_.bc_application_mode == BCGeometryProjectionMode.ArbitraryPlane)
				{
					return false;
				}
				if (params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation)
				{
					return false;
				}
				else if (params_.bc_application_mode == BCGeometryProjectionMode.TerrainProjection)
				{
					return true;
				}
				else
				{
					return !(applicationDirection == BCGeometryApplicationDirection.Top || applicationDirection == BCGeometryApplicationDirection.Bottom);
				}
			}
		}

		public bool y_visible
		{
			get
			{
				if (params_.bc_application_mode == BCGeometryProjectionMode.ArbitraryPlane)
				{
					return true;
				}
				if (params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation)
				{
					return true;
				}
				else if (params_.bc_application_mode == BCGeometryProjectionMode.TerrainProjection)
				{
					return true;
				}
				else
				{
					return !(applicationDirection == BCGeometryApplicationDirection.Back || applicationDirection == BCGeometryApplicationDirection.Front);
				}
			}
		}

		public bool x_visible
		{
			get
			{
				if (params_.bc_application_mode == BCGeometryProjectionMode.ArbitraryPlane)
				{
					return true;
				}
				if (params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation)
				{
					return true;
				}
				else if (params_.bc_application_mode == BCGeometryProjectionMode.TerrainProjection)
				{
					return true;
				}
				else
				{
					return !(applicationDirection == BCGeometryApplicationDirection.Right || applicationDirection == BCGeometryApplicationDirection.Left);
				}
			}
		}

		/// <summary>
		/// Setting the direction goes through `ProjectionDirectionChanged`. That resets the plane
		/// normal and moves `params_.translation` to the project centre for the new view, so any
		/// earlier translation is lost.
		/// </summary>
		public BCGeometryApplicationDirection applicationDirection
		{
			get
			{
				return params_.view;
			}
			set
			{
				params_.view = value;
				NotifyPropertyChanged("applicationDirection");
				ProjectionDirectionChanged();
			}
		}


		public BCApplicationWizardParameters params_ { get; protected set; }


		/// <summary>
		/// The old mode is captured before it is overwritten, because `BCApplicationChanged`
		/// compares against it. `ProjectionDirectionChanged` runs first and re-centres the
		/// translation.
		/// </summary>
		public BCGeometryProjectionMode bc_application_mode
		{
			get { return params_.bc_application_mode; }
			set
			{
				var prev_app = params_.bc_application_mode;
				params_.bc_application_mode = value;
				NotifyPropertyChanged("bc_application_mode");
				NotifyPropertyChanged("applicationDirection");
				ProjectionDirectionChanged();
				BCApplicationChanged(prev_app);
			}
		}

		/// <summary>
		/// Exposes the same collection as `polyline_coordinates`, but only this setter raises a
		/// notification. The data grid and the `CollectionFinalized` handler stay attached to
		/// whichever collection was present when they were set up.
		/// </summary>
		public DelayedObservableCollection<BCPoint> polyline_points
		{
			get { return params_.polyline.points; }
			set { params_.polyline.points = value; NotifyPropertyChanged("polyline_points"); }
		}

		/// <summary>
		/// Switching modes clears the old bolt positions before redrawing and raises the flags that
		/// show or hide the polyline grid, the rectangle fields and the circle fields.
		/// </summary>
		public BCGeometryApplicationMode applicationMode
		{
			get { return params_.mode; }
			set
			{
				params_.mode = value;
				NotifyPropertyChanged("applicationMode");

				bolt_preview_points.Clear();
				update_view();
				updatePreview();

				NotifyPropertyChanged("ui_visible");
				NotifyPropertyChanged("has_content_for_grid");
				NotifyPropertyChanged("rectangle_param_visible");
				NotifyPropertyChanged("circle_param_visible");
			}
		}



		/// <summary>
		/// Like most numeric properties below, this writes and redraws only when the value actually
		/// changes, so rebinding the same value causes no extra preview work.
		/// </summary>
		public double DegPlunge
		{
			get
			{
				return params_.rotation_vec.DegPlunge;
			}
			set
			{
				if (params_.rotation_vec.DegPlunge != value)
				{
					params_.rotation_vec.DegPlunge = value;
					NotifyPropertyChanged("DegPlunge");
					updatePreview();
				}
			}
		}

		public double DegTrend
		{
			get
			{
				return params_.rotation_vec.DegTrend;
			}
			set
			{
				if (params_.rotation_vec.DegTrend != value)
				{
					params_.rotation_vec.DegTrend = value;
					NotifyPropertyChanged("DegTrend");
					updatePreview();
				}
			}
		}

		public double bolt_application_prop_Length
		{
			get
			{
				return bolt_application_prop.Length;
			}
			set
			{
				if (bolt_application_prop.Length != value)
				{
					bolt_application_prop.Length = value;
					NotifyPropertyChanged("bolt_application_prop_Length");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// Step along the pattern's local x axis. `UpdateBoltPreviewLocations` treats a value of 0
		/// or less as 1.
		/// </summary>
		public double HorizontalSpacing
		{
			get
			{
				return bolt_application_prop.HorizontalSpacing;
			}
			set
			{
				if (bolt_application_prop.HorizontalSpacing != value)
				{
					bolt_application_prop.HorizontalSpacing = value;
					NotifyPropertyChanged("HorizontalSpacing");
					updatePreview();
				}
			}
		}

		public double VerticalSpacing
		{
			get
			{
				return bolt_application_prop.VerticalSpacing;
			}
			set
			{
				if (bolt_application_prop.VerticalSpacing != value)
				{
					bolt_application_prop.VerticalSpacing = value;
					NotifyPropertyChanged("VerticalSpacing");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// Rotation of the grid in degrees about its anchor, applied before the pattern offset.
		/// Multiples of 90 get a tighter bolt-count estimate.
		/// </summary>
		public double pattern_angle
		{
			get
			{
				return params_.pattern_angle;
			}
			set
			{
				if (params_.pattern_angle != value)
				{
					params_.pattern_angle = value;
					NotifyPropertyChanged("pattern_angle");
					updatePreview();
				}
			}
		}

		public double circle_radius
		{
			get
			{
				return params_.circle.radius;
			}
			set
			{
				if (params_.circle.radius != value)
				{
					params_.circle.radius = value;
					NotifyPropertyChanged("circle_radius");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// The anchor is the grid origin before the offset is applied. It is also where the
		/// Basepoint icon and label are drawn.
		/// </summary>
		public double anchor_x
		{
			get
			{
				return params_.anchor_x;
			}
			set
			{
				if (params_.anchor_x != value)
				{
					params_.anchor_x = value;
					NotifyPropertyChanged("anchor_x");
					updatePreview();
				}
			}
		}

		public double anchor_y
		{
			get
			{
				return params_.anchor_y;
			}
			set
			{
				if (params_.anchor_y != value)
				{
					params_.anchor_y = value;
					NotifyPropertyChanged("anchor_y");
					updatePreview();
				}
			}
		}

		public double rectangular_width
		{
			get
			{
				return params_.rectangular.width;
			}
			set
			{
				if (params_.rectangular.width != value)
				{
					params_.rectangular.width = value;
					NotifyPropertyChanged("rectangular_width");
					updatePreview();
				}
			}
		}

		public double rectangular_height
		{
			get
			{
				return params_.rectangular.height;
			}
			set
			{
				if (params_.rectangular.height != value)
				{
					params_.rectangular.height = value;
					NotifyPropertyChanged("rectangular_height");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// Unlike the neighbouring properties, changing this value does not redraw the preview.
		/// </summary>
		public double rotation_angle
		{
			get
			{
				return params_.rotation.X;
			}
			set
			{
				if (params_.rotation.X != value)
				{
					params_.rotation.X = value;
					NotifyPropertyChanged("rotation_angle");
				}
			}
		}

		public double rotation_x
		{
			get
			{
				return params_.rotation_vec.X;
			}
			set
			{
				if (params_.rotation_vec.X != value)
				{
					params_.rotation_vec.X = value;
					NotifyPropertyChanged("rotation_x");
					updatePreview();
				}
			}
		}

		public double rotation_y
		{
			get
			{
				return params_.rotation_vec.Y;
			}
			set
			{
				if (params_.rotation_vec.Y != value)
				{
					params_.rotation_vec.Y = value;
					NotifyPropertyChanged("rotation_y");
					updatePreview();
				}
			}
		}

		public double rotation_z
		{
			get
			{
				return params_.rotation_vec.Z;
			}
			set
			{
				if (params_.rotation_vec.Z != value)
				{
					params_.rotation_vec.Z = value;
					NotifyPropertyChanged("rotation_z");
					updatePreview();
				}
			}
		}

		public double translation_x
		{
			get
			{
				return params_.translation.X;
			}
			set
			{
				if (params_.translation.X != value)
				{
					params_.translation.X = value;
					NotifyPropertyChanged("translation_x");
					updatePreview();
				}
			}
		}

		public double translation_y
		{
			get
			{
				return params_.translation.Y;
			}
			set
			{
				if (params_.translation.Y != value)
				{
					params_.translation.Y = value;
					NotifyPropertyChanged("translation_y");
					updatePreview();
				}
			}
		}

		public double translation_z
		{
			get
			{
				return params_.translation.Z;
			}
			set
			{
				if (params_.translation.Z != value)
				{
					params_.translation.Z = value;
					NotifyPropertyChanged("translation_z");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// Assigning false does nothing. Assigning true sets the mode directly, skipping the
		/// `applicationMode` setter's clearing, notifications and redraw.
		/// </summary>
		public bool is_poly_mode
		{
			get { return params_.mode == BCGeometryApplicationMode.Polyline; }
			set { if (value) { params_.mode = BCGeometryApplicationMode.Polyline; } }
		}


		public double PatternOffset_x
		{
			get
			{
				return params_.pattern_offset.X;
			}
			set
			{
				if (params_.pattern_offset.X != value)
				{
					params_.pattern_offset.X = value;
					NotifyPropertyChanged("PatternOffset_x");
					updatePreview();
				}
			}
		}

		public double PatternOffset_y
		{
			get
			{
				return params_.pattern_offset.Y;
			}
			set
			{
				if (params_.pattern_offset.Y != value)
				{
					params_.pattern_offset.Y = value;
					NotifyPropertyChanged("PatternOffset_y");
					updatePreview();
				}
			}
		}

		/// <summary>
		/// This always notifies and redraws, even when the type is unchanged. It also toggles which
		/// orientation input is shown.
		/// </summary>
		public LinearDirectionType rotationDirectionType
		{
			get
			{
				return params_.rotation_vec.DirectionType;
			}
			set
			{
				params_.rotation_vec.DirectionType = value;
				NotifyPropertyChanged("rotationDirectionType");
				NotifyPropertyChanged("OrientationVisibility");
				NotifyPropertyChanged("OrientationVisibilityInv");

				updatePreview();
			}
		}

		public DelayedObservableCollection<BCPoint> polyline_coordinates
		{
			get
			{
				return params_.polyline.points;
			}
			set
			{
				params_.polyline.points = value;
			}
		}

		public bool is_volume_mode_visible
		{
			get
			{
				return params_.bc_application_mode == BCGeometryProjectionMode.VollumeProjection;
			}
		}
		/// <summary>
		/// True only for the Custom direction. Both orientation visibility flags depend on it.
		/// </summary>
		public bool is_custom_plane_visible
		{
			get
			{
				return applicationDirection == BCGeometryApplicationDirection.Custom;
			}
		}

		public bool is_elevation_visible
		{
			get
			{
				return params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation;
			}
		}

		/// <summary>
		/// Same condition as `has_content_for_grid`. The `applicationMode` setter raises both.
		/// </summary>
		public bool ui_visible
		{
			get { return params_.mode == BCGeometryApplicationMode.Polyline; }
		}
		public bool has_content_for_grid
		{
			get { return params_.mode == BCGeometryApplicationMode.Polyline; }
		}

		public bool rectangle_param_visible
		{
			get { return params_.mode == BCGeometryApplicationMode.Box; }
		}

		public bool circle_param_visible
		{
			get { return params_.mode == BCGeometryApplicationMode.Cylinder; }
		}

		/// <summary>
		/// The trend/plunge inputs appear only for a Custom direction with a trend/plunge direction
		/// type. `OrientationVisibilityInv` does the same for the vector type.
		/// </summary>
		public bool OrientationVisibility
		{
			get
			{
				return params_.rotation_vec.DirectionType == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE && is_custom_plane_visible;
			}
		}

		public bool OrientationVisibilityInv
		{
			get
			{
				return params_.rotation_vec.DirectionType == LinearDirectionType.LINEAR_DIRECTION_VECTOR && is_custom_plane_visible;
			}
		}

		/// <summary>
		/// Only raises change notifications, so that bound controls re-read the drag state, axis
		/// visibility and translation values. No model data changes here.
		/// </summary>
		protected void updateRotateTranslateListeners()
		{
			NotifyPropertyChanged("viewport_translate");
			NotifyPropertyChanged("angle_visible_rotate");
			NotifyPropertyChanged("x_visible_translate");
			NotifyPropertyChanged("y_visible_translate");
			NotifyPropertyChanged("z_visible_translate");
			NotifyPropertyChanged("translation_y");
			NotifyPropertyChanged("translation_z");
			NotifyPropertyChanged("translation_x");
			NotifyPropertyChanged("rotation_angle");
			NotifyPropertyChanged("x_visible");
			NotifyPropertyChanged("y_visible");
			NotifyPropertyChanged("z_visible");
		}

		/// <summary>
		/// While a drag is in progress the OK button and the bottom panel are hidden, so the dialog
		/// cannot be confirmed mid-drag.
		/// </summary>
		protected void startViewportAction()
		{
			okayButtonVisibility = false;
			bottomStackVisibility = false;
			updateRotateTranslateListeners();
		}

		/// <summary>
		/// Restores the hidden controls and redraws, which picks up the final dragged values.
		/// </summary>
		protected void finishViewportAction()
		{
			okayButtonVisibility = true;
			bottomStackVisibility = true;
			updateRotateTranslateListeners();

			updatePreview();
		}

		public void UpdateFromModel(object sender, EventArgs e)
		{
			updatePreview();
		}

		//BasePoint
		private RelayCommand _BasePointCommand;
		/// <summary>
		/// The command is created on first access and the same instance is returned afterwards. The
		/// other commands below follow the same pattern.
		/// </summary>
		public ICommand BasePointCommand
		{
			get
			{
				if (_BasePointCommand == null)
					_BasePointCommand = new RelayCommand((p) => OnDefineBasePoint());

				return _BasePointCommand;
			}
		}

		/// <summary>
		/// Opens a modeless window on a copy of the parameters. Only an accepted result copies back
		/// the anchor and the custom-anchor flag. The preview is redrawn on every close, and
		/// because the fields are written directly, no `anchor_x` or `anchor_y` notifications are
		/// raised.
		/// </summary>
		protected void OnDefineBasePoint()
		{
			var base_pt_win = new BasepointWindow(parent_, new BCApplicationWizardParameters(params_));
			base_pt_win.Closing += (object sender____, System.ComponentModel.CancelEventArgs args____) =>
			{
				if ((sender____ as BasepointWindow).ModelessResult)
				{
					params_.anchor_x = base_pt_win.params_.anchor_x;
					params_.anchor_y = base_pt_win.params_.anchor_y;
					params_.is_custom_anchor = base_pt_win.params_.is_custom_anchor;
				}

				updatePreview();
			};
			base_pt_win.Show();
		}

		//Orientation
		private RelayCommand _OrientationCommand;
		public ICommand OrientationCommand
		{
			get
			{
				if (_OrientationCommand == null)
					_OrientationCommand = new RelayCommand((p) => OnDefineOrientation());

				return _OrientationCommand;
			}
		}

		/// <summary>
		/// Edits a copy of `bolt_orientation` and copies it back only on an accepted result.
		/// Nothing is redrawn, and the value reaches `bolt_application_prop` only when
		/// `SyncBoltProp` runs on OK.
		/// </summary>
		protected void OnDefineOrientation()
		{
			var orientation_vm = new OrientationWindowViewModel(new LinearDirection(bolt_orientation));

			var window = new OrientationWindow(parent_, orientation_vm);
			window.Closing += (sender____, args____) =>
			{
				if ((sender____ as OrientationWindow).ModelessResult)
				{
					bolt_orientation.copyFrom(orientation_vm.Direction);
				}
			};
			window.Show();
		}

		//Viewport Translate
		public bool viewport_translate_;
		/// <summary>
		/// Requests are ignored while either validity flag is false, so a drag cannot start when
		/// the pattern origin lies outside the shape or the bolt estimate is over the threshold.
		/// The setter raises no notification of its own; `updateRotateTranslateListeners` raises
		/// "viewport_translate".
		/// </summary>
		public bool viewport_translate
		{
			get
			{
				return viewport_translate_;
			}
			set
			{
				if (!_dataSizeIsValid || !_dataStartPointIsValid) return;

				viewport_translate_ = value;

				if (viewport_translate_)
				{
					startViewportAction();
				}
				else
				{
					finishViewportAction();
				}

			}
		}

		//Viewport Translate Snap
		public bool viewport_translate_snap_;
		/// <summary>
		/// Unlike translate and rotate, this mode has no validity check. While it is on,
		/// `Vl_MouseMove` runs, but neither the translate nor the rotate branch applies, so a move
		/// only refreshes notifications and the preview.
		/// </summary>
		public bool viewport_translate_snap
		{
			get
			{
				return viewport_translate_snap_;
			}
			set
			{
				viewport_translate_snap_ = value;

				if (viewport_translate_snap_)
				{
					startViewportAction();
				}
				else
				{
					finishViewportAction();
				}

				NotifyPropertyChanged("viewport_translate_snap");
			}
		}

		public bool viewport_rotate_;
		public bool viewport_rotate
		{
			get
			{
				return viewport_rotate_;
			}
			set
			{
				if (!_dataSizeIsValid || !_dataStartPointIsValid) return;

				viewport_rotate_ = value;

				if (viewport_rotate_)
				{
					startViewportAction();
				}
				else
				{
					finishViewportAction();
				}

				NotifyPropertyChanged("viewport_rotate");
			}
		}

		protected void WindowInitialized(object sender, EventArgs e)
		{
			updatePreview();
		}

		/// <summary>
		/// Set by `UpdateBoltPreviewLocations` to the first and last in-shape points along the
		/// grid's positive local y axis, mapped onto the plane. Start is null when no such point
		/// exists.
		/// </summary>
		public Point3D parametrization_start { get; set; }
		public Point3D parametrization_end { get; set; }

		/// <summary>
		/// Both flags start true. `UpdateBoltPreviewLocations` sets a flag false when it rejects a
		/// layout and sets both true only after a complete grid is built. The drag setters and
		/// `OnOkay` read them.
		/// </summary>
		protected bool _dataSizeIsValid = true;
		protected bool _dataStartPointIsValid = true;

		private bool bottomStackVisibility_ = true;

		public bool bottomStackVisibility
		{
			get
			{
				return bottomStackVisibility_;
			}
			set
			{
				bottomStackVisibility_ = value;
				NotifyPropertyChanged("bottomStackVisibility");
			}
		}

		private bool okayButtonVisibility_ = true;
		public bool okayButtonVisibility
		{
			get
			{
				return okayButtonVisibility_;
			}
			set
			{
				okayButtonVisibility_ = value;
				NotifyPropertyChanged("okayButtonVisibility");
			}
		}


		/// <summary>
		/// Holds only the `BoltData` entries from the project's property library, refilled by
		/// `UpdateBoltPropCollection`.
		/// </summary>
		public DelayedObservableCollection<BoltData> bolt_prop_collection { get; set; } = new DelayedObservableCollection<BoltData>();
		/// <summary>
		/// The setter always redraws, even when the same bolt property is chosen again.
		/// </summary>
		public BoltData selected_bolt_prop
		{
			get
			{
				return _selected_bolt_prop;
			}
			set
			{
				_selected_bolt_prop = value;
				NotifyPropertyChanged("selected_bolt_prop");
				updatePreview();
			}
		}


		public BoltApplicationProperties bolt_application_prop { get; set; }
		public BoundaryApplicationDuration duration_ { get; set; }
		public LinearDirection bolt_orientation { get; set; }

		/// <summary>
		/// Used only to find the project centre for a view direction when re-centring the
		/// translation.
		/// </summary>
		protected ObjectTransformations objectTransformations { get; set; } = new ObjectTransformations();

		protected CAD3DProject proj { get; set; }
		public LORRAVIAViewportLayout mainwindow_viewportLayout { get; set; }

		/// <summary>
		/// Bolt positions already mapped onto the application plane. They are rebuilt on every grid
		/// computation and shown as the 3D "Bolt Locations" preview.
		/// </summary>
		public DelayedObservableCollection<Point3D> bolt_preview_points
		{
			get; set;
		} = new DelayedObservableCollection<Point3D>();

		private BoltData _selected_bolt_prop;
		Font font_material_name = new Font("Arial", 8, System.Drawing.FontStyle.Bold);

		/// <summary>
		/// Replaces the list contents with the library's `BoltData` entries, keeping library order.
		/// </summary>
		public void UpdateBoltPropCollection()
		{
			bolt_prop_collection.ClearAndAddRange(proj.PropertyLibrary.Where(i => i is BoltData).Cast<BoltData>());
		}

		/// <summary>
		/// For a new pattern, this builds defaults through the public setters. All of them run
		/// while `_skipPreview` is true, so they draw nothing even though `bolt_application_prop`
		/// does not exist yet. For an edit, it copies the given objects. Both paths then derive
		/// `bolt_orientation` from `bolt_application_prop`.
		/// </summary>
		protected virtual bool initParams(BCApplicationWizardParameters bc_params, BoltApplicationProperties bolt_application_prop_, BoundaryApplicationDuration duration, BoltData bolt_prop_)
		{
			bool is_edit = false;

			if (bc_params == null)
			{
				params_ = new BCApplicationWizardParameters();

				// `applicationDirection` is read here before it is set to Top. Setting Top two
				// lines below runs `ProjectionDirectionChanged`, which sets the translation again.
				params_.translation = objectTransformations.getCenter(proj, applicationDirection);

				applicationMode = BCGeometryApplicationMode.Box;
				applicationDirection = BCGeometryApplicationDirection.Top;

				// This assumes the library holds at least one bolt property. First
				// throws if there is none.
				selected_bolt_prop = bolt_prop_collection.First();

				bolt_application_prop = new BoltApplicationProperties();
				// New patterns start with a spacing of 10 in both directions and with the flip
				// flag on.
				bolt_application_prop.HorizontalSpacing = 10;
				bolt_application_prop.VerticalSpacing = 10;

				bolt_application_prop.FlipOrientation = true;
			}
			else
			{
				params_ = new BCApplicationWizardParameters(bc_params);

				// Editing needs the original bolt property to still be in the filtered list. First
				// throws if it was removed.
				selected_bolt_prop = bolt_prop_collection.Where(i => i.ID == bolt_prop_.ID).First();
				bolt_application_prop = new BoltApplicationProperties(bolt_application_prop_);

				is_edit = true;
			}

			// The direction type is mapped from the stored orientation type. VECTOR and
			// TREND_PLUNGE force flip off, the local axes keep the flag copied above, and NORMAL
			// and RADIAL both become `LINEAR_DIRECTION_NORMAL`. A RADIAL property is therefore
			// written back as NORMAL by `SyncBoltProp`.
			bolt_orientation = new LinearDirection();
			bolt_orientation.X = bolt_application_prop.VectorX;
			bolt_orientation.Y = bolt_application_prop.VectorY;
			bolt_orientation.Z = bolt_application_prop.VectorZ;

			bolt_orientation.DegTrend = bolt_application_prop.Trend;
			bolt_orientation.DegPlunge = bolt_application_prop.Plunge;
			bolt_orientation.FlipDirection = bolt_application_prop.FlipOrientation;
			switch (bolt_application_prop.Orientation)
			{
				case LineElementProperty.OrientationType.VECTOR:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
					bolt_orientation.FlipDirection = false;
					break;
				case LineElementProperty.OrientationType.TREND_PLUNGE:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
					bolt_orientation.FlipDirection = false;
					break;
				case LineElementProperty.OrientationType.LocalX:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_X;
					break;
				case LineElementProperty.OrientationType.LocalY:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y;
					break;
				case LineElementProperty.OrientationType.LocalZ:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z;
					break;
				case LineElementProperty.OrientationType.NORMAL:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_NORMAL;
					bolt_orientation.FlipDirection = bolt_application_prop.FlipOrientation;
					break;
				case LineElementProperty.OrientationType.RADIAL:
					bolt_orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_NORMAL;
					bolt_orientation.FlipDirection = bolt_application_prop.FlipOrientation;
					break;
			}

			return is_edit;
		}

		protected Render.GeneralViewportLayout viewport_layout { get; set; }
		protected Render.Viewport3D viewport { get; set; }

		protected Entity point_cloud { get; set; }
		protected Entity point_cloud_2d { get; set; }

		/// <summary>
		/// Maps a named view to a unit normal. Note the signs: Right gives (-1,0,0) and Back gives
		/// (0,-1,0). Custom and any other value fall back to (0,0,1).
		/// </summary>
		protected Vector3D ViewToDirection(BCGeometryApplicationDirection view)
		{
			Vector3D direction = new Vector3D(0, 0, 1);
			switch (view)
			{
				case BCGeometryApplicationDirection.Top:
					direction = new Vector3D(0, 0, 1);
					break;
				case BCGeometryApplicationDirection.Bottom:
					direction = new Vector3D(0, 0, -1);
					break;
				case BCGeometryApplicationDirection.Back:
					direction = new Vector3D(0, -1, 0);
					break;
				case BCGeometryApplicationDirection.Front:
					direction = new Vector3D(0, 1, 0);
					break;
				case BCGeometryApplicationDirection.Right:
					direction = new Vector3D(-1, 0, 0);
					break;
				case BCGeometryApplicationDirection.Left:
					direction = new Vector3D(1, 0, 0);
					break;
				default:
					break;
			}

			return direction;
		}

		/// <summary>
		/// For the two plane modes, this sets the plane normal from the view and re-centres the
		/// translation, except when coming from `VollumeProjection` with the Top view. It then
		/// refreshes all mode-dependent visibility flags and redraws.
		/// </summary>
		private void BCApplicationChanged(BCGeometryProjectionMode prev_app)
		{
			if (params_.bc_application_mode == BCGeometryProjectionMode.ArbitraryPlane ||
				params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation)
			{
				params_.projection_plane_direction = ViewToDirection(applicationDirection);
				if (prev_app != BCGeometryProjectionMode.VollumeProjection || applicationDirection != BCGeometryApplicationDirection.Top)
				{
					params_.translation = objectTransformations.getCenter(proj, applicationDirection);
				}
			}

			NotifyPropertyChanged("is_volume_mode_visible");
			NotifyPropertyChanged("is_elevation_visible");
			NotifyPropertyChanged("is_custom_plane_visible");

			NotifyPropertyChanged("OrientationVisibility");
			NotifyPropertyChanged("OrientationVisibilityInv");

			NotifyPropertyChanged("x_visible");
			NotifyPropertyChanged("y_visible");
			NotifyPropertyChanged("z_visible");

			updatePreview();
		}

		/// <summary>
		/// Always re-centres the translation for the current view, then refreshes the visibility
		/// flags and the preview.
		/// </summary>
		private void ProjectionDirectionChanged()
		{
			params_.projection_plane_direction = ViewToDirection(applicationDirection);
			params_.translation = objectTransformations.getCenter(proj, applicationDirection);
			NotifyPropertyChanged("is_custom_plane_visible");
			NotifyPropertyChanged("OrientationVisibility");
			NotifyPropertyChanged("OrientationVisibilityInv");

			updateRotateTranslateListeners();

			updatePreview();
		}

		/// <summary>
		/// Returns false only while `_skipPreview` is set, and true otherwise, even when nothing
		/// was drawn. Without an embedded view, only the blank entity is regenerated. The grid, the
		/// validity flags and the 3D preview are then left as they were.
		/// </summary>
		public bool updatePreview(bool update_labels = true)
		{
			if (_skipPreview)
				return false;

			// The 3D shape must be regenerated before it is handed to the temporary preview.
			var ent = params_.getBlankEntity();
			ent.Regen(0);

			if (viewport_layout != null)
			{
				var ent2d = params_.getBlank2DEntity();
				ent2d.Regen(0);
				var vl = viewport_layout as devDept.Eyeshot.Environment;

				var Entities = vl.Entities;

				// Clears the previous 2D content. Labels are cleared separately, in
				// `UpdateLabels`.
				Entities.Clear();

				// Must run before `point_cloud` is read below, because it replaces both clouds or
				// leaves them empty.
				UpdateBoltPreviewLocations();

				if (ent != null)
				{
					List<Tuple<Entity, string, PropertyData, LabelModel>> eset = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
					eset.Add(new Tuple<Entity, string, PropertyData, LabelModel>(ent as Entity, "Shape Preview", null, null));
					// Replaces the project's temporary preview with the shape. The bolt cloud is
					// then appended with `AddToPreview` rather than replacing it.
					proj.GeomGraph.TemporaryGeom.SetPreview(eset, false, false, null, false, null, false, false, 0.15, false, 2);

					if (point_cloud != null)
					{
						var eset_pts = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1)
					{
						new Tuple<Entity, string, PropertyData, LabelModel>(point_cloud as Entity, "Bolt Locations", null, null)
					};

						point_cloud.ColorMethod = colorMethodType.byEntity;

						proj.GeomGraph.TemporaryGeom.AddToPreview(eset_pts, false, null, false, null, true, false, 0.15, false, 2);
					}
				}

				ent2d.ColorMethod = colorMethodType.byEntity;
				Color c = ThemeControl.GetViewportColor("NodeTextColor");
				// Keeps the theme colour's RGB but sets alpha to 0.
				ent2d.Color = Color.FromArgb(0, c.R, c.G, c.B);
				Entities.Add(ent2d);

				if (point_cloud_2d != null)
				{
					Entities.Add(point_cloud_2d);
				}

				// `UpdateLabels` clears the label list first. When `update_labels` is false, the
				// old labels stay, and the basepoint labels below are added on top of them.
				if (update_labels)
				{
					UpdateLabels();
				}

				// The basepoint marker is an icon plus a "Basepoint" leader, both at the anchor
				// and neither selectable.
				var iol = new ImageOnly(new devDept.Geometry.Point3D(params_.anchor_x, params_.anchor_y, 0), GetIconFromProp());
				iol.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
				iol.Selectable = false;

				var lal = new LeaderAndText(new devDept.Geometry.Point3D(params_.anchor_x, params_.anchor_y, 0), "Basepoint", font_material_name, textColor, 10, 10);
				lal.Selectable = false;

				viewport_layout.Labels.Add(lal);
				viewport_layout.Labels.Add(iol);

				// The embedded view is zoomed to fit on every redraw, so the drawing scale follows
				// the shape's size.
				viewport.ZoomFit();
				viewport_layout.Invalidate();
			}

			return true;
		}

		/// <summary>
		/// Acts only during an active drag mode. It rebuilds the plane through
		/// `params_.translation`, normal to the rotation vector, and intersects the cursor with
		/// that plane. If there is no intersection, the move is ignored. Otherwise the hit point
		/// updates either the translation or the rotation, and the preview is redrawn.
		/// </summary>
		private void Vl_MouseMove(Object sender, System.Windows.Forms.MouseEventArgs args)
		{
			if (!(args != null && (viewport_translate || viewport_rotate || viewport_translate_snap)))
				return;

			var vl = this.mainwindow_viewportLayout as devDept.Eyeshot.Environment;

			params_.UpdatePlane();

			Plane plane_ = new Plane(params_.translation, params_.rotation_vec.Vector);
			Point3D pt;

			vl.ScreenToPlane(args.Location, plane_, out pt);

			if (pt == null)
				return;

			if (viewport_translate)
			{
				params_.UpdateTranslation(pt);
			}
			else if (viewport_rotate)
			{
				params_.UpdateRotation(pt);
			}

			updateRotateTranslateListeners();
			updatePreview();
		}

		/// <summary>
		/// Any left-button release ends the first active mode found (translate, then snap, then
		/// rotate). It goes through the setter, so `finishViewportAction` redraws.
		/// </summary>
		private void Vl_MouseUp(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
				return;

			if (viewport_translate)
			{
				viewport_translate = false;
				updateRotateTranslateListeners();
			}
			else if (viewport_translate_snap)
			{
				viewport_translate_snap = false;
				updateRotateTranslateListeners();
			}
			else if (viewport_rotate)
			{
				viewport_rotate = false;
				updateRotateTranslateListeners();
			}
		}

		/// <summary>
		/// Builds the bolt grid in the shape's local 2D frame. A grid point is kept if it lies
		/// inside the 2D shape or on its contour. Kept points are stored in local coordinates for
		/// the embedded view and mapped onto the 3D plane for the main preview. Two checks can
		/// reject the layout early: the pattern origin lying outside the shape's bounding box, and
		/// a bolt estimate over `BOLT_NUM_THRESHOLD`.
		/// </summary>
		private void UpdateBoltPreviewLocations()
		{
			var ent2d = params_.getBlank2DEntity();
			ent2d.Regen(0);

			var ent = params_.getBlankEntity() as Region;
			ent.Regen(0);

			var region_min = (ent2d as Region).BoxMin;
			var region_max = (ent2d as Region).BoxMax;

			// Builds the corners of the 2D shape's bounding rectangle. If `CreatePolygon` throws,
			// `region1` stays null and the start point below is treated as invalid.
			Point3D r1_pt_min = new Point3D(ent2d.BoxMin.X, ent2d.BoxMin.Y, 0);
			Point3D r1_pt2 = new Point3D(ent2d.BoxMax.X, ent2d.BoxMin.Y, 0);
			Point3D r1_pt_max = new Point3D(ent2d.BoxMax.X, ent2d.BoxMax.Y, 0);
			Point3D r1_pt4 = new Point3D(ent2d.BoxMin.X, ent2d.BoxMax.Y, 0);

			Region region1 = null;
			try
			{
				region1 = Region.CreatePolygon(new[] { r1_pt_min, r1_pt2, r1_pt_max, r1_pt4 });
			}
			catch
			{ }

			// After this subtraction `region_max` holds the box size. For example, a box from
			// (-50,-25) to (50,25) gives (100,50).
			region_max = region_max - region_min;
			region_min = region_min - region_min;

			// Used below to carry local 2D positions onto the shape's plane, with the plane's
			// origin moved to `params_.translation`.
			Transformation T01 = new Identity();
			Plane a = Plane.XY;
			Plane b = (ent as Region).Plane;
			b.Origin = params_.translation;
			T01.ChangeBasis(b, a);

			double hori_spacing = bolt_application_prop.HorizontalSpacing;
			// Keeps both loops below finite. A zero or negative step would never advance x or y.
			if (hori_spacing <= 0)
			{
				hori_spacing = 1;
			}

			double vert_spacing = bolt_application_prop.VerticalSpacing;
			if (vert_spacing <= 0)
			{
				vert_spacing = 1;
			}

			bolt_preview_points.Clear();
			List<Point3D> points2d = new List<Point3D>();
			// The pattern angle is in degrees. For example, 90 becomes PI/2, about +Z.
			Transformation R = new Rotation(params_.pattern_angle * System.Math.PI / 180.0, Vector3D.AxisZ);
			Transformation anchor = new Translation(params_.anchor_x, params_.anchor_y, 0);

			// The four sign quadrants. The grid is generated in the first quadrant and mirrored
			// into the other three.
			Point2D[] rs = {
					new Point2D( 1,  1),
					new Point2D(-1, -1),
					new Point2D( 1, -1),
					new Point2D(-1,  1)
				};

			Point3D pattern_offset = new Point3D(params_.pattern_offset.X,params_.pattern_offset.Y, 0); // Pattern Offset
			var t = new Translation(pattern_offset.X, pattern_offset.Y, 0);

			// The origin stays at (0,0) under the rotation, so it ends up at the anchor plus the
			// offset. For example, anchor (5,0) with offset (2,3) gives (7,3).
			Point3D origin = new Point3D(0, 0, 0);
			origin.TransformBy(R);
			origin.TransformBy(anchor);
			origin.TransformBy(t);

			// The origin must lie inside the bounding box or within 1E-6 of its edge. The clouds
			// are emptied only on the change from valid to invalid, and the flag then stays false
			// until a later successful pass.
			if (region1 == null || (!region1.IsPointInside(origin) && !region1.IsPointOnContour(origin, 1E-6)))
			{
				if (_dataStartPointIsValid)
				{
					point_cloud = new PointCloud(new List<Point3D>());
					point_cloud_2d = new PointCloud(new List<Point3D>());
				}
				_dataStartPointIsValid = false;

				return;
			}

			// Worked example for a box of 200 by 100 with spacing 10/10. At 0 degrees the estimate
			// is (100/10)*(200/10) = 200. At 30 degrees it falls back to (200/10)^2 = 400. A
			// square of 1000 with spacing 5 gives 40000 and is rejected.
			double max_box_dim = System.Math.Max(region_max.X, region_max.Y);
			double num_bolt_estimate = (max_box_dim / hori_spacing) * (max_box_dim / vert_spacing);
			if (params_.pattern_angle % 180 == 0)
			{
				num_bolt_estimate = (region_max.Y / hori_spacing) * (region_max.X / vert_spacing);
			}
			else if (params_.pattern_angle % 90 == 0)
			{
				num_bolt_estimate = (region_max.X / hori_spacing) * (region_max.Y / vert_spacing);
			}

			if(num_bolt_estimate > BOLT_NUM_THRESHOLD)
			{
				if (_dataSizeIsValid)
				{
					point_cloud = new PointCloud(new List<Point3D>());
					point_cloud_2d = new PointCloud(new List<Point3D>());
				}
				_dataSizeIsValid = false;

				return;
			}

			// The origin lies inside the bounding box, so every point of the shape is at most the
			// box diagonal (about 1.42 times `max_box_dim`) away from it. Scanning out to 4 times
			// `max_box_dim` in each quadrant therefore covers the whole shape.
			double end = 4 * max_box_dim;

			for (double x = 0; x <= end; x = x + hori_spacing)
			{
				for (double y = 0; y <= end; y = y + vert_spacing)
				{
					for (int r_index = 0; r_index < rs.Length; ++r_index)
					{
						// Prevents duplicate points. (0,0) is taken once. On an axis only the
						// first two sign pairs are used, because (1,-1) and (-1,1) would repeat
						// them. For example, at x=0, y=5 they give (0,-5) and (0,5) again.
						if (x == 0 && y == 0 && r_index > 0)
						{
							continue;
						}

						if ((x == 0 || y == 0) && r_index > 1)
						{
							continue;
						}

						// `pt` is the position tested against the shape, including the anchor.
						// `pt2d` adds and then subtracts the anchor, so it ends up as the rotated
						// point plus the offset before being mapped onto the plane.
						var pt = new Point3D(x * rs[r_index].X, y * rs[r_index].Y, 0);
						var pt2d = new Point3D(x * rs[r_index].X, y * rs[r_index].Y, 0);

						pt.TransformBy(R);
						pt.TransformBy(anchor);
						pt.TransformBy(t);

						if((ent2d as Region).IsPointInside(pt) || (ent2d as Region).IsPointOnContour(pt, 1E-6))
						{
							pt2d.TransformBy(R);
							pt2d.TransformBy(anchor);

							pt2d.X = pt2d.X - params_.anchor_x;
							pt2d.Y = pt2d.Y - params_.anchor_y;

							pt2d.TransformBy(t);

							// `points2d` feeds the embedded 2D view. `bolt_preview_points`
							// receives the plane-mapped copy for the 3D preview.
							points2d.Add(new Point3D(pt.X, pt.Y, pt.Z));

							pt2d.TransformBy(T01);
							bolt_preview_points.Add(new Point3D(pt2d.X, pt2d.Y, pt2d.Z));
						}
					}
				}
			}

			// A second pass walks only the positive local y axis at x=0, with strict `<`, unlike
			// the grid loop's `<=`. If no point on it is inside, the start point stays null and
			// `parametrization_end` keeps its previous value.
			double indicator = 0;
			parametrization_start = null;
			for (var y = 0.0; y < 4 * max_box_dim; y += vert_spacing)
			{
				var pt2d = new Point3D(indicator, y, 0);
				var pt = new Point3D(indicator, y, 0);
				pt.TransformBy(R);
				pt.TransformBy(anchor);
				pt.TransformBy(t);

				if ((ent2d as Region).IsPointInside(pt) || (ent2d as Region).IsPointOnContour(pt, 1E-6))
				{

					pt2d.TransformBy(R);
					pt2d.TransformBy(anchor);
					pt2d.X = pt2d.X - params_.anchor_x;
					pt2d.Y = pt2d.Y - params_.anchor_y;
					pt2d.TransformBy(t);

					pt2d.TransformBy(T01);

					if (parametrization_start == null)
					{
						parametrization_start = new Point3D(pt2d.X, pt2d.Y, pt2d.Z);
					}
					parametrization_end = new Point3D(pt2d.X, pt2d.Y, pt2d.Z);
				}
			}

			// Both clouds use the theme node colour and a line weight of 5, and are regenerated
			// before use.
			var pc = new PointCloud(bolt_preview_points);
			pc.ColorMethod = colorMethodType.byEntity;
			pc.Color = ThemeControl.GetViewportColor("NodeTextColor");
			pc.LineWeightMethod = colorMethodType.byEntity;
			pc.LineWeight = 5f;
			pc.Regen(0);
			point_cloud = pc;

			pc = new PointCloud(points2d);
			pc.ColorMethod = colorMethodType.byEntity;
			pc.Color = ThemeControl.GetViewportColor("NodeTextColor");
			pc.LineWeightMethod = colorMethodType.byEntity;
			pc.LineWeight = 5f;
			pc.Regen(0);

			point_cloud_2d = pc;

			// Reached only after both rejection checks pass, so both flags become true together.
			_dataStartPointIsValid = true;
			_dataSizeIsValid = true;

		}

		/// <summary>
		/// Rebuilds every label in the embedded view. It adds an empty-text leader at the anchor,
		/// then dimension text for the current mode. Box and circle labels are placed around the
		/// local origin rather than the anchor, with values in "g6" format; for example, 12.3456789
		/// prints as 12.3457.
		/// </summary>
		private void UpdateLabels()
		{
			if (viewport_layout == null)
			{
				return;
			}

			viewport_layout.Labels.Clear();

			//Basepoint Labels
			var point_label = new LeaderAndText(new devDept.Geometry.Point3D(params_.anchor_x, params_.anchor_y, 0), "", font_material_name, textColor, 10, 10);
			point_label.Selectable = false;

			viewport_layout.Labels.Add(point_label);

			//Dimension Labels
			if (params_.mode == BCGeometryApplicationMode.Box)
			{
				devDept.Geometry.Point3D coord = new devDept.Geometry.Point3D(0, -params_.rectangular.height / 2, 0);
				string txt = "W = " + params_.rectangular.width.ToString("g6") + " (" + units.length(Units.LabelLength.SHORT) + ")";

				var zeroWloc_ln = new TextLabelWithOffset(coord, txt, font_material_name, textColor, outtextColor, new Point2D(0, -10));
				zeroWloc_ln.Selectable = false;
				viewport_layout.Labels.Add(zeroWloc_ln);

				var heightloc_pt = new devDept.Geometry.Point3D(params_.rectangular.width / 2, 0, 0);
				string heighttxt = "H = " + params_.rectangular.height.ToString("g6") + " (" + units.length(Units.LabelLength.SHORT) + ")";

				var heightloc_ln = new TextLabelWithOffset(heightloc_pt, heighttxt, font_material_name, textColor, outtextColor, new Point2D(30, 0));
				heightloc_ln.Selectable = false;
				viewport_layout.Labels.Add(heightloc_ln);
			}
			else if (params_.mode == BCGeometryApplicationMode.Cylinder)
			{
				devDept.Geometry.Point3D zeroRloc_pt = new devDept.Geometry.Point3D(0, -params_.circle.radius, 0);
				string zeroRloc_txt = "R = " + params_.circle.radius.ToString("g6") + " (" + units.length(Units.LabelLength.SHORT) + ")";

				var zeroRloc_ln = new TextLabelWithOffset(zeroRloc_pt, zeroRloc_txt, font_material_name, textColor, outtextColor, new Point2D(0, -10));
				zeroRloc_ln.Selectable = false;
				viewport_layout.Labels.Add(zeroRloc_ln);
			}

			//Polyline labels
			if (params_.mode == BCGeometryApplicationMode.Polyline)
			{
				// The 3D and 2D outer polylines are paired by index. The loop is bounded by the 3D
				// vertex count but indexes the 2D list, so both must have the same vertices.
				// Vertices are numbered from 1, and the last vertex gets no label.
				var outer_bounds = params_.getOuterPolyline();
				var outer_bounds2d = params_.getOuter2DPolyline();

				for (int i = 0; i < outer_bounds.Count; i++)
				{
					ICurve cur = outer_bounds[i];
					ICurve cur2d = outer_bounds2d[i];

					var vertices = (cur as Entity).Vertices.ToList();
					var vertices2d = (cur2d as Entity).Vertices.ToList();

					for (int vert_index = 0; vert_index < vertices.Count() - 1; ++vert_index)
					{
						var v = vertices2d[vert_index];
						string txt = (vert_index + 1).ToString() ?? "";

						var vert_label = new TextLabelWithOffset(new Point3D(v.X, v.Y), txt, font_material_name, textColor, outtextColor, new Point2D(0, 0));
						// Vertex labels are selectable, unlike the others. `Viewport_MouseMove`
						// shows a cross cursor over any label.
						vert_label.Selectable = true;
						viewport_layout.Labels.Add(vert_label);
					}
				}
			}
		}

		/// <summary>
		/// The WinForms host for the embedded view. `InitializeEyeshotControl` sets its child, and
		/// `Cleanup` passes the backing field by reference.
		/// </summary>
		public System.Windows.Forms.Integration.WindowsFormsHost ViewportLayoutHost
		{
			get { return ViewportLayoutHost_; }
		}
		protected System.Windows.Forms.Integration.WindowsFormsHost ViewportLayoutHost_ = new System.Windows.Forms.Integration.WindowsFormsHost();

		/// <summary>
		/// Sets up a non-rotatable orthographic view facing the XY plane, labels the axes U and V,
		/// hides the Z arrow and label, and disables rotation. The only mouse hook attached is the
		/// cursor update.
		/// </summary>
		private void InitializeEyeshotControl()
		{
			viewport_layout = new GeneralViewportLayout();
			viewport = viewport_layout.add_viewport3d().as_nonrotatable_orthographic();

			viewport.set_toolbar(Render.ButtonType.ZoomFit);
			viewport.face_xy_plane();

			viewport_layout.LineTypes.Add("DashDot", new float[] { 5, -1.5f, 0.25f, -1.5f });
			viewport_layout.CoordinateSystemIcon.Visible = true;
			viewport_layout.CoordinateSystemIcon.Size = 32;

			viewport_layout.CoordinateSystemIcon.LabelAxisX = "U";
			viewport_layout.CoordinateSystemIcon.LabelAxisY = "V";
			viewport_layout.CoordinateSystemIcon.ArrowColorZ = System.Drawing.Color.Transparent;
			viewport_layout.CoordinateSystemIcon.LabelAxisZ = "";
			viewport_layout.ViewCubeIcon.Visible = false;
			viewport_layout.Rotate.Enabled = false;
			ViewportLayoutHost.Child = viewport_layout;

			viewport_layout.MouseMove += Viewport_MouseMove;
		}

		private void Viewport_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// -1 means no label is under the cursor. The current cursor is compared first so it is
			// reassigned only when it actually changes.
			if (viewport_layout.GetLabelUnderMouseCursor(e.Location) != -1 && viewport_layout.Cursor != System.Windows.Forms.Cursors.Cross)
			{
				viewport_layout.Cursor = System.Windows.Forms.Cursors.Cross;
			}
			else if (viewport_layout.GetLabelUnderMouseCursor(e.Location) == -1 && viewport_layout.Cursor != System.Windows.Forms.Cursors.Arrow)
			{
				viewport_layout.Cursor = System.Windows.Forms.Cursors.Arrow;
			}
		}

		/// <summary>
		/// Only tells bindings to re-read `isViewEnabled`.
		/// </summary>
		private void update_view()
		{
			NotifyPropertyChanged("isViewEnabled");
		}

		/// <summary>
		/// Owner for the modeless base point, orientation and staging windows. It stays null until
		/// this is called.
		/// </summary>
		public void SetParentWindow(Window parent)
		{
			parent_ = parent;
		}

		public BCPointsDataGridViewModel dataGridUserControlViewModel { get; set; }

		/// <summary>
		/// The column keys X and Y map to headers such as "U (unit)" and "V (unit)". The grid is
		/// bound to the polyline collection in `params_`, so this must run after `initParams`.
		/// </summary>
		protected void initDataGrid()
		{
			var columns = new Dictionary<string, Tuple<string, int, bool>>();
			columns["X"] = new Tuple<string, int, bool>(string.Format("U ({0})", units.length(Units.LabelLength.SHORT)), 0, false);
			columns["Y"] = new Tuple<string, int, bool>(string.Format("V ({0})", units.length(Units.LabelLength.SHORT)), 0, false);

			dataGridUserControlViewModel = new BCPointsDataGridViewModel(columns, polyline_points, true, units);
			dataGridUserControlViewModel.DataGridEdited += DataGridEdited;
		}

		private void DataGridEdited()
		{
			updatePreview();
		}

		/// <summary>
		/// Attaches to the polyline collection that is current at the time, and to the main
		/// viewport's mouse events when that viewport exists. Calling it twice without
		/// `Unsubscribe` would attach every handler twice, which is why `RestartFlow` unsubscribes
		/// first.
		/// </summary>
		private void Subscribe()
		{
			params_.polyline.points.CollectionFinalized += Points_CollectionChanged;
			var vl = mainwindow_viewportLayout;

			if (vl != null)
			{
				vl.MouseUp += Vl_MouseUp;
				vl.MouseMove += Vl_MouseMove;
			}
		}

		/// <summary>
		/// Recomputes bolt positions directly, with previews suppressed, so the grid and validity
		/// flags update even without an embedded view. It then runs a normal redraw.
		/// </summary>
		private void Points_CollectionChanged(object sender)
		{
			_skipPreview = true;
			UpdateBoltPreviewLocations();
			_skipPreview = false;
			updatePreview();
		}

		private void Unsubscribe()
		{
			params_.polyline.points.CollectionFinalized -= Points_CollectionChanged;

			var vl = mainwindow_viewportLayout;

			if (vl != null)
			{
				vl.MouseUp -= Vl_MouseUp;
				vl.MouseMove -= Vl_MouseMove;
			}
		}

		public bool IsEdit { get; private set; } = false;


		/// <summary>
		/// Re-enables the dialog after `OnOkay` or `OnCancel` removed the handlers. It resets the
		/// dialog result, reattaches the events and redraws.
		/// </summary>
		public void RestartFlow()
		{
			InvalidateDialogResult();

			Unsubscribe();
			Subscribe();

			updatePreview();
		}

		/// <summary>
		/// Loads the target icon from a packed application resource and converts its first frame
		/// for use as a WinForms label image.
		/// </summary>
		protected System.Drawing.Bitmap GetIconFromProp()
		{
            string iconPath = "/ScientificComputing;component/Icons/target.ico";
            var target_icon = RFCApp.CurrentRFCApp.getBitmapDecoder(iconPath);
			return AddBoltPatternUCVM.GetBitmap(target_icon.Frames.First());
		}

		/// <summary>
		/// Allocates a 32-bit premultiplied ARGB bitmap the same size as the source and copies the
		/// whole source (`Int32Rect.Empty`) into the locked buffer, row by row using the bitmap's
		/// stride. No pixel-format conversion happens here; bytes are written as the source stores
		/// them.
		/// </summary>
		public static Bitmap GetBitmap(System.Windows.Media.Imaging.BitmapSource source)
		{
			Bitmap bmp = new Bitmap(
			  source.PixelWidth,
			  source.PixelHeight,
			  System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			System.Drawing.Imaging.BitmapData data = bmp.LockBits(
			  new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size),
			  System.Drawing.Imaging.ImageLockMode.WriteOnly,
			  System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
			source.CopyPixels(
			  System.Windows.Int32Rect.Empty,
			  data.Scan0,
			  data.Height * data.Stride,
			  data.Stride);
			bmp.UnlockBits(data);
			return bmp;
		}

		public override string DefaultTitle
		{
			get
			{
				return "Add Bolt Pattern";
			}
		}

		/// <summary>
		/// The first cancel during a translate or rotate drag only ends that drag. A cancel with no
		/// active drag removes the handlers and closes. The snap mode is not checked here.
		/// </summary>
		public override void OnCancel(object parameter)
		{
			if (viewport_translate)
			{
				viewport_translate = false;
				return;
			}
			else if (viewport_rotate)
			{
				viewport_rotate = false;
				return;
			}

			Unsubscribe();

			base.OnCancel(parameter);
		}

		/// <summary>
		/// Checks run in this order: a polyline needs at least 3 points, then the start point, then
		/// the estimated size. A failed check calls its optional warning action and keeps the
		/// dialog open. Orientation is synced before the handlers are removed.
		/// </summary>
		public override void OnOkay(object parameter)
		{
			if (polyline_coordinates.Count < 3 && is_poly_mode)
			{
				if (polyline_coords_warning != null) 
					polyline_coords_warning();
				return;
			}

			if (!_dataStartPointIsValid)
			{
				if (start_pt_warning != null) 
					start_pt_warning();
				return;
			}

			if (!_dataSizeIsValid)
			{
				if (datasize_warning != null) 
					datasize_warning();
				return;
			}
			SyncBoltProp();
			Unsubscribe();
			base.OnOkay(parameter);
		}

		/// <summary>
		/// The reverse of the mapping in `initParams`. The local-axis types overwrite the copied
		/// vector with a fixed unit axis; for example, `LOCAL_Y` always stores (0,1,0). For a
		/// Custom direction under `VollumeProjection`, the projection normal becomes the current
		/// rotation vector.
		/// </summary>
		protected virtual void SyncBoltProp()
		{
			bolt_application_prop.VectorX = bolt_orientation.X;
			bolt_application_prop.VectorY = bolt_orientation.Y;
			bolt_application_prop.VectorZ = bolt_orientation.Z;
			bolt_application_prop.Trend = bolt_orientation.DegTrend;
			bolt_application_prop.Plunge = bolt_orientation.DegPlunge;
			bolt_application_prop.FlipOrientation = bolt_orientation.FlipDirection;

			switch (bolt_orientation.DirectionType)
			{
				case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.VECTOR;
					bolt_application_prop.FlipOrientation = false;
					break;
				case LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.TREND_PLUNGE;
					bolt_application_prop.FlipOrientation = false;
					break;
				case LinearDirectionType.LINEAR_DIRECTION_NORMAL:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.NORMAL;
					bolt_application_prop.FlipOrientation = bolt_orientation.FlipDirection;
					break;
				case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalX;
					bolt_application_prop.FlipOrientation = bolt_orientation.FlipDirection;
					bolt_application_prop.VectorX = 1;
					bolt_application_prop.VectorY = 0;
					bolt_application_prop.VectorZ = 0;
					break;
				case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalY;
					bolt_application_prop.FlipOrientation = bolt_orientation.FlipDirection;
					bolt_application_prop.VectorX = 0;
					bolt_application_prop.VectorY = 1;
					bolt_application_prop.VectorZ = 0;
					break;
				case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
					bolt_application_prop.Orientation = LineElementProperty.OrientationType.LocalZ;
					bolt_application_prop.FlipOrientation = bolt_orientation.FlipDirection;
					bolt_application_prop.VectorX = 0;
					bolt_application_prop.VectorY = 0;
					bolt_application_prop.VectorZ = 1;
					break;
			}

			if (applicationDirection == BCGeometryApplicationDirection.Custom && params_.bc_application_mode == BCGeometryProjectionMode.VollumeProjection)
			{
				params_.projection_plane_direction = new Vector3D(params_.rotation_vec.Vector.X, params_.rotation_vec.Vector.Y, params_.rotation_vec.Vector.Z);
			}
		}

		/// <summary>
		/// Set by the view to show warnings. `OnOkay` calls them only when they are not null.
		/// </summary>
		public Action polyline_coords_warning;
		public Action start_pt_warning;
		public Action datasize_warning;

		protected Window parent_ { get; set; }
		protected Stage afterLastStage_ { get; set; }

		public GeometryNode picked_geometry_node { get; set; }

		//ShowProperties
		private RelayCommand _ShowPropertiesCommand;
		public ICommand ShowPropertiesCommand
		{
			get
			{
				if (_ShowPropertiesCommand == null)
					_ShowPropertiesCommand = new RelayCommand((p) => OnShowPropertiesCommand());

				return _ShowPropertiesCommand;
			}
		}

		/// <summary>
		/// Called with this view model as the sender. When it is null, the command does nothing.
		/// </summary>
		public RFCSenderEventHandler ShowPropertiesLauncher { get; set; }
		public void OnShowPropertiesCommand()
		{
			if (ShowPropertiesLauncher != null)
			{
				ShowPropertiesLauncher(this);
			}
		}

		//Staging
		private RelayCommand _StagingCommand;
		public ICommand StagingCommand
		{
			get
			{
				if (_StagingCommand == null)
					_StagingCommand = new RelayCommand((p) => OnDefineStaging());

				return _StagingCommand;
			}
		}

		/// <summary>
		/// Opens a modeless staging window on a copy of the current duration. Only an accepted
		/// result replaces `duration_`, again with a new copy of the window's value.
		/// </summary>
		protected void OnDefineStaging()
		{
			var stage_win = new StagingWindow(parent_, proj, new BoundaryApplicationDuration(duration_), afterLastStage_);
			stage_win.Closing += (object sender_, CancelEventArgs args_) => 
			{
				var win = sender_ as StagingWindow;

				if (win.ModelessResult)
				{
					duration_ = new BoundaryApplicationDuration(win.duration_);
				}
			};
			stage_win.Show();
		}

		/// <summary>
		/// Releases the embedded viewport through the shared helper before the base cleanup.
		/// </summary>
		public override void Cleanup()
		{
			DialogUtilities.CleanupWinformsViewport(ref ViewportLayoutHost_, viewport_layout);
			base.Cleanup();
		}

		/// <summary>
		/// Both colours are read once, when the instance is created, so a later theme change does
		/// not affect labels drawn by this dialog.
		/// </summary>
		private Color textColor = ThemeControl.GetViewportColor("NodeTextColor");
		private Color outtextColor = ThemeControl.GetViewportColor("ViewCubeText");
	}
}
