using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;

namespace Examine3
{
    /// <summary>
    /// Plane query that cuts every stress-grid box field point node in the graph and keeps one
    /// triangle mesh per box, keyed by the box UID.
    /// </summary>
    public class Examine3PlaneQueryNode: PlaneQueryNode
    {

        public new const string NodeFileLabel = "PlaneQueryNode";

        public Examine3PlaneQueryNode( Plane plane, string uid, string name, LabelModel label, CAD3DGraph graph, int resultMaterial, bool initializeLater ): base(plane, uid, name, label, graph, resultMaterial, initializeLater )
        {
        }

        /// <summary>
        /// Imprinted mesh vertices per box UID; an entry is replaced on every run where that box is
        /// cut.
        /// </summary>
        private Dictionary<String, List<Point3D>> _allVertices = new Dictionary<String, List<Point3D>>();
        public Dictionary<String, List<Point3D>> AllVertices
        {
            get { return _allVertices; }
        }

        
        /// <summary>
        /// Triangles index into the vertex list stored under the same box UID.
        /// </summary>
        private Dictionary<String, List<IndexTriangle>> _allTriangles = new Dictionary<String, List<IndexTriangle>>();
        public Dictionary<String, List<IndexTriangle>> AllTriangles
        {
            get { return _allTriangles; }
        }

        /// <summary>
        /// Per box UID, the partition UIDs written out by Partitions; the first mesh in the
        /// partition list carries an empty UID.
        /// </summary>
        private Dictionary<String, String[]> _triangleIndexToUID = new Dictionary<String, String[]>();
        public Dictionary<String, String[]> TriangleIndexToUID
        {
            get { return _triangleIndexToUID; }
        }

        /// <summary>
		/// Performs intersection with bounding volume of the CAD3DGraph.
		/// CalculateFieldPointExpressions() needs to be invoked before this call if dependencues are
		/// specified.
		/// </summary>
		/// <param name="isQueryNodeDependentOnOtherQueryNodes">
		/// Set to true when invoked from CalculateFieldPointExpressions() to evaluate dependent field points.
		/// </param>
		public override void IntersectWithBoundingVolume( bool isQueryNodeDependentOnOtherQueryNodes )
        {
            _triangleIndexToUID.Clear();
            _allVertices.Clear();
            _allTriangles.Clear();

            foreach (var bn in GeomGraph.Nodes.Where(gn => gn is StressGridBoxFieldPointNode).Cast<StressGridBoxFieldPointNode>().ToList())
            {

                Point3D corner0 = bn.BoxParameters.Corner0;
                Point3D corner1 = bn.BoxParameters.Corner1;

                // The plane is moved into the box's own frame so the axis-aligned box from its two
                // corners can be sectioned directly.
                var transf_matrix = bn.getTransformationMatrix();
                Transformation invtransf_matrix = transf_matrix.Clone() as Transformation;

                invtransf_matrix.Invert();
                Plane _originalplane = this.Plane.Clone() as Plane;
                _originalplane.TransformBy(invtransf_matrix); //in the correct og frame

                //Build a box from the fieldpoint
                var meshbox = Geometer.getMeshBox(corner0, corner1);

                ICurve[] cuts = meshbox.Section(_originalplane);// result is already transformed

                // A box the plane misses adds nothing, so it has no entries in the three
                // dictionaries for this run.
                if (cuts.Length > 0)
                {
                    _outline = Geometer.connectEdges(cuts);
                    // The outline is moved back to the project frame before meshing so it lines up
                    // with the external meshes.
                    _outline.ForEach(x => x.TransformBy(transf_matrix));  //transform to main proj frame

                    List<Mesh> all_meshes = new List<Mesh>() { Mesh.CreatePlanar(_outline) };  //for the imprinter

                    // The planar cut must stay first, paired with an empty UID, so its regions can
                    // be told apart from the external volumes.
                    List<Tuple<Mesh, string>> all_mesh_uid_pairs = new List<Tuple<Mesh, string>>() { Tuple.Create(all_meshes[0], "") };

                    //add external stuff
                    foreach (var geom in GeomGraph.getExternalVolumeLeaves().Where(gn => ((gn?.CleanEntity as Mesh) != null)))
                    {
                        Mesh x = (geom.CleanEntity as Mesh);
                        all_meshes.Add(x);
                        all_mesh_uid_pairs.Add(Tuple.Create(x, geom.UID));
                    }


                    //Make new misc for imprinter
                    CM2Util.Misc.Concat(all_meshes, out List<IndexTriangle> all_its, out List<Point3D> all_pts, out KeyedHashset<int, int> map_all_from_facet, 0);

                    // Element size is the smallest grid step over the three axes, e.g. a 10-unit X
                    // span with 11 points gives 1; a grid spacing of 1 on any axis divides by
                    // zero.
                    double maxspacing = Math.Min(Math.Abs(corner1.X - corner0.X) / (bn.GridSpacingX - 1), Math.Min(Math.Abs(corner1.Y - corner0.Y) / (bn.GridSpacingY - 1), Math.Abs(corner1.Z - corner0.Z) / (bn.GridSpacingZ - 1)));
                    var element_size = new FieldPointMeshSettings(0, maxspacing, maxspacing / 2);

                    // Only the X and Y extents are used for the imprinter diameter.
                    double diam = Math.Max(Math.Abs(corner1.X - corner0.X), Math.Abs(corner1.Y - corner0.Y));  //Since we only want this part of the mesh
                    StressGridImprinter imp = new StressGridImprinter(all_its, all_pts, map_all_from_facet, element_size, diam);
                    imp.Run();  //run it

                    string[] ouduids = null; //gotta have a place to put it.
                    imp.Partitions(all_mesh_uid_pairs, "", out ouduids);  //this extracts out disjointed regions. 

                    _triangleIndexToUID[bn.UID] = ouduids;

                    _allVertices[bn.UID] = imp.OPts.ToList();
                    _allTriangles[bn.UID] = imp.OMTs.ToList();


                }


            }

            // Listeners are raised once, after every box has been processed, even if no box was
            // cut.
            if (GeometryUpdated != null)
                GeometryUpdated(this, null);
        }

	}
}
