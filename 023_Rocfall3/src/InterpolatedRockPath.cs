/*
 * Turns one simulated rock path into an ordered list of path points and serves per-point result
 * data computed from them. The first constructor runs BuildPathPoints, which walks the raw events
 * in order and asks GetPointsFromEvent for each event's points. It also records where each event's
 * points start, so a raw result index can be mapped to a point index. GetType and GetResultTypeAt
 * compute the data for a result type on first request and cache it per instance.
 * ComputeMinMaxValues must run before minmaxValue returns anything but zero.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using static Rocfall3.Results;

using RF3Engine;

using devDept.Geometry;

using LORRAVIA;

namespace Rocfall3
{
	public class InterpolatedRockPath
	{
		public LORRAVIA.Units units { get; }
		private readonly PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> _pathResult;
		public PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> PathResult
		{
			get { return _pathResult; }
		}
		/// <summary>
		/// The list is owned by this instance; PathPoints hands out a read-only view over it, so
		/// callers see later rebuilds but can't change the list.
		/// </summary>
		private List<PathPoint> _pathPoints = new List<PathPoint>();
		public ReadOnlyCollection<PathPoint> PathPoints
		{
			get { return _pathPoints.AsReadOnly(); }
		}
		/// <summary>
		/// Keyed by the result type object; entries are never removed, so data computed once is
		/// kept for the life of this path.
		/// </summary>
		private Dictionary<object, IComputedResultOnPath> _InterpolatedDataCache = new Dictionary<object, IComputedResultOnPath>();

		public Point3D referencePt { get; set; }
		public Rocfall3ProjectSettings.RockfallAnalysisType AnalysisType;

		/// <summary>
		/// Holds one entry per raw event: the index in _pathPoints where that event's points begin.
		/// </summary>
		private List<int> _resultIndexToInterpolatedIndex = new List<int>();

		/// <summary>
		/// Running bounds for one result type. Starting at double.MaxValue and double.MinValue (the
		/// most negative double) lets the first value become both min and max; with no values the
		/// bounds stay inverted.
		/// </summary>
		private class minMaxValue
		{
			public double min;
			public double max;

			public minMaxValue()
			{
				min = double.MaxValue;
				max = double.MinValue;
			}
			public void setNewMinMax(double val)
            {
				setNewMin(val);
				setNewMax(val);
            }
			public void setNewMin(double val)
            {
				if(val < min)
                {
					min = val;
                }
            }
			public void setNewMax(double val)
			{
				if (val > max)
				{
					max = val;
				}
			}
		}
		/// <summary>
		/// Stays null until ComputeMinMaxValues runs.
		/// </summary>
		private Dictionary<IResultType, minMaxValue> _minMaxByResultType;
		/// <summary>
		/// Adds a fresh bounds entry for every registered result type, not only the requested ones;
		/// Add throws if the dictionary already holds a type.
		/// </summary>
		private static void initMinMaxDictionary(Dictionary<IResultType, minMaxValue> dict)
        {
			foreach (var type in ResultType.GetAllResultTypes())
			{
				dict.Add(type, new minMaxValue());
			}
		}
		public InterpolatedRockPath(PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> res, LORRAVIA.Units units)
		{
			this.units = units;

			_pathResult = res;

			BuildPathPoints(res, _pathPoints, _resultIndexToInterpolatedIndex);
		}
		/// <summary>
		/// Keeps the given list itself rather than a copy, and leaves the event-to-point map empty
		/// for paths built this way.
		/// </summary>
		public InterpolatedRockPath(PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> res, List<PathPoint> pathPoints, LORRAVIA.Units units)
		{
			this.units = units;
			_pathResult = res;
			_pathPoints = pathPoints;
		}
		/// <summary>
		/// On first request the data is computed with type.ComputeDataOnResult(this). If the key
		/// appears during that computation, Add throws and the exception is swallowed, so the new
		/// object is returned while the earlier cached one stays. The final cast throws if the
		/// cached object doesn't implement the typed interface.
		/// </summary>
		public IComputedResultOnPath<T> GetType<T>(IResultType<T> type)
		{
			if (!_InterpolatedDataCache.TryGetValue(type, out IComputedResultOnPath result))
			{
				result = type.ComputeDataOnResult(this);
				try
				{
					_InterpolatedDataCache.Add(type, result);
				}
				catch (Exception)
				{ }
			}
			return (IComputedResultOnPath<T>)result;
		}

		// retrieve result type without casting
		public IComputedResultOnPath GetType(IResultType type)
		{
			if (!_InterpolatedDataCache.TryGetValue(type, out IComputedResultOnPath result))
			{
				result = type.ComputeDataOnResult(this);
				try
				{
					_InterpolatedDataCache.Add(type, result);
				}
				catch (Exception)
				{ }
			}

			return result;
		}

		/// <summary>
		/// Ensures the data is cached, then reads one element. In range it returns that element and
		/// true; past the end it returns the last element and false, so length 5 and index 7 give
		/// element 4 and false. Empty data, data not of type K, or any exception give default and
		/// false.
		/// </summary>
		public bool GetResultTypeAt<K>(IResultType<K> type, int index, out K result)
		{
			if (!_InterpolatedDataCache.ContainsKey(type))
			{
				GetType(type);
			}
			try
			{
				var complax_computed_data = _InterpolatedDataCache[type] as IComputedResultOnPath<K>;
				if (complax_computed_data != null && complax_computed_data.Length > index)
				{
					result = complax_computed_data[index];
					return true;
				}

				result = complax_computed_data != null && complax_computed_data.Length > 0 ? complax_computed_data.Last() : default;
				return false;
			}
			catch (Exception)
			{
				result = default;
				return false;
			}
		}

		/// <summary>
		/// Fills both lists in parallel with one entry per distinct time, keeping the first point
		/// of each run of equal times: times 0, 0.5, 0.5, 1 give 0, 0.5, 1. Each point is compared
		/// with the raw point before it, not with the last kept one. A null pathTimes returns false
		/// and leaves both lists untouched.
		/// </summary>
		public static bool GetPathEventTimes(PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> pathResult, List<double> pathTimes, List<ePathTracingStateUserFriendly> pathEventTypes)
		{
			if (pathTimes is null)
			{
				return false;
			}

			List<PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>> pathPoints = pathResult.path.pathPoints.ToList();
			int numPathPoints = pathPoints.Count;

			pathTimes.Clear();
			// The raw count is an upper bound, since skipped duplicates only shrink the output.
			pathTimes.Capacity = numPathPoints;

			pathEventTypes.Clear();
			pathEventTypes.Capacity = numPathPoints;

			for (int i = 0; i <= numPathPoints - 1; i++)
			{
				if (i > 0)
				{
					if (pathPoints[i - 1].time == pathPoints[i].time)
					{
						continue;
					}
				}

				pathTimes.Add(pathPoints[i].time);
				pathEventTypes.Add(Results.GetUserFreindlyEndReason(pathPoints[i].state));
			}

			return true;
		}

		/// <summary>
		/// Returns the first point produced by the given raw event; the index must be within the
		/// events seen by BuildPathPoints.
		/// </summary>
		public int GetInterpolatedIndexFromResultIndex(int i)
		{
			return _resultIndexToInterpolatedIndex[i];
		}

		/// <summary>
		/// An LM path gets an AIR start point at time 0 ahead of the events, which shifts every
		/// later index by one. point_index starts at the number of points already added.
		/// </summary>
		public static void BuildPathPoints(PathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> pathResult, List<PathPoint> pathPoints, List<int> resultIndexToInterpolatedIndex, double timeStep = 0.1)
		{
			// Clearing happens before the null checks, so a missing path leaves the list empty;
			// resultIndexToInterpolatedIndex is only appended to.
			pathPoints.Clear();

			if ((object)pathResult?.path is null || pathResult?.path.pathPoints is null)
			{
				return;
			}

			List<PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>> resultsQueue = pathResult.path.pathPoints.ToList();

			int resultsQueueCount = resultsQueue.Count;

			if (pathResult is LMPathResultWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix>)
            {
				pathPoints.Add(new PathPoint(
					pathResult.GetStartPosition().AsPoint,
					pathResult.GetStartRotation(),
					0.0,
					PathTracingStateWrapper.AIR,
					pathResult.GetStartOmega(),
					pathResult.GetStartVelocity()));
			}

			double lastSlideTime = -1;

			int point_index = pathPoints.Count;
			for (int eventIndex = 0; eventIndex < resultsQueueCount; eventIndex++)
			{
				var currentRockEvent = resultsQueue[eventIndex];

				PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> prevRockEvent = (eventIndex - 1 >= 0) ? resultsQueue[eventIndex - 1] : null;

				PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> nextRockEvent = (eventIndex + 1 < resultsQueueCount) ? resultsQueue[eventIndex + 1] : null;


				// Each event sees its neighbours, and lastSlideTime is passed by ref so a single
				// value carries across all events of the path.
				var interpolatedEvents = GetPointsFromEvent(currentRockEvent, prevRockEvent, nextRockEvent, currentRockEvent.w, ref lastSlideTime, timeStep, pathResult.GetGravity());
				
				// Example: if the events of an LM path produce 1, 1 and 2 points, the entries are
				// 1, 2 and 3, the running start of each event.
				resultIndexToInterpolatedIndex.Add(point_index);
				// An event that yields no point, such as a final AIR event, advances nothing, so
				// its entry equals the next event's entry or the final point count.
				point_index += interpolatedEvents.Count;

				pathPoints.AddRange(interpolatedEvents);

			}
		}

		/// <summary>
		/// Picks what one raw event contributes by its state. AIR yields a point only when another
		/// event follows it. CONTACT, END and every other state yield one point at the event's own
		/// time.
		/// </summary>
		public static List<PathPoint> GetPointsFromEvent(PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> currentRockEvent, PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> prevRockEvent, PathPointWrapper<Point3D, Vector3D, IndexTriangle, Quaternion, ResultsMatrix> nextRockEvent,
			Vector3D omegaStart, ref double lastSlideTime, double timeStep, double gravity)
		{
			List<PathPoint> result = new List<PathPoint>();
			switch(currentRockEvent.state)
            {
				case PathTracingStateWrapper.AIR:
					if (nextRockEvent != null)
					{
						double initTime = currentRockEvent.time;
						// The gap reaches double.MaxValue only when it is infinite, and then no
						// point is made.
						if (nextRockEvent.time - initTime >= double.MaxValue)
						{
							return new List<PathPoint>();
						}
						// The AIR point sits 0.001 after the event time but keeps the event's
						// position, rotation, spin and velocity unchanged.
						double dt = .001;
						
						var q = currentRockEvent.q;
						var interPoint = new PathPoint(currentRockEvent.x.AsPoint, q, initTime + dt, currentRockEvent.state, currentRockEvent.w, currentRockEvent.v);
						result.Add(interPoint);
					}
					break;
				case PathTracingStateWrapper.CONTACT:
                    //for now assume immediate slide
                    PathPoint slidePoint = new PathPoint(currentRockEvent.x.AsPoint, currentRockEvent.q, currentRockEvent.time, currentRockEvent.state, currentRockEvent.w, currentRockEvent.v);
					result.Add(slidePoint);
					break;
				case PathTracingStateWrapper.END:
					PathPoint stopPoint = new PathPoint(currentRockEvent.x.AsPoint, currentRockEvent.q, currentRockEvent.time, currentRockEvent.state, currentRockEvent.w, currentRockEvent.v);
					result.Add(stopPoint);
					break;
				default://other event types we wont implement, just have path pass through event:
					// Unhandled states keep position, time, spin and velocity but get the identity
					// rotation instead of the event's.
					PathPoint defaultPoint = new PathPoint(currentRockEvent.x.AsPoint, Quaternion.Identity, currentRockEvent.time, currentRockEvent.state, currentRockEvent.w, currentRockEvent.v);
					result.Add(defaultPoint);
					break;
            }
			return result;
		}

		private static Point3D getRockPosAfterTimeAir(double t, Point3D initPos, Vector3D vel, double gravity)
		{
			return new Point3D(initPos.X + vel.X * t, initPos.Y + vel.Y * t, initPos.Z + vel.Z * t + t * t / 2 * (-gravity));
		}

		private static Vector3D getRockVelAfterTimeAir(double t, Vector3D vel, double gravity)
		{
			return new Vector3D(vel.X, vel.Y, vel.Z + t * (-gravity));
		}

		//note this function cannot handle when localAxis isn't an orthonormal basis
		/// <summary>
		/// Convert a rotation matrix into a quaternion.
		/// </summary>
		public static System.Windows.Media.Media3D.Quaternion GetQuaternionFromRotationMatrix(Vector3D localX, Vector3D localY, Vector3D localZ)
		{
			//x,y,z,w = i,j,k,1 component

			double m00 = localX.X;
			// The three axes become the columns of the rotation matrix: mRC is row R, column C, so
			// localX fills column 0.
			double m10 = localX.Y;
			double m20 = localX.Z;

			double m01 = localY.X;
			double m11 = localY.Y;
			double m21 = localY.Z;

			double m02 = localZ.X;
			double m12 = localZ.Y;
			double m22 = localZ.Z;

			double w;
            System.Windows.Media.Media3D.Quaternion result;

			// The branches choose one of the four terms 1±m00±m11±m22 as w, which equals four
			// times the square of one quaternion component, so that the square root below is taken
			// of a value well away from zero. For the identity matrix, m22 is 1 and m00 is not
			// below -m11, so w = 4 and the result is (0, 0, 0, 4).
			if (m22 < 0.0)
			{
				if (m00 > m11)
				{
					w = 1.0f + m00 - m11 - m22;
					result = new System.Windows.Media.Media3D.Quaternion(w, (m10 + m01), (m02 + m20), (m21 - m12));
				}
				else
				{
					w = 1.0f - m00 + m11 - m22;
					result = new System.Windows.Media.Media3D.Quaternion((m10 + m01), w, (m21 + m12), (m02 - m20));
				}
			}
			else
			{
				if (m00 < -m11)
				{
					w = 1.0f - m00 - m11 + m22;
					result = new System.Windows.Media.Media3D.Quaternion((m02 + m20), (m21 + m12), w, (m10 - m01));
				}
				else
				{
					w = 1.0f + m00 + m11 + m22;
					result = new System.Windows.Media.Media3D.Quaternion((m21 - m12), (m02 - m20), (m10 - m01), w);
				}
			}

			// Scaling by 0.5/sqrt(w) turns the chosen component into sqrt(w)/2 and the others into
			// unit-quaternion values; for the identity this is 0.25, giving (0, 0, 0, 1).
			var recip = 0.5 / Math.Sqrt(w);

			result.X *= recip;
			result.Y *= recip;
			result.Z *= recip;
			result.W *= recip;

			return result;
		}
		private static System.Windows.Media.Media3D.Quaternion GetQuaternion(RockHitEvent rockEvent)
		{
			return GetQuaternionFromRotationMatrix(rockEvent.localAxisX, rockEvent.localAxisY, rockEvent.localAxisZ);
		}

		private static Quaternion GetInterpolatedQuaternion(Quaternion startRotation, Vector3D startOmega, double timeFactor, bool use_linear_interpolation = false)
		{
			if (startOmega == null || timeFactor == 0)
			{
				return startRotation;
			}

			//generate start omega quaternion with w component 0
			Quaternion startOmegaQPrime = new Quaternion(startOmega.X, startOmega.Y, startOmega.Z, 0);

			//calculate omega quaternion change over endTime - startTime - timeStep
			Quaternion deltaOmegaOverTime = 0.5 * startOmegaQPrime * startRotation * timeFactor;

			var x = startRotation.X + deltaOmegaOverTime.X;
			var y = startRotation.Y + deltaOmegaOverTime.Y;
			var z = startRotation.Z + deltaOmegaOverTime.Z;
			var w = startRotation.W + deltaOmegaOverTime.W;

			Quaternion rotationInterpolated = new Quaternion(x, y, z, w);

			rotationInterpolated.Normalize();

			//construct new interp quaternion
			return rotationInterpolated;
		}


		/// <summary>
		/// Returns 0 when ComputeMinMaxValues hasn't run or the type isn't registered. A registered
		/// type with no scanned values returns double.MaxValue as min and double.MinValue as max.
		/// </summary>
		public double minmaxValue(IResultType type, bool isMax)
        {
			if( _minMaxByResultType is null || !_minMaxByResultType.ContainsKey(type))
            {
				return 0.0;
            }
			if(isMax)
			{
				return _minMaxByResultType[type].max;
			}
			return _minMaxByResultType[type].min;
		}

		/// <summary>
		/// Rebuilds the bounds from scratch: every registered type gets an empty entry, then each
		/// requested type is scanned over all current path points. The computed data must hold at
		/// least as many entries as there are path points, and each requested type must be a
		/// registered type. A null list leaves earlier bounds in place.
		/// </summary>
		public void ComputeMinMaxValues(List<IResultType<double>> types)
        {
			if (types is null)
			{
				return;
			}
			_minMaxByResultType = new Dictionary<IResultType, minMaxValue>(types.Count);

			initMinMaxDictionary(_minMaxByResultType);
			foreach (var type in types)
            {

				var dt = this.GetType(type);
				for(int i = 0; i < _pathPoints.Count; i++)
                {
					_minMaxByResultType[type].setNewMinMax(dt[i]);
				}
            }
        }
	}
}
