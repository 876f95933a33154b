/*
 * Extends the Eyeshot Model with its own rubber-band selection. When Mode is SELECT and a derived
 * class reports an active operation, mouse events go to private handlers that track a left-button
 * drag, choose pick, enclosed or crossing selection from the horizontal drag direction, draw a
 * translucent box in the overlay, and apply the result on release. A cache maps each selected,
 * selectable entity to its index in Entities. It is rebuilt from the entities' Selected flags
 * after each selection change, and the index changes are raised through EntitySelectionChanged
 * along with a count through NumberSelectedChanged. Every mouse move also reports a world point
 * through MouseLocationChanged.
 */
namespace CADModelSpace
{
	using System;

	using devDept.Eyeshot;
	using devDept.Eyeshot.Entities;
	using System.Collections.Generic;
	using System.Drawing;

	using Color = System.Drawing.Color;

	using devDept.Geometry;
	using System.Linq;
	using System.Windows;

	using Plane = devDept.Geometry.Plane;
	using Keyboard = System.Windows.Input.Keyboard;
	using Key = System.Windows.Input.Key;
	using devDept.Graphics;
	using Tooler.Utils;
	using System.Collections.Specialized;

	public class CADControl : Model
	{
		/// <summary>
		/// Clears the model's contents first, then disposes the control.
		/// </summary>
		public void CleanUp()
		{
			Clear();
			Dispose();
		}

		/// <summary>
		/// DrawColor is applied to layer 0 by Initialize, so it must be set before Initialize runs
		/// to take effect.
		/// </summary>
		public Color DrawColor { get; set; } = Color.DarkRed;
		public Color TextColor { get; set; } = Color.Blue;

		public HashSet<SelectableGeometryType> SelectGeometryType { get; set; } = new HashSet<SelectableGeometryType>();

		/// <summary>
		/// SELECT sends mouse input and overlay drawing to the custom selection handlers while an
		/// operation is active; IDLE leaves them to the base Model.
		/// </summary>
		public enum OperationMode
		{
			IDLE,
			SELECT
		}

		public enum SelectableGeometryType
		{
			Entity,
			Face,
			Edge,
			Vertex,
			None
		}

		/// <summary>
		/// Pick is used for a click or a drag of at most 10 pixels horizontally, Enclosed for a
		/// drag more than 10 pixels to the right, Crossing for more than 10 pixels to the left.
		/// </summary>
		private enum SelectionMode
		{
			Pick,
			Enclosed,
			Crossing
		}

		/// <summary>
		/// Drag start and latest cursor point in screen pixels, both set on a qualifying left press
		/// in selection mode.
		/// </summary>
		private System.Drawing.Point _InitialLocation = new System.Drawing.Point(0, 0);
		private System.Drawing.Point _CurrentLocation = new System.Drawing.Point(0, 0);
		private SelectionMode _CurrentSelectionMode;
		/// <summary>
		/// True from a qualifying left press until the next selection mouse up; it gates drag
		/// tracking and box drawing.
		/// </summary>
		private bool _LeftMouseButtonPressed;
		private bool _IsHighlightOn;

		/// <summary>
		/// Each value is the entity's position in Entities at the last rebuild, so the indices hold
		/// only until the entity list changes.
		/// </summary>
		private readonly Dictionary<Entity, int> _SelectedEntities;

		/// <summary>
		/// Scratch sets of indices that became selected or deselected during one mouse up; both are
		/// cleared at the start of each OnMouseUpSelection.
		/// </summary>
		private readonly HashSet<int> _Added;
		private readonly HashSet<int> _Removed;

		public CADControl()
        {
			Unlock("XXXXX-XXXXX-XXXXX-XXXXX-XXXXX");

			_SelectedEntities = new Dictionary<Entity, int>();
			_Added = new HashSet<int>();
			_Removed = new HashSet<int>();
		}
		/// <summary>
		/// Makes layer 0 the active drawing layer, with line weight 2 and DrawColor, then picks the
		/// action mode from the highlight flag; with the flag off, a click selects visible
		/// entities.
		/// </summary>
		public virtual void Initialize()
		{
			Layers[0].LineWeight = 2;
			Layers[0].Color = DrawColor;
			ActiveLayer = Layers[0];
			Turbo.MaxComplexity = 3000;
			Rendered.RealisticShadowQuality = realisticShadowQualityType.Default;

			ActionMode = _IsHighlightOn ? actionType.HighlightEntity : actionType.SelectVisibleByPick;
		}

