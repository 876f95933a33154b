/*
 * Interactive drawing for a 2D CAD control: clicks collect points in _ActivePoints, and once a
 * shape has enough of them it is built and added to the active layer, while every overlay repaint
 * draws an XOR rubber-band preview from the placed points to the cursor. A left click is projected
 * onto _ModelPlane, snapped, and handed to UpdateDrawnEntity, which appends the point and calls
 * the matching Get* builder. DrawOverlayDrawMode recomputes _CurrentPosition from the mouse each
 * frame, picks the preview drawer for the mode and prints the cursor coordinates. Previews and
 * builders share the same geometry rules and return nothing for radii or distances of 0.001 or
 * less. _SnapPolygonClosedTol is set while lines are previewed and read on the next click to
 * decide whether a polyline closes.
 */
using CADModelSpace;
using devDept.Eyeshot;
using MouseButton = System.Windows.Input.MouseButton;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Serialization;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Input;
using static devDept.Eyeshot.Environment;
using devDept.Eyeshot.Translators;

namespace CADModelSpace2D
{
	public partial class CAD2DControl : CADControl
	{
		/// <summary>
		/// Finishes a pending polyline with however many points were placed, even one, or a spline
		/// with at least two, then always clears the command data; the other shapes are only added from
		/// UpdateDrawnEntity.
		/// </summary>
		public void EndAction()
		{
			// With no draw mode nothing is finished and the annotate modes are not checked; only
			// the final clear runs.
			if (_DrawMode == DrawMode.NONE)
			{
				_DrawMode = DrawMode.NONE;
			}
			else if (_AnnotateMode == AnnotateMode.TEXT)
			{
				_AnnotateMode = AnnotateMode.NONE;
			}
			else if (_AnnotateMode == AnnotateMode.LEADER)
			{
				_AnnotateMode = AnnotateMode.NONE;
			}
			else if (_DrawMode == DrawMode.POLYLINE && _ActivePoints.Any())
			{
				LinearPath lp = new LinearPath(_ActivePoints.ToArray());
				AddEntity(lp, ActiveLayer.Name);
			}
			else if (_DrawMode == DrawMode.CURVE && _ActivePoints.Count > 1)
			{
				Curve cv = Curve.CubicSplineInterpolation(_ActivePoints, false);
				AddEntity(cv, ActiveLayer.Name);
			}

			ClearAllPreviousCommandData();
		}

		public bool IsDrawingMode
		{
			get
			{
				return _DrawMode != DrawMode.NONE;
			}
		}

		public void SetDrawMode(CAD2DControl.DrawMode d)
		{
			this._DrawMode = d;
			// Leaving draw mode restores click selection; any draw mode turns it off so clicks
			// only place points.
			this._MouseDownMode = (d == DrawMode.NONE ? MouseDownMode.SELECT : MouseDownMode.NONE);
		}

		public CAD2DControl.DrawMode GetDrawMode()
		{
			return this._DrawMode;
		}

		public void SetContinuousDraw(bool c)
		{
			this._IsContinuousDrawMode = c;
		}

		private bool _IsContinuousDrawMode { get; set; }

		void OnMouseDownDrawMode(System.Windows.Input.MouseButtonEventArgs e)
		{
			// Clicks on the viewport toolbar go straight to the base handler and never become
			// points.
			System.Drawing.Point mloc = devDept.Graphics.RenderContextUtility.ConvertPoint(GetMousePosition(e));

			if (ActiveViewport.ToolBar.Contains(mloc) ) 
			{
				//To be able to click on Toolbar buttons
				base.OnMouseDown(e);//Comment out if mouse down is used to specify points
				return;
			}
			if (ActionMode == devDept.Eyeshot.actionType.None && e.ChangedButton == MouseButton.Left)
			{
				
				Point3D pt;
				ScreenToPlane(mloc, this._ModelPlane, out pt);
				this._CurrentPosition = pt;

				// An object snap point wins over grid snap; grid snap works on a copy so the raw
				// projected point is not altered.
				if (ObjectSnapOn && _SnapPoint != null)
				{
					this._CurrentPosition = _SnapPoint;
				}
				else if(GridSnapOn)
				{
					Point3D ptt = pt;
					SnapToGrid(ref ptt);
					this._CurrentPosition = ptt;
				}

				// Only a left click with no Eyeshot action running adds a point; a right click
				// just moves _CurrentPosition.
				UpdateDrawnEntity(this._CurrentPosition); 
			}
			else if (e.ChangedButton == MouseButton.Right)
			{
				Point3D pt;
				ScreenToPlane(mloc, this._ModelPlane, out pt);
				this._CurrentPosition = pt;
			}
				// Every click except one on the toolbar also reaches the base handler here.
				base.OnMouseDown(e);
		}

