/*
 * Base class for stress grid field point nodes. It holds the refine-around-grid flag and caches
 * box-edge points, which a subclass builds on first read through the abstract builder.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public abstract class StressGridFieldPointNode : FieldPointNode
    {
        /// <summary>
        /// Property name raised when several grid parameters change together.
        /// </summary>
        public const string StressGridParameters = "StressGridParameters";
        bool _refineAroundStressGrid;
        List<devDept.Geometry.Point3D> _stressGridPointsOnOutline;

        public enum eMeshType
        {
            [DescriptionWithFileLabel("Regular", "Regular")]
            REGULAR,

            [DescriptionWithFileLabel("Automatic", "Automatic")]
            AUTOMATIC
        }

        public StressGridFieldPointNode(string uid, string name, devDept.Eyeshot.Entities.Entity origEnt, devDept.Eyeshot.Entities.Entity cleanEnt, 
            CAD3DGraph graph, bool initializeLater, string role, PrimitiveParameters param) : base(uid, name, origEnt, cleanEnt, graph, initializeLater, role, param)
        {
        }

        public bool RefineAroundStressGrid
        {
            get { return _refineAroundStressGrid; }
            set { if (_refineAroundStressGrid != value)
                {
                    _refineAroundStressGrid = value;
                    RaisePropertyChanged("RefineAroundStressGrid");
                }
            }
        }

        public List<devDept.Geometry.Point3D> CleanStressGridPointsOnOutline
        {
            get
            {
                // The subclass builder must assign the list through the protected setter.
                // Otherwise this stays null and the builder runs again on every read.
                if (_stressGridPointsOnOutline == null) ConstructCleanStressGridPointsOnOutline();
                return _stressGridPointsOnOutline;
            }
            protected set { _stressGridPointsOnOutline = value; }
        }

        protected abstract void ConstructCleanStressGridPointsOnOutline();
    }
}