		protected override void OnResize(EventArgs e)
		{
			// Resizing is skipped until a render context exists.
			if (renderContext == null)
			{
				return;
			}

			try
			{
				base.OnResize(e);
			}
			catch
			{
            }
		}

		public event EventHandler<Point3D> MouseLocationChanged;
		/// <summary>
		/// Removes each delegate in the invocation list so no subscriber remains; does nothing when
		/// there are none.
		/// </summary>
		public void ClearMouseLocationChanged()
		{
			if (MouseLocationChanged != null)
			{
				foreach (var handler in MouseLocationChanged.GetInvocationList())
				{
					MouseLocationChanged -= handler as EventHandler<Point3D>;
				}
			}
		}

		/// <summary>
		/// Moves the camera target to pt, recomputes the near and far planes for the new target and
		/// redraws; any exception is ignored.
		/// </summary>
		public void SetCentreView(Point3D pt)
		{
			try
			{
				Camera.Target = pt;
				AdjustNearAndFarPlanes();
				Invalidate();
			}
			catch (Exception)
			{
			}
		}

		public Layer ActiveLayer { get; set; }
		/// <summary>
		/// Derived classes override these flags; with all three false, every mouse event passes
		/// straight to the base Model.
		/// </summary>
		public virtual bool IsActiveOperation => false;
		public virtual bool IsActiveUndoableOperation => false;
		public virtual bool IsActiveOperationDoneable => false;

		public OperationMode Mode { get; private set; }

		public void SetOperationMode(OperationMode mode)
		{
			this.Mode = mode;
		}
		/// <summary>
		/// Returns to no action, clears entity selection and cancels any manipulator in progress.
		/// </summary>
		internal void ClearAllPreviousCommandData()
        {
			ActionMode = actionType.None;
			Entities.ClearSelection();
			ObjectManipulator.Cancel();
		}

		/// <summary>
		/// In SELECT mode with an active operation the custom handler takes the press; any other
		/// active operation swallows it; otherwise the base Model handles it.
		/// </summary>
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			if (this.Mode == OperationMode.SELECT && IsActiveOperation)
			{
				OnMouseDownSelection(e);
				return;
			}
			else if(IsActiveOperation)
            {
				return;
            }


			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			// If a derived class supplies _CurrentPosition, that point is sent unchanged;
			// otherwise the cursor is projected into the scene, and when ScreenToWorld returns
			// null the point is taken on a plane halfway between the near and far planes.
			if (this.MouseLocationChanged != null )
			{
				if (_CurrentPosition != null)
					MouseLocationChanged?.Invoke(this, _CurrentPosition);
				else
				{
					var pt = RenderContextUtility.ConvertPoint(GetMousePosition(e));
					Point3D pointScreenWorld = ScreenToWorld(pt);
					if (pointScreenWorld == null)
					{
						// The near plane is cloned because it is translated next, which must not
						// move the camera's own plane.
						Plane c1Plane = Camera.NearPlane.Clone() as Plane;
						Plane c2Plane = Camera.FarPlane;
						// Half the vector between the plane origins; for example, origins at depth
						// 1 and 101 give an offset of 50, so the plane moves to depth 51.
						Vector3D offsetVector = 1.0 / 2.0 * new Vector3D(c1Plane.Origin, c2Plane.Origin);
						c1Plane.Translate(offsetVector);
						ScreenToPlane(pt, c1Plane, out pointScreenWorld);
						MouseLocationChanged?.Invoke(this, pointScreenWorld);
					}
					else
					{
						MouseLocationChanged?.Invoke(this, pointScreenWorld);
					}
				}
			}

