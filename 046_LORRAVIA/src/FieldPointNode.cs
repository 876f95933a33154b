/*
 * Base class for nodes that hold field points in two frames: FieldPoints as given, and
 * CleanFieldPoints with GeomGraph.GlobalOffset subtracted. The two setters and SetFieldPoints keep
 * the lists in step. The node listens to its own PropertyChanged, so a change of "CleanEntity"
 * clears the visualised points through InvalidateFieldPointVisualizations.
 */
using System.Collections.Generic;
using System.ComponentModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using System.Linq;

namespace LORRAVIA
{
    public abstract class FieldPointNode : PrimitiveGeomNode, ICanNodeBeModified
    {
        #region Member fields
        private List<Point3D> _fieldPoints;
        private List<Point3D> _cleanFieldPoints;
        #endregion

        #region Properties

        public override bool CanShowTransparencyProperties
        {
            get
            {
                return false;
            }
        }

        public override string GetGroupRole()
        {
            return "Field Points";
        }
        #endregion

        #region Shared properties
        /// <summary>
        /// Lists are compared by reference: assigning the same list does nothing, while a new list
        /// with equal contents is still taken and announced. Example: the point (105, 20, 0) with
        /// offset (100, 0, 0) gives the clean point (5, 20, 0).
        /// </summary>
        public List<Point3D> FieldPoints
        {
            get { return _fieldPoints; }
            set
            {
                if (_fieldPoints != value)
                {
                    _fieldPoints = value;
                    _cleanFieldPoints = _fieldPoints.Select(pt => pt - GeomGraph.GlobalOffset).ToList();
                    RaisePropertyChanged("FieldPoints");
                }
            }
        }
        public List<Point3D> CleanFieldPoints
        {
            get { return _cleanFieldPoints; }
            set
            {
                if (_cleanFieldPoints != value)
                {
                    _cleanFieldPoints = value;
                    // This goes through the FieldPoints setter, which adds the offset back and
                    // then recomputes _cleanFieldPoints as a new list. As a result, the stored
                    // clean list is not the instance that was assigned, and the change is
                    // announced as "FieldPoints".
                    FieldPoints = value.Select(pt => pt + GeomGraph.GlobalOffset).ToList();
                }
            }
        }
        #endregion

        #region Constructors

        protected FieldPointNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph,
            bool initializeLater, string role, PrimitiveParameters parameters = null)
            : base(uid, name, origEnt, cleanEnt, null, graph, false, initializeLater, parameters)
        {
            Role = role;
            // The handler is attached at construction, so any later "CleanEntity" change triggers
            // InvalidateFieldPointVisualizations.
            PropertyChanged += OnFieldPointPropertyChanged;
        }

        #endregion

        public abstract void ConstructFieldPoints();

        #region Field Invalidation
        /// <summary>
        /// Same derivation as the FieldPoints setter, but it accepts null, skips the reference
        /// check and raises the change only when asked.
        /// </summary>
        public void SetFieldPoints(List<Point3D> newFieldPoints, bool notifyOfChange)
        {
            _fieldPoints = newFieldPoints;
            _cleanFieldPoints = newFieldPoints?.Select(pt => pt - GeomGraph.GlobalOffset).ToList();
            if (notifyOfChange)
            {
                RaisePropertyChanged("FieldPoints");
            }
        }

        /// <summary>
        /// The empty list goes through the setter, so CleanFieldPoints also becomes empty and a
        /// "FieldPoints" change is raised.
        /// </summary>
        protected virtual void InvalidateFieldPointVisualizations()
        {
            //Set FieldPoints to empty list to remove visualizations, but not actually remove anything from the file
            FieldPoints = new List<Point3D>();
        }
        #endregion

        public void OnFieldPointPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "CleanEntity")
            {
                InvalidateFieldPointVisualizations();
            }
        }

        public bool CanNodeBeModified()
        {
            return false;
        }
    }
}
