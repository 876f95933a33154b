using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using Mesh = devDept.Eyeshot.Entities.Mesh;

namespace LORRAVIA
{
    /// <summary>
    /// A query that can be used to probe along a polyline.
    /// </summary>
    public class PolylineQueryNode : LineQueryBase
    {
        #region Enums and Constants

        /// <summary>
        /// The method by which the sample points used in the query will be generated.
        /// </summary>
        public enum SampleType
        {
            /// <summary>
            /// The method by which the sample points used in the query will be generated.
            /// </summary>
            [DescriptionWithFileLabel("Evenly spaced", "EVENLY_SPACED")]
            EVENLY_SPACED,
            /// <summary>
            /// The method by which the sample points used in the query will be generated.
            /// </summary>
            [DescriptionWithFileLabel("Vertices", "VERTICES")]
            VERTICES,
            /// <summary>
            /// The method by which the sample points used in the query will be generated.
            /// </summary>
            [DescriptionWithFileLabel("Evenly spaced per segment", "EVENLY_SPACED_PER_SEGMENT")]
            EVENLY_SPACED_PER_SEGMENT
        }

        #endregion

        private DistanceMetric _distanceMetric;

        /// <summary>
        /// Event emmitted when the user requests that the labels associated with this query node be displayed.
        /// 
        /// See <see cref="SuggestEvaluateLabels"/>.
        /// </summary>
        public EventHandler EvaluateLabels;
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="uid">The unique identifier.</param>
        /// <param name="name">The user-facing name.</param>
        /// <param name="vertices">The vertices defining the polyline.
        ///     These should be unique, but are not strictly required to be.</param>
        /// <param name="sampleGenerationLocation">The sample generation location.</param>
        /// <param name="numSamples">The number samples.</param>
        /// <param name="label">The label.</param>
        /// <param name="graph">The graph.</param>
        /// <param name="resultMaterial">The result material.</param>
        /// <param name="initializeLater">if set to <c>true</c> [initialize later].</param>
        /// <param name="polylineParams">The parameters associated with this polyline, used to produce visualizations
        ///     that are as similar as possible to what the user expected.</param>
        public PolylineQueryNode(string uid,
            string name,
            IReadOnlyList<Point3D> vertices,
            SampleType sampleGenerationLocation,
            int numSamples,
            LabelModel label,
            CAD3DGraph graph,
            int resultMaterial,
            bool initializeLater,
            PolylineParameters polylineParams = null)
            : this(uid, name, vertices, sampleGenerationLocation, numSamples, graph, resultMaterial, initializeLater, polylineParams)
        {
        }


        /// <summary>
        /// Determines if this query node requires an associated label.
        /// </summary>
        public bool RequiresLabels { get; protected set; } = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="uid">The unique identifier.</param>
        /// <param name="name">The user-facing name.</param>
        /// <param name="vertices">The vertices defining the polyline.
        ///     These should be unique, but are not strictly required to be.</param>
        /// <param name="sampleGenerationLocation">The sample generation location.</param>
        /// <param name="numSamples">The number samples.</param>
        /// <param name="graph">The graph.</param>
        /// <param name="resultMaterial">The result material.</param>
        /// <param name="initializeLater">if set to <c>true</c> [initialize later].</param>
        /// <param name="polylineParams">The parameters associated with this polyline, used to produce visualizations
        ///     that are as similar as possible to what the user expected.</param>
        public PolylineQueryNode(string uid,
                    string name,
                    IReadOnlyList<Point3D> vertices,
                    SampleType sampleGenerationLocation,
                    int numSamples,
                    CAD3DGraph graph,
                    int resultMaterial,
                    bool initializeLater,
                    PolylineParameters polylineParams = null)
            : base(uid, name, vertices, (LabelModel)null, graph, resultMaterial, false, initializeLater)
        {
            FileLabel = "PolylineQueryNode";

            // With fewer than two vertices there is no segment to space samples along, so the mode
            // falls back to vertices whatever was requested.
            if (1 < vertices.Count)
            {
                SampleGenerationLocation = sampleGenerationLocation;
            }
            else
            {
                SampleGenerationLocation = SampleType.VERTICES;
            }
            NumSamples = numSamples;
            // Starts empty; it is filled only by generateSampleLocations, so callers read an empty
            // list until the first intersection runs.
            SampleLocations = new List<Tuple<Point3D, IList<int>>>();
            // Point distance means evenly spaced samples are merged with the polyline's own
            // vertices, so every vertex is also sampled.
            _distanceMetric = DistanceMetric.POINT_DISTANCE;

            PolylineParams = polylineParams;

        }

