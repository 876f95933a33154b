using LORRAVIA.UserInterface;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Forms;
using ComponentModel = System.ComponentModel;
using System.Diagnostics;
using System.ComponentModel;
using Scenes;
using Point = System.Drawing.Point;
using MouseButtons = System.Windows.Forms.MouseButtons;
namespace Eyeshot3DView
{
	public class LORRAVIAViewportLayout : Render.BaseViewportLayout, IHasSceneSettings
	{
		#region Types

		public enum ViewportLayoutOption
		{
			[ComponentModel.Description("View2x2")]
			View2x2,

			[ComponentModel.Description("StackedView")]
			StackedView,

			[ComponentModel.Description("SplitScreen")]
			SplitScreen,

			[ComponentModel.Description("Stacked2View")]
			Stacked2View
		}

		public enum MouseCursor
		{
			Idle,
			BetweenViewportsHSplit,
			BetweenViewportsVSplit,
			BetweenViewportsCenter,
			LineCrossing,
			SurfaceCrossing,
			Action
		}
		#endregion

		#region Members
		public const int PerspectiveViewportIndex = 1;
		public static viewType DEFAULT_PERSPECTIVE_VIEW = viewType.Trimetric;

		private RFCViewportLayoutVM _applier;

		private Cursor line_crossing;
		private bool isLineCrossing;
		protected Cursor _cursor = Cursors.Cross;

		private Cursor surface_crossing;

		public MouseCursor MC;

		//Keep track to disable ContextMenu
		private bool _wasLastClickRightButton = false;
		private Timer _invalidationTimer;
		private const double edge_render_threshold_angle = 20.0 * Math.PI / 180;
		private List<ViewportSetting> setting = new List<ViewportSetting>();
		public List<Entity> noded_entities = new List<Entity>();
		#endregion

		#region Properties

		public int LastClickedViewport
		{
			get;
			private set;
		} = 1;

		public bool EnableGeometryUpdate
		{
			get;
			set;
		} = true;
		#endregion

		#region Constructor
		public LORRAVIAViewportLayout()
		{
			Layout = new Render.GridLayout(2, 2);
			Layout.set_item(0, 0, 0);
			Layout.set_item(1, 0, 1);
			Layout.set_item(2, 1, 0);
			Layout.set_item(3, 1, 1);

			// By default the following actions are disabled
			ActionList.add<Render.ActivateViewportUnderMouse>(false);
			ActionList.add<Render.MaximizeViewport>(false);
			ActionList.add<Render.ResizeLayoutContextMenu>(false);
			ActionList.add<Render.ResizeLayout>(false);
			ActionList.add<Render.UseRealtimeRenderSettingsOnRotation>(false);
			ActionList.add<Render.ViewportAnimationAction>(false);
			ActionList.add<Render.PointClickSelect>(true);
			ActionList.add<Render.LassoSelect>(true);
			ActionList.add<Render.BoxSelect>(true);

			ViewportsGap = 2;

			// https://eyeshot.zendesk.com/hc/en-us/articles/4405598945041-Mouse-Over-Highlight
			this.PreviousMouseMoveLocation = new Point(int.MaxValue, int.MaxValue);
			Uri uri = new Uri("pack://application:,,,/ScientificComputing;component/Icons/crossing.cur");
			line_crossing = new Cursor(System.Windows.Application.GetResourceStream(uri).Stream);

			Uri uri2 = new Uri("pack://application:,,,/ScientificComputing;component/Icons/circle.cur");
			surface_crossing = new Cursor(System.Windows.Application.GetResourceStream(uri2).Stream);
			_invalidationTimer = new System.Windows.Forms.Timer();
			_invalidationTimer.Interval = 50;
			_invalidationTimer.Tick += InvalidationTimerTick;

			WaitCursorMode = waitCursorType.Acis; // Eyeshot uses the waitCursorType.Acis to enable the wait cursor
			_applier = new RFCViewportLayoutVM(this);
		}
		#endregion

		#region IHasSceneSettings Implementation

		public ISceneSettingsApplier Applier
		{
			get
			{
				return _applier;
			}
		}
		#endregion

		#region Methods
		public bool IsInCameraMoveMode
		{
			get
			{
				return (ActionMode == actionType.Pan ||
						ActionMode == actionType.ZoomWindow ||
						ActionMode == actionType.Zoom ||
						ActionMode == actionType.Rotate);
			}
		}

