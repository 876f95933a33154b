using System;
using System.Collections.Generic;
using System.Linq;

using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    #region Region Of Interest Reference Point Geometry Node
    /// <summary>
    /// Geometry representation in RS3 for Box Parameters specific for Region Of Interest Reference point
    /// additionally keeps track of results parent
    /// </summary>
    public partial class RegionOfInterestNode : StressGridBoxFieldPointNode
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="uid">unique id</param>
        /// <param name="name">name</param>
        /// <param name="origEnt">original entity from UI</param>
        /// <param name="cleanEnt">clean entity after processing</param>
        /// <param name="graph">the model graph</param>
        /// <param name="initializeLater">true indicates to not to update because initialization will be done later</param>
        /// <param name="role">role of this geometry node in the graph</param>
        /// <param name="boxParameters">Box parameters</param>
        public RegionOfInterestNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool initializeLater,
            string role, PrimitiveBoxParameters boxParameters)
            : base(uid, name, origEnt, cleanEnt, graph, initializeLater, role, boxParameters, "RegionOfInterestNode")
        {

            _elementIDs = new List<int[]>();
            _feMesh = null;
        }

        /// <summary>
        /// Construct from Stress Grid Box Field Point Node
        /// </summary>
        /// <param name="node">point selection node</param>
        public RegionOfInterestNode(StressGridBoxFieldPointNode node)
            : this(node.UID, node.Name, node.OriginalEntity, node.CleanEntity, node.GeomGraph, true, node.Role, node.BoxParameters)
        {
            // Transformations are copied one by one, so the new node shares the transform objects
            // but keeps its own list.
            for (int i = 0; i < node.Transformations.Count; i++)
            {
                AddTransformation(node.Transformations[i]);
            }
        }

        #region Public Methods

        /// <summary>
        /// element IDs
        /// </summary>
        public List<int[]> ElementIDs
        {
            get { return _elementIDs; }
        }

        /// <summary>
        /// Mesh Node
        /// </summary>
        public IMesher3D FEMesh
        {
            get { return _feMesh; }
        }

        /// <summary>
        /// results for the location
        /// </summary>
        public Tuple<ulong, Stage, List<double>> PointResults
        {
            get
            {
                return _pointResults;
            }
        }

        /// <summary>
        /// set point results
        /// </summary>
        /// <param name="dataType">requested data type bit flag</param>
        /// <param name="results">The reported results</param>
        public void SetPointResults(List<double> results, Stage stage, ulong dataType)
        {
            _pointResults = new Tuple<ulong, Stage, List<double>>(dataType, stage, results);
        }

        /// <summary>
        /// Count the field points that lie in no mesh element
        /// </summary>
        public int checkEmptyPoints()
        {
            int miss = 0;

            for (int i = 0; i < CleanFieldPoints.Count; i++)
            {
                // A point is counted as missed when no element contains it or has it on its
                // boundary.
                if (!getElementID(CleanFieldPoints.ElementAt(i)).Any())
                {
                    miss = miss + 1;
                }
            }

            return miss;
        }
        #endregion

        #region Virtual Methods

        /// <summary>
        /// Set intersected geometry
        /// </summary>
        /// <param name="feMesh">The finite element mesher</param>
        public void SetIntersectedGeometry(IMesher3D feMesh)
        {
            _feMesh = feMesh;
            // Element IDs are recomputed only when both the mesh and the field points exist.
            // Otherwise the IDs from the earlier mesh are kept.
            if (FEMesh != null && CleanFieldPoints != null)
            {
                IntersectWithMesh();
            }
        }

        /// <summary>
        /// Construct field point cleanEntity (3d graphcis)
        /// </summary>
        public override void ConstructFieldPoints()
        {
            base.ConstructFieldPoints();

            // Rebuilding the field points would leave the stored element IDs out of step with
            // them, so the IDs are recomputed whenever a mesh is set.
            if (FEMesh != null)
            {
                IntersectWithMesh();
            }
        }        

        #endregion

        #region Private Methods

        /// <summary>
        /// Get element ID
        /// </summary>
        /// <param name="location">location to find</param>
        /// <returns>element number from mesh</returns>
        protected int[] getElementID(Point3D location)
        {
            List<int> ids = new List<int>();

            if (FEMesh != null)
            {
                foreach (int element in FEMesh.GetElementsConnectedToNode(location))
                {
                    Mesh meshelement = Geometer.getTetElementAsMeshEntity(FEMesh.Nodes, FEMesh.Elements, element);

                    GeometricContainment cmnt = Geometer.InsideMesh(location, meshelement);

                    if (cmnt == GeometricContainment.INTERIOR)
                    {
                        // IDs are one-based. For example, mesh element 0 is reported as 1.
                        ids.Add(element + 1); //use db ID because that's what the results services expect
                    }
                    else if (cmnt == GeometricContainment.BOUNDARY)
                    {
                        ids.Add(element + 1);
                        // A point on a boundary belongs to several elements. Only the first one
                        // found is kept, while a point strictly inside keeps every element that
                        // contains it.
                        break;
                    }

                }

                return ids.ToArray();
            }
            else
            {
                return ids.ToArray();
            }
        }

        /// <summary>
        /// unique IDs of intersected elements for each location
        /// </summary>
        public void IntersectWithMesh()
        {
            _elementIDs.Clear();
            // The list is replaced with one sized to the points. The entry at index i holds the
            // element IDs for field point i, and an empty array means no element was found.
            _elementIDs = new List<int[]>(CleanFieldPoints.Count);
            for (int i = 0; i < CleanFieldPoints.Count; i++)
            {
                _elementIDs.Add(getElementID(CleanFieldPoints[i]));
            }
        }

        #endregion
    }
    #endregion
}