			// Same routing as mouse down; it comes after the location report, so the report is
			// made even during an operation.
			if (this.Mode == OperationMode.SELECT && IsActiveOperation)
			{
				OnMouseMoveSelection(e);
				return;
			}
			else if(IsActiveOperation)
            {
				return;
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			// Unlike down and move, this checks IsActiveUndoableOperation, so without it the
			// release goes to the base Model even in SELECT mode.
			switch (this.Mode)
			{
				case OperationMode.IDLE:
					break;
				case OperationMode.SELECT:
					if (IsActiveUndoableOperation)
					{
						OnMouseUpSelection(e);
						return;
					}
					break;
				default:
					break;
			}

			base.OnMouseUp(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			// Takes keyboard focus on hover so OnKeyDown receives shortcuts without a click.
			this.Focus();
			base.OnMouseEnter(e);
		}

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			// The Ctrl shortcuts need Control to be the only modifier, while the unlock check
			// reads the physical Ctrl and Shift keys, so Ctrl+Shift+G matches only the unlock
			// flag.
			bool isDeletePressed = e.Key == Key.Delete;
			bool isCopyPressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.C);
			bool isPastePressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.V);
			bool isCutPressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.X);
			bool isSelectAllPressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.A);
			bool isInvertSelectionPressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.I);
			bool isWorkingPlanePressed = (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control && e.Key == Key.G);
			bool isUnlockWorkingPlanePressed = ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				&& (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) && e.Key == Key.G);


			// Ctrl+G and Ctrl+Shift+G stop here and never reach the base Model.
			if (isWorkingPlanePressed || isUnlockWorkingPlanePressed)
            {
				return;
            }
			else if (isSelectAllPressed)
			{
				base.OnKeyDown(e);

				Invalidate();
				// Only new indices are reported as added; for example, an old selection of {0,2}
				// that becomes {0,1,2,3} reports {1,3} added and nothing removed.
				int[] old = _SelectedEntities.Values.ToArray();
				UpdateSelectedEntities();
				var newSelection = _SelectedEntities.Values
							.ToArray().Except(old).ToArray();//new

				this.EntitySelectionChanged?.Invoke(this, new devDept.Eyeshot.Environment.SelectionChangedEventArgs(newSelection, new int[0], this));
				this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
			}

			if (!(isDeletePressed || isCopyPressed || isPastePressed || isCutPressed || isInvertSelectionPressed))
			{
				base.OnKeyDown(e);
			}
        }

		/// <summary>
		/// Nothing is drawn before the control has loaded; in SELECT mode the selection box
		/// replaces the base overlay.
		/// </summary>
		protected override void DrawOverlay(DrawSceneParams p)
		{
			if (!IsLoaded)
			{
				return;
			}

			if (this.Mode == OperationMode.SELECT)
			{
				DrawOverlaySelection(p);
				return;
			}

			base.DrawOverlay(p);
		}

		/// <summary>
		/// When a derived class sets this to a non-null point, it is reported in place of the
		/// projected cursor position.
		/// </summary>
		protected virtual Point3D _CurrentPosition { get; set; }

		/// <summary>
		/// Changing the flag also switches ActionMode between highlighting and pick selection;
		/// assigning the current value leaves ActionMode untouched.
		/// </summary>
		public bool IsHighlightingOn
		{
			get
			{
				return _IsHighlightOn;
			}

			set
			{
				if (_IsHighlightOn != value)
				{
					_IsHighlightOn = value;
					ActionMode = _IsHighlightOn ? actionType.HighlightEntity : actionType.SelectVisibleByPick;
				}
			}
		}

		/// <summary>
		/// Reports only the newly selected indices as added, the same way the Ctrl+A key path does.
		/// </summary>
		public void SelectAll()
		{
			Entities.SelectAll();
			int[] old = _SelectedEntities.Values.ToArray();
			UpdateSelectedEntities();
			var newSelection = _SelectedEntities.Values
						.ToArray().Except(old).ToArray();//new

			this.EntitySelectionChanged?.Invoke(this, new devDept.Eyeshot.Environment.SelectionChangedEventArgs(newSelection, new int[0], this));
			this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
		}

		/// <summary>
		/// Every previously cached index is reported as removed, and the count becomes 0.
		/// </summary>
		public void ClearSelection()
		{
			Entities.ClearSelection();
			int[] old = _SelectedEntities.Values.ToArray();
			_SelectedEntities.Clear();
			this.EntitySelectionChanged?.Invoke(this, new devDept.Eyeshot.Environment.SelectionChangedEventArgs(new int[0], old, this));
			this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
		}

		/// <summary>
		/// Reports the whole new selection as added and the whole old one as removed, not a
		/// difference; for example, 5 selectable entities with {0,1} selected become {2,3,4},
		/// reported as added {2,3,4} and removed {0,1}.
		/// </summary>
		public void InvertSelection()
		{
			Entities.InvertSelection();
			int[] old = _SelectedEntities.Values.ToArray();
			UpdateSelectedEntities();
			int[] newSelection = _SelectedEntities.Values.ToArray();

			this.EntitySelectionChanged?.Invoke(this, new devDept.Eyeshot.Environment.SelectionChangedEventArgs(newSelection, old, this));
			this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
		}

		/// <summary>
		/// Updates added and removed entities to be added to the list that keeps selections.
		/// </summary>
		public void SelectionExternallyChanged()
		{
			// Raises only the count; no EntitySelectionChanged is sent.
			UpdateSelectedEntities();
			this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
		}

		/// <summary>
		/// Event notifier for Total selection count.
		/// </summary>
		public event EventHandler<int> NumberSelectedChanged;

		/// <summary>
		/// Event notifier for entity selection.
		/// </summary>
		public event SelectionChangedEventHandler EntitySelectionChanged;

		/// <summary>
		/// The event arguments are not read; the cache is simply rebuilt from Entities.
		/// </summary>
		public virtual void OnSelectedCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Nothing is recounted while the cache is empty and no selectable entity is selected.
			if (!_SelectedEntities.Any() && !Entities.Any(en => en.Selectable && en.Selected))
			{
				return;
			}

			UpdateSelectedEntities();
			this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Values.Count());
		}

		/// <summary>
		/// Mouse Operations manager is done in this method.
		/// </summary>
		private void OnMouseDownSelection(System.Windows.Input.MouseButtonEventArgs e)
		{
			// A drag starts only for a left press while picking, highlighting or idle, when the
			// viewport has a toolbar not under the cursor and a view cube; the start point is
			// recorded and the mode reset to Pick.
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				if (ActionMode == actionType.SelectVisibleByPick ||
					ActionMode == actionType.HighlightEntity ||
					ActionMode == actionType.None)
				{
					if (ActiveViewport.ToolBar != null)
					{
						if (!ActiveViewport.ToolBar.Contains(RenderContextUtility.ConvertPoint(GetMousePosition(e))))
						{
							if (ActiveViewport.ViewCubeIcon != null)
							{
								_LeftMouseButtonPressed = true;
								_InitialLocation = _CurrentLocation = RenderContextUtility.ConvertPoint(GetMousePosition(e));
								_CurrentSelectionMode = SelectionMode.Pick;
							}
						}
					}
				}
			}

			// Every press except the right button also reaches the base Model.
			if (e.ChangedButton != System.Windows.Input.MouseButton.Right)
			{
				base.OnMouseDown(e);
			}
		}
		private void OnMouseMoveSelection(System.Windows.Input.MouseEventArgs e)
		{
			if (_LeftMouseButtonPressed)
			{
				System.Drawing.Point mousePosition = RenderContextUtility.ConvertPoint(GetMousePosition(e));
				// Only horizontal distance picks the mode; from x 100, a cursor at 115 gives 15
				// (Enclosed), at 85 gives -15 (Crossing), at 105 gives 5 (Pick).
				int width = mousePosition.X - _InitialLocation.X;
				if (width > 10)
				{
					_CurrentSelectionMode = SelectionMode.Enclosed;
				}
				else if (width < -10)
				{
					_CurrentSelectionMode = SelectionMode.Crossing;
				}
				else
				{
					_CurrentSelectionMode = SelectionMode.Pick;
				}

				_CurrentLocation = mousePosition;
				// Repaints at once so the overlay box follows the cursor.
				PaintBackBuffer();
				SwapBuffers();
			}

			base.OnMouseMove(e);
		}
		/// <summary>
		/// Without Ctrl, every cached entity is deselected and recorded as removed before new hits
		/// are applied, so the hits replace the old selection; with Ctrl, each hit toggles. The
		/// cache is then rebuilt and the changes raised.
		/// </summary>
		private void OnMouseUpSelection(System.Windows.Input.MouseButtonEventArgs e)
		{
			_Added.Clear();
			_Removed.Clear();

			if (_LeftMouseButtonPressed)
			{
				IList<Entity> entities;
				// Inside a block reference, hit indices refer to that block's entity list;
				// otherwise to a copy of the top-level Entities.
				if (CurrentBlockReference != null)
				{
					entities = Blocks[CurrentBlockReference.BlockName].Entities;
				}
				else
				{
					entities = new List<Entity>(Entities);
				}

				_LeftMouseButtonPressed = false;
				// We need to use this since this drawing lay out does not match the selection area proportions.
				int width = _CurrentLocation.X - _InitialLocation.X;
				int height = _CurrentLocation.Y - _InitialLocation.Y;

				// Useful for crossing and enclosed selections.
				System.Drawing.Point p1 = _InitialLocation;
				System.Drawing.Point p2 = _CurrentLocation;
				// Puts the top-left corner in p1 as the rectangle origin; a drag from (200,50) to
				// (120,90) gives origin (120,50) and size 80×40.
				NormalizeBox(ref p1, ref p2);

				if (Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control)
				{
					foreach (KeyValuePair<Entity, int> sel in _SelectedEntities)
					{
						sel.Key.Selected = false;
						_Removed.Add(sel.Value);
					}
				}

				switch (_CurrentSelectionMode)
				{
					case SelectionMode.Pick:
						{
							// The hit test uses the release point, not the press point.
							int j = GetEntityUnderMouseCursor(_CurrentLocation, true);
							if (j >= 0)
							{
								ManageSelection(j, entities, _Added, _Removed);
							}

							break;
						}
					case SelectionMode.Crossing:
						// In these modes the width is always more than 10 pixels, so a box with
						// zero height selects nothing.
						if (width != 0 && height != 0)
						{
							int[] entityIndices = GetAllCrossingEntities(new System.Drawing.Rectangle(p1, new System.Drawing.Size(Math.Abs(width), Math.Abs(height))), true);
							foreach (int j in entityIndices)
							{
								ManageSelection(j, entities, _Added, _Removed);
							}
						}
						break;
					case SelectionMode.Enclosed:
						if (width != 0 && height != 0)
						{
							int[] entityIndices = GetAllEnclosedEntities(new System.Drawing.Rectangle(p1, new System.Drawing.Size(Math.Abs(width), Math.Abs(height))));
							foreach (int j in entityIndices)
							{
								ManageSelection(j, entities, _Added, _Removed);
							}
						}
						break;
					default:
						break;
				}

				UpdateSelectedEntities();
				Invalidate();
			}

			// Without Ctrl, an entity that was selected and is hit again appears in both sets.
			if (_Added.Any() || _Removed.Any())
			{
				// Indices outside 0 to Entities.Count - 1 are dropped before reporting; with 3
				// entities, index 5 is removed from both sets.
				if (_Added.Any(i => i < 0 || !(Entities.Count > i)) ||
					_Removed.Any(i => i < 0 || !(Entities.Count > i)))
				{
					_Added.RemoveWhere(i => i < 0 || !(Entities.Count > i));
					_Removed.RemoveWhere(i => i < 0 || !(Entities.Count > i));
				}

				this.EntitySelectionChanged?.Invoke(this, new devDept.Eyeshot.Environment.SelectionChangedEventArgs(_Added.ToArray(), _Removed.ToArray(), this));
				this.NumberSelectedChanged?.Invoke(this, _SelectedEntities.Count);
			}

			// The base Model receives every release, whatever happened above.
			base.OnMouseUp(e);
		}
		/// <summary>
		/// Unselectable entities are ignored. With Ctrl, the entity's state flips relative to the
		/// cache as it stood before this release; without Ctrl, it is always selected and recorded
		/// as added.
		/// </summary>
		private void ManageSelection(int j, IList<Entity> entities, HashSet<int> added, HashSet<int> removed)
		{
			if (!entities[j].Selectable)
			{
				return;
			}

			if (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
			{
				entities[j].Selected = !_SelectedEntities.ContainsKey(entities[j]);

				if (entities[j].Selected)
				{
					added.Add(j);
				}
				else
				{
					removed.Add(j);
				}
			}
			else
			{
				entities[j].Selected = true;
				added.Add(j);
			}
		}
		/// <summary>
		/// Rebuilds the cache from scratch by scanning the top-level Entities only, so each value
		/// is the entity's position in that list.
		/// </summary>
		private void UpdateSelectedEntities()
		{
			_SelectedEntities.Clear();
			for (var i = 0; i < Entities.Count; i++)
			{
				if (Entities[i].Selectable && Entities[i].Selected)
				{
					_SelectedEntities[Entities[i]] = i;
				}
			}
		}

		/// <summary>
		/// Only crossing and enclosed drags draw a box, green for crossing and dark blue for
		/// enclosed; a pick draws nothing.
		/// </summary>
		private void DrawOverlaySelection(DrawSceneParams data)
		{
			if (_LeftMouseButtonPressed)
			{
				if (_CurrentSelectionMode == SelectionMode.Crossing)
				{
					DrawSelectionBox(_InitialLocation, _CurrentLocation, Color.ForestGreen, true, true);
				}
				else if (_CurrentSelectionMode == SelectionMode.Enclosed)
				{
					DrawSelectionBox(_InitialLocation, _CurrentLocation, Color.DarkBlue, true, true);
				}
			}
		}
		/// <summary>
		/// Mouse Y counts down from the top while the overlay counts up from the bottom, so both Y
		/// values are flipped before normalizing; with a viewport 600 high, mouse y 100 becomes
		/// 500. The box is then clipped to one pixel inside the view frame.
		/// </summary>
		private void DrawSelectionBox(System.Drawing.Point p1, System.Drawing.Point p2, Color transparentColor, bool drawBorder, bool dottedBorder)
		{
			int viewHeight = ActiveViewport.Size.Height;

			p1.Y = viewHeight - p1.Y;
			p2.Y = viewHeight - p2.Y;
			NormalizeBox(ref p1, ref p2);

			// The frame array is read as x, y, width and height.
			int[] viewFrame = ActiveViewport.GetViewFrame();
			int viewFrameFirstX = viewFrame[0];
			int viewFrameLastY = viewFrame[1] + viewFrame[3];
			int viewFrameLastX = viewFrameFirstX + viewFrame[2];
			int viewFrameFirstY = viewFrame[1];

			// clip the selection box to the viewport area
			if (p2.X > viewFrameLastX - 1) { p2.X = viewFrameLastX - 1; }
			if (p2.Y > viewFrameLastY - 1) { p2.Y = viewFrameLastY - 1; }
			if (p1.X < viewFrameFirstX + 1) { p1.X = viewFrameFirstX + 1; }
			if (p1.Y < viewFrameFirstY + 1) { p1.Y = viewFrameFirstY + 1; }

			renderContext.SetState(blendStateType.BlendAlpha | blendStateType.DepthReadOnly);
			renderContext.SetLineSize(1);
			// The fill uses alpha 40 of 255, so the entities behind stay visible; the border is
			// drawn fully opaque.
			renderContext.SetColorWireframe(Color.FromArgb(40, transparentColor.R, transparentColor.G, transparentColor.B));
			renderContext.SetState(rasterizerStateType.DoubleSided);
			int width = p2.X - p1.X;
			int height = p2.Y - p1.Y;
			renderContext.DrawQuad(new RectangleF(p1.X + 1, p1.Y + 1, width - 1, height - 1));

			renderContext.SetState(blendStateType.BlendAlpha);

			if (drawBorder)
			{
				renderContext.SetColorWireframe(Color.FromArgb(255, transparentColor.R, transparentColor.G, transparentColor.B));
				List<devDept.Geometry.Point3D> pts = null;

				if (dottedBorder)
				{
					renderContext.SetLineStipple(1, 0x0F0F, Viewports[0].Camera);
					renderContext.EnableLineStipple(true);
				}

				int x1 = p1.X;
				int x2 = p2.X;
				// Under Direct3D the vertical edges are shifted one pixel right.
				if (renderContext.IsDirect3D)
				{
					x1++;
					x2++;
				}

				//Draw the border.
				pts = new List<devDept.Geometry.Point3D>
				{
					new Point3D(x1, p1.Y), new Point3D(p2.X, p1.Y), //top
                    new Point3D(x2, p1.Y), new Point3D(x2, p2.Y), //right
                    new Point3D(x2, p2.Y), new Point3D(x1, p2.Y), //bottom
                    new Point3D(x1, p2.Y), new Point3D(x1, p1.Y) //left
				};

				renderContext.DrawLines(pts.ToArray());

				// Stippling is switched off after the border so later lines draw solid.
				if (dottedBorder)
				{
					renderContext.EnableLineStipple(false);
				}
			}
		}
		/// <summary>
		/// After the swap, p1 holds the minimum X and Y and p2 the maximum; (30,80) and (10,20)
		/// become (10,20) and (30,80).
		/// </summary>
		private void NormalizeBox(ref System.Drawing.Point p1, ref System.Drawing.Point p2)
		{
			var left = Math.Min(p1.X, p2.X);
			var top = Math.Min(p1.Y, p2.Y);
			var right = Math.Max(p1.X, p2.X);
			var bottom = Math.Max(p1.Y, p2.Y);
			p1.X = left; p1.Y = top; p2.X = right; p2.Y = bottom;
		}
	}
}