		void DrawOverlayDrawMode(DrawSceneParams drawParams)
		{
			Point3D p;
			// The preview position is recomputed from the last mouse location on every repaint, so
			// it never depends on the previous click.
			ScreenToPlane(this._MouseLocation, this._ModelPlane, out p);
			this._CurrentPosition = p;
			_CurrentlySnapping = false;

			if (ObjectSnapOn && _SnapPoints != null && this._SnapPoints.Length > 0)
			{
				UpdateCurrentPositionWithObjectSnapPoint();
			}

			// Previews use 2-pixel lines, XOR blending and no depth test, so they sit on top of
			// the model without hiding it.
			renderContext.SetLineSize(2f, true);
			renderContext.EnableXOR(true);
			renderContext.SetState(devDept.Graphics.depthStencilStateType.DepthDisabled);
			
			//Mouse Cursor Position Mark
			if (!_CurrentlySnapping && this.ActionMode == actionType.None && !this.ObjectManipulator.Visible && !_CursorOutside)
			{
				this.DrawPositionMark(this._CurrentPosition, 20d);
			}

			switch (this._DrawMode)
			{
				case DrawMode.LINE:
				case DrawMode.POLYLINE:
					DrawInteractiveLines();
					break;
				case DrawMode.CIRCLE:
					// Circle and arc previews need the first point and are skipped while the
					// cursor is over the toolbar.
					if (_ActivePoints.Count > 0 && ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation))
					{
						DrawInteractiveCircle();
					}
					break;
				case DrawMode.ARC:
					if (_ActivePoints.Count > 0 && ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation))
					{
						DrawInteractiveArc();
					}

