using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
	/// <summary>
	/// This is a class storing a polyline, that will not be closed and does not correspond to a 2DPolyline node in CAD DB.
	/// It is used to store input entered in GUI or elsewhere. Points are stored in LORRAVIAPoint format, that is without snapping
	/// or intersecting.
	/// </summary>
	public class ConstructingPolyline : Polyline2D
	{
		/*********************************
		 * PRIVATE ATTRIBUTES
		 *********************************/
		
		/// <summary>
		/// Points the user has already entered.
		/// </summary>
		private List<LORRAVIA2DPoint> _enteredVertices = new List<LORRAVIA2DPoint>();

		/// <summary>
		/// This is the mouse point used to determine where the mouse is in the workspace.
		/// </summary>
		private LORRAVIA2DPoint _mousePoint;

		/// <summary>
		/// This determines wether or not to finish "building" based on the entered points.
		/// </summary>
		private IPolylineBuilder _builder;

		/*********************************
		 * CONSTRUCTORS
		 *********************************/

		/// <summary>
		/// Constructor.
		/// </summary>
		public ConstructingPolyline(bool isPolygon) : base(isPolygon)
		{
			
		}

		/*********************************
		 * GETTERS
		 *********************************/
		
		/// <summary>
		/// List of all entered points, along with the mouse point.
		/// </summary>
		public override List<LORRAVIA2DPoint> PointsForDrawing
		{
			get
			{
				// Entered vertices are deep-cloned, so callers who edit the returned list or its
				// points never change the polyline.
				List<LORRAVIA2DPoint> retPoints = CollectionUtil.DeepClone(_enteredVertices);

				//add mouse point for drawing if it has been initialized
				if (_builder == null && _mousePoint != null)
				{
					// The mouse point is a preview vertex, added only while no builder is active
					// and once the mouse has moved over the canvas at least once.
					retPoints.Add(_mousePoint);
				}

				return retPoints;
			}
		}

		public override List<LORRAVIA2DPoint> Points
		{
			get
			{				
				// Points is the drawing list passed through formatPoints, so it also contains the
				// mouse preview point when one exists.
				return formatPoints(PointsForDrawing);
			}			
		}

		/// <summary>
		/// Starts building the polyline with the given builder, based on the current points.
		/// </summary>
		/// <param name="builder">the builder that will produce the points</param>
		public void StartConstructingFromBuilder(IPolylineBuilder builder)
		{
			_builder = builder;
			// The builder starts from the formatted points, including any mouse preview point, not
			// only the entered vertices.
			_builder.Start(Points);
		}

		/// <summary>
		/// Restores the builder after finishing has been undone.
		/// </summary>
		/// <param name="builder">the builder to restore</param>
		public void UndoFinishConstructingFromBuiler(IPolylineBuilder builder)
		{
			_builder = builder;
		}

		/// <summary>
		/// Takes the points produced by the builder and stops building.
		/// </summary>
		public void FinishConstructingFromBuilder()
		{
			// The builder's result replaces the entered vertices, and clearing the builder
			// afterwards lets the mouse preview point be drawn again.
			SetNewPolyline(_builder.BuiltPoints);
			_builder = null;
		}

		/// <summary>
		/// Stops the given builder and restores the points it started from.
		/// </summary>
		/// <param name="builder">the builder to undo</param>
		public void UndoStartConstructingFromBuilder(IPolylineBuilder builder)
		{
			// Stopping the builder comes first, then its base points are restored; _builder is
			// cleared only when it is the same builder, so undoing an older builder leaves a newer
			// one in place.
			builder.IsBuilding = false;
			SetNewPolyline(builder.BasePoints);
			if (_builder == builder)
			{
				_builder = null;
			}
		}

		/// <summary>
		/// Adds the latest point or points entered by the user to the polyline being modified.
		/// </summary>
		/// <param name="pt"> a point to be added to the modified polyline</param>
		public void AddPoint(System.Windows.Point pt)
		{
			if (_builder != null)
			{
				// AddPoint on the builder can end building and clear _builder, so the field is
				// checked again before it is read.
				_builder.AddPoint(new LORRAVIA2DPoint(pt));

				//we check to make sure the builder has not been cleared (i.e. if isBuilding is no longer true)
				if (_builder != null)
				{
					SetNewPolyline(_builder.BuiltPoints);
				}
			}
			else
			{
				//save the mouse coordinates into our polyline vertex list
				_enteredVertices.Add(new LORRAVIA2DPoint(pt));
				// Without a builder, listeners are told directly; with a builder, SetNewPolyline
				// raises the event instead.
				GeometryChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Updates the geometry for the in-progress polyline being modified based on a new mouse location.
		/// </summary>
		/// <param name="pt">the position of the mouse on the WorkSpaceCanvas</param>
		public void MoveLastPoint(System.Windows.Point pt)
		{
			// The mouse point is stored even while a builder is active, so it can be previewed
			// once the builder has been cleared.
			_mousePoint = new LORRAVIA2DPoint(pt);

			if (_builder != null)
			{
				_builder.MoveLastPoint(_mousePoint);
				SetNewPolyline(_builder.BuiltPoints);
			}
			else
			{
				GeometryChanged?.Invoke(this);
			}
		}

		/// <summary>
		/// Returns the point before the latest point to be added.
		/// </summary>
		public System.Windows.Point? GetPreviouslyAddedPoint()
		{
			// GetNumVertices counts one extra for a polygon, so with polygons this can return the
			// only entered vertex; it gives null when nothing usable has been entered.
			if (GetNumVertices() > 1)
			{
				return _enteredVertices.Last().GetSystemPoint();
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the previously entered point
		/// </summary>
		public System.Windows.Point? GetPreviouslyEnteredPoint()
		{
			// Returns null when no point has been entered; otherwise it returns the last entered
			// vertex, and the mouse point is never returned.
			int count = _enteredVertices.Count;
			if(count > 0)
			{
				return _enteredVertices[count - 1].GetSystemPoint();
			}
			return null;
		}

		/// <summary>
		/// Returns the point of the mouse on the WorkSpaceCanvas.
		/// </summary>
		/// <returns></returns>
		public LORRAVIA2DPoint GetMousePoint()
		{
			return _mousePoint;
		}

		protected override void copyGeometry(Polyline2D other)
		{
			ConstructingPolyline otherAsConstructing = other as ConstructingPolyline;
			//if other is a constructing polyline, we can copy the polyline's protected points
			if(otherAsConstructing != null)
			{
				// Only the entered vertices are copied, so a mouse preview point on the other
				// polyline is not carried over.
				_enteredVertices = CollectionUtil.DeepClone(otherAsConstructing._enteredVertices);
			}
			else //else we take all the points as drawable points
			{
				// For other polyline types, every drawable point becomes an entered vertex.
				_enteredVertices = CollectionUtil.DeepClone(other.PointsForDrawing);
			}
		}

		public override void SetNewPolyline(IList<LORRAVIA2DPoint> newLine)
		{
			_enteredVertices.Clear();
			// The list keeps the same point objects as newLine instead of copies, so later
			// translations also move the caller's points.
			_enteredVertices.AddRange(newLine);
			GeometryChanged?.Invoke(this);
		}

		public override int GetNumVertices()
		{
			// A polygon counts its closing vertex (the first point repeated) as one more; for
			// example, 3 entered points give 4.
			return _enteredVertices.Count + (_isPolygon ? 1 : 0);
		}

		/// <summary>
		/// Orders the vertices of the polyline to the desired polylogon order.
		/// 
		/// Set counter_clock_wise to true if the vertices are to be ordered counter-clockwise.
		/// </summary>
		/// <param name="counter_clock_wise"></param>
		public override void OrderVertices(bool counter_clock_wise = true)
		{
			// The early returns leave the list alone when it already has the requested winding; it
			// is reversed only when the winding is wrong.
			bool isCurrentlyClockwise = BCGeometry.IsClockwise(_enteredVertices);
			if (isCurrentlyClockwise && !counter_clock_wise)
			{
				return;
			}
			else if (!isCurrentlyClockwise && counter_clock_wise)
			{
				return;
			}

			_enteredVertices.Reverse();
		}
		
		/// <summary>
		/// Checks to see if the polyline being built is closed (basically if it has enough points)
		/// </summary>
		/// <returns>true if the shape is closed, false otherwise.</returns>
		public bool IsFormed()
		{
			// While a builder is active the shape never counts as formed.
			if (_builder == null)
			{
				if (!IsPolygon)
				{
					// For an open line, two vertices are enough.
					return GetNumVertices() > 1;
				}
				else
				{
					// For a polygon the count already includes the closing vertex, so 3 means only
					// two entered points.
					return GetNumVertices() > 3;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the points entered by the user to build the shape.
		/// </summary>
		/// <returns>all the points the user has entered</returns>
		public List<LORRAVIA2DPoint> GetEnteredVertices()
		{
			// This is the live list, so changes made by callers alter the polyline without raising
			// GeometryChanged.
			return _enteredVertices;
		}

		/// <summary>
		/// Removes the last point the user has entered.
		/// </summary>
		public void UndoLastPoint()
		{
			//removes last element of List of enteredVertices
			CollectionUtil.RemoveLast(_enteredVertices);
		}

		/// <summary>
		/// Used to determine if a constructed shape is either a polygon or not.
		/// </summary>
		/// <param name="isPolygon">true if it is a polygon, false otherwise</param>
		public void SetIsPolygon(bool isPolygon)
		{
			this._isPolygon = isPolygon;
			GeometryChanged?.Invoke(this);
		}
		
		/// <summary>
		/// Translates all points in list the offset provided.
		/// </summary>
		/// <param name="offset">The offset.</param>
		public override void Translate(LORRAVIA2DVector offset)
		{
			foreach (LORRAVIA2DPoint pt in _enteredVertices)
			{
				pt.Translate(offset);
			}
			if (_mousePoint != null)
			{
				_mousePoint.Translate(offset);
			}
			GeometryChanged?.Invoke(this);
		}

		/// <summary>
		/// Translates given points the offset provided. Return whether translations 
		/// took place, ie all points exist, in which case returns true. Otherwise 
		/// returns false.
		/// </summary>
		/// <param name="pointsToTranslate"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public override bool TranslatePoints(HashSet<int> pointsToTranslate, LORRAVIA2DVector offset)
		{
			foreach(int index in pointsToTranslate)
			{
				// Every index is checked before anything moves, so a bad index leaves all points
				// unmoved.
				if(!isPointIndexValid(index))
				{
					return false;
				}
			}

			foreach (int index in pointsToTranslate)
			{
				if (index < _enteredVertices.Count)
				{
					_enteredVertices[index].Translate(offset);
				}
				else
				{
					// An index equal to Count means the mouse preview point; isPointIndexValid
					// allows it only when that point exists.
					_mousePoint.Translate(offset);
				}
			}
			GeometryChanged?.Invoke(this);
			return true;
		}

		/// <summary>
		/// Translates point at pointIndex the offset provided. Return whether translations 
		/// took place, ie point at pointIndex exists, in which case returns true. Otherwise 
		/// returns false.
		/// </summary>
		/// <param name="pointIndex"></param>
		/// <param name="offset"></param>
		/// <returns></returns>
		public override bool TranslatePoint(int pointIndex, LORRAVIA2DVector offset)
		{
			if(isPointIndexValid(pointIndex))
			{
				if (pointIndex < _enteredVertices.Count)
				{
					_enteredVertices[pointIndex].Translate(offset);
				}
				else
				{
					_mousePoint.Translate(offset);
				}
				GeometryChanged?.Invoke(this);
				return true;
			}
			return false;									
		}

		public override LORRAVIA2DPoint GetVertex(int vertexIndex)
		{
			if (isPointIndexValid(vertexIndex))
			{
				LORRAVIA2DPoint ret;
				if (vertexIndex < _enteredVertices.Count)
				{
					ret = _enteredVertices[vertexIndex];
				}
				else
				{
					// Index Count refers to the mouse preview point.
					ret = _mousePoint;
				}
				//creates deep copy
				return (LORRAVIA2DPoint)ret.Clone();
			}
			else
			{
				return null;
			}
		}

		#region getters for mins and maxes of x and y values
		/// <summary>
		/// gets the min x
		/// </summary>
		/// <returns>min x value in polyline</returns>
		public override double GetMinX()
		{
			return getMinX(_enteredVertices);
		}

		/// <summary>
		/// gets the max x
		/// </summary>
		/// <returns>max x value in polyline</returns>
		public override double GetMaxX()
		{
			return getMaxX(_enteredVertices);
		}

		/// <summary>
		/// get the min y
		/// </summary>
		/// <returns>min y value in polyline</returns>
		public override double GetMinY()
		{
			return getMinY(_enteredVertices);
		}

		/// <summary>
		/// get the max y
		/// </summary>
		/// <returns>max y value in polyline</returns>
		public override double GetMaxY()
		{
			return getMaxY(_enteredVertices);
		}

		#endregion

		protected bool isPointIndexValid(int pointIndex)
		{
			//we check for == null instead of if isBuilding as isBuilding is set before the point was actually entered through 
			//the inputController.
			if (_builder == null && _mousePoint != null)
			{
				// Index Count is valid only while the mouse preview is shown; for example, 3
				// entered points plus the mouse point allow indices 0 to 3.
				return pointIndex <= _enteredVertices.Count;
			}
			else
			{
				return pointIndex < _enteredVertices.Count;
			}
		}
	}
}
