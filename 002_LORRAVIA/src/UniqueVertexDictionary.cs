/*
 * Keeps a list of 2D points in which Add skips any point lying within a Euclidean distance epsilon
 * of one already stored. IndexOf, Contains and Remove use the same tolerance, each by a linear
 * scan from the front, so each returns or acts on the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class UniqueVertexDictionary : IEnumerable<Point>
    {
        private List<Point> _lstPoints;
        /// <summary>
        /// Default tolerance for instance lookups; it is ten times wider than the default of the
        /// static AreTwoPointsEqual.
        /// </summary>
        private double _epsilon = 0.001;

        public UniqueVertexDictionary()
        {
            _lstPoints = new List<Point>();
        }

        public UniqueVertexDictionary(double epsilon) : this()
        {
            _epsilon = epsilon;
        }

        public int Count
        {
            get { return _lstPoints.Count; }
        }

        /// <summary>
        /// Equal when the straight-line distance is at most epsilon. With epsilon 0.001, the points
        /// (0,0) and (0.0006, 0.0008) are exactly 0.001 apart and count as equal.
        /// </summary>
        public static bool AreTwoPointsEqual(Point point1, Point point2, double epsilon = 0.00001)
        {
            if (Math.Sqrt(Math.Pow(point1.Y - point2.Y, 2) + Math.Pow(point1.X - point2.X, 2)) <= epsilon)
            {
                return true;
            }

            return false;
        }

        public int IndexOf(Point item)
        {
            for (int i = 0; i < _lstPoints.Count; i++)
            {
                if (AreTwoPointsEqual(_lstPoints[i], item, _epsilon))
                {
                    return i;
                }
            }

            return -1;
        }

        public bool Contains(Point item)
        {
            for (int i = 0; i < _lstPoints.Count; i++)
            {
                if (AreTwoPointsEqual(_lstPoints[i], item, _epsilon))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checking before adding keeps every stored pair farther apart than _epsilon, but only for
        /// points that go through Add.
        /// </summary>
        public void Add(Point item)
        {
            for (int i = 0; i < _lstPoints.Count; i++)
            {
                if (AreTwoPointsEqual(_lstPoints[i], item, _epsilon))
                {
                    //Same point is in the collection, so exit
                    return;
                }
            }

            _lstPoints.Add(item);
        }

        /// <summary>
        /// The setter writes straight into the list without the tolerance check.
        /// </summary>
        public Point this[int index]
        {
            get { return _lstPoints[index]; }
            set { _lstPoints[index] = value; }
        }

        /// <summary>
        /// Only the first point within tolerance is removed; if nothing matches, nothing changes.
        /// </summary>
        public void Remove(Point item)
        {
            for (int i = 0; i < _lstPoints.Count; i++)
            {
                if (AreTwoPointsEqual(_lstPoints[i], item, _epsilon))
                {
                    //Same point is in the collection, so remove it
                    _lstPoints.RemoveAt(i);
                    return;
                }
            }
        }

        public IEnumerator<Point> GetEnumerator()
        {
            return _lstPoints.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