					break;
				case DrawMode.ARC3:
					if (_ActivePoints.Count > 0 && ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation))
					{
						DrawInteractiveArc3();
					}
					break;
				case DrawMode.ELLIPSE:
					if (_ActivePoints.Count > 0)
					{
						DrawInteractiveEllipse();
					}
					break;
				case DrawMode.ELLIPTICAL_ARC:
					if (_ActivePoints.Count > 0)
					{
						DrawInteractiveEllipticalArc();
					}
					break;
				case DrawMode.CURVE:
					DrawInteractiveCurve();
					break;
			}

			// XOR is turned off before the coordinate text so it is drawn in its normal color.
			renderContext.EnableXOR(false);

			//Display Command cursor position
			if (this.ActionMode == actionType.None)
			{
				if (_DrawMode == DrawMode.ELLIPTICAL_ARC && _ActivePoints.Count >= 3)
				{ /*Dont display text at all*/}
				else if (!_CursorOutside)
				{
					string currcomd = "";
					// Only the multi-point modes, which end with EndAction, and the idle mode get
					// the rmb suffix after the coordinates.
					if (this._DrawMode == DrawMode.CURVE || this._DrawMode == DrawMode.POLYLINE || this._DrawMode == DrawMode.NONE)
					{
						currcomd = rmb;
					}
					else
					{
						currcomd = "";
					}
					// Screen Y is flipped with Size.Height because the overlay text origin is at
					// the bottom; coordinates show two decimals, as in "X = 12.50, Y = 3.00".
					this.DrawText(_MouseLocation.X + 5, Size.Height - _MouseLocation.Y + 5, $"{activeOperationLabel}X = {((devDept.Geometry.Point2D)_CurrentPosition).X:f2}, Y = {((devDept.Geometry.Point2D)_CurrentPosition).Y:f2}{currcomd}", new System.Drawing.Font("Tahoma", 8.25f), TextColor, System.Drawing.ContentAlignment.BottomLeft);
				}
			}
			base.DrawOverlay(drawParams);
		}

		void UpdateDrawnEntity(Point3D pt)
		{
			if (IsDrawingMode == false) { return; }

			// Closure is tested before the new point is added; when it holds, a copy of the first
			// point is appended instead of the click, which closes the shape exactly.
			bool isClosed = IsActiveICurveClosed();
			if (isClosed)
			{
				_ActivePoints.Add(((Point2D)_ActivePoints[0]).Clone() as Point3D);
				_CurrentPosition = ((Point2D)_ActivePoints[0]).Clone() as Point3D;
			}
			else
			{
				_ActivePoints.Add(pt);
				_CurrentPosition = pt;
			}

			switch (_DrawMode)
			{
				case DrawMode.POINT:
					// Points use the raw click; closure only applies to polylines and curves, so
					// it never changes this case.
					devDept.Eyeshot.Entities.Point p = new devDept.Eyeshot.Entities.Point(pt);
					AddEntity(p, ActiveLayer.Name);
					_ActivePoints.Clear();
					break;
				case DrawMode.LINE:
					if (_ActivePoints.Count == 2)
					{
						Line line = new Line(_ActivePoints[0], _ActivePoints[1]);
						AddEntity(line, ActiveLayer.Name);
						_ActivePoints.Clear();
					}
					break;
				case DrawMode.CIRCLE:
					if (_ActivePoints.Count == 2)
					{
						// A circle needs a center and a point on it; a zero radius yields null and
						// leaves the points in place.
						Circle circle = GetCircle((_ActivePoints.ToArray()));
						if (circle != null)
						{
							AddEntity(circle, ActiveLayer.Name);
							_ActivePoints.Clear();
						}
					}
					break;
				case DrawMode.ARC:
					if (_ActivePoints.Count == 3)
					{
						Arc arc = GetArc((_ActivePoints.ToArray()));
						if (arc != null)
						{
							AddEntity(arc, ActiveLayer.Name);
							_ActivePoints.Clear();
						}
					}
					break;
				case DrawMode.ARC3:
					if (_ActivePoints.Count == 3)
					{
						Arc arc = GetArc3((_ActivePoints.ToArray()));
						if (arc != null)
						{
							AddEntity(arc, ActiveLayer.Name);
							_ActivePoints.Clear();
						}
						else
							_ActivePoints.RemoveAt(2);
					}
					break;
				case DrawMode.ELLIPSE:
					if (_ActivePoints.Count == 3)
					{
						Ellipse ellipse = GetEllipse(_ActivePoints.ToArray());
						if (ellipse != null)
						{
							AddEntity(ellipse, ActiveLayer.Name);
							_ActivePoints.Clear();
						}
					}
					break;
				case DrawMode.ELLIPTICAL_ARC:
					// An elliptical arc takes five clicks: center, major axis end, minor extent,
					// start direction and end direction.
					if (_ActivePoints.Count == 5)
					{
						EllipticalArc ellipticalArc = GetEllipticalArc((_ActivePoints.ToArray()));
						if (ellipticalArc != null)
						{
							AddEntity(ellipticalArc, ActiveLayer.Name);
							_ActivePoints.Clear();
						}
					}
					break;
				case DrawMode.POLYLINE:
					// The count includes the closing copy of the first point, so a closed polyline
					// or curve needs at least three distinct points before it is added.
					if (ActivePoints.Count > 3 & isClosed)
					{
						LinearPath lp = new LinearPath(this._ActivePoints);
						AddEntity(lp, ActiveLayer.Name);
						_ActivePoints.Clear();
					}
					break;
				case DrawMode.CURVE:
					if (ActivePoints.Count > 3 & isClosed)
					{
						Curve cv = Curve.CubicSplineInterpolation(_ActivePoints, false);
						AddEntity(cv, ActiveLayer.Name);
						_ActivePoints.Clear();
					}
					break;
				default:
					break;
			}

			// Redraws so the new entity or the updated preview shows at once.
			Invalidate();
		}

		void DrawInteractiveLines()
		{
			if (_ActivePoints.Count == 0)
			{ 
				return; 
			}
			
			// The closing tolerance is the bounding-box diagonal divided by the point count;
			// points spanning (0,0) to (30,40) give 50, and with five points the tolerance is 10.
			// Below three points it is 0, so closure cannot trigger.
			if (_ActivePoints.Count >= 3)
			{
				devDept.Geometry.Utility.BoundingBox(_ActivePoints, out Point3D min, out Point3D max); 
				_SnapPolygonClosedTol = min.DistanceTo(max) / _ActivePoints.Count();
			}
			else
			{
				_SnapPolygonClosedTol = 0;
			}

			Point2D[] screenVertices = GetScreenVertices(_ActivePoints);

			renderContext.DrawLineStrip(screenVertices);
			if (ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation) && _ActivePoints.Count>0)
			{
				// Rubber band from the last placed point to the cursor.
				renderContext.DrawLine(screenVertices[screenVertices.Length - 1], WorldToScreen(_CurrentPosition));
			}
		}

		Point2D[] GetScreenVertices(IList<Point3D> vertices)
		{
			Point2D[] screenVertices = new Point2D[vertices.Count()];
			for (int i = 0; i < vertices.Count(); i++)
			{
				screenVertices[i] = WorldToScreen(vertices[i]);
			}
			return screenVertices;
		}

		void DrawInteractiveCircle()
		{
			// The circle preview uses the distance from the center to the cursor as radius and
			// orients its plane toward the cursor.
			double r = _ActivePoints[0].DistanceTo(this._CurrentPosition);
			if (r > 0.001)
			{
				this._ActiveDrawPlane = GetPlane(this._CurrentPosition);
				this.DrawPositionMark(_ActivePoints[0], 20d);
				Circle circle = new Circle(_ActiveDrawPlane, _ActivePoints[0], r);
				Draw(circle);
			}
		}


		Circle GetCircle(Point3D[] pt)
		{
			if (pt.Length != 2)
			{
				return null;
			}

			Point3D cen = pt[0];
			Point3D cur = pt[1];
			double r = cen.DistanceTo(cur);
			if (r > 0.001)
			{
				// Overwrites the shared _ActiveDrawPlane as a side effect of building the circle.
				_ActiveDrawPlane = GetPlane(cur);
				return new Circle(_ActiveDrawPlane, cen, r);
			}

			return null;
		}

		void DrawInteractiveLeader()
		{
			// XOR is dropped for the prompt text and restored before the lines are drawn.
			renderContext.EnableXOR(false);
			string tooltip;
			if (_ActivePoints.Count == 0)
			{
				tooltip = "Select the first point";
			}
			else if (_ActivePoints.Count == 1)
			{
				tooltip = "Select the second point";
			}
			else
			{
				// Any count of two or more placed points shows the third-point prompt.
				tooltip = "Select the third point";
			}

			DrawText(_MouseLocation.X + 5, this.Size.Height - _MouseLocation.Y + 5, tooltip, new System.Drawing.Font("Tahoma", 8.25f), TextColor, System.Drawing.ContentAlignment.BottomLeft);
			renderContext.EnableXOR(true);
			DrawInteractiveLines();
		}

		Plane GetPlane(Point3D next)
		{
			//Assumes current cSys is World Top
			Vector3D xAxis = new Vector3D(_ActivePoints[0], next);
			xAxis.Normalize();
			Vector3D yAxis = Vector3D.Cross(Vector3D.AxisZ, xAxis);
			yAxis.Normalize();
			return new Plane(_ActivePoints[0], xAxis, yAxis);
		}

		void DrawInteractiveArc()
		{
			Point2D[] array = this.GetScreenVertices(this._ActivePoints);
			renderContext.DrawLineStrip(array);
			if (this.ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation) && this._ActivePoints.Count > 0)
			{
				this.renderContext.DrawLine(this.WorldToScreen(this._ActivePoints[0]), this.WorldToScreen(this._CurrentPosition));
				if (_ActivePoints.Count == 2)
				{
					double radius = _ActivePoints[0].DistanceTo(_ActivePoints[1]);
					if (radius > 0.001)
					{
						_ActiveDrawPlane = GetPlane(_ActivePoints[1]);
						Vector2D xAxis = new Vector2D(_ActivePoints[0] as Point2D, _ActivePoints[1] as Point2D);
						xAxis.Normalize();

						Vector2D curr = new Vector2D(_ActivePoints[0] as Point2D, _CurrentPosition as Point2D);
						curr.Normalize();
						// The sweep is the signed angle from the center-to-start direction to the
						// center-to-cursor direction; center (0,0), start (10,0) and cursor (0,5)
						// give a quarter arc of radius 10.
						double angleDeviation = Vector2D.SignedAngleBetween(xAxis, curr);

						if (Math.Abs(angleDeviation) > 0.001)
						{
							// The plane X axis points at the start point, so the arc begins at
							// angle 0 and ends at the measured deviation.
							Arc arc = new Arc(_ActiveDrawPlane, _ActiveDrawPlane.Origin, radius, 0, angleDeviation);
							Draw(arc);
						}
					}
				}
			}
		}

		Arc GetArc(Point3D[] pt)
		{
			if (pt.Length != 3)
			{
				return null;
			}

			Point3D cen = pt[0];
			Point3D cur = pt[1];
			Point3D third = pt[2];

			double radius = cen.DistanceTo(cur);
			if (radius > 0.001)
			{
				_ActiveDrawPlane = GetPlane(cur);
				Vector2D xAxis = new Vector2D(cen as Point2D, cur as Point2D);
				xAxis.Normalize();

				Vector2D curr = new Vector2D(cen as Point2D, third as Point2D);
				curr.Normalize();
				double angleDeviation = Vector2D.SignedAngleBetween(xAxis, curr);

				// Near-zero sweeps return null, so the caller keeps the three points without
				// adding an arc.
				if (Math.Abs(angleDeviation) > 0.001)
				{
					return new Arc(_ActiveDrawPlane, _ActiveDrawPlane.Origin, radius, 0, angleDeviation);
				}
			}

			return null;
		}

		void DrawInteractiveArc3()
		{ 
			Point2D[] array = this.GetScreenVertices(this._ActivePoints);
			renderContext.DrawLineStrip(array);
			if (this.ActionMode == actionType.None && !ActiveViewport.ToolBar.Contains(_MouseLocation) && this._ActivePoints.Count > 0)
			{
				// For three-point arcs the rubber band starts from the last placed point, not the
				// first.
				this.renderContext.DrawLine(this.WorldToScreen(this._ActivePoints.Last()), this.WorldToScreen(this._CurrentPosition));
				if (_ActivePoints.Count == 2 && _ActivePoints[0].DistanceTo(_ActivePoints[1]) > 0.001)
				{
					try
					{
						// The preview arc runs through the two placed points and the cursor; if
						// the constructor throws, the preview is simply left out for this frame.
						var arc = new Arc(_ActivePoints[0], _ActivePoints[1], _CurrentPosition, false);
						Draw(arc);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		Arc GetArc3(Point3D[] pt)
		{
			// Only the first three points are used; the caller passes exactly three.
			if (pt.Length < 3)
			{
				return null;
			}

			Point3D start = pt[0];
			Point3D end = pt[1];
			Point3D cur = pt[2];
			if (start.DistanceTo(end) > 0.001)
			{
				try
				{
					return new Arc(start, end, cur, false);
				}
				catch (Exception)
				{
					return null;
				}
			}

			return null;
		}

		void DrawInteractiveEllipse()
		{
			// From the third point on, elliptical arcs draw their own guides, so the plain ellipse
			// preview stops here.
			if (_DrawMode == DrawMode.ELLIPTICAL_ARC && _ActivePoints.Count > 2)
			{ return; }

			if (_ActivePoints.Count == 1)
			{
				renderContext.DrawLine(WorldToScreen(_ActivePoints[0]), WorldToScreen(_CurrentPosition));
			}

			if (_ActivePoints.Count < 2)
			{
				return; 
			}

			double di1 = _ActivePoints[0].DistanceTo(_ActivePoints[1]);
			// The minor radius is the cursor's distance to the segment from the center to the
			// major axis point.
			double di2 = ((Point2D)_CurrentPosition).DistanceTo(new Segment2D(_ActivePoints[0], _ActivePoints[1]));

			if (di1 > 0.001 && di2 > 0.001)
			{
				_ActiveDrawPlane = GetPlane(_ActivePoints[1]);
				DrawPositionMark(_ActivePoints[0], 20d);
				// The plane X axis points along the major axis, so di1 is the major radius and di2
				// the minor radius.
				Ellipse ellipse = new Ellipse(_ActiveDrawPlane, _ActiveDrawPlane.Origin, di1, di2);
				Draw(ellipse);
			}
		}
		Ellipse GetEllipse(Point3D[] pt)
		{
			if (pt.Length != 3)
			{
				return null;
			}
			Point3D cen = pt[0];
			Point3D cur = pt[1];
			Point3D cur2 = pt[2];
			double di1 = cen.DistanceTo(cur);
			double di2 = ((Point2D)cur2).DistanceTo(new Segment2D(cen, cur));
			if (di1 > 0.001 && di2 > 0.001)
			{
				_ActiveDrawPlane = GetPlane(cur);
				return new Ellipse(_ActiveDrawPlane, _ActiveDrawPlane.Origin, di1, di2);
			}

			return null;
		}

		void Draw(ICurve theCurve)
		{
			if (theCurve is CompositeCurve)
			{
				// Composite curves are exploded and each piece is drawn separately.
				Entity[] explodedEntities = (theCurve as CompositeCurve).Explode(true);
				foreach (ICurve te in explodedEntities)
				{
					DrawScreenCurve(te);
				}
				return;
			}

			DrawScreenCurve(theCurve);
		}


		void DrawScreenCurve(ICurve curve)
		{
			// Each curve is drawn as 101 screen points at evenly spaced fractions of its parameter
			// domain, from 0 to 1 in steps of 0.01.
			Point3D[] points = new Point3D[101];
			for (int i = 0; i <= 100; i++)
			{
				points[i] = WorldToScreen(curve.PointAt(curve.Domain.ParameterAt(i / 100.0)));
			}
			renderContext.DrawLineStrip(points);
		}

		void DrawInteractiveEllipticalArc()
		{
			Point3D cen = _ActivePoints[0];
			// With three points the ellipse call returns at once, because of its elliptical-arc
			// check, so only the guide lines below appear.
			if (_ActivePoints.Count <= 3)
			{
				DrawInteractiveEllipse();
			}

			Point3D newCurr;
			// The cursor is re-projected from the raw mouse location, so an object snap applied
			// earlier in this repaint is not used here.
			this.ScreenToPlane(this._MouseLocation, _ModelPlane, out newCurr);
			_CurrentPosition = newCurr;

			if (_ActivePoints.Count == 3)
			{
				DrawInteractiveEllipse();

				renderContext.DrawLine(WorldToScreen(cen), WorldToScreen(_ActivePoints[1]));
				renderContext.DrawLine(WorldToScreen(cen), WorldToScreen(_CurrentPosition));
			}

			if (_ActivePoints.Count == 4)
			{
				renderContext.DrawLine(WorldToScreen(cen), WorldToScreen(_ActivePoints[3]));
				renderContext.DrawLine(WorldToScreen(cen), WorldToScreen(_CurrentPosition));
				double di1 = cen.DistanceTo(_ActivePoints[1]);
				double di2 = ((Point2D)_ActivePoints[2]).DistanceTo(new Segment2D(cen, _ActivePoints[1]));

				if (di1 > 0.001 && di2 > 0.001)
				{
					DrawPositionMark(_ActivePoints[0], 20d);
					_ActiveDrawPlane = GetPlane(_ActivePoints[1]);

					Vector2D w = new Vector2D(cen, _ActivePoints[1]);
					w.Normalize();
					Vector2D x = new Vector2D(cen, _ActivePoints[3]);
					x.Normalize();
					Vector2D curr = new Vector2D(cen, _CurrentPosition);
					curr.Normalize();

					// Both angles are measured from the major axis direction: start toward the
					// fourth point, end toward the cursor.
					double start = Vector2D.SignedAngleBetween(w, x);
					double sweep = Vector2D.SignedAngleBetween(w, curr);

					// Equal start and end directions produce no preview.
					if (Math.Abs(start - sweep) > 0.001)
					{
						EllipticalArc elliptArc = new EllipticalArc(_ActiveDrawPlane, _ActiveDrawPlane.Origin, di1, di2, start, sweep, true);
						Draw(elliptArc);
					}
				}
			}
		}

		EllipticalArc GetEllipticalArc(Point3D[] pt)
		{
			if (pt.Length != 5)
			{
				return null;
			}
			Point3D cen = pt[0];
			Point3D a = pt[1];
			Point3D c = pt[2];
			Point3D b = pt[3];
			Point3D cur = pt[4];

			double di1 = cen.DistanceTo(a);
			double di2 = ((Point2D)c).DistanceTo(new Segment2D(cen, a));
			if (di1 > 0.001 && di2 > 0.001)
			{
				_ActiveDrawPlane = GetPlane(a);
				Vector2D w = new Vector2D(cen, a);
				w.Normalize();
				Vector2D x = new Vector2D(cen, b);
				x.Normalize();
				Vector2D curr = new Vector2D(cen, cur);
				curr.Normalize();

				double start = Vector2D.SignedAngleBetween(w, x);
				double sweep = Vector2D.SignedAngleBetween(w, curr);

				if (Math.Abs(start - sweep) > 0.001)
				{
					// Uses the same angle rules as the preview, so the added arc matches what was
					// last shown.
					return new EllipticalArc(_ActiveDrawPlane, _ActiveDrawPlane.Origin, di1, di2, start, sweep, true);
				}
			}

			return null;
		}

		void DrawInteractiveCurve()
		{
			List<Point3D> list = new List<Point3D>(_ActivePoints);
			// The cursor point snaps onto the first placed point when within 10 pixels, which lets
			// the preview spline close.
			list.Add(GetSnappedPoint(_MouseLocation, _ModelPlane, _ActivePoints, 0));

			// A spline needs at least two placed points plus the cursor; with fewer, a straight
			// segment is shown.
			if (_ActivePoints.Count > 1)
			{
				var cur = Curve.CubicSplineInterpolation(list, false);
				Draw(cur);
			}
			else
			{
				Point2D[] array = this.GetScreenVertices(list);
				renderContext.DrawLineStrip(array);
			}
		}

		Point3D GetSnappedPoint(System.Drawing.Point mousePos, Plane plane, IList<Point3D> pts, int indexToCompare)
		{
			Point3D res;
			if (pts.Count > 0)
			{
				// Only the point at indexToCompare is tested; callers pass 0, the first point.
				Point3D pt = pts[indexToCompare];
				Point3D screenPt = WorldToScreen(pt);
				// Mouse Y is flipped to match WorldToScreen's bottom-up pixels; a distance under
				// 10 pixels returns a copy of the stored point instead of the projected one.
				if (Point2D.Distance(new Point2D(mousePos.X, Size.Height - mousePos.Y), screenPt) < 10)
				{
					return ((Point2D)pt).Clone() as Point3D;
				}
			}
			ScreenToPlane(mousePos, plane, out res);
			return res;
		}

		bool IsActiveICurveClosed()
		{
			// The base tolerance comes from the last line preview and is scaled by
			// ObjectSnapStickyness.
			double tolerance = this._SnapPolygonClosedTol * this.ObjectSnapStickyness;

			if (_ActivePoints?.Count >= 3 && this._DrawMode == DrawMode.POLYLINE && _ActivePoints[0].DistanceTo(_CurrentPosition) < tolerance)
			{
				return true;
			}
			else if (_ActivePoints?.Count >= 3 && this._DrawMode == DrawMode.CURVE)
			{
				// A curve counts as closed when the spline through the points and the snapped
				// cursor reports itself closed, which the snap to the first point can cause.
				IList<Point3D> tempList = new List<Point3D>(_ActivePoints) { GetSnappedPoint(_MouseLocation, _ModelPlane, _ActivePoints, 0) };
				Curve curve = Curve.CubicSplineInterpolation(tempList, false);
				return curve.IsClosed;
			}
			return false;
		}

		void DrawSelectionMark(System.Drawing.Point current)
		{
			renderContext.SetLineSize(1f, true);

			double pickbox = PickBoxSize;
			// Builds a pick-box square centered on the cursor in bottom-up screen pixels; a box of
			// 10 at (100,50) in a 600-pixel-high view spans X 95 to 105 and Y 545 to 555.
			double x1 = current.X + pickbox / 2;
			double y1 = Size.Height - current.Y + pickbox / 2;

			double x4 = current.X - pickbox / 2;
			double y4 = Size.Height - current.Y - pickbox / 2;

			Point3D myp2 = new Point3D(x4, y1);
			Point3D myp3 = new Point3D(x1, y1);
			Point3D myp1 = new Point3D(x1, y4);
			Point3D myp0 = new Point3D(x4, y4);

			// DrawLines takes point pairs, so the four sides are given as eight points.
			renderContext.DrawLines(new Point3D[] { myp0, myp1, myp1, myp3, myp3, myp2, myp2, myp0 });

			// Restores the 2-pixel width that the overlay previews use.
			renderContext.SetLineSize(2f, true);
		}
	}
}
