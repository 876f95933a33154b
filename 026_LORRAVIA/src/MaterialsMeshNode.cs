/*
 * Keeps the material assignment of a 2D triangle mesh and lets callers read, copy and change it by
 * position. Point lookups find the containing triangle either through an R-tree over fast elements
 * or by walking the circular Triangles list. Region work starts with InitFastTriangles, which
 * flattens and numbers the triangles, and GetExteriorInterfaceInteriorBoundaries, which lists
 * boundary node pairs. A flood fill then gives one region id to triangles that meet without
 * crossing such a pair, and those regions feed polygon extraction, material copying from another
 * mesh and point assignment. Excavating a region or refilling one is first checked for
 * connectivity, and successful point assignment and both copy methods raise
 * MaterialAssignmentChanged.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using RTree = Dallatix.RTree;

namespace LORRAVIA
{
    /// <summary>
    /// Mesh whose triangles carry per-stage material data, plus a two-way map between material
    /// property IDs and small integers built when the mesh is created.
    /// </summary>
    public class MaterialsMeshNode : Mesh2D
    {
        /// <summary>
        /// Kept so the library-change handler can reach the project after construction; the
        /// parameterless constructor leaves it null.
        /// </summary>
        ICAD2DStagedProject _proj;

        /// <summary>
        /// Raised with no arguments by SetMaterialAtPoint when it succeeds and at the end of both
        /// AssignFromAnotherMaterialsMesh overloads; the null-conditional call makes it a no-op
        /// when nobody subscribes.
        /// </summary>
        public RFCGenericEventHandler MaterialAssignmentChanged;

        /// <summary>
        /// Written by GetContextMenu and read by GetMaterialAtEditingPoint and
        /// SetMaterialAtEditingPoint, so one of those reads only makes sense after a context menu
        /// request (or a direct set); before that it is null.
        /// </summary>
        public LORRAVIA2DPoint EditingPoint { get; set; }
        /// <summary>
        /// Uses the same test as SetMaterialAtPoint: any mesh point at all counts as meshed.
        /// </summary>
        public bool hasBeenMeshed { get { return Points.Count > 0; } }

        /// <summary>
        /// Material ID string to integer; intToPropDictionary below holds the reverse mapping, and
        /// the constructor always adds to both together so they stay mirror images.
        /// </summary>
        Dictionary<string, int> propIDDictionary = new Dictionary<string, int>();
        Dictionary<int, string> intToPropDictionary = new Dictionary<int, string>();

        /// <summary>
        /// Sets the mesh up as a triangle mesh, makes it unselectable, reserves integer 0 for "No
        /// Material" and numbers the project's library materials from 1 in library order.
        /// </summary>
        public MaterialsMeshNode(string name, ICAD2DStagedProject stagedProject) : base(name, stagedProject)
        {
            node_type = nodeType.NOINTERNAL;
            element_type = elementType.TRIANGLE;
            _proj = stagedProject;
            // Integer 0 is reserved for "No Material"; setMaterialAtPointHelper treats a property
            // with that name as the request to excavate.
            intToPropDictionary.Add(0, "No Material");
            propIDDictionary.Add("No Material", 0);
            IsSelectable = false;

            // Library materials get consecutive integers from 1; items of the library that are not
            // MaterialProperty are skipped and use up no number, so with three materials and one
            // other property the IDs are 1, 2 and 3.
            int curPropID = 1;

            if (stagedProject is IPropertyProject)
            {
                IPropertyProject propProject = stagedProject as IPropertyProject;
                // The change handler is attached only when the project is an IPropertyProject;
                // other projects get just the "No Material" entry.
                propProject.PropertyLibraryCollectionChanged += PropProject_PropertyLibraryCollectionChange;
                foreach (var prop in propProject.PropertyLibrary)
                {
                    MaterialProperty matProp = prop as MaterialProperty;
                    if (matProp != null)
                    {
                        // Dictionary.Add throws on a repeated key, so two library materials with
                        // the same ID, or one whose ID is "No Material", make construction fail.
                        propIDDictionary.Add(matProp.ID, curPropID);
                        intToPropDictionary.Add(curPropID, matProp.ID);
                        curPropID++;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves both dictionaries empty (no reserved "No Material" entry), attaches no handler
        /// and leaves _proj null.
        /// </summary>
        protected MaterialsMeshNode() : base() { }

        private void PropProject_PropertyLibraryCollectionChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if( _proj is IPropertyProject )
            {
                IPropertyProject propProject = _proj as IPropertyProject;

                foreach( var prop in propProject.PropertyLibrary )
                {
                    MaterialProperty matProp = prop as MaterialProperty;
                }
            }
        }

        /// <summary>
        /// Stores the clicked position as EditingPoint, copying X and Y straight across with no
        /// transform, and returns the fixed identifier of the menu to show.
        /// </summary>
        public string GetContextMenu(PropertyData assignedPropData, System.Windows.Point pt)
        {
            EditingPoint = new LORRAVIA2DPoint(pt.X, pt.Y);

            return "Modeler2DDefaultCADViewContextMenu++AssignMaterialPropertiesContextMenu";
        }

        /// <summary>
        /// Looks up the material under EditingPoint with the NORMAL edge rule; returns null when no
        /// triangle contains the point.
        /// </summary>
        public PropertyData GetMaterialAtEditingPoint(Stage stage)
        {
            PropertyData matProp;

            if (GetMaterial(EditingPoint.X, EditingPoint.Y, stage, out matProp, BCGeometry.eBCEdgeFlags.NORMAL))
                return matProp;

            return null;
        }

        /// <summary>
        /// Finds the triangle under (x, y) and reports its material; returns whether one was found.
        /// With a fast structure it narrows candidates through the R-tree, otherwise it falls back
        /// to GetMaterialSlow, which walks every triangle.
        /// </summary>
        public bool GetMaterial(double x, double y, Stage stage, out PropertyData material, BCGeometry.eBCEdgeFlags bcgeom_edge_flag = BCGeometry.eBCEdgeFlags.NORMAL)
        {
            bool inside = false;
            material = null;

            if (this.fast != null)
            {
                // The R-tree is built lazily on the first query and reused afterwards.
                if (!this.RTree_exists()) Build_RTree();

                LORRAVIA2DPoint p1 = new LORRAVIA2DPoint();
                LORRAVIA2DPoint p2 = new LORRAVIA2DPoint();
                LORRAVIA2DPoint p3 = new LORRAVIA2DPoint();
                int elem_id = -1;
                // FastGetElement fills this buffer with the element's node indices; only the first
                // three are read here as triangle corners.
                int[] element = new int[8];

                if (this.Points.UpperBound() < 0)
                    return (false);

                if (this.Triangles == null)
                    return (false);

                // Cleared before the query so no hits from an earlier search are carried over.
                this.rtree_hits.Clear();

                // A zero-size rectangle at the point makes the R-tree return every element whose
                // bounding box covers it; bounding boxes of neighbours overlap, so each hit still
                // needs the exact test below.
                double[] pt = new double[2] { x, y };
                List<int> hits = this.p_RTree.Intersects(new RTree.Rectangle(pt, pt));

                for (int i = 0; i < hits.Count; i++)
                {
                    /* lets do a more expesive test to see if p resides in triangle T */
                    elem_id = hits[i];
                    // Fills material and the node indices for this candidate so its corners can be
                    // read by GetNode.
                    FastGetElement(elem_id, stage, out material, ref element);

                    this.GetNode(element[0], p1);
                    this.GetNode(element[1], p2);
                    this.GetNode(element[2], p3);

                    // bcgeom_edge_flag decides how a point lying on a triangle edge is counted;
                    // callers pass NORMAL unless told otherwise.
                    if (BCGeometry.InsideTriangle(p1, p2, p3, new LORRAVIA2DPoint(x, y), bcgeom_edge_flag))
                    {
                        /* This triangle contains p, so return it. */
                        inside = true;
                        // The first candidate that contains the point wins; later hits are not
                        // examined.
                        break;
                    }
                }
            }
            else
                inside = this.GetMaterialSlow(x, y, stage, out material, bcgeom_edge_flag);

            return (inside);
        }


        /// <summary>
        /// Linear search used when there is no fast structure: walks the circular triangle list
        /// from Triangles and returns the stage material of the first interior triangle containing
        /// the point.
        /// </summary>
        protected bool GetMaterialSlow(double x, double y, Stage stage, out PropertyData material, BCGeometry.eBCEdgeFlags bcgeom_edge_flag = BCGeometry.eBCEdgeFlags.NORMAL)
        {
            Triangle T;
            bool inside = false;
            material = null;

            if (this.Points.UpperBound() < 0)
                return (false);

            if (this.Triangles == null)
                return (false);

            T = this.Triangles;
            // The triangles form a ring linked by Next, so the loop runs until it comes back to
            // the head; the null check above guarantees the head exists.
            do
            {
                // The cheap padded bounding-box test runs first and short-circuits the exact
                // InsideTriangle test for most triangles; exterior triangles are never matched.
                if (!T.exterior && InsideTriangleBoundingBox(x, y, 
                    Points[T.P1].X, Points[T.P1].Y, 
                    Points[T.P2].X, Points[T.P2].Y,
                    Points[T.P3].X, Points[T.P3].Y) &&
                    BCGeometry.InsideTriangle(
                    Points[T.P1].X, Points[T.P1].Y, 
                    Points[T.P2].X, Points[T.P2].Y,
                    Points[T.P3].X, Points[T.P3].Y, 
                    x, y, bcgeom_edge_flag))
                {
                    // The material is read for the requested stage, so the same point can give
                    // different materials at different stages.
                    material = T.getPropertyAt(stage);
                    inside = true;
                    break;
                }

                T = T.Next;
            } while (T != this.Triangles);

            return (inside);
        }

        /// <summary>
        /// Returns whether (xc, yc) lies inside the triangle's axis-aligned bounding box grown by
        /// 1e-7 on every side. Each bound is computed only if the previous test passed. Example:
        /// corners (0,0), (2,0), (0,2) give left = bottom = -1e-7 and right = top = 2.0000001, so
        /// (2.00000005, 0) passes while (2.001, 0) fails at the right test.
        /// </summary>
        protected bool InsideTriangleBoundingBox(double xc, double yc, double x1, double y1, double x2, double y2, double x3, double y3)
        {

            bool inside = false;
            // double.MinValue is the most negative double, so any real coordinate replaces the
            // starting right and top values.
            double left = double.MaxValue, right = double.MinValue;
            double bottom = double.MaxValue, top = double.MinValue;
            const double epsilon = 1e-7;	/* Needed to allow for rounding error. */

            if (x1 < left) left = x1;
            if (x2 < left) left = x2;
            if (x3 < left) left = x3;
            left -= epsilon;
            // Each nested test exits as soon as the point falls outside one side, skipping the
            // remaining min and max work.
            if (xc >= left)
            {
                if (y1 < bottom) bottom = y1;
                if (y2 < bottom) bottom = y2;
                if (y3 < bottom) bottom = y3;
                bottom -= epsilon;
                if (yc >= bottom)
                {
                    if (x1 > right) right = x1;
                    if (x2 > right) right = x2;
                    if (x3 > right) right = x3;
                    right += epsilon;
                    if (xc <= right)
                    {
                        if (y1 > top) top = y1;
                        if (y2 > top) top = y2;
                        if (y3 > top) top = y3;
                        top += epsilon;
                        if (yc <= top)
                        {
                            inside = true;
                        }
                    }
                }
            }

            return (inside);
        }

        #region Material Regions

        /// <summary>
        /// Fills arRegion with one convex hull per closed material region and
        /// arIsRegionOriginallyConvex with whether the region's flagged vertices all lie on that
        /// hull. Region numbering comes from the same flood fill used by GetAllTrianglesAsRegions,
        /// so index r in both outputs refers to region r. An unmeshed mesh leaves both lists
        /// untouched.
        /// </summary>
        public void GetAllRegionsAsConvexPolygons(List<List<LORRAVIA2DPoint>> arRegion, List< bool > arIsRegionOriginallyConvex)
        {
            if (Points.UpperBound() < 0)
                return;

            if (Triangles == null)
                return;

            /* this creates a non-deleteable list of the triangles */
            List<Triangle> arTriList = new List<Triangle>(); 
            List< int >arTriRegionID = new List<int>();
            // Capacity from the point count is only a preallocation hint; the lists still grow if
            // there are more triangles than points.
            arTriList.Capacity = this.Points.Count;
            arTriRegionID.Capacity = this.Points.Count;
            int num_regions = -1;
            Triangle T;

            // Adds every triangle (exterior ones included) with region id -1 and numbers them, so
            // list index, m_fast_triangle_id and arTriRegionID positions line up for the flood
            // fill.
            this.InitFastTriangles(arTriList, arTriRegionID, out T);

            /* create a boundary list */

            this.GetExteriorInterfaceInteriorBoundaries(out List<Tuple< int,int >> Exterior_USet, 
                                                        out List<Tuple< int,int >> Interior_USet, 
                                                        out List<Tuple< int,int >> Interface_USet);

            /* count the total number of elements in each region */
            for (int i = 0; i < arTriList.Count; i++)
            {
                T = arTriList[i];
                // Each interior triangle not yet labelled starts a new region, so region ids run
                // 0, 1, 2 with no gaps in the order their first triangle appears in the ring;
                // exterior triangles keep -1 and belong to no region.
                if (!T.exterior && arTriRegionID[i] == -1)
                {
                    num_regions++;
                    MarkAllTrianglesOfTheSameClosedRegion(i, num_regions, arTriList, arTriRegionID,
                        Exterior_USet, Interior_USet, Interface_USet);
                }
            }

            /* fill the output array */
            int r_num = num_regions + 1;
            // r_num is the number of regions found; with no interior triangles num_regions stays
            // -1 and no output entries are made.
            arRegion.Capacity = r_num;
            arIsRegionOriginallyConvex.Capacity = r_num;
            List<LORRAVIA2DPoint> pointArray = new List<LORRAVIA2DPoint>();
            List<int> pointArrayIndicies = new List<int>();


            // Every region gets an entry in both outputs, starting as an empty hull marked not
            // convex; a failed hull leaves it that way.
            for (int reg = 0; reg < r_num; reg++)
            {
                arIsRegionOriginallyConvex.Add(false);
                arRegion.Add(new List<LORRAVIA2DPoint>());
                pointArray.Clear();
                pointArrayIndicies.Clear();


                // Collects each flagged corner of the region's triangles once; pointArrayIndicies
                // is only used to skip a node index already taken.
                for (int j = 0; j < arTriList.Count; j++)
                {
                    if (arTriRegionID[j] == reg)
                    {
                        int pt_index1, pt_index2, pt_index3;
                        pt_index1 = arTriList[j].P1;
                        pt_index2 = arTriList[j].P2;
                        pt_index3 = arTriList[j].P3;

                        bool added = false;
                        // Only nodes whose flag is set take part, so the hull is built from the
                        // flagged nodes of the region rather than from every mesh node.
                        if (Points[pt_index1].flag && !pointArrayIndicies.Contains(pt_index1))
                        {
                            pointArrayIndicies.Add(pt_index1);
                            LORRAVIA2DPoint pt = new LORRAVIA2DPoint(Points[pt_index1].X, Points[pt_index1].Y);
                            pointArray.Add(pt);
                            added = true;
                        }

                        if (Points[pt_index2].flag && !pointArrayIndicies.Contains(pt_index2))
                        {
                            pointArrayIndicies.Add(pt_index2);
                            LORRAVIA2DPoint pt = new LORRAVIA2DPoint(Points[pt_index2].X, Points[pt_index2].Y);
                            pointArray.Add(pt);
                            added = true;
                        }

                        if (Points[pt_index3].flag && !pointArrayIndicies.Contains(pt_index3))
                        {
                            pointArrayIndicies.Add(pt_index3);
                            LORRAVIA2DPoint pt = new LORRAVIA2DPoint(Points[pt_index3].X, Points[pt_index3].Y);
                            pointArray.Add(pt);
                            added = true;
                        }

                        if (added && pointArrayIndicies.Count > 1)
                            pointArrayIndicies.Sort();
                    }
                }

                List<int> ret_index_array = new List<int>();
                // ret_index_array receives indices into pointArray for the hull corners; they are
                // turned into points in that order.
                if (BCGeometry.CreateConvexHull(pointArray, ret_index_array))
                {
                    List<LORRAVIA2DPoint> convexHull = arRegion[reg];
                    convexHull.Capacity = ret_index_array.Count;
                    for (int points = 0; points < ret_index_array.Count; points++)
                        convexHull.Add(pointArray[ret_index_array[points]]);

                    /* detect points inside of the segments of the polygon and remove them */
                    RemoveExtraPointsOnPolygonSegments(convexHull);

                    /* test to see if point is inside a single convex polygon */
                    arIsRegionOriginallyConvex[reg] = true; /* innocent until proven guilty */
                    // The tolerance is derived from the hull itself, so equality and on-line tests
                    // scale with the region's size.
                    double epsilon = BCGeometry.GetEpsilon(convexHull);
                    double dot = 0.0;
                    // Runs backwards so RemoveAt does not shift entries that are still to be
                    // visited; each collected point that matches a hull corner is dropped, leaving
                    // only points that are not corners.
                    for (int i = pointArray.UpperBound(); i >= 0; i--)
                    {
                        for (int j = 0; j < convexHull.Count; j++)
                        {
                            if (pointArray[i].IsEqualTo(convexHull[j], epsilon))
                            {
                                pointArray.RemoveAt(i);
                                break;
                            }
                        }
                    }

                    // A leftover point that lies on no hull edge sits strictly inside the hull,
                    // which means the flagged boundary bends inward; one such point marks the
                    // region not convex. For an L-shaped region the inner corner is such a point.
                    for (int i = 0; i < pointArray.Count; i++)
                    {
                        bool inside = false;

                        for (int j = 0; j < convexHull.Count; j++)
                        {
                            // k is the previous corner, wrapping to the last one when j is 0, so
                            // the closing edge from last to first is tested too.
                            int k = j > 0 ? j - 1 : convexHull.UpperBound();
                            LORRAVIA2DPoint test_p1 = convexHull[k];
                            LORRAVIA2DPoint test_p2 = convexHull[j];

                            if (BCGeometry.CheckPointOnLine(pointArray[i], test_p1, test_p2, ref dot, epsilon))
                            {
                                inside = true;
                                break;
                            }
                        }

                        if (inside == false)
                        {
                            arIsRegionOriginallyConvex[reg] = false;
                            break;
                        }
                    }
                }
            }

            // Runs after all regions are processed because the loops above rely on the ids
            // InitFastTriangles wrote.
            ResetFastTriangles();
        }

        /// <summary>
        /// Sets both fast ids back to -1 on every triangle, but only when no fast structure exists;
        /// with one present, the ids written by InitFastTriangles stay in place.
        /// </summary>
        protected void ResetFastTriangles()
        {
            if (this.fast == null)
            {
                Triangle R = this.Triangles;
                do
                {
                    R.m_fast_element_id = -1;
                    R.m_fast_triangle_id = -1;
                    R = R.Next;
                } while (R != this.Triangles);
            }
        }

        /// <summary>
        /// Returns the outline of the closed region containing pt as a polygon in arPoints and a
        /// point inside it in ptRegionCenter. The outline is stitched from the region's triangles
        /// by inserting each neighbour's far corner into the growing ring. Returns false when pt is
        /// on or outside the domain bounds, no region contains it, or not every triangle could be
        /// stitched.
        /// </summary>
        public bool GetRegionAtPointAsPolygon(LORRAVIA2DPoint pt, List<LORRAVIA2DPoint> arPoints, LORRAVIA2DPoint ptRegionCenter)
        {
            arPoints.Clear();
            // NaN marks the centre as not computed, which is what callers see after a false
            // return.
            ptRegionCenter.Set(double.NaN, double.NaN);


            /* if the point is outside of the domain, just return */
            if (pt.X <= this.left || pt.X >= this.right || pt.Y <= this.lower || pt.Y >= this.upper)
                return false;

            List<List<Triangle>> arRegionTriangles = new List<List<Triangle>>();
            // Region lists come from the flood fill; points strictly inside the domain bounds but
            // in no region leave target_r at -1.
            this.GetAllTrianglesAsRegions(arRegionTriangles);

            /* find the region containing the point */
            int target_r = -1;
            // break leaves only the inner loop, so when the point is found in triangles of more
            // than one region, the last such region is kept.
            for (int r = 0; r < arRegionTriangles.Count; r++)
            {
                List<Triangle> regionTriangles = arRegionTriangles[r];
                for (int t = 0; t < regionTriangles.Count; t++)
                {
                    Triangle T = regionTriangles[t];
                    {
                        if (BCGeometry.InsideTriangle(Points[T.P1].X, Points[T.P1].Y,
                            Points[T.P2].X, Points[T.P2].Y,
                            Points[T.P3].X, Points[T.P3].Y,
                            pt.X, pt.Y,
                            BCGeometry.eBCEdgeFlags.NORMAL))
                        {
                            target_r = r;
                            break;
                        }
                    }
                }
            }

            if (target_r != -1 && arRegionTriangles[target_r].Count >= 1)
            {
                List<Triangle> target_triangles = arRegionTriangles[target_r];

                // processedFlags has one slot per triangle and edgeProcessedFlags three per
                // triangle, indexed as triangle * 3 + edge.
                int[] processedFlags = new int[target_triangles.Count];
                int[] edgeProcessedFlags = new int[3 * target_triangles.Count];
                LORRAVIA2DPoint pNext = new LORRAVIA2DPoint();
                // The ring starts as the first triangle's corners in P1, P2, P3 order; each later
                // step inserts one new corner into it.
                pNext.Set(Points[target_triangles[0].P1].X, Points[target_triangles[0].P1].Y);
                arPoints.Add(new LORRAVIA2DPoint(pNext));
                pNext.Set(Points[target_triangles[0].P2].X, Points[target_triangles[0].P2].Y);
                arPoints.Add(new LORRAVIA2DPoint(pNext));
                pNext.Set(Points[target_triangles[0].P3].X, Points[target_triangles[0].P3].Y);
                arPoints.Add(new LORRAVIA2DPoint(pNext));

                for (int i = 0; i < target_triangles.Count; i++)
                    processedFlags[i] = 0;
                processedFlags[0] = 1;

                int num_processed = 1, curTriID = 0, curEdgeID = 0;
                // Each pass either stitches one more triangle or moves to another unchecked edge;
                // num_processed counts stitched triangles.
                while (num_processed < target_triangles.Count)
                {
                    Triangle curTri = target_triangles[curTriID];

                    /* find the points opposite the current edge */
                    int prevPtID = -1, nextPtID = -1;
                    // Edge 0 is P1 to P2, edge 1 is P2 to P3 and edge 2 is P3 to P1; the same
                    // numbering is used for eatt below.
                    switch (curEdgeID)
                    {
                        case 0: prevPtID = curTri.P1; nextPtID = curTri.P2; break;
                        case 1: prevPtID = curTri.P2; nextPtID = curTri.P3; break;
                        case 2: prevPtID = curTri.P3; nextPtID = curTri.P1; break;
                    }
                    // The edge is marked checked whether or not a neighbour is found, so the
                    // search for a new start edge below never picks it again.
                    edgeProcessedFlags[curTriID * 3 + curEdgeID] = 1;

                    /* search for triangles touching this edge */
                    int tatt = -1, eatt = -1;
                    for (int j = 0; j < target_triangles.Count; j++)
                    {
                        Triangle testTri = target_triangles[j];
                        if (processedFlags[j] == 0)
                        {
                            // A shared edge can run in either direction in the neighbour, so both
                            // orders are accepted; triangles already stitched are skipped.
                            if (testTri.P1 == prevPtID && testTri.P2 == nextPtID ||
                                testTri.P1 == nextPtID && testTri.P2 == prevPtID)
                            {
                                tatt = j;
                                eatt = 0; /* edge 12 is attached to edge ID 0 on this triangle */
                                break;
                            }
                            else if (testTri.P2 == prevPtID && testTri.P3 == nextPtID ||
                                testTri.P2 == nextPtID && testTri.P3 == prevPtID)
                            {
                                tatt = j;
                                eatt = 1; /* edge 23 is attached to edge ID 1 on this triangle */
                                break;
                            }
                            else if (testTri.P3 == prevPtID && testTri.P1 == nextPtID ||
                                testTri.P3 == nextPtID && testTri.P1 == prevPtID)
                            {
                                tatt = j;
                                eatt = 2; /* edge 31 is attached to edge ID 2 on this triangle */
                                break;
                            }
                        }
                    }

                    /* insert the new point into the list of points */
                    if (tatt != -1 && eatt != -1)
                    {
                        // pPrev and pNext1 are the shared edge's ends in the neighbour and pInsert
                        // is its third corner, which becomes a new ring vertex.
                        LORRAVIA2DPoint pInsert = new LORRAVIA2DPoint(), pPrev = new LORRAVIA2DPoint(), pNext1 = new LORRAVIA2DPoint();
                        Triangle T = target_triangles[tatt];
                        switch (eatt)
                        {
                            case 0:
                                pPrev.Set(Points[T.P1].X, Points[T.P1].Y);
                                pNext1.Set(Points[T.P2].X, Points[T.P2].Y);
                                pInsert.Set(Points[T.P3].X, Points[T.P3].Y);
                                break;
                            case 1:
                                pPrev.Set(Points[T.P2].X, Points[T.P2].Y);
                                pNext1.Set(Points[T.P3].X, Points[T.P3].Y);
                                pInsert.Set(Points[T.P1].X, Points[T.P1].Y);
                                break;
                            case 2:
                                pPrev.Set(Points[T.P3].X, Points[T.P3].Y);
                                pNext1.Set(Points[T.P1].X, Points[T.P1].Y);
                                pInsert.Set(Points[T.P2].X, Points[T.P2].Y);
                                break;
                        }

                        // Looks for the shared edge as two adjacent ring vertices; at i = 0 the
                        // pair is the last and first vertex, covering the closing side.
                        for (int i = 0; i < arPoints.Count; i++)
                        {
                            LORRAVIA2DPoint p1 = i == 0 ? arPoints[arPoints.UpperBound()] : arPoints[i - 1];
                            LORRAVIA2DPoint p2 = arPoints[i];
                            // The tolerance is the double machine epsilon, so this is in effect an
                            // exact match; that works because every ring vertex is copied from the
                            // same Points entries the triangles use.
                            if (p1.IsEqualTo(pPrev, 2.220446049250313e-16) &&
                                p2.IsEqualTo(pNext1, 2.220446049250313e-16) || p1.IsEqualTo(pNext1, 2.220446049250313e-16) &&
                                p2.IsEqualTo(pPrev, 2.220446049250313e-16))
                            {
                                // Inserting at i puts the new corner between p1 and p2. Example:
                                // ring [a, b, c] and a neighbour on edge b to c with far corner d
                                // match at i = 2, giving [a, b, d, c].
                                arPoints.Insert(i, pInsert);
                                break;
                            }
                        }

                        processedFlags[tatt] = 1;
                        // Both sides of the shared edge are marked checked so neither triangle
                        // tries it again.
                        edgeProcessedFlags[curTriID * 3 + curEdgeID] = 1;
                        edgeProcessedFlags[tatt * 3 + eatt] = 1;
                        // Stitching continues from the new triangle, starting at the edge after
                        // the shared one, wrapping from 2 back to 0.
                        curTriID = tatt;
                        curEdgeID = eatt;
                        curEdgeID++;
                        if (curEdgeID > 2)
                            curEdgeID = 0;
                        num_processed++;
                    }
                    else
                    {
                        // No neighbour on this edge, so the search restarts from the first
                        // stitched triangle that still has an unchecked edge.
                        curTriID = -1;
                        curEdgeID = -1;
                        for (int i = 0; i < target_triangles.Count; i++)
                        {
                            if (processedFlags[i] > 0)
                            {
                                for (int j = 0; j < 3; j++)
                                {
                                    if (edgeProcessedFlags[i * 3 + j] == 0)
                                    {
                                        curTriID = i;
                                        curEdgeID = j;
                                        break;
                                    }
                                }
                            }
                            if (curTriID != -1)
                                break;
                        }

                        // No stitched triangle has an unchecked edge left, so no further triangle
                        // can be reached; num_processed then decides the result.
                        if (curTriID == -1)
                            break;  /* this will only happen if there all the triangles are processed */
                    }
                }

                /* check to make sure we got all of the triangles */
                if (num_processed == target_triangles.Count)
                {
                    /* create a polygon out of the points */
                    LORRAVIA2DPolyline polyline = new LORRAVIA2DPolyline(arPoints, true);
                    arPoints.Clear();
                    // arPoints is refilled with the simplified outline; if simplification fails it
                    // gets the polyline's drawing points instead.
                    if (!BCGeometry.GetSimplifiedPolyline(ref polyline, arPoints))
                    {
                        arPoints.Clear();
                        arPoints.AddRange(polyline.PointsForDrawing);
                    }

                    /* get the region center and check to make sure its inside of the polygon */
                    BCGeometry.PolygonCentroid(polyline, ref ptRegionCenter);
                    // The tolerance is scaled to this polygon before the centroid is tested
                    // against it.
                    double epsilon = BCGeometry.GetEpsilon(polyline);
                    // The centroid of a concave region can fall outside it, for example in a
                    // C-shaped region, so then the centre is moved to the centroid of the region's
                    // largest triangle.
                    if (!BCGeometry.InsidePolygon(ptRegionCenter, polyline,
                        BCGeometry.eBCEdgeFlags.NOT_EXTERIOR, epsilon))
                    {
                        /* search for the triangle with the largest area and assign the region center here */
                        List<Triangle> trngls = arRegionTriangles[target_r];
                        // Starting at 0 means triangles with zero or negative area are never
                        // chosen; if none is larger, the polygon centroid stays.
                        double maxArea = 0;
                        int max_i = -1;
                        for (int i = 0; i < trngls.Count; i++)
                        {
                            Triangle T = trngls[i];
                            double area = BCGeometry.TriangleArea(Points[T.P1].X, Points[T.P1].Y,
                                Points[T.P2].X, Points[T.P2].Y,
                                Points[T.P3].X, Points[T.P3].Y);
                            if (area > maxArea)
                            {
                                max_i = i;
                                maxArea = area;
                            }
                        }

                        if (max_i != -1)
                        {
                            Triangle T = trngls[max_i];
                            ptRegionCenter.X = (Points[T.P1].X + Points[T.P2].X + Points[T.P3].X) / 3.0;
                            ptRegionCenter.Y = (Points[T.P1].Y + Points[T.P2].Y + Points[T.P3].Y) / 3.0;
                        }
                    }
                    // True means arPoints holds the closed outline and ptRegionCenter a centre
                    // point.
                    return true;
                }
            }

            // arPoints is not cleared on this path, so after a failed stitch it may still hold the
            // partly built ring.
            return false;
        }

        /// <summary>
        /// Removes vertices that lie on the straight line between their neighbours, walking
        /// backwards. For each i, i1 is the vertex before it and i2 the one before that; when the
        /// cross product of pBase to p1 and p1 to p2 is near zero, p1 is dropped. Example: [(0,0),
        /// (1,0), (2,0), (2,2), (0,2)] at i = 2 gives vectors (-1,0) and (-1,0), cross 0, so (1,0)
        /// is removed.
        /// </summary>
        public void RemoveExtraPointsOnPolygonSegments(List<LORRAVIA2DPoint> arPolygon)
        {
            for (int i = arPolygon.Count - 1; i >= 0; i--)
            {
                int i1 = i > 0 ? i - 1 : arPolygon.UpperBound();
                // Both indices wrap to the last vertex, so the corners next to the list's start
                // and end are tested too.
                int i2 = i1 > 0 ? i1 - 1 : arPolygon.UpperBound();
                LORRAVIA2DPoint pBase = arPolygon[i];
                LORRAVIA2DPoint p1 = arPolygon[i1];
                LORRAVIA2DPoint p2 = arPolygon[i2];
                LORRAVIA2DPoint v1 = p1 - pBase;
                LORRAVIA2DPoint v2 = p2 - p1;
                double cross = v1.X * v2.Y - v1.Y * v2.X;

                // The tolerance follows the two vectors' scale, so long and short edges are judged
                // alike.
                double epsilon = BCGeometry.GetEpsilon(v1, v2);

                if (Math.Abs(cross) < epsilon)
                    arPolygon.RemoveAt(i1);
            }
        }

        /// <summary>
        /// Finds the region hull that contains pt and returns a deep copy of it in arPoints. Hulls
        /// can overlap, for example the hull of a region that surrounds another also covers it, so
        /// the hull with the smallest area is chosen. Returns false and leaves arPoints untouched
        /// when no hull contains the point.
        /// </summary>
        public bool GetRegionAtPointAsConvexPolygon(LORRAVIA2DPoint pt, List<LORRAVIA2DPoint> arPoints)
        {
            List<List<LORRAVIA2DPoint>> arRegionTriangles = new List<List<LORRAVIA2DPoint>>();
            List<bool> isRegionOriginallyConvex = new List<bool>();
            // The region hulls come from GetAllRegionsAsConvexPolygons, whose output list here is
            // named arRegionTriangles but holds hull points.
            this.GetAllRegionsAsConvexPolygons(arRegionTriangles, isRegionOriginallyConvex);

            /* find the polygon with the smallest area containing this point */
            double minArea = double.MaxValue;
            int target_i = -1;
            double area = 0;

            
            // Regions whose hull failed have an empty list; they only match if InsidePolygon
            // accepts an empty polygon.
            for (int i = 0; i < arRegionTriangles.Count; i++)
            {
                double epsilon = BCGeometry.GetEpsilon(arRegionTriangles[i]);
                if (BCGeometry.InsidePolygon(pt, arRegionTriangles[i], 
                    BCGeometry.eBCEdgeFlags.NOT_EXTERIOR, epsilon )  )
                {
                    // Hulls whose area cannot be computed are skipped even when they contain the
                    // point.
                    if (BCGeometry.PolygonArea(arRegionTriangles[i], ref area))
                    {
                        if (area < minArea)
                        {
                            minArea = area;
                            target_i = i;
                        }
                    }
                }
            }

            if (target_i != -1)
            {
                arPoints.Clear();
                // A deep copy is returned so callers can change the points without changing the
                // list built here.
                arPoints.AddRange(CollectionUtil.DeepClone(arRegionTriangles[target_i]));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lists every boundary segment as a pair of node indices: closed exterior and interior
        /// loops, and open interface polylines. The flood fills pass these lists to
        /// CheckLineSegment to decide whether a shared triangle edge stops the fill.
        /// </summary>
        protected void GetExteriorInterfaceInteriorBoundaries(
            out List<Tuple<int, int>> Exterior_USet,
            out List< Tuple<int,int> > Interior_USet,
            out List< Tuple<int,int> > Interface_USet )
        {
            Exterior_USet = new List<Tuple<int, int>>(ExteriorNodes.Count);
            Interior_USet = new List<Tuple<int, int>>();
            Interface_USet = new List<Tuple<int, int>>();

            // Consecutive nodes form segments. Example: ExteriorNodes [4, 5, 6, 7] gives (4,5),
            // (5,6), (6,7) here and (4,7) as the closing pair below.
            int last = this.ExteriorNodes.Count - 1;
            for (int i = 0; i < last; i++)
            {
                Tuple<int, int> p = new Tuple<int, int>(this.ExteriorNodes[i], this.ExteriorNodes[i + 1]);
                Exterior_USet.Add(p);
            }

            // ExteriorNodes[0] is read without a check, so at least one exterior node is required;
            // the closing pair is stored first node first.
            Tuple<int, int> final_p = new Tuple<int, int>(this.ExteriorNodes[0], this.ExteriorNodes[last]);
            Exterior_USet.Add(final_p);

            /* now do interiors ... */
            for (int rgn = 0; rgn < this.Interiors.Count; rgn++)
            {
                // The segment count comes from Interiors while the indices come from
                // InteriorNodes, so both must have the same length for each loop.
                int last_r = this.Interiors[rgn].UpperBound();
                for (int i = 0; i < last_r; i++)
                {
                    Tuple<int, int> p = new Tuple<int, int>(this.InteriorNodes[rgn][i], this.InteriorNodes[rgn][i + 1]);
                    Interior_USet.Add(p);
                }

                // Interior loops are closed like the exterior, with a (first, last) pair.
                Tuple<int, int> final_k = new Tuple<int, int>(this.InteriorNodes[rgn][0], this.InteriorNodes[rgn][last_r]);
                Interior_USet.Add(final_k);
            }

            /* now do interfaces */
            for (int rgn = 0; rgn < this.Interfaces.Count; rgn++)
            {
                // Interfaces are open: consecutive pairs only, with no closing pair.
                int last_r = this.Interfaces[rgn].UpperBound();
                for (int i = 0; i < last_r; i++)
                {
                    Tuple<int, int> p = new Tuple<int, int>(InterfaceNodes[rgn][i], this.InterfaceNodes[rgn][i + 1]);
                    Interface_USet.Add(p);
                }
            }
        }
        /// <summary>
        /// Fills arRegionTriangles with one list of triangles per closed region, in region id
        /// order. Regions come from the flood fill over InitFastTriangles numbering, and exterior
        /// triangles appear in no list. An unmeshed mesh adds nothing.
        /// </summary>
        public void GetAllTrianglesAsRegions(List<List<Triangle>> arRegionTriangles)
        {

            if (Points.UpperBound() < 0)
                return;

            if (Triangles == null)
                return;

            /* this creates a non-deleteable list of the triangles */
            List<Triangle> arTriList = new List<Triangle>();
            List<int> arTriRegionID = new List<int>();
            arTriList.Capacity = this.Points.Count;
            arTriRegionID.Capacity = this.Points.Count;
            int num_regions = -1;
            int i;
            Triangle T;

            this.InitFastTriangles(arTriList, arTriRegionID, out T);

            /* create a boundary list */
            this.GetExteriorInterfaceInteriorBoundaries(out List<Tuple<int, int>> Exterior_USet, 
                                                        out List<Tuple<int, int>> Interior_USet, 
                                                        out List<Tuple< int, int>> Interface_USet );

            /* count the total number of elements in each region */
            List<int> arNumTrianglesPerRegion = new List<int>();
            // Each unlabelled interior triangle starts a region; the fill returns its triangle
            // count, appended in region id order so arNumTrianglesPerRegion[r] belongs to region
            // r.
            for (i = 0; i < arTriList.Count; i++)
            {
                T = arTriList[i];
                if (!T.exterior && arTriRegionID[i] == -1)
                {
                    num_regions++;
                    int triangleCount = MarkAllTrianglesOfTheSameClosedRegion(i, num_regions, arTriList, arTriRegionID,
                        Exterior_USet, Interior_USet, Interface_USet);
                    arNumTrianglesPerRegion.Add(triangleCount);
                }
            }
            

            /* fill the output array */
            int r_num = num_regions + 1;
            arRegionTriangles.Capacity = r_num;
            for (int reg = 0; reg < r_num; reg++)
            {
                arRegionTriangles.Add(new List<Triangle>());
                // The count from the fill sets each list's capacity before triangles are copied in
                // ring order.
                arRegionTriangles[reg].Capacity = arNumTrianglesPerRegion[reg];
                int triangleCount = 0;
                for (int j = 0; j < arTriList.Count; j++)
                {
                    if (arTriRegionID[j] == reg)
                    {
                        arRegionTriangles[reg].Add(arTriList[j]);
                        triangleCount++;
                    }
                }
            }

            // Fast ids are reset only after the lists are built, since the region lookup above
            // relies on them.
            ResetFastTriangles();
            return;
        }

        /// <summary>
        /// Copies every triangle of the ring into arTriList starting from Triangles, adds a -1
        /// region id for each, and numbers them. m_fast_triangle_id equals the list index, which is
        /// how neighbour ids from AttachedTriangles are used as indices. m_fast_element_id numbers
        /// only interior triangles, densely from 0, with -1 for exterior ones; T ends back at the
        /// head.
        /// </summary>
        protected void InitFastTriangles(List<Triangle> arTriList, List<int> arTriRegionID, out Triangle T)
        {
            int tri_id, elem_id;
            tri_id = 0;
            elem_id = 0;
            T = this.Triangles;
            do
            {
                arTriList.Add(T);
                arTriRegionID.Add(-1);

                if (!T.exterior)
                {
                    // Interior triangles get consecutive element ids, so with three triangles
                    // where the middle one is exterior the ids are 0, -1, 1.
                    T.m_fast_element_id = elem_id;
                    elem_id++;
                }
                else T.m_fast_element_id = -1;

                T.m_fast_triangle_id = tri_id;
                tri_id++;

                T = T.Next;
            } while (T != this.Triangles);
        }

        /// <summary>
        /// Produces one MaterialsOnlyMeshTriangle per region holding the corners of that region's
        /// largest triangle and a material dictionary. Regions come from the same flood fill as
        /// GetAllTrianglesAsRegions, so entry r belongs to region r. An unmeshed mesh returns an
        /// empty list.
        /// </summary>
        public void GetOneTriangleAndMaterialsPerRegion(out List<MaterialsOnlyMeshTriangle> arMaterials)
        {
            arMaterials = new List<MaterialsOnlyMeshTriangle>();

            if (Points.UpperBound() < 0)
                return;

            if (Triangles == null)
                return;

            /* this creates a non-deleteable list of the triangles */
            List<Triangle> arTriList = new List<Triangle>();
            List<int> arTriRegionID = new List<int>();
            arTriList.Capacity = this.Points.Count;
            arTriRegionID.Capacity = this.Points.Count;
            int num_regions = -1;
            int i;
            Triangle T;

            this.InitFastTriangles(arTriList, arTriRegionID, out T);

            /* create a boundary list */
            this.GetExteriorInterfaceInteriorBoundaries(out List<Tuple<int, int>> Exterior_USet, 
                                                        out List<Tuple<int,int>> Interior_USet, 
                                                        out List<Tuple<int, int>> Interface_USet);

            /* count the total number of elements in each region */
            for (i = 0; i < arTriList.Count; i++)
            {
                T = arTriList[i];
                if (!T.exterior && arTriRegionID[i] == -1)
                {
                    num_regions++;
                    MarkAllTrianglesOfTheSameClosedRegion(i, num_regions, arTriList, arTriRegionID, 
                        Exterior_USet, Interior_USet, Interface_USet);
                }
            }

            /* region areas list */
            List<double> triAreas = new List<double>(arTriList.Count);
            // Exterior triangles get area 0 so triAreas stays aligned with arTriList by index.
            for (i = 0; i < arTriList.Count; i++)
            {
                Triangle Tri = arTriList[i];
                if (!Tri.exterior)
                    triAreas.Add(
                        BCGeometry.TriangleArea(Points[Tri.P1].X, Points[Tri.P1].Y,
                        Points[Tri.P2].X, Points[Tri.P2].Y,
                        Points[Tri.P3].X, Points[Tri.P3].Y));
                else
                    triAreas.Add(0.0);

            }

            /* fill the output array */
            int r_num = num_regions + 1;
            arMaterials.Capacity = r_num;
            List<double> regionAreas = new List<double>(r_num);
            // One entry per region is created up front with null corners; regionAreas tracks the
            // area of the triangle currently stored in each.
            for (int reg = 0; reg < r_num; reg++)
            {
                MaterialsOnlyMeshTriangle materialTriangle = new MaterialsOnlyMeshTriangle();
                arMaterials.Add(materialTriangle);
                regionAreas.Add(0);
            }

            for (i = 0; i < arTriList.Count; i++)
            {
                T = arTriList[i];
                if (!T.exterior)
                {
                    int reg = arTriRegionID[i];
                    // A null p1 means the region has no triangle yet, so its first triangle is
                    // taken even with zero area; later ones replace it only when strictly larger.
                    if (triAreas[i] > regionAreas[reg] || arMaterials[reg].p1 == null)
                    {
                        MaterialsOnlyMeshTriangle materialTriangle = arMaterials[reg];
                        // The dictionary is taken from the first triangle chosen in the region and
                        // is not replaced when a larger triangle is found later.
                        if (materialTriangle.valid_materials == null)
                            materialTriangle.valid_materials = T.getStageDictionary();
                        if (arMaterials[reg].p1 == null)
                        {
                            arMaterials[reg].p1 = new LORRAVIA2DPoint();
                            arMaterials[reg].p2 = new LORRAVIA2DPoint();
                            arMaterials[reg].p3 = new LORRAVIA2DPoint();
                        }
                        materialTriangle.p1.X = Points[T.P1].X;
                        materialTriangle.p1.Y = Points[T.P1].Y;
                        materialTriangle.p2.X = Points[T.P2].X;
                        materialTriangle.p2.Y = Points[T.P2].Y;
                        materialTriangle.p3.X = Points[T.P3].X;
                        materialTriangle.p3.Y = Points[T.P3].Y;

                        regionAreas[reg] = triAreas[i];
                    }
                }
            }
        }

        /// <summary>
        /// Adds the neighbour t1 to region_id when it exists, has no region yet, uses none of node
        /// indices 0 to 3, and the shared edge testP1 to testP2 is not reported by CheckLineSegment
        /// as a boundary segment.
        /// </summary>
        private void CheckAssignAttachedTriangle(int testP1, int testP2, int t1, int region_id,
           List<Triangle> arTriList, List<int> arTriRegionID, Stack<int> pending,
           List<Tuple<int, int>> Exterior_USet, 
           List<Tuple<int, int>> Interior_USet,
           List<Tuple<int, int>> Interface_USet)
        {
            // A negative t1 means no neighbour across this edge; an id other than -1 means the
            // neighbour is already in some region.
            if (t1 >= 0 && arTriRegionID[t1] == -1)
            {
                Triangle T = arTriList[t1];
                // Triangles using any of node indices 0 to 3 never join a region.
                if (T.P1 > 3 && T.P2 > 3 && T.P3 > 3 && !CheckLineSegment(testP1, testP2, Exterior_USet, Interior_USet, Interface_USet))
                {
                    // The id is written before the push, so a triangle is pushed at most once even
                    // when reached through several edges.
                    arTriRegionID[t1] = region_id;
                    pending.Push(t1);
                }
            }
        }

        /// <summary>
        /// Flood fill that gives region_id to every triangle reachable without crossing
        /// an exterior, interior or interface segment. It returns the number of triangles marked.
        /// Triangles still to be visited are kept on an explicit stack rather than the call stack.
        /// </summary>
        public int MarkAllTrianglesOfTheSameClosedRegion(int tri_id, int region_id,
                    List<Triangle> arTriList, List<int> arTriRegionID, 
                    List<Tuple<int, int>> Exterior_USet, 
                    List<Tuple<int, int>> Interior_USet,
                    List<Tuple<int, int>> Interface_USet)
        {
            int elem_count = 0;
            Stack<int> pending = new Stack<int>();

            arTriRegionID[tri_id] = region_id;
            pending.Push(tri_id);

            while (pending.Count > 0)
            {
                Triangle T = arTriList[pending.Pop()];
                // Every popped triangle was marked exactly once before being pushed, so this count
                // equals the number of triangles in the region.
                elem_count++;

                // The three neighbour ids are indices into arTriList for the triangles across
                // edges P1 to P2, P2 to P3 and P3 to P1.
                this.AttachedTriangles(T, out int T12id, out int T23id, out int T31id);

                this.CheckAssignAttachedTriangle(T.P1, T.P2, T12id, region_id, arTriList,
                    arTriRegionID, pending, Exterior_USet, Interior_USet, Interface_USet);
                this.CheckAssignAttachedTriangle(T.P2, T.P3, T23id, region_id, arTriList,
                    arTriRegionID, pending, Exterior_USet, Interior_USet, Interface_USet);
                this.CheckAssignAttachedTriangle(T.P3, T.P1, T31id, region_id, arTriList,
                    arTriRegionID, pending, Exterior_USet, Interior_USet, Interface_USet);
            }

            return elem_count;
        }

        /// <summary>
        /// Copies every interior triangle's corners and stage material dictionary into a flat list,
        /// in ring order; used as the source when another mesh copies materials from this one.
        /// </summary>
        public void GetTrianglesAndMaterials(out List<MaterialsOnlyMeshTriangle> arMaterials)
        {
            arMaterials = new List<MaterialsOnlyMeshTriangle>();
            // Returns an empty list when Points is null or empty, and also when there is no
            // triangle ring.
            if (Points == null ||  Points != null && Points.UpperBound() < 0)
                return;

            // Capacity from the point count is only a preallocation hint.
            arMaterials.Capacity = this.Points.Count;
            Triangle T = Triangles;

            if (T == null) return;
            do
            {
                if (!T.exterior)
                {
                    MaterialsOnlyMeshTriangle p = new MaterialsOnlyMeshTriangle();
                    p.p1 = new LORRAVIA2DPoint(Points[T.P1].X, Points[T.P1].Y);
                    p.p2 = new LORRAVIA2DPoint(Points[T.P2].X, Points[T.P2].Y);
                    p.p3 = new LORRAVIA2DPoint(Points[T.P3].X, Points[T.P3].Y);
                    p.valid_materials = T.getStageDictionary();

                    arMaterials.Add(p);
                }

                T = T.Next;
            } while (T != this.Triangles);
        }

        /// <summary>
        /// Flood fill from tri_id that gives valid_materials to each triangle reached without
        /// crossing a boundary segment or touching nodes 0 to 3. flags is owned by the caller and
        /// shared across calls, so a triangle assigned by one call is never reassigned by a later
        /// one.
        /// </summary>
        protected void PropagateAssignment(int tri_id, ReferencedStageDictionary<PropertyData> valid_materials,
           List<Triangle> arTriList, HashSet< int >flags,
           List<Tuple<int, int>> Exterior_USet,
           List<Tuple<int, int>> Interior_USet,
           List<Tuple<int, int>> Interface_USet
            )
        {
            Stack<int> pending = new Stack<int>();
            // Triangles are added to flags before being pushed, so each is processed once.
            flags.Add(tri_id);
            pending.Push(tri_id);

            while (pending.Count > 0)
            {
                Triangle T = arTriList[pending.Pop()];
                // Assigned when popped; every pushed triangle passed the same tests as in
                // CheckAssignAttachedTriangle.
                T.setStageDictionary(valid_materials);

                AttachedTriangles( T, out int T12id, out int T23id, out int T31id);

                if (T12id >= 0 && !flags.Contains(T12id) )
                {
                    Triangle T1 = arTriList[T12id];
                    if (T1.P1 > 3 && T1.P2 > 3 && T1.P3 > 3 && !CheckLineSegment(T.P1, T.P2, Exterior_USet, Interior_USet, Interface_USet))
                    {
                        flags.Add(T12id);
                        pending.Push(T12id);
                    }
                }

                if (T23id >= 0 && !flags.Contains(T23id) )
                {
                    Triangle T1 = arTriList[T23id];
                    if (T1.P1 > 3 && T1.P2 > 3 && T1.P3 > 3 && !CheckLineSegment(T.P2, T.P3, Exterior_USet, Interior_USet, Interface_USet))
                    {
                        flags.Add(T23id);
                        pending.Push(T23id);
                    }
                }

                if (T31id >= 0 && !flags.Contains(T31id) )
                {
                    Triangle T1 = arTriList[T31id];
                    if (T1.P1 > 3 && T1.P2 > 3 && T1.P3 > 3 && !CheckLineSegment(T.P3, T.P1, Exterior_USet, Interior_USet, Interface_USet))
                    {
                        flags.Add(T31id);
                        pending.Push(T31id);
                    }
                }
            }
            
        }
        /// <summary>
        /// Copies materials from another mesh given as material triangles. For each source triangle
        /// it finds a triangle of this mesh under one of up to four sample points and floods the
        /// source's dictionary through that triangle's closed area. Source triangles earlier in the
        /// list win, because triangles already assigned are skipped as targets.
        /// </summary>
        public void AssignFromAnotherMaterialsMesh(List<MaterialsOnlyMeshTriangle> arMaterials)
        {
            if (Points.UpperBound() < 0 || Triangles == null)
                return;

            Triangle T;

            /* this creates new list structures for the triangles. */
            List<Triangle> arTriList = new List<Triangle>();
            List<int> arTriRegionID = new List<int>();
            arTriList.Capacity = this.Points.Count;
            arTriRegionID.Capacity = this.Points.Count;

            this.InitFastTriangles(arTriList, arTriRegionID, out T);

            /* create a boundary list */
            List< Tuple<int, int >> Exterior_USet,
                Interior_USet, 
                Interface_USet;
            this.GetExteriorInterfaceInteriorBoundaries(out Exterior_USet, out Interior_USet, out Interface_USet);

            T = this.Triangles;

            // Shared by all PropagateAssignment calls below; it holds list indices of triangles
            // already given a dictionary.
            HashSet<int> doneFlags = new HashSet<int>(Points.Count);

            for (int i = 0; i < arMaterials.Count; i++)
            {
                MaterialsOnlyMeshTriangle matTri = arMaterials[i];
                // The corner lists repeat the first two corners, so index offsets + 2 stays in
                // range for every offset and each triple is three consecutive corners.
                double[] x = new double[] { matTri.p1.X, matTri.p2.X, matTri.p3.X, matTri.p1.X, matTri.p2.X };
                double[] y = new double[] { matTri.p1.Y, matTri.p2.Y, matTri.p3.Y, matTri.p1.Y, matTri.p2.Y };

                double x0, y0;
                bool foundTri = false;
                // Offset -1 samples the centroid; offsets 0 to 2 are used only if no free triangle
                // contains an earlier sample.
                for (int offsets = -1; offsets < 3; offsets++)
                {
                    if ( offsets == -1)
                    {
                        x0 = (x[0] + x[1] + x[2]) / 3.0;
                        y0 = (y[0] + y[1] + y[2]) / 3.0;
                    }
                    else
                    {
                        // Each sample is halfway from the doubled corner to the midpoint of the
                        // other two. Example: corners (0,0), (4,0), (0,4) give centroid (4/3,
                        // 4/3), then (1,2), (1,1) and (2,1).
                        x0 = (x[offsets] + x[offsets + 1] + 2.0 * x[offsets + 2]) / 4.0;
                        y0 = (y[offsets] + y[offsets + 1] + 2.0 * y[offsets + 2]) / 4.0;
                    }

                    for (int j = 0; j < arTriList.Count; j++)
                    {
                        // Triangles already assigned and exterior triangles are skipped, so a
                        // sample landing in a filled area tries the next sample instead.
                        if (!doneFlags.Contains(j) && !arTriList[j].exterior)
                        {
                            T = arTriList[j];
                            if (BCGeometry.InsideTriangle(
                                Points[T.P1].X, Points[T.P1].Y, 
                                Points[T.P2].X, Points[T.P2].Y, 
                                Points[T.P3].X, Points[T.P3].Y, 
                                x0, y0, BCGeometry.eBCEdgeFlags.NOT_EXTERIOR))
                            {
                                // The first free triangle containing the sample takes this
                                // source's materials and spreads them through its closed area.
                                this.PropagateAssignment(j, matTri.valid_materials, arTriList, doneFlags,
                                    Exterior_USet, Interior_USet, Interface_USet);
                                foundTri = true;
                                break;
                            }
                        }
                    }

                    if (foundTri)
                        break;
                }
            }


            // Fast ids are reset before listeners hear of the change.
            ResetFastTriangles();
            this.MaterialAssignmentChanged?.Invoke();
        }

        /// <summary>
        /// Copies materials from another mesh region by region: for each region of this mesh, finds
        /// a source triangle under a sample point and gives its dictionary to every triangle of the
        /// region. Samples are tried in order: centroid of the region's largest triangle, the three
        /// halfway points of that triangle, then the centroid of each triangle in the region.
        /// </summary>
        public void AssignFromAnotherMaterialsMesh(MaterialsMeshNode secondMesh)
        {
            List<List<Triangle>> arRegionTriangles = new List<List<Triangle>>();
            this.GetAllTrianglesAsRegions(arRegionTriangles);

            // The source is read as a flat list of its interior triangles with their dictionaries.
            secondMesh.GetTrianglesAndMaterials(out List<MaterialsOnlyMeshTriangle> arMats);

            for (int r = 0; r < arRegionTriangles.Count; r++)
            {
                /* for each region find the centroid of the triangle with the largest area */
                List<Triangle> triList = arRegionTriangles[r];
                Triangle maxAreaTriangle = null;
                // Starting at 0 means a region whose triangles all have zero or negative area gets
                // no sample and keeps its materials.
                double maxArea = 0;
                double regionCenterX, regionCenterY;

                for (int i = 0; i < triList.Count; i++)
                {
                    Triangle T = triList[i];
                    double area = BCGeometry.TriangleArea(
                        Points[T.P1].X, Points[T.P1].Y,
                        Points[T.P2].X, Points[T.P2].Y,
                        Points[T.P3].X, Points[T.P3].Y);
                    if (area > maxArea)
                    {
                        maxArea = area;
                        maxAreaTriangle = T;
                    }
                }

                if (maxAreaTriangle != null)
                {
                    regionCenterX = (Points[maxAreaTriangle.P1].X + 
                        Points[maxAreaTriangle.P2].X + 
                        Points[maxAreaTriangle.P3].X) / 3.0;
                    regionCenterY = (Points[maxAreaTriangle.P1].Y + 
                        Points[maxAreaTriangle.P2].Y + 
                        Points[maxAreaTriangle.P3].Y) / 3.0;

                    // Returns the index of the first source triangle containing the sample, or -1.
                    int arMatInd = FindPointInsideTriangle(regionCenterX, regionCenterY, arMats);
                    if (arMatInd == -1)
                    {
                        double[] x = new double[] { Points[maxAreaTriangle.P1].X, 
                            Points[maxAreaTriangle.P2].X, Points[maxAreaTriangle.P3].X, 
                            Points[maxAreaTriangle.P1].X, Points[maxAreaTriangle.P2].X };
                        double[] y = new double[] { Points[maxAreaTriangle.P1].Y, 
                            Points[maxAreaTriangle.P2].Y, Points[maxAreaTriangle.P3].Y, 
                            Points[maxAreaTriangle.P1].Y, Points[maxAreaTriangle.P2].Y };

                        // Same halfway points as in the list overload: each lies halfway between
                        // one corner and the midpoint of the other two.
                        for (int offsets = 0; offsets < 3; offsets++)
                        {
                            regionCenterX = (x[offsets] + x[offsets + 1] + 2.0 * x[offsets + 2]) / 4.0;
                            regionCenterY = (y[offsets] + y[offsets + 1] + 2.0 * y[offsets + 2]) / 4.0;
                            arMatInd = FindPointInsideTriangle(regionCenterX, regionCenterY, arMats);
                            if (arMatInd != -1)
                                break;
                        }

                        if (arMatInd == -1)
                        {
                            /* still haven't found it. check all triangles */
                            for (int i = 0; i < triList.Count; i++)
                            {
                                Triangle T = triList[i];
                                regionCenterX = (Points[T.P1].X + Points[T.P2].X + Points[T.P3].X) / 3.0;
                                regionCenterY = (Points[T.P1].Y + Points[T.P2].Y + Points[T.P3].Y) / 3.0;
                                arMatInd = FindPointInsideTriangle(regionCenterX, regionCenterY, arMats);
                                if (arMatInd != -1)
                                    break;
                            }
                        }
                    }

                    // When no sample hits a source triangle the region keeps its current
                    // materials.
                    if (arMatInd != -1)
                    {
                        /* assign this material to this members triangle regions */
                        ReferencedStageDictionary<PropertyData> valid_materials = arMats[arMatInd].valid_materials;
                        for (int i = 0; i < triList.Count; i++)
                            triList[i].setStageDictionary(valid_materials);

                    }
                }
            }

            // Raised after every region has been visited, whether or not any material changed.
            this.MaterialAssignmentChanged?.Invoke();
        }

        /// <summary>
        /// Returns the index of the first material triangle containing (x, y), or -1. A padded
        /// bounding-box test skips most triangles before the exact test.
        /// </summary>
        public int FindPointInsideTriangle(double x, double y, List<MaterialsOnlyMeshTriangle> arMaterials)
        {
            // The padding comes from this mesh's bounding rectangle, not from the triangles being
            // searched.
            double ep = BCGeometry.GetEpsilon(bound_rect.TopLeft(), bound_rect.BottomRight());
            double left = x - ep, right = x + ep, top = y + ep, bottom = y - ep;
            for (int i = 0; i < arMaterials.Count; i++)
            {
                MaterialsOnlyMeshTriangle matTri = arMaterials[i];
                // A triangle is skipped when all three corners lie beyond the padded point on one
                // side.
                if (right < matTri.p1.X && right < matTri.p2.X && right < matTri.p3.X ||
                    left > matTri.p1.X && left > matTri.p2.X && left > matTri.p3.X ||
                    top < matTri.p1.Y && top < matTri.p2.Y && top < matTri.p3.Y ||
                    bottom > matTri.p1.Y && bottom > matTri.p2.Y && bottom > matTri.p3.Y)
                    continue; /* does not contain the triange */

                if (BCGeometry.InsideTriangle(matTri.p1, matTri.p2, matTri.p3, new LORRAVIA2DPoint(x, y), BCGeometry.eBCEdgeFlags.NOT_EXTERIOR))
                    return i;
            }
            return -1;
        }
        #endregion

        #region Assign Material Property
        /// <summary>
        /// Returns the smallest non-negative integer not yet used as a value in propIDDictionary.
        /// Example: values {0, 1, 3} give 2.
        /// </summary>
        private int GetNextUniqueMatID()
        {
            int i = 0;
            while (propIDDictionary.ContainsValue(i))
                i++;
            return i;
        }

        /// <summary>
        /// Assigns mat at the point stored by GetContextMenu; see SetMaterialAtPoint for the
        /// result.
        /// </summary>
        public bool SetMaterialAtEditingPoint(PropertyData mat, ref string strError, Stage stage, bool propagate = true)
        {
            return SetMaterialAtPoint(EditingPoint, mat, ref strError, stage, propagate);
        }

        /// <summary>
        /// Assigns mat to the closed region containing pt at the given stage and raises
        /// MaterialAssignmentChanged when that succeeds. Returns false without change on an
        /// unmeshed mesh or when the helper refuses; strError then holds a message for some
        /// refusals.
        /// </summary>
        public bool SetMaterialAtPoint(LORRAVIA2DPoint pt, PropertyData mat, ref string strError, Stage stage, bool propagate)
        {
            if (Points.Count == 0) return false; /* we haven't been meshed yet. */

            bool ret = setMaterialAtPointHelper(pt, mat, ref strError, stage, propagate);
            if (ret)
                MaterialAssignmentChanged?.Invoke(); /* let everyone know that we've been updated */
            return ret;
        }

        /// <summary>
        /// Picks the closed region under pt and sets mat on all its triangles at stage, subject to
        /// rules. A mesh with one region may be reassigned but not excavated. Non-excavated
        /// material in a non-excavated region is replaced directly. Refilling an excavated region
        /// or excavating any region first checks region connectivity, and a refusal sets strError
        /// for those cases.
        /// </summary>
        protected bool setMaterialAtPointHelper(LORRAVIA2DPoint pt, PropertyData mat, 
            ref string strError, Stage stage, bool propagate)
        {
            // Padding scaled to the mesh's bounding rectangle, used for the quick rejection of
            // triangles far from pt.
            double ep = BCGeometry.GetEpsilon(bound_rect.TopLeft(), bound_rect.BottomRight());
            double left = pt.X - ep, right = pt.X + ep, top = pt.Y + ep, bottom = pt.Y - ep;

            List<List<Triangle>> arRegionTriangles = new List<List<Triangle>>();
            this.GetAllTrianglesAsRegions(arRegionTriangles);
            // A property named "No Material" means excavation; the name is compared, not the
            // object.
            bool addOnlyMode = mat.Name == "No Material";

            // With a single region every triangle shares it, so excavating would clear the whole
            // model and is refused; any other material replaces it unless already set.
            if ( arRegionTriangles.Count == 1 )
            {
                if (addOnlyMode)
                {
                    strError = "Cannot excavate the whole model";
                    return false;
                }

                var regionTriangles = arRegionTriangles[0];

                if (regionTriangles.Count == 0)
                    return false;

                // The first triangle's material at this stage stands for the region; if it already
                // is mat nothing changes and false is returned.
                PropertyData curMatProp = regionTriangles[0].getPropertyAt(stage);
                if (mat == curMatProp)
                    return false;

                for (int i = 0; i < regionTriangles.Count; i++)
                {
                    regionTriangles[i].setPropertyAt(stage, mat, propagate);
                }

                return true;
            }

            int target_r = -1;
            PropertyData target_mat = null;
            // break leaves only the triangle loop, so when pt is found in more than one region the
            // last one is kept.
            for (int r = 0; r < arRegionTriangles.Count; r++)
            {
                List<Triangle> regionTriangles = arRegionTriangles[r];
                LORRAVIA2DPoint pt1 = new LORRAVIA2DPoint();
                LORRAVIA2DPoint pt2 = new LORRAVIA2DPoint();
                LORRAVIA2DPoint pt3 = new LORRAVIA2DPoint();

                for (int t = 0; t < regionTriangles.Count; t++)
                {
                    Triangle T = regionTriangles[t];
                    pt1.Set(Points[T.P1].X, Points[T.P1].Y);
                    pt2.Set(Points[T.P2].X, Points[T.P2].Y);
                    pt3.Set(Points[T.P3].X, Points[T.P3].Y);
                    // A triangle whose three corners all lie beyond the padded point on one side
                    // cannot contain it.
                    if ((right < pt1.X && right < pt2.X && right < pt3.X) ||
                        (left > pt1.X && left > pt2.X && left > pt3.X) ||
                        (top < pt1.Y && top < pt2.Y && top < pt3.Y) ||
                        (bottom > pt1.Y && bottom > pt2.Y && bottom > pt3.Y))
                        continue;

                    if (BCGeometry.InsideTriangle(pt1, pt2, pt3, pt,
                        BCGeometry.eBCEdgeFlags.NOT_EXTERIOR))
                    {
                        target_r = r;
                        // The material of the triangle hit stands for the whole region.
                        target_mat = T.getPropertyAt(stage);
                        break;
                    }
                }
            }

            if (target_r == -1)
                return false;

            // Setting the same material again is reported as no change.
            if (target_mat == mat )
                return false;

            // Replacing one non-excavated material by another needs no connectivity check.
            if (addOnlyMode == false &&
                !((target_mat as MaterialProperty).isExcavated))
            {
                List<Triangle> regionTriangles = arRegionTriangles[target_r];
                for (int i = 0; i < regionTriangles.Count; i++)
                {
                    regionTriangles[i].setPropertyAt(stage, mat, propagate);
                }

                return true;
            }
            else
            {
                /* need to check if it is okay to remove this region */
                if ( GetNumFastElements() > 0 )
                    RemoveFastGetElement();
                // The connectivity helpers below use m_fast_element_id as a region index into
                // arRegionTriangles, so this call must run before them.
                mark_all_triangles_regions_as_fast_id(arRegionTriangles);

                /* look for eligible candidates for filling */
                if (!addOnlyMode)
                {
                    List<Triangle> regionTriangles = arRegionTriangles[target_r];
                    // Refilling an excavated region is allowed only if it touches non-excavated
                    // material across a flagged edge.
                    bool merge_ok = false;

                    for (int i = 0; i < regionTriangles.Count; i++)
                    {
                        Triangle T = regionTriangles[i];
                        // Only edges with both end nodes flagged are checked; the first edge with
                        // non-excavated material on the other side is enough.
                        if (!merge_ok && Points[T.P1].flag && Points[T.P2].flag)
                        {
                            merge_ok = this.find_material_on_other_side(T, T.E1);
                        }
                        if (!merge_ok && Points[T.P2].flag && Points[T.P3].flag)
                        {
                            merge_ok = this.find_material_on_other_side(T, T.E2);
                        }
                        if (!merge_ok && Points[T.P3].flag && Points[T.P1].flag)
                        {
                            merge_ok = this.find_material_on_other_side(T, T.E3);
                        }
                        if (merge_ok)
                            break;
                    }

                    if (merge_ok) /* lets loop through the regionTriangles and see if we can fill the model's hole */
                    {
                        // touches_external is not used here; only the list of neighbouring
                        // excavated regions matters.
                        List<int> connected_materials = new List<int>();
                        this.find_all_connected_excavated_regions(arRegionTriangles, target_r, connected_materials, out bool touches_external);
                        merge_ok = true;
                        for (int i = 0; i < connected_materials.Count; i++)
                        {
                            List<int> ignore = new List<int>();
                            ignore.Add(target_r);
                            // Each neighbouring excavated region must still reach the mesh's
                            // outside through excavated regions without passing through the region
                            // being filled; one failure refuses the fill.
                            if (!recursively_check_excavated_area_touches_external(arRegionTriangles, connected_materials[i], ignore))
                            {
                                merge_ok = false;
                                break;
                            }
                        }

                        // Every neighbouring excavated region keeps a path outside, so the region
                        // is filled with mat.
                        if (merge_ok)
                        {
                            for (int i = 0; i < regionTriangles.Count; i++)
                            {
                                regionTriangles[i].setPropertyAt(stage, mat, propagate);
                            }

                            return true;
                        }
                        else /* we warn the user */
                        {
                            strError = "Cannot excavate this region as it would create discontinuity in the model's assignment";
                            return false;
                        }
                    }
                    else /* warn the user that they cannot assign the material here. we warn the user */
                    {
                        // No flagged edge of the region borders non-excavated material, so filling
                        // it is refused.
                        strError = "Cannot assign material in this region because it is not attached to other assigned regions";

                        return false;
                    }
                }
                else
                {
                    /* remove this region if we can. */

                    List<Triangle> regionTriangles = arRegionTriangles[target_r];
                    // Excavation is possible only if some flagged boundary edge of the region has
                    // no non-excavated material on its other side, that is excavated, exterior or
                    // missing.
                    bool potentialChanges = false;

                    for (int i = 0; i < regionTriangles.Count; i++)
                    {
                        Triangle T = regionTriangles[i];
                        bool isExterior;
                        // isExterior is not read; only whether the edge is a boundary edge
                        // matters.
                        if (!potentialChanges && Points[T.P1].flag && Points[T.P2].flag &&
                            this.IsBoundaryEdge(T.P1, T.P2, true, out isExterior))
                        {
                            potentialChanges = !find_material_on_other_side(T, T.E1);
                        }
                        if (!potentialChanges && Points[T.P2].flag && Points[T.P3].flag &&
                            this.IsBoundaryEdge(T.P2, T.P3, true, out isExterior))
                        {
                            potentialChanges = !find_material_on_other_side(T, T.E2);
                        }
                        if (!potentialChanges && Points[T.P3].flag && Points[T.P1].flag &&
                            this.IsBoundaryEdge(T.P3, T.P1, true, out isExterior))
                        {
                            potentialChanges = !find_material_on_other_side(T, T.E3);
                        }
                        if (potentialChanges)
                            break;
                    }

                    // When no such edge exists the region is surrounded by non-excavated material
                    // and excavation is refused in the else branch.
                    if (potentialChanges)
                    {
                        // Counts non-excavated regions other than the target, judged by each
                        // region's first triangle at this stage.
                        int nonExcavatedCount = 0;
                        for (int i = 0; i < arRegionTriangles.Count; i++)
                        {
                            if (i != target_r)
                            {
                                List<Triangle> onRegionTris = arRegionTriangles[i];

                                if ( onRegionTris.Count > 0 &&  
                                    !((onRegionTris[0].getPropertyAt(stage) as MaterialProperty).isExcavated)  )
                                    nonExcavatedCount++;

                            }
                        }

                        if (nonExcavatedCount == 0)
                        {
                            strError = "Cannot excavate entire area";
                            return false;
                        }

                        // Non-excavated regions directly across the target's flagged boundary
                        // edges.
                        List<int> connected_materials = new List<int>();
                        this.find_all_connected_nonexcavated_regions(arRegionTriangles, target_r,
                            connected_materials);

                        if ( connected_materials.Count == 0 )
                        {
                            strError = "Cannot excavate entire area";
                            return false;
                        }

                        // The first neighbour in the list that is non-excavated at this stage is
                        // used as the start of the search.
                        int randomUnexcavatedRegionIndex = -1;
                        for (int i = 0; i < connected_materials.Count; i++)
                        {
                            List<Triangle> connectedTris = arRegionTriangles[connected_materials[i]];
                            if (connectedTris.Count > 0  && 
                                !(( connectedTris[0].getPropertyAt(stage) as MaterialProperty).isExcavated  ) )
                            {
                                randomUnexcavatedRegionIndex = connected_materials[i];
                                break;
                            }
                        }

                        if (randomUnexcavatedRegionIndex == -1)
                        {
                            strError = "Cannot excavate entire area";
                            return false;
                        }

                        List<int> all_connected = new List<int>();
                        List<int> ignore = new List<int>();
                        ignore.Add(target_r);
                        // Collects every non-excavated region reachable from the start without
                        // passing through the target, which starts in the ignore list.
                        this.recursively_find_all_connected_nonexcavated_regions( arRegionTriangles,
                            randomUnexcavatedRegionIndex, ignore, all_connected );

                        // All remaining non-excavated regions are still joined without the target,
                        // so it can be excavated. Example: regions 1 and 2 touching each other
                        // give a chain of 2 and pass; if they meet only through the target the
                        // chain is 1 and the request is refused.
                        if (all_connected.Count == nonExcavatedCount )
                        {
                            for (int i = 0; i < regionTriangles.Count; i++)
                            {
                                regionTriangles[i].setPropertyAt(stage, mat, propagate);
                            }

                            return true;
                        }
                        else
                        {
                            strError = "Cannot excavate this region as it would create discontinuity in the model's material assignment";
                            return false;
                        }
                    }
                    else
                    {
                        // No flagged boundary edge of the region opens to excavated or missing
                        // material.
                        strError = "Cannot excavate this region as it would create discontinuity in the model's material assignment";
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the triangle across edge E from T exists, is not exterior and is not
        /// excavated. The edge's Head and Tail each give a triangle; whichever is not T is the
        /// other side.
        /// </summary>
        protected bool find_material_on_other_side(Triangle T, TEdge E )
        {
            Triangle Tout = E.Head.T;
            Triangle Tin = E.Tail.T;
            if (Tout == T)
            {
                if (Tin == null || Tin.exterior == true) return false;
                return !((Tin.getPropertyAt() as MaterialProperty)).isExcavated;
            }
            else
            {
                if (Tout == null || Tout.exterior == true) return false;
                return !((Tout.getPropertyAt() as MaterialProperty)).isExcavated;
            }
        }

        /// <summary>
        /// Adds to arConnected the region index of each non-excavated triangle across a flagged
        /// boundary edge of region target_r, skipping the target and repeats. Region indices are
        /// read from m_fast_element_id, so mark_all_triangles_regions_as_fast_id must have run
        /// first.
        /// </summary>
        protected void find_all_connected_nonexcavated_regions(
            List<List<Triangle>> arRegionTriangles, int target_r,
            List<int> arConnected )
        {
            List<Triangle> regionTriangles = arRegionTriangles[target_r]; 
            for (int i = 0; i < regionTriangles.Count; i++)
            {
                Triangle T = regionTriangles[i];
                bool isExterior;
                if (Points[T.P1].flag && Points[T.P2].flag && 
                    this.IsBoundaryEdge(T.P1, T.P2, true, out isExterior))
                {
                    Triangle triA = this.find_triangle_on_other_side(T, T.E1);
                    bool excavated = triA != null && (triA.getPropertyAt() as MaterialProperty).isExcavated;
                    // The Contains check keeps arConnected free of repeats.
                    if (triA != null && excavated == false && triA.m_fast_element_id != target_r && !arConnected.Contains(triA.m_fast_element_id))
                        arConnected.Add(triA.m_fast_element_id);
                }
                if (Points[T.P2].flag && Points[T.P3].flag && 
                    this.IsBoundaryEdge(T.P2, T.P3, true, out isExterior))
                {
                    Triangle triB = this.find_triangle_on_other_side(T, T.E2);
                    bool excavated = triB != null && (triB.getPropertyAt() as MaterialProperty).isExcavated;
                    if (triB != null && excavated == false && triB.m_fast_element_id != target_r && !arConnected.Contains(triB.m_fast_element_id))
                        arConnected.Add(triB.m_fast_element_id);
                }
                if (Points[T.P3].flag && Points[T.P1].flag && 
                    this.IsBoundaryEdge(T.P3, T.P1, true, out isExterior))
                {
                    Triangle triC = this.find_triangle_on_other_side(T, T.E3);
                    bool excavated = triC != null && (triC.getPropertyAt() as MaterialProperty).isExcavated;
                    if (triC != null && excavated == false && triC.m_fast_element_id != target_r && !arConnected.Contains(triC.m_fast_element_id))
                        arConnected.Add(triC.m_fast_element_id);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over non-excavated regions starting at start_r. Each visited region
        /// goes into both arIgnore and arAllConnectChain, so regions are not visited twice and the
        /// target placed in arIgnore by the caller is never crossed.
        /// </summary>
        protected void recursively_find_all_connected_nonexcavated_regions(
            List<List<Triangle>> arRegionTriangles, int start_r,
            List<int> arIgnore, List<int> arAllConnectChain)
        {
            arIgnore.Add(start_r);
            arAllConnectChain.Add(start_r);

            List<int> myconnected = new List<int>();
            this.find_all_connected_nonexcavated_regions( arRegionTriangles, start_r,
                myconnected);

            // Drops neighbours already ignored; arConnected has no repeats, so removing the first
            // match is enough.
            for (int i = 0; i < arIgnore.Count; i++)
            {
                int findval = arIgnore[i];
                int index = myconnected.FindIndex(a => a == findval);
                if (index != -1)
                {
                    myconnected.RemoveAt(index);
                    if (myconnected.Count == 0)
                        break;
                }
            }

            // The recursion depth grows with the length of the chain of connected regions.
            for (int i = 0; i < myconnected.Count; i++)
            {
                int C = myconnected[i];
                if (!arIgnore.Contains(C) && !arAllConnectChain.Contains(C))
                {
                    this.recursively_find_all_connected_nonexcavated_regions( 
                        arRegionTriangles, C, arIgnore, arAllConnectChain);
                }
            }
        }

        /// <summary>
        /// Same scan as find_all_connected_nonexcavated_regions but keeps excavated neighbours
        /// instead, and sets touches_external when a flagged boundary edge has no triangle across
        /// it.
        /// </summary>
        protected void find_all_connected_excavated_regions(
            List<List<Triangle>> arRegionTriangles, int target_r,
            List<int> arConnected, out bool touches_external )
        {
            touches_external = false;
            List<Triangle> regionTriangles = arRegionTriangles[target_r];
            for (int i = 0; i < regionTriangles.Count; i++)
            {
                Triangle T = regionTriangles[i];
                bool isExterior;
                if (Points[T.P1].flag && Points[T.P2].flag && 
                    this.IsBoundaryEdge(T.P1, T.P2, true, out isExterior))
                {
                    Triangle triA = this.find_triangle_on_other_side(T, T.E1);
                    // A missing triangle across the edge means the region borders the mesh's
                    // outside.
                    if (triA == null)
                        touches_external = true;
                    bool excavated = triA != null && (triA.getPropertyAt() as MaterialProperty).isExcavated;
                    if (triA != null && excavated == true && triA.m_fast_element_id != target_r && !arConnected.Contains(triA.m_fast_element_id))
                        arConnected.Add(triA.m_fast_element_id);
                }
                if (Points[T.P2].flag && Points[T.P3].flag && 
                    this.IsBoundaryEdge(T.P2, T.P3, true, out isExterior))
                {
                    Triangle triB = this.find_triangle_on_other_side(T, T.E2);
                    if (triB == null)
                        touches_external = true;
                    bool excavated = triB != null && (triB.getPropertyAt() as MaterialProperty).isExcavated;
                    if (triB != null && excavated == true && triB.m_fast_element_id != target_r && !arConnected.Contains(triB.m_fast_element_id))
                        arConnected.Add(triB.m_fast_element_id);
                }
                if (Points[T.P3].flag && Points[T.P1].flag &&
                    this.IsBoundaryEdge(T.P3, T.P1, true, out isExterior))
                {
                    Triangle triC = this.find_triangle_on_other_side(T, T.E3);
                    if (triC == null)
                        touches_external = true;
                    bool excavated = triC != null && (triC.getPropertyAt() as MaterialProperty).isExcavated;
                    if (triC != null && excavated == true && triC.m_fast_element_id != target_r && !arConnected.Contains(triC.m_fast_element_id))
                        arConnected.Add(triC.m_fast_element_id);

                }
            }
        }

        /// <summary>
        /// Returns true when start_r or any excavated region reachable from it, without entering
        /// regions in arIgnore, has a boundary edge with nothing across. arIgnore grows during the
        /// walk and is shared by the recursive calls, so each region is checked once.
        /// </summary>
        private bool recursively_check_excavated_area_touches_external( 
            List<List<Triangle>> arRegionTriangles, int start_r, List<int> arIgnore )
        {
            List<int> myconnected = new List<int>();
            this.find_all_connected_excavated_regions(arRegionTriangles, start_r,
                myconnected, out bool test );

            // Stops at the first region found to border the outside.
            if (test)
                return true;

            for (int i = 0; i < arIgnore.Count; i++)
            {
                int findval = arIgnore[i];
                int index = myconnected.FindIndex(a => a == findval);
                if (index != -1)
                {
                    myconnected.RemoveAt(index);
                    if (myconnected.Count == 0)
                        break;
                }
            }

            // start_r is ignored only from here on, after its own neighbours were filtered.
            arIgnore.Add(start_r);
            for (int i = 0; i < myconnected.Count; i++)
            {
                int C = myconnected[i];
                if (!arIgnore.Contains(C))
                {
                    if (this.recursively_check_excavated_area_touches_external(
                    arRegionTriangles, C, arIgnore) == true)
                        return true;
                }
            }

            return false;
        }
        #endregion
    }
}