        /// <summary>
        /// Gets the parameters associated with this polyline,
        ///     used to produce visualizations that are as similar as 
        ///     possible to what the user expected.
        /// </summary>
        public PolylineParameters PolylineParams { get; private set; }

        /// <summary>
        /// Update the geometry of this polyline.
        /// 
        /// Convenience method for updating the geometry and
        /// the parameters with one click.
        /// </summary>
        /// <param name="newVertices"></param>
        /// <param name="newParams"></param>
        /// <param name="intersetWithMesh"></param>
        public void UpdateGeometry(List<Point3D> newVertices,
            PolylineParameters newParams,
            bool intersetWithMesh)
        {
            // Geometry is replaced before the parameters and before sampling, so the new samples
            // come from the new vertices.
            UpdateGeometry(newVertices);
            PolylineParams = newParams;
            if (intersetWithMesh)
            {
                IntersectWithMesh();
            } else
            {
                IntersectWithBoundingVolume();
            }
        }

        /// <summary>
        /// Gets or sets the method used to generate the sample locations.
        /// </summary>
        public virtual SampleType SampleGenerationLocation { get; set; }
        /// <summary>
        /// Gets or sets the number of samples.
        /// </summary>
        public virtual int NumSamples { get; set; }

        /// <summary>
        /// Gets a <see cref="PolylineQuerySettings"/> that contain the settings for this query. 
        /// </summary>
        /// <returns></returns>
        public PolylineQuerySettings getSettings()
        {
            // Built fresh from the current outline and fields on every call, so a change to
            // NumSamples or the mode shows up on the next query without any other step.
            return new PolylineQuerySettings(_outline, SampleGenerationLocation, NumSamples, _distanceMetric);
        }

        /// <summary>
        /// This method can be called by the user to look to
        /// the associated parent query to evaluate the
        /// labels associated with this node, if that other node
        /// is able to.
        /// </summary>
        public void SuggestEvaluateLabels()
        {
            EvaluateLabels?.Invoke(this, null);
        }

        /// <summary>
        /// Discrtize the result, with the given sample locations and result location.
        ///
        /// NOTE: We may not support this method in the future...If we
        /// need more/different settings for rediscretization, we should
        /// use a modification of this class for that purpose.
        /// </summary>
        /// <param name="sampletype"></param>
        /// <param name="num"></param>
        public virtual void Rediscretize(SampleType sampletype, int num)
        {
            SampleGenerationLocation = sampletype;
            NumSamples = num;
            // Sampling is rerun at once so the points and labels match the new type and count.
            IntersectWithMesh();
        }

        /// <summary>
        /// Gets the sample locations of the results and the elements to which they belong.
        /// </summary>
        public IList<Tuple<Point3D, IList<int>>> SampleLocations
        {
            get;
            private set;
        }

        /// <summary>
        /// Sets the sample locations.
        /// 
        /// NOTE: The order of the given samples must correspond to the order of the sample locations, when evaluated from the result.
        /// </summary>
        /// <param name="samples">The sample locations of the query.</param>
        public void SetSampleLocations(List<Tuple<Point3D, IList<int>>> samples)
        {
            // The list is taken as given, not copied, and its order must match the order of the
            // result values.
            SampleLocations = samples;
        }