		protected override void DrawOverlay(devDept.Eyeshot.Environment.DrawSceneParams myParams)
		{
			base.DrawOverlay(myParams);
		}

		public Cursor ResetCursor
		{
			get
			{
				return _cursor;
			}
			set
			{
				_cursor = value;
				Cursor = value;
			}
		}

		public bool IsOverClickableAnnotation
		{
			get;
			set;
		}

		public bool IsLineCrossing
		{
			get
			{
				return isLineCrossing;
			}
			set
			{
				isLineCrossing = value;
			}
		}

		public void UpdateCursor(ref MouseCursor old_state, MouseCursor new_state)
		{
			// Only update when cursor chages
			if (old_state != new_state)
			{
				// Update
				switch (new_state)
				{
					case MouseCursor.Idle:
						{
							Cursor = ResetCursor;
						}
						break;
					case MouseCursor.BetweenViewportsHSplit:
						{
							Cursor = Cursors.SizeNS;
						}
						break;
					case MouseCursor.BetweenViewportsVSplit:
						{
							Cursor = Cursors.SizeWE;
						}
						break;
					case MouseCursor.BetweenViewportsCenter:
						{
							Cursor = Cursors.SizeAll; // Could not resize in both directions at the same time
						}
						break;
					case MouseCursor.LineCrossing:
						{
							Cursor = line_crossing;
						}
						break;
					case MouseCursor.SurfaceCrossing:
						{
							Cursor = surface_crossing;
						}
						break;
					case MouseCursor.Action:
						{
							Cursor = Cursors.Hand;
						}
						break;
					default: break;
				}

				old_state = new_state;
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
		}

		public bool IsMouseDown
		{
			get;
			private set;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			LastMouseDownLocation = e.Location;
			IsMouseDown = true;

			//If user clicked right mouse button and ObjectManipulator is visible, don't call base.OnMouseDown
			if (e.Button != MouseButtons.Right || !ObjectManipulator.Visible)
			{
				base.OnMouseDown(e);
			}

			// Update last clicked viewport
			int index = GetViewportUnderMouse(new Point(e.X, e.Y));
			if (index >= 0 && index < 4)
			{
				LastClickedViewport = index;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			bool was_mouse_down = IsMouseDown;

			IsMouseDown = false;
			_wasLastClickRightButton = (e.Button == MouseButtons.Right);

			if (was_mouse_down)
			{
				try
				{
					base.OnMouseUp(e);
				}
				catch (Exception ex)
				{
#if DEBUG
					System.Diagnostics.Trace.WriteLine("Encountered error in " + nameof(LORRAVIAViewportLayout) + "." + nameof(OnMouseUp) + "(): \r" + ex);
#endif
					ActionMode = actionType.None;
				}
			}

			// Disabled auto zoom
			bool[] need_zoom = new bool[4];
			for (int i = 0; i < need_zoom.Length; ++i)
			{
				if (need_zoom[i])
				{
					// Note: while this loop executes, MouseLeave_Event could be raised, so need to check array bounds.
					if (i < Viewports.Count)
					{
						Viewports[i].ZoomFit();
					}
				}
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
		}

		/// <summary>
		/// Mouse over highlight.
		/// Handle mouse move event like mouse hover and mouse cursor type updating
		/// Blocked here because we don't need handle the mouse move event if the mouse was over the viewport backbuffer but not actually moving.
		/// This is important because we could turn off swapping of buffers to disable the mouse over highlighting
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			// https://eyeshot.zendesk.com/hc/en-us/articles/4405598945041-Mouse-Over-Highlight
			// https://eyeshot.zendesk.com/hc/en-us/articles/4404693606673-Function-Inclusion-in-Namespace
			// 1. Move Event
			// 1.1 lastPt is the previous mouse location
			// 1.3 Mouse stops for a very short moment which triggers the first move event even
			if (this.PreviousMouseMoveLocation.X == int.MaxValue)
			{
				this.PreviousMouseMoveLocation = e.Location;
			}

			// 1.2 lastPt is the mouse stop position in step 1.3
			// 1.4 Ignore the mouse move event that caused by the mouse stop
			else
			{
				this.PreviousMouseMoveLocation = this.CurrentMouseMoveLocation; // Store last known mouse location
			}

			this.CurrentMouseMoveLocation = e.Location;

			// 2.1 Ignore the mouse move event that caused by the mouse stop
			if (this.PreviousMouseMoveLocation.X == this.CurrentMouseMoveLocation.X && this.PreviousMouseMoveLocation.Y == CurrentMouseMoveLocation.Y)
			{
				return;
			}

			if (!this.ShowFps) // Otherwise invalidated in Viewport.AfterPainting()
			{
				try
				{
					this.PaintBackBuffer();
					this.SwapBuffers();
				}
				catch (Exception)
				{
					// ignore
					// probably during clean up when objects are being delete but there can still be input on screen happening
					// prefer to use a try catch here instead of trying to detect shutdown generally speaking
				}
			}

			base.OnMouseMove(e);
			int ForceControlInvalidate = 0;
			MouseCursor mc = MouseCursor.Idle;
			if (this.IsOverClickableAnnotation)
			{
				mc = MouseCursor.Action; // Hand shape

				// If mouse is over a clickable annotation, don't change the active viewport.
			}
			else
			{
				if (isLineCrossing)
				{
					mc = MouseCursor.LineCrossing; // Shows crossing line
				}
				else
				{
					mc = MouseCursor.Idle;
				}

				if (e.Button == MouseButtons.None) // Moving the mouse with no button
				{
					int viewport_with_mouse = get_viewport_with_mouse();
					if (viewport_with_mouse >= 0 && viewport_with_mouse < Viewports.Count)
					{
						this.ActiveViewportIndex = get_viewport_with_mouse();
					}
				}
			}

			// Update mouse cursor shape
			if (e.Button == MouseButtons.None) // Moving the mouse with no button
			{
				UpdateCursor(ref this.MC, mc);
			}

			if (ForceControlInvalidate != 0)
			{
				Invalidate();
			}
		}
		/*************************
		* VIEWPOINT FUNCTIONS
		* ***********************
		*/

		public static void OrientViewport(Viewport viewport, Vector3D forward, Vector3D up, bool fit = false, int margin = 10, bool selectedOnly = false)
		{
			if (viewport != null && forward != null && up != null) {
				if (forward.Normalize() && up.Normalize()) {
					//!!! GLITCH: Does not work when view mode is Trimetric
					viewport.SetView(forward, up, fit, margin, selectedOnly);
				}
			}
		}

		public static Vector3D getPerpendicularForPreferredDirection(Vector3D perpendicularTo, Vector3D preferredDir,
			Vector3D backupPreferredDir)
		{
			Vector3D returned_vector = null;
			if (perpendicularTo != null && preferredDir != null &&
				0.9999999850988388 < perpendicularTo.LengthSquared && perpendicularTo.LengthSquared < 1.0000000149011612 &&
				0.9999999850988388 < preferredDir.LengthSquared && preferredDir.LengthSquared < 1.0000000149011612) {
				//For some input vectors, it is more intuitive to choose an up() direction that
				//is "natural" for the view() direction. Take an example:
				//
				//Consider a pipe elevation plan rotated in the SW to NW direction (counterclockwise
				//in 2D) from Left view. If a new pipe is added, Visio kicks in and reports the dir() that the
				//new pipe is facing. The user expects the up() vector of the new pipe to be in (world) +Y axis.
				//Hence, the +Y axis is the preferredDirection and the dir() value of the (newly added) pipe
				//is the perpendicularDirection.

				Vector3D test_dir = Vector3D.Cross(perpendicularTo, preferredDir);
				//Check if preferred and view directions are (anti)parallel. If so, then
				//use the alternate preferred vector. Hope that the vector perpendicular
				//to it and to (anti)parallel vectors won't also be (anti)parallel because then
				//the view has a greater probablilty of "spinning"
				//the fix is just the AxisX preference
				if (test_dir.LengthSquared <= 1.490116119385e-08) {
					if (backupPreferredDir != null &&
						0.9999999850988388 < backupPreferredDir.LengthSquared && backupPreferredDir.LengthSquared < 1.0000000149011612) {
						test_dir = Vector3D.Cross(perpendicularTo, backupPreferredDir); ;
					}
					else {
						test_dir = null;
					}
				}

				if (test_dir != null && 1.490116119385e-08 < test_dir.LengthSquared) {
					returned_vector = Vector3D.Cross(test_dir, perpendicularTo);
				}
			}
			return returned_vector;
		}

		public void AlignViewportsWithPlane(Plane plane)
		{
			if (plane != null && Viewports != null) {
				Vector3D up_dir;

				Vector3D new_right = -1 * plane.AxisZ;
				up_dir = getPerpendicularForPreferredDirection(new_right, Vector3D.AxisY, Vector3D.AxisX);
				OrientViewport(Viewports[0], new_right, up_dir, true, 10, true);

				Vector3D new_back = -1 * plane.AxisX;
				up_dir = getPerpendicularForPreferredDirection(new_back, Vector3D.AxisZ, Vector3D.AxisY); // North
				OrientViewport(Viewports[1], new_back, up_dir, true, 10, true);

				Vector3D new_top = -1 * plane.AxisY;
				up_dir = getPerpendicularForPreferredDirection(new_top, Vector3D.AxisZ, Vector3D.AxisY);
				OrientViewport(Viewports[2], new_top, up_dir, true, 10, true);

				//Informally, in Architectural views, an elevation has a "sandwitch" structure:
				//Strips (party walls) in the North and South views are not index symmetric.
				Vector3D new_left = plane.AxisZ;
				up_dir = getPerpendicularForPreferredDirection(new_left, Vector3D.AxisZ, -1 * Vector3D.AxisY);
				OrientViewport(Viewports[3], new_left, up_dir, true, 10, true);
			}
		}

		public void AlignOrthoganalViewWithSectionCutPlane(Plane plane, int non_ortho_viewport)
		{
			//Concerns: not using Visio X, Y, and Z not sure if it will break the magnification factor
			if (plane != null && Viewports != null) {
				Vector3D cutside_dir = plane.AxisZ;
				Vector3D up_dir = plane.AxisY;
				OrientViewport(Viewports[non_ortho_viewport], cutside_dir, up_dir, true, 10, true);
			}
		}

		#region Invalidation
		// Acts as a timer to reset when called
		public void InvalidateViewport()
		{
			// Better Responsiveness by reseting the timer
			_invalidationTimer.Start();
		}

		public void CancelViewportInvalidate()
		{
			// Better Responsiveness by reseting the timer
			_invalidationTimer.Stop();
		}

		public void InvalidationTimerTick(Object sender, EventArgs args)
		{
			// Stop Timer
			_invalidationTimer.Stop();

			// Call required code
			PostProcessEntitiesAndLabels();
		}


		// This does all post processing for entities and labels
		// Would be more ideal to have different responsibilities at different times
		public void PostProcessEntitiesAndLabels()
		{
			try
			{
				if (Entities != null && EnableGeometryUpdate)
				{
					// Updates the bounding box of the whole scene
					Entities.UpdateBoundingBox();

					// Updates entities
					Entities.Regen(null);
				}
				AdjustNearAndFarPlanes();

				if (this.Viewports != null)
				{
					foreach (Viewport vp in this.Viewports)
					{
						if (vp?.Labels != null && vp.Labels.Where(n => n.Visible).Any())
						{
							// Update label font size, unrelreated to rotations or moves
							vp.Labels.Regen();
						}
					}
				}
			}
			catch (Exception)
			{
				// Violation occurred, ignore. Can verify in debugger if needed
			}

			Invalidate(); // Important! Queues a paint message, will paint after all the sized and move events processed
		}
		#endregion

		public Point PreviousMouseMoveLocation
		{
			get;
			private set;
		}

		public Point CurrentMouseMoveLocation
		{
			get;
			private set;
		}

		public Point LastMouseDownLocation
		{
			get;
			private set;
		}
		/**
		 * The following functions stem from Bullet_Text_Send_to_IA.
		 * However, all of these functions are useful to the viewport
		 * so they should be moved here.
		 **/
		// Locks the current view so that it can be restored later.
		public void SaveCurrentViewportSetting()
		{
			if (setting == null) {
				setting = new List<ViewportSetting>();
			}
			if (setting.Count > 0) setting.Clear();

			for (int i = 0; i < Viewports.Count; ++i) {
				setting.Add(new ViewportSetting(Viewports[i].Size,
												Viewports[i].Location,
												i,
												Viewports[i].Camera.ProjectionMode == projectionType.Perspective,
												Viewports[i].InitialView));
			}
		}

		// Restores the current view when it is locked.
		public void RestoreSavedViewportSetting()
		{
			if (setting != null && setting.Count == Viewports.Count) {
				// Obey location and size settings?
				for (int i = 0; i < setting.Count; ++i) {
					ViewportSetting vs = setting[i];
					if (vs.Index >= 0 && vs.Index < Viewports.Count) {
						Viewport vp = Viewports[vs.Index];
						vp.Size = new Size(vs.Size.Width, vs.Size.Height);
						vp.Location = new Point(vs.Location.X, vs.Location.Y);
						if (vs.UseView) {
							vp.SetView(vs.SavedView, true, false);
						}
					}
				}

				// make sure the toolbar is at its default position
				if (Viewports[0].ToolBar.Position != devDept.Eyeshot.ToolBar.positionType.TopLeft) {
					Viewports[0].ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.TopLeft;
				}

				setting.Clear();
				Invalidate();
			}
		}

		public void setDisplayMode(displayType newMode)
		{
			// Set for all viewports
			foreach (Viewport v in Viewports) {
				v.DisplayMode = newMode;
			}

			// various display mode dependent settings; change here as needed
			if (newMode == displayType.Shaded) {
				// shaded mode doesn't need shadows,
				Shaded.ShadowMode = shadowType.None; // avoids invisible surfaces that don't draw with ShadowMode = shadowType.Blended

				//Special request to show solids in Shaded mode
				Shaded.ShowInternalWires = true;
			}
			else if (newMode == displayType.Flat) {
				// We need ShowInternalWires in Flat (even though we will set smoothingAngle = 0.0) for Mesh because Solid uses DisplayList
				Flat.ShowInternalWires = true;
			}

			// setting due to changing smoothing angle; do not use anywhere else; change only here as needed
			// For Visualize tool, this is taken care of by SceneController so it does no harm to have it called here:
			// when user toggles between display modes using this program's main UI
			setSolidSmoothingAnglesForCurrentDisplayMode();
			_set_default_materials_and_lights();
			_set_accurate_transparency();
			Entities.Regen();
			Invalidate();
		}

		public double getSmoothingAngleForCurrentDisplayMode()
		{
			double smoothingAngle = Math.PI;

			switch (DisplayMode)
			{
				case displayType.Rendered:
				{
					smoothingAngle = edge_render_threshold_angle;
					break;
				}
				case displayType.Shaded:
				{
					smoothingAngle = 0.0;
					break;
				}
				case displayType.Flat:
				{
					smoothingAngle = 0.0;
					break;
				}
			}

			return smoothingAngle;
		}

		protected void setSolidSmoothingAnglesForCurrentDisplayMode() // only for selected types
		{
			double smoothingAngle = getSmoothingAngleForCurrentDisplayMode();

			foreach (Entity ent in Entities) {
				if (ent is Solid) {
					(ent as Solid).SmoothingAngle = smoothingAngle;
				}
				else if (ent is Mesh) {
					(ent as Mesh).SmoothingAngle = smoothingAngle;
				}
			}
		}

		protected override void DrawVertexIndices(devDept.Eyeshot.Environment.DrawSceneParams mySceneParams)
		{
			mySceneParams.Entities = noded_entities;
			base.DrawVertexIndices(mySceneParams);
		}

		public void setMaterialThemes()
		{
			Color constructionCol = ThemeControl.GetViewportColor("ConstructionMaterialColor");
			Material material;
			if (Materials.TryGetValue("construction_material", out material)) {
				material.Texture.FirstPixelColor = constructionCol;
				material.Diffuse = constructionCol;
			}
			if (Materials.TryGetValue("selected_construction_material", out material)) {
				material.Texture.FirstPixelColor = constructionCol;
				material.Diffuse = constructionCol;
			}
			if (Materials.TryGetValue("highlighted_construction_material", out material)) {
				material.Texture.FirstPixelColor = constructionCol;
				material.Diffuse = constructionCol;
			}
		}

		#region Mouse Timer

		public Action RestartedMouseTimer { get; set; }

		public Action ElapsedMouseTimer { get; set; }

		DispatcherTimer mouseTimer;
		public void restartMouseTimer(double interval)
		{
			if (mouseTimer == null) {
				initMouseTimer(interval);
			}
			else {
				mouseTimer.Stop();
				mouseTimer.Interval = TimeSpan.FromMilliseconds(interval);
			}
			mouseTimer.Start();

			RestartedMouseTimer?.Invoke();
		}

		private void initMouseTimer(double interval)
		{
			mouseTimer = new System.Windows.Threading.DispatcherTimer();
			mouseTimer.Interval = TimeSpan.FromMilliseconds(interval);
			mouseTimer.Tick += (sender, e) => { MouseTimer_Elapsed(); };
		}

		private void MouseTimer_Elapsed()
		{
			//Stop the mouseTimer and push the user hover event to Main thread to reset the timer before performing the action
			mouseTimer.Stop();

			ElapsedMouseTimer?.Invoke();
		}

		#endregion
	}
	#endregion
}
