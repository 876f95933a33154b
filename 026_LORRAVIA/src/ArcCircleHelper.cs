/*
 * Drives interactive building of an arc or circle. Start copies the prior points into poly_before
 * and resets state; AddPoint and MoveLastPoint then edit definitionPoints, and each read of
 * BuiltPoints has the subclass rebuild _pts. When _checkCompletion holds, the next AddPoint calls
 * Finish, which ends building, seeds redo_pts and notifies listeners. Undo and Redo trade points
 * between definitionPoints and redo_pts.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public abstract class ArcCircleHelper : IPolylineBuilder
    {
        public delegate void FinishArcCircleHandler(ArcCircleHelper helper);

        protected FinishArcCircleHandler finish_handler;

        protected abstract void _regeneratePoints();
        protected abstract bool _checkCompletion();
        /// <summary>
        /// Each call adds one more listener with +=, so passing the same one twice makes it run
        /// twice; null is ignored.
        /// </summary>
        public void SetFinishingListener(FinishArcCircleHandler listener = null)
        {
            if (listener != null)
            {
                finish_handler += listener;
            }
        }
        protected List<LORRAVIA2DPoint> poly_before { get; set; }
        public List<LORRAVIA2DPoint> BasePoints { get => poly_before; }
        public bool IsBuilding
        {
            get;
            set;
        }
        public virtual void Start(IList<LORRAVIA2DPoint> pts)
        {
            IsBuilding = true;
            poly_before = pts.ToList();
            definitionPoints.Clear();
            _pts.Clear();
        }
        public void AddPoint(LORRAVIA2DPoint pt)
        {
            // Checked before adding: once the shape has all its points, the next call finishes
            // instead of adding.
            if (!_checkCompletion())
            {
                definitionPoints.Add(pt);
                return;
            }
            Finish();
        }
        public void MoveLastPoint(LORRAVIA2DPoint pt)
        {
            if (definitionPoints.Count > 0)
            {
                definitionPoints[definitionPoints.UpperBound()].Set(pt.X, pt.Y);
            }
        }
        public List<LORRAVIA2DPoint> BuiltPoints
        {
            get
            {
                _regeneratePoints();
                return _pts;
            }
        }
        public void StartAdding(IList<LORRAVIA2DPoint> pts)
        {
            // This changes the caller's list. With more than one point the last is removed, so 3
            // points become 2, and an empty list gets an origin point, so Start always receives at
            // least one point.
            if (pts.Count > 1)
            {
                pts.RemoveAt(pts.UpperBound());
            }
            if(pts.Count == 0)
            {
                pts.Add(new LORRAVIA2DPoint(0, 0));
            }
            Start(pts);
        }
        protected void Finish()
        {
            IsBuilding = false;
            redo_pts.Clear();
            // Needs at least one definition point; a copy of the one at UpperBound() starts a
            // fresh redo history.
            redo_pts.Push(new LORRAVIA2DPoint(definitionPoints[definitionPoints.UpperBound()]));
            finish_handler?.Invoke(this);
        }
        public void StartAgain()
        {
            IsBuilding = true;
        }
        public bool Undo()
        {
            if (definitionPoints.Count > 1)
            {
                // Removes the entry before the one at UpperBound(), which is the one that keeps
                // being moved, and saves a copy for Redo.
                redo_pts.Push(new LORRAVIA2DPoint(definitionPoints[definitionPoints.UpperBound() - 1]));
                definitionPoints.RemoveAt(definitionPoints.UpperBound() - 1);
                return true;
            }
            return false;
        }
        public bool Redo()
        {
            if (redo_pts.Count > 0 && definitionPoints.Count > 1)
            {
                var pt = redo_pts.Pop();
                if (pt.IsEqualTo(definitionPoints[0]))
                {
                    if (redo_pts.Count == 0)
                    {
                        return false;
                    }
                    pt = redo_pts.Pop();
                }
                // With more than two points the moving entry takes the saved position and may
                // complete the shape, in which case Finish runs and false is returned. With
                // exactly two, the saved position is fixed and a copy is appended as the new
                // moving entry.
                if (definitionPoints.Count > 2)
                {
                    definitionPoints[definitionPoints.UpperBound()].Set(pt.X, pt.Y);
                    if (_checkCompletion())
                    {
                        Finish();
                        return false;
                    }
                }
                else
                {
                    definitionPoints[definitionPoints.UpperBound()].Set(pt.X, pt.Y);
                    definitionPoints.Add(new LORRAVIA2DPoint(pt));
                }
                return true;
            }
            return false;
        }
        public List<LORRAVIA2DPoint> definitionPoints = new List<LORRAVIA2DPoint>();
        protected List<LORRAVIA2DPoint> _pts = new List<LORRAVIA2DPoint>();
        private readonly Stack<LORRAVIA2DPoint> redo_pts = new Stack<LORRAVIA2DPoint>();
    }
}