        /// <summary>
        /// Sets appropriate data members concerning the intersection of the polyline with an FE mesh.
        /// </summary>
        public override void IntersectWithMesh()
        {
            // Generate sample locations for this query
            generateSampleLocations();
            
            // Display the sample points, and update associated entities
            Entity.Vertices = SampleLocations.Select(sample => sample.Item1).ToArray();
            // Regen is needed after the vertices are replaced or the displayed points stay stale.
            Entity.Regen(0);

            // Determine which elements are associated with each query, and update labels appropriately
            Mesh mesh_for_checking = Geometer.ConvertToMesh(BoundingVolume);
            mesh_for_checking.Regen(0);

            // Without an FE mesh the samples are still shown, but each element list stays empty.
            if (FEMesh != null)
            {
                
                // Holds the 1-based ids of the elements found for the previous sample, used as the
                // seed for the next search.
                List<int> current_elements_found_in = new List<int>();
                for (int i = 0; i < SampleLocations.Count; i++)
                {
                    Point3D sample = SampleLocations[i].Item1;
                    int element_containing = -1;
                    GeometricContainment gc = GeometricContainment.EXTERIOR;

                    // Samples outside the bounding volume skip every element search and get no
                    // elements.
                    if (Geometer.InsideMesh(sample, mesh_for_checking) != GeometricContainment.EXTERIOR)
                    {                        
                        // This is done after the mesh test to avoid planar results when the FE mesh has a higher dimension than the query
                        // This is an optimization to search the elements from the last query first (although it's not always elements of the last
                        //  sample here...this is a HACK), rather than globally.
                        foreach (int elem in current_elements_found_in)
                        {
                            // Stored ids are 1-based while the mesh accessors take 0-based
                            // indices, hence the minus one here and the plus one when storing.
                            Mesh el_mesh = FEMesh.GetMeshEntityForFElement(elem - 1);
                            GeometricContainment could_be = Geometer.InsideMesh(sample, el_mesh);
                            if (could_be != GeometricContainment.EXTERIOR)
                            {
                                element_containing = elem;
                                gc = could_be;
                                break;
                            }
                        }
                        
                        if (element_containing == -1)
                        {
                            // If not found in the directly simple search
                            // Try a *slightly* broader, but still constrained search (the neighbors of the elements found in the last sample have non-zero probability
                            // of containing this sample)
                            HashSet<int> possible_neighboring_elements = new HashSet<int>();
                            foreach (int elem in current_elements_found_in)
                            {
                                foreach (int neighbor in FEMesh.GetElementsConnectedToElement(elem - 1))
                                {
                                    possible_neighboring_elements.Add(neighbor + 1);
                                }
                            }
                            foreach (int elem in possible_neighboring_elements)
                            {
                                Mesh el_mesh = FEMesh.GetMeshEntityForFElement(elem - 1);
                                GeometricContainment could_be = Geometer.InsideMesh(sample, el_mesh);
                                if (could_be != GeometricContainment.EXTERIOR)
                                {
                                    element_containing = elem;
                                    gc = could_be;
                                    break;
                                }
                            }
                        }
                        
                        // Walks element by element along the segment from the previous sample, so
                        // it only runs when there is a previous sample and a seed element.
                        if (element_containing == -1 && 0 < i && 0 < current_elements_found_in.Count)
                        {   // If not found, search for all elements intersecting the current query segment
                            // (if this query is not found, then it's more likely that we'll have to search for it everywhere)
                            Segment3D seg = new Segment3D(SampleLocations[i - 1].Item1, sample);
                            // Only the first seed element starts the walk; the loop ends when no
                            // neighbour takes the segment further (el becomes -1).
                            int el = current_elements_found_in[0];
                            while (0 < el && element_containing == -1)
                            {
                                IReadOnlyList<int> neighbors = FEMesh.GetElementsConnectedToElement(el - 1);
                                el = -1;
                                foreach (int elem in neighbors)
                                {
                                    // This neighbour index is already 0-based, so it is passed
                                    // without adjusting.
                                    Mesh mesh = FEMesh.GetMeshEntityForFElement(elem);
                                    Point3D test1 = new Point3D(seg.P0.X, seg.P0.Y, seg.P0.Z);
                                    Point3D test2 = new Point3D(sample.X, sample.Y, sample.Z);
                                    Geometer.clipLineSegmentToConvexPolyhedron(
                                        ref test1,
                                        ref test2,
                                        mesh,
                                        out bool twopoint);

                                    // A null test1 means the segment misses this element.
                                    bool clipOccurred = test1 != null;
                                    // The clip counts only if it has non-zero length or has moved
                                    // off the segment start, so an element that only touches the
                                    // current start point does not stall the walk.
                                    if (clipOccurred && (2.220446049250313e-16 <
                                            Point3D.DistanceSquared(test1, test2)
                                            || 2.220446049250313e-16 <
                                            Point3D.DistanceSquared(test1, seg.P0)))
                                    {   // This mesh is intersected by the query line
                                        double t1 = seg.Project(test1);
                                        double t2 = seg.Project(test2);

                                        // Both clip ends must lie on the remaining segment, in
                                        // parameter range 0 to 1, for the walk to move forward.
                                        if (0 <= t1 && t1 <= 1 && 0 <= t2 && t2 <= 1)
                                        {
                                            el = elem + 1;
                                            if (t1 < t2)
                                            {
                                                // The segment start moves to the far clip point, so
                                                // the next pass searches past this element.
                                                seg.P0 = test2;
                                            }
                                            else
                                            {
                                                seg.P0 = test1;
                                            }

                                            // Once the start point reaches the sample, the element
                                            // it last crossed holds the sample.
                                            if (2.220446049250313e-16 > seg.P0.DistanceTo(seg.P1))
                                            {
                                                element_containing = el;
                                                gc = Geometer.InsideMesh(sample, mesh);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // A linear scan over every element; it is the slowest path and runs only
                        // when the local searches fail.
                        if (element_containing == -1)
                        {
                            // If all else fails, search everywhere
                            for (int elem = 0; elem < FEMesh.Elements.Count; elem++)
                            {
                                Mesh el_mesh = FEMesh.GetMeshEntityForFElement(elem);
                                GeometricContainment could_be = Geometer.InsideMesh(sample, el_mesh);
                                if (could_be != GeometricContainment.EXTERIOR)
                                {
                                    element_containing = elem + 1;
                                    gc = could_be;
                                    break;
                                }
                            }
                        }
                    }
                    // The seed list is rebuilt for every sample, so a sample with no element
                    // leaves the next sample without seeds and sends it to the wide search.
                    current_elements_found_in.Clear();
                    if (-1 != element_containing)
                    {
                        current_elements_found_in.Add(element_containing);
                        // A point on a face is shared by neighbouring elements, so all of them
                        // that contain it are recorded with the sample.
                        if (gc == GeometricContainment.BOUNDARY)
                        {
                            // This point is on a face - check neighbors to see if they're
                            // also on a face containing this query.
                            foreach (int neighbor in FEMesh.GetElementsConnectedToElement(element_containing - 1))
                            {
                                Mesh neighbor_el_mesh = FEMesh.GetMeshEntityForFElement(neighbor);
                                GeometricContainment could_be = Geometer.InsideMesh(sample, neighbor_el_mesh);
                                if (could_be != GeometricContainment.EXTERIOR)
                                {
                                    current_elements_found_in.Add(neighbor + 1);
                                }
                            }
                        }
                    } // end if Any are found
                    foreach (int elem in current_elements_found_in)
                    {
                        // Appends to the list made in generateSampleLocations, which starts empty
                        // for each sample.
                        SampleLocations[i].Item2.Add(elem);
                    }
                }
            }

            // Raised even when there is no FE mesh, so listeners always see the new samples.
            GeometryUpdated?.Invoke(this, null);
        }
        /// <summary>
        /// Sets appropriate data members concerning the intersection of the polyline with the bounding
        /// volume of the hybrid mesh
        /// </summary>
        public override void IntersectWithBoundingVolume()
        {
            // Generate sample locations for this query
            generateSampleLocations();

            // Display the sample points
            Entity.Vertices = SampleLocations.Select(sample => sample.Item1).ToArray();
            Entity.Regen(0);

            GeometryUpdated?.Invoke(this, null);
        }

        /// <summary>
        /// Gets the the total length/distance along the given polyline.
        /// That is, the total length from the first to the last vertex.
        /// </summary>
        /// <param name="vertices"></param>
        /// <returns></returns>
        public static double getTotalLength(IReadOnlyList<Point3D> vertices)
        {
            double toRtn = 0.0;
            // An empty or one-vertex list gives 0.
            if (0 < vertices.Count)
            {
                int maxOrig = vertices.Count - 1;
                for (int i = 0; i < maxOrig; i++)
                {
                    toRtn += vertices[i].DistanceTo(vertices[i + 1]);
                }
            }
            return toRtn;
        }
        /// <summary>
        /// Gets the the total length/distance along this polyline.
        /// That is, the total length from the first to the last vertex.
        /// </summary>
        /// <returns></returns>
        public double getTotalLength()
        {
            return getTotalLength(_outline);
        }

        /// <summary>
        /// Gets the total (resulting) number of query locations.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static int getTotalNumSamples(PolylineQuerySettings settings)
        {
            int toRtn = 0;

            switch (settings.SampleGenerationLocation)
            {
                case SampleType.EVENLY_SPACED:
                    {
                        toRtn = getAllEvenlySpacedSampleLocations(settings).Count;
                        break;
                    }
                case SampleType.VERTICES:
                    {
                        toRtn = settings.Vertices.Count;
                        break;
                    }
                case SampleType.EVENLY_SPACED_PER_SEGMENT:
                    {
                        if (0 < settings.Vertices.Count)
                        {
                            // Each segment gives its start plus NumSamples interior points, and
                            // the last vertex adds one. Example: 3 vertices and 2 samples give
                            // 3*2+1 = 7.
                            toRtn = (1 + settings.NumSamples) * (settings.Vertices.Count - 1) + 1;
                        }
                        break;
                    }
            }
            return toRtn;
        }
        /// <summary>
        /// Gets the total (resulting) number of query locations.
        /// </summary>
        /// <returns></returns>
        public int getTotalNumSamples()
        {
            return getTotalNumSamples(getSettings());
        }

        /// <summary>
        /// Gets the the locations sampled from this polyline according to the given settings.
        /// </summary>
        /// <param name="settings"></param>
        public static List<Point3D> getSampleLocations(PolylineQuerySettings settings)
        {
            List<Point3D> toRtn = new List<Point3D>();

            if (SampleType.EVENLY_SPACED == settings.SampleGenerationLocation)
            {
                IList<Tuple<double, Point3D>> locs = getAllEvenlySpacedSampleLocations(settings);
                for (int i = 0; i < locs.Count; i++)
                {
                    toRtn.Add(locs[i].Item2);
                }
            }
            else
            {
                int total_n_samples = getTotalNumSamples(settings);

                if (0 < total_n_samples)
                {
                    // Always include endpoints (start and end)
                    toRtn.Add(settings.Vertices[0]);
                    // Index i runs over the interior points only; the first and last are added
                    // outside the loop.
                    for (int i = 1; i < total_n_samples - 1; i++)
                    {
                        Point3D loc = null;
                        switch (settings.SampleGenerationLocation)
                        {
                            case SampleType.VERTICES:
                                {
                                    loc = settings.Vertices[i];
                                    break;
                                }
                            case SampleType.EVENLY_SPACED_PER_SEGMENT:
                                {
                                    // For 2 samples per segment, i = 4 falls in segment 4/3 = 1 at
                                    // t = (4%3)/3 = 1/3.
                                    int seg_indx = i / (settings.NumSamples + 1);
                                    double t = (i % (settings.NumSamples + 1)) / (settings.NumSamples + 1.0);
                                    loc = (1.0 - t) * settings.Vertices[seg_indx] + t * settings.Vertices[seg_indx + 1];
                                    break;
                                }
                        }
                        if (null != loc)
                        {
                            toRtn.Add(loc);
                        }
                    }

                    // Always include endpoints (start and end)
                    if (1 < total_n_samples)
                    {
                        // Skipped when the total is 1, so a single vertex is not added twice.
                        toRtn.Add(settings.Vertices.Last());
                    }
                }
            }

            return toRtn;
        }
        /// <summary>
        /// Generates the sample locations.
        /// </summary>
        public virtual void generateSampleLocations()
        {
            // Clear all existing sample locations
            SampleLocations.Clear();
            // Labels are rebuilt on every call, so label objects from earlier runs are dropped,
            // along with their ids.
            Labels.Clear();
            foreach (Point3D sample in getSampleLocations(getSettings()))
            {
                SampleLocations.Add(Tuple.Create(sample, (IList<int>)new List<int>()));
            }

            // Generate new labels if required.
            if (RequiresLabels && SampleLocations.Any())
            {
                for (int i = 0; i < SampleLocations.Count; i++)
                {
                    // Each label keeps its sample index, so labels follow the order of
                    // SampleLocations.
                    LineQueryLabelModel lqlm = new LineQueryLabelModel(Guid.NewGuid().ToString(), SampleLocations[i].Item1, this, i);
                    Labels.Add(lqlm);
                }
            }
        }

        /// <summary>
        /// Gets the evenly spaced sample locations.
        /// 
        /// Noting that these will possibly not be the same as the vertices of the polyline.
        /// (If too many samples are requested, an error is introduced wherein locations are not guaranteed
        /// to snap to the original vertice locations.)
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static IList<Tuple<double, Point3D>> getEvenlySpacedSampleLocations(PolylineQuerySettings settings)
        {
            IList<Tuple<double, Point3D>> toRtn = null;
            if (SampleType.EVENLY_SPACED == settings.SampleGenerationLocation)
            {
                toRtn = new List<Tuple<double, Point3D>>(); 
                double cumulativeDist = 0.0;
                double positionNextVert = 0.0;
                if (1 < settings.Vertices.Count)
                {
                    positionNextVert = settings.Vertices[0].DistanceTo(settings.Vertices[1]);
                }

                double totalLength = getTotalLength(settings.Vertices);
                int seg = 0;

                for (int i = 0; i < settings.NumSamples; i++)
                {
                    // Samples include both ends: with 5 samples over a length of 8, they sit at 0,
                    // 2, 4, 6 and 8. A NumSamples of 1 divides by zero here.
                    double dist_of_sample = totalLength * i / (settings.NumSamples - 1.0);
                    
                    // The tolerance stops the last sample from stepping past the final segment
                    // when rounding puts it just beyond the total length.
                    while (cumulativeDist + positionNextVert - dist_of_sample < -1.490116119385e-08)
                    {
                        cumulativeDist += positionNextVert;
                        seg++;
                        positionNextVert = settings.Vertices[seg].DistanceTo(settings.Vertices[seg + 1]);
                    }
                    Point3D pt;
                    
                    // Gives the fraction along the current segment. A zero-length segment divides
                    // by zero, which is why the vertices should be unique.
                    double t = (dist_of_sample - cumulativeDist) / positionNextVert;
                    pt = (1.0 - t) * settings.Vertices[seg] + t * settings.Vertices[seg + 1];
                    
                    toRtn.Add(Tuple.Create(dist_of_sample, pt));
                }
            }
            return toRtn;
        }

        /// <summary>
        /// Gets the evenly spaced sample locations.
        /// 
        /// Noting that these will possibly not be the same as the vertices of the polyline.
        /// (If too many samples are requested, an error is introduced wherein locations are not guaranteed
        /// to snap to the original vertice locations.)
        /// </summary>
        /// <returns></returns>
        public IList<Tuple<double, Point3D>> generateEvenlySpacedSampleLocations()
        {
            return getEvenlySpacedSampleLocations(getSettings());
        }

        /// <summary>
        /// Gets the evenly spaced sample locations + locations along the polyline segments.
        /// 
        /// NOTE: This will include duplicates.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public static IList<Tuple<double, Point3D>> getAllEvenlySpacedSampleLocations(PolylineQuerySettings settings)
        {
            IList<Tuple<double, Point3D>> toRtn = null;
            if (SampleType.EVENLY_SPACED == settings.SampleGenerationLocation)
            {
                IList<Tuple<double, Point3D>> evenlySpaced = getEvenlySpacedSampleLocations(settings);
                // With the path distance metric only the evenly spaced points are returned; with
                // point distance the polyline vertices are merged in.
                switch (settings.DistanceMetric)
                {
                    case DistanceMetric.PATH_DISTANCE:
                        {
                            toRtn = evenlySpaced;
                            break;
                        }
                    case DistanceMetric.POINT_DISTANCE:
                        {
                            toRtn = getSampleLocationsFromOriginalPolyline(evenlySpaced, settings.Vertices);
                            break;
                        }
                }
            }

            return toRtn;
        }

        /// <summary>
        /// Gets the all evenly spaced sample locations.
        /// 
        /// NOTE: This will include duplicates.
        /// </summary>
        /// <returns></returns>
        public IList<Tuple<double, Point3D>> generateAllEvenlySpacedSampleLocations()
        {
            return getAllEvenlySpacedSampleLocations(getSettings());
        }

        /// <summary>
        /// Produces the sample locations that include the locations of the vertices
        /// and the corresponding distance along the polyline.
        /// </summary>
        /// <param name="evenlySpacedLocs"></param>
        /// <param name="vertices"></param>
        /// <returns></returns>
        protected static IList<Tuple<double, Point3D>> getSampleLocationsFromOriginalPolyline(
            IList<Tuple<double, Point3D>> evenlySpacedLocs,
            IReadOnlyList<Point3D> vertices)
        {
            IList<Tuple<double, Point3D>> toRtn = new List<Tuple<double, Point3D>>();

            int evenly_space_idx = 1, max_evenly_space = evenlySpacedLocs.Count,
                vert_i = 1, max_vert = vertices.Count;
            double distAlongPoly = 0.0;

            // Assumes at least one evenly spaced location; index 0 is read without a check.
            toRtn.Add(evenlySpacedLocs[0]);
            while (evenly_space_idx < max_evenly_space
                || vert_i < max_vert)
            {
                double statusOfEven = double.MaxValue;
                if (evenly_space_idx < max_evenly_space)
                {
                    statusOfEven = evenlySpacedLocs[evenly_space_idx].Item1;
                }
                double statusOfVert = double.MaxValue;
                if (vert_i < max_vert)
                {
                    // Distance along the polyline to the next vertex, measured from the last
                    // vertex added.
                    statusOfVert = distAlongPoly + vertices[vert_i - 1].DistanceTo(vertices[vert_i]);
                }

                if (statusOfEven < statusOfVert - 2.220446049250313e-16)
                {
                    toRtn.Add(evenlySpacedLocs[evenly_space_idx]);
                    evenly_space_idx++;
                }
                else if (Math.Abs(statusOfEven - statusOfVert) <= 2.220446049250313e-16)
                {
                    toRtn.Add(evenlySpacedLocs[evenly_space_idx]);
                    evenly_space_idx++;
                    vert_i++;
                    distAlongPoly = statusOfVert;
                }
                else
                {
                    toRtn.Add(Tuple.Create(statusOfVert, vertices[vert_i]));
                    vert_i++;
                    distAlongPoly = statusOfVert;
                }
            }
            return toRtn;
        }

        /// <summary>
        /// Adds the locations from the original polyline.
        /// 
        /// This automatically sets the order according to distance along the queried polyline.
        /// </summary>
        /// <param name="evenlySpacedLocs"></param>
        /// <returns></returns>
        protected IList<Tuple<double, Point3D>> addSampleLocationsFromOriginalPolyline(
                    IList<Tuple<double, Point3D>> evenlySpacedLocs)
        {
            return getSampleLocationsFromOriginalPolyline(evenlySpacedLocs, _outline);
        }
    }
}
