/*
 * Holds every slip-surface generation setting for a model, starting as an ellipsoid cuckoo search
 * with optimization on and a medium depth of search. The generation method picks search or taper.
 * The surface type and search method become compute-file names through their enum file labels, and
 * get_use_surface_altering_for_compute_file combines the optimization flag with the surface type.
 * fromXML and toXML mirror each other key by key: the depth of search is stored as its file label
 * plus four counts, and each 3D point is split into X, Y and Z keys.
 */
using devDept.Geometry;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// How slip surfaces are generated: by a search (cuckoo, grid, particle swarm or auto refine)
    /// of surfaces of a type, or by tapering at a depth of search; the limits a surface must meet
    /// (elevation, depth, volume, weight), the surface optimization and the weak layer options.
    /// Everything here is written to the compute file.
    /// </summary>
    public class SurfaceOptions : PropertyChangedRaiser, IXMLConvertible
    {
        #region Enumerations
        /// <summary>
        /// Search is pinned to 0 and Taper follows as 1; IsAutomaticSearching tests for
        /// SURFACE_GEN_SEARCH alone, so any member added here would count as not searching.
        /// </summary>
        public enum eSurfaceGenerationMethod
        {
            [DescriptionWithFileLabel("Search", "Search")]
            SURFACE_GEN_SEARCH = 0,
            [DescriptionWithFileLabel("Taper", "Taper")]
            SURFACE_GEN_TAPER
        }

        /// <summary>
        /// The surface shapes; the file label is the name the compute file gives the shape.
        /// </summary>
        public enum SurfaceType
        {
            /// <summary>
            /// ELLIPSOID is 0 and the rest follow in declaration order, so this order fixes each
            /// shape's number; inserting a member shifts the numbers of the ones after it.
            /// </summary>
            [DescriptionWithFileLabel("Ellipsoidal", "ellipsoid")]
            ELLIPSOID = 0,
            [DescriptionWithFileLabel("Spherical", "sphere")]
            SPHERE,
            [DescriptionWithFileLabel("Non-Spherical (NURBS)", "nurb")]
            NURB,
            [DescriptionWithFileLabel("Multi-Planar", "multiplanar")]
            MULTIPLANAR,
            [DescriptionWithFileLabel("Multi-Planar Conglomerate", "multiplanar_conglomerate")]
            MULTIPLANAR_CONGLOMERATE,
            [DescriptionWithFileLabel("Wedge", "wedge")]
            WEDGE
        }

        /// <summary>
        /// The search methods; the file label is the name the compute file gives the method.
        /// </summary>
        public enum SearchMethod
        {
            /// <summary>
            /// By their order after CUCKOO_SEARCH, GRID is 1, PARTICLE_SWARM_SEARCH is 2 and
            /// AUTO_REFINE is 3.
            /// </summary>
            [DescriptionWithFileLabel("Cuckoo Search", "cuckoo")]
            CUCKOO_SEARCH = 0,
            [DescriptionWithFileLabel("Grid Search", "grid")]
            GRID,
            [DescriptionWithFileLabel("Particle Swarm Search", "particle_swarm")]
            PARTICLE_SWARM_SEARCH,
            [DescriptionWithFileLabel("Auto Refine Search", "auto_refine")]
            AUTO_REFINE
        }

        /// <summary>
        /// Density of the grid a surface is converted to for optimization: 5 x 5, 7 x 7 or 9 x 9.
        /// </summary>
        public enum GridResolutionType
        {
            /// <summary>
            /// COARSE, MEDIUM and HIGH are 0, 1 and 2; conversion_grid_resolution starts at MEDIUM.
            /// </summary>
            [DescriptionWithFileLabel("Coarse", "Coarse")]
            COARSE = 0,
            [DescriptionWithFileLabel("Medium", "Medium")]
            MEDIUM,
            [DescriptionWithFileLabel("High", "High")]
            HIGH
        }

        /// <summary>
        /// How surfaces meet the weak layers; the file label is written to the compute file.
        /// </summary>
        public enum WeakLayerHandling
        {
            /// <summary>
            /// With a single member, AUTOMATIC is the only named value weak_layer_handling can
            /// take.
            /// </summary>
            [DescriptionWithFileLabel("Automatic", "automatic")]
            AUTOMATIC = 0
        }
        #endregion Enumerations

        public SurfaceOptions()
        {
            // Starts with the medium preset so that SelectedDepthOfSearch is set before
            // readDepthOfSearch or toXML read its FileLabel and counts; the property has no other
            // default.
            SelectedDepthOfSearch = new MediumDepthOfSearch();
        }

        #region Generation
        /// <summary>
        /// The defaults give a cuckoo search of ellipsoidal surfaces; the three properties are
        /// independent, so surfaceType and method keep their values while tapering is selected.
        /// </summary>
        public eSurfaceGenerationMethod SurfaceGenerationMethod { get; set; } = eSurfaceGenerationMethod.SURFACE_GEN_SEARCH;
        public SurfaceType surfaceType { get; set; } = SurfaceType.ELLIPSOID;
        public SearchMethod method { get; set; } = SearchMethod.CUCKOO_SEARCH;

        /// <summary>
        /// Surfaces are searched for automatically, rather than tapered.
        /// </summary>
        public bool IsAutomaticSearching
        {
            get { return SurfaceGenerationMethod == eSurfaceGenerationMethod.SURFACE_GEN_SEARCH; }
        }

        public string surfaceTypeToComputeString()
        {
            // GetEnumFileLabel gives the second string of the member's attribute, so ELLIPSOID
            // gives ellipsoid and MULTIPLANAR_CONGLOMERATE gives multiplanar_conglomerate.
            return EnumViewConverter.GetEnumFileLabel(surfaceType);
        }

        public string searchMethodToComputeString()
        {
            // AUTO_REFINE gives auto_refine; changing a second label changes what this returns,
            // while the first, descriptive string has no effect on it.
            return EnumViewConverter.GetEnumFileLabel(method);
        }

        public bool composite_surfaces { get; set; }

        /// <summary>
        /// Holds one of the four presets that readDepthOfSearch matches by file label; its four
        /// counts are stored as separate keys next to the label.
        /// </summary>
        public ITaperDepthOfSearch SelectedDepthOfSearch { get; set; }
        public bool FindMultipleFailureSurfaces { get; set; }
        #endregion Generation

        #region Cuckoo search
        /// <summary>
        /// Cuckoo defaults: 500 iterations over 50 nests, reject ratios of 0.9 and 0.1, and a seed
        /// of 1. Because the seed is a fixed value, the same settings give the same seed each run.
        /// </summary>
        public int cuckoo_max_iterations { get; set; } = 500;
        public int cuckoo_num_nests { get; set; } = 50;
        public int cuckoo_random_seed { get; set; } = 1;
        public double cuckoo_max_reject_ratio { get; set; } = 0.9;
        public double cuckoo_min_reject_ratio { get; set; } = 0.1;
        public bool cuckoo_is_search_region { get; set; }
        /// <summary>
        /// Each search region point starts at the origin and is stored through writePoint even
        /// while cuckoo_is_search_region is false, so it survives a save and load.
        /// </summary>
        public Point3D cuckoo_sr_p1 { get; set; } = new Point3D();
        public Point3D cuckoo_sr_p2 { get; set; } = new Point3D();
        #endregion Cuckoo search

        #region Grid search
        public double grid_radius_increment { get; set; } = 10;
        #endregion Grid search

        #region Particle swarm search
        /// <summary>
        /// Particle swarm defaults match the cuckoo defaults of 500 iterations and 50 members; its
        /// region points use the same three-key storage.
        /// </summary>
        public int pswrm_max_iterations { get; set; } = 500;
        public int pswrm_num_particles { get; set; } = 50;
        public bool pswrm_is_search_region { get; set; }
        public Point3D pswrm_sr_p1 { get; set; } = new Point3D();
        public Point3D pswrm_sr_p2 { get; set; } = new Point3D();
        /// <summary>
        /// The multi-modal settings start at a radius span of 0.1, 10 for pswrm_max_num_mins and
        /// 2.0 for pswrm_max_fs; toXML writes them whatever pswrm_is_multi_modal holds.
        /// </summary>
        public bool pswrm_is_multi_modal { get; set; }
        public double pswrm_radius_span { get; set; } = 0.1;
        public int pswrm_max_num_mins { get; set; } = 10;
        public double pswrm_max_fs { get; set; } = 2.0;
        #endregion Particle swarm search

        #region Auto refine search
        /// <summary>
        /// Auto refine starts at 10 for each of its four counts.
        /// </summary>
        public int autorefine_max_iterations { get; set; } = 10;
        public int autorefine_nx { get; set; } = 10;
        public int autorefine_ny { get; set; } = 10;
        public int autorefine_num_surf { get; set; } = 10;
        #endregion Auto refine search

        #region Optimization
        /// <summary>
        /// Surface optimization alters the surfaces found, towards a lower factor of safety.
        /// </summary>
        public bool is_optimization { get; set; } = true;
        /// <summary>
        /// Optimization defaults: a medium grid, 1500 iterations, a tolerance of 0.0001 and a
        /// concave angle of 0.0.
        /// </summary>
        public GridResolutionType conversion_grid_resolution { get; set; } = GridResolutionType.MEDIUM;
        public int optimize_max_iteration { get; set; } = 1500;
        public double optimize_iteration_tol { get; set; } = 0.0001;
        public double optimize_max_concave_angle { get; set; } = 0.0;

        public bool optimization_is_on()
        {
            // Reports the flag alone, for any surface type;
            // get_use_surface_altering_for_compute_file is the variant that also excludes wedges.
            return is_optimization;
        }

        /// <summary>
        /// Surface altering is asked of the engine only for the searched shapes that can be
        /// altered; a wedge is made of planes and is never altered.
        /// </summary>
        public bool get_use_surface_altering_for_compute_file()
        {
            // For example, with the flag on, an ELLIPSOID gives true and a WEDGE gives false; with
            // the flag off, every type gives false.
            return is_optimization && surfaceType != SurfaceType.WEDGE;
        }
        #endregion Optimization

        #region Limits
        /// <summary>
        /// Each limit is a flag and a value under separate keys, so a value set while its flag is
        /// off is still saved and loaded; all values start at 0.
        /// </summary>
        public bool is_min_elevation { get; set; }
        public double min_elevation { get; set; }
        public bool is_max_elevation { get; set; }
        public double max_elevation { get; set; }
        public bool is_min_depth { get; set; }
        public double min_depth { get; set; }
        public bool is_max_depth { get; set; }
        public double max_depth { get; set; }
        public bool is_min_volume { get; set; }
        public double min_volume { get; set; }
        public bool is_max_volume { get; set; }
        public double max_volume { get; set; }
        public bool is_min_weight { get; set; }
        public double min_weight { get; set; }
        public bool is_max_weight { get; set; }
        public double max_weight { get; set; }
        #endregion Limits

        #region Weak layers
        /// <summary>
        /// Weak layers start inactive, with automatic handling and no extrapolation.
        /// </summary>
        public bool weak_layers_active { get; set; }
        public WeakLayerHandling weak_layer_handling { get; set; } = WeakLayerHandling.AUTOMATIC;
        public bool weak_layer_extrapolate { get; set; }
        #endregion Weak layers

        #region XML
        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            // Reads each key with the current value as the second argument, in the same order
            // toXML writes them; the key strings here and in toXML must stay identical for a saved
            // value to come back.
            SurfaceGenerationMethod = x.Item("SurfaceGenerationMethod", SurfaceGenerationMethod);
            surfaceType = x.Item("surfaceType", surfaceType);
            method = x.Item("method", method);
            composite_surfaces = x.Item("composite_surfaces", composite_surfaces);
            FindMultipleFailureSurfaces = x.Item("FindMultipleFailureSurfaces", FindMultipleFailureSurfaces);
            // Delegated so that the preset object can be replaced before its four counts are read
            // into it.
            readDepthOfSearch(x);
            cuckoo_max_iterations = x.Item("cuckoo_max_iterations", cuckoo_max_iterations);
            cuckoo_num_nests = x.Item("cuckoo_num_nests", cuckoo_num_nests);
            cuckoo_random_seed = x.Item("cuckoo_random_seed", cuckoo_random_seed);
            cuckoo_max_reject_ratio = x.Item("cuckoo_max_reject_ratio", cuckoo_max_reject_ratio);
            cuckoo_min_reject_ratio = x.Item("cuckoo_min_reject_ratio", cuckoo_min_reject_ratio);
            cuckoo_is_search_region = x.Item("cuckoo_is_search_region", cuckoo_is_search_region);
            // Points are rebuilt from three keys each, with the current coordinates as the
            // fallback arguments.
            cuckoo_sr_p1 = readPoint(x, "cuckoo_sr_p1", cuckoo_sr_p1);
            cuckoo_sr_p2 = readPoint(x, "cuckoo_sr_p2", cuckoo_sr_p2);
            grid_radius_increment = x.Item("grid_radius_increment", grid_radius_increment);
            pswrm_max_iterations = x.Item("pswrm_max_iterations", pswrm_max_iterations);
            pswrm_num_particles = x.Item("pswrm_num_particles", pswrm_num_particles);
            pswrm_is_search_region = x.Item("pswrm_is_search_region", pswrm_is_search_region);
            pswrm_sr_p1 = readPoint(x, "pswrm_sr_p1", pswrm_sr_p1);
            pswrm_sr_p2 = readPoint(x, "pswrm_sr_p2", pswrm_sr_p2);
            pswrm_is_multi_modal = x.Item("pswrm_is_multi_modal", pswrm_is_multi_modal);
            pswrm_radius_span = x.Item("pswrm_radius_span", pswrm_radius_span);
            pswrm_max_num_mins = x.Item("pswrm_max_num_mins", pswrm_max_num_mins);
            pswrm_max_fs = x.Item("pswrm_max_fs", pswrm_max_fs);
            autorefine_max_iterations = x.Item("autorefine_max_iterations", autorefine_max_iterations);
            autorefine_nx = x.Item("autorefine_nx", autorefine_nx);
            autorefine_ny = x.Item("autorefine_ny", autorefine_ny);
            autorefine_num_surf = x.Item("autorefine_num_surf", autorefine_num_surf);
            is_optimization = x.Item("is_optimization", is_optimization);
            conversion_grid_resolution = x.Item("conversion_grid_resolution", conversion_grid_resolution);
            optimize_max_iteration = x.Item("optimize_max_iteration", optimize_max_iteration);
            optimize_iteration_tol = x.Item("optimize_iteration_tol", optimize_iteration_tol);
            optimize_max_concave_angle = x.Item("optimize_max_concave_angle", optimize_max_concave_angle);
            is_min_elevation = x.Item("is_min_elevation", is_min_elevation);
            min_elevation = x.Item("min_elevation", min_elevation);
            is_max_elevation = x.Item("is_max_elevation", is_max_elevation);
            max_elevation = x.Item("max_elevation", max_elevation);
            is_min_depth = x.Item("is_min_depth", is_min_depth);
            min_depth = x.Item("min_depth", min_depth);
            is_max_depth = x.Item("is_max_depth", is_max_depth);
            max_depth = x.Item("max_depth", max_depth);
            is_min_volume = x.Item("is_min_volume", is_min_volume);
            min_volume = x.Item("min_volume", min_volume);
            is_max_volume = x.Item("is_max_volume", is_max_volume);
            max_volume = x.Item("max_volume", max_volume);
            is_min_weight = x.Item("is_min_weight", is_min_weight);
            min_weight = x.Item("min_weight", min_weight);
            is_max_weight = x.Item("is_max_weight", is_max_weight);
            max_weight = x.Item("max_weight", max_weight);
            weak_layers_active = x.Item("weak_layers_active", weak_layers_active);
            weak_layer_handling = x.Item("weak_layer_handling", weak_layer_handling);
            weak_layer_extrapolate = x.Item("weak_layer_extrapolate", weak_layer_extrapolate);
        }

        /// <summary>
        /// The depth of search is found by its file label (an unknown one keeps the current);
        /// the fixed presets ignore the parameters they don't let change.
        /// </summary>
        private void readDepthOfSearch(XObjectElement x)
        {
            // The current preset's label is passed as the second argument, so if it comes back,
            // the search below finds the same kind of preset.
            string label = x.Item("SelectedDepthOfSearch", SelectedDepthOfSearch.FileLabel);
            // Fresh instances are built on each call, so a match replaces the current object, and
            // the counts read next start from the new preset's values, not the old ones.
            ITaperDepthOfSearch[] depths = { new CoarseDepthOfSearch(), new MediumDepthOfSearch(), new FineDepthOfSearch(), new UserDefinedDepthOfSearch() };
            // Array.Find returns the first preset whose label equals the one read, or null when
            // none does; in that case ?? keeps the current preset.
            SelectedDepthOfSearch = System.Array.Find(depths, d => d.FileLabel == label) ?? SelectedDepthOfSearch;
            // The four counts are assigned only after the preset is chosen, so they land on the
            // object that stays selected.
            SelectedDepthOfSearch.NumDisplayedSurfaces = x.Item("NumDisplayedSurfaces", SelectedDepthOfSearch.NumDisplayedSurfaces);
            SelectedDepthOfSearch.NumberOfSearchTeams = x.Item("NumberOfSearchTeams", SelectedDepthOfSearch.NumberOfSearchTeams);
            SelectedDepthOfSearch.NumberOfInitialSurfaces = x.Item("NumberOfInitialSurfaces", SelectedDepthOfSearch.NumberOfInitialSurfaces);
            SelectedDepthOfSearch.SurfaceAlteringIterations = x.Item("SurfaceAlteringIterations", SelectedDepthOfSearch.SurfaceAlteringIterations);
        }

        private static Point3D readPoint(XObjectElement x, string name, Point3D current)
        {
            // For the name cuckoo_sr_p1, the keys are cuckoo_sr_p1X, cuckoo_sr_p1Y and
            // cuckoo_sr_p1Z, each read with the matching current coordinate as its second
            // argument.
            return new Point3D(x.Item(name + "X", current.X), x.Item(name + "Y", current.Y), x.Item(name + "Z", current.Z));
        }

        private static void writePoint(XObjectElement x, string name, Point3D p)
        {
            // Uses the same name-plus-axis keys that readPoint reads.
            x.Item(name + "X", p.X);
            x.Item(name + "Y", p.Y);
            x.Item(name + "Z", p.Z);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("SurfaceGenerationMethod", SurfaceGenerationMethod);
            x.Item("surfaceType", surfaceType);
            x.Item("method", method);
            x.Item("composite_surfaces", composite_surfaces);
            x.Item("FindMultipleFailureSurfaces", FindMultipleFailureSurfaces);
            // Only the preset's file label identifies it; readDepthOfSearch maps the label back to
            // one of the four preset classes, then reads the four counts that follow into that
            // instance.
            x.Item("SelectedDepthOfSearch", SelectedDepthOfSearch.FileLabel);
            x.Item("NumDisplayedSurfaces", SelectedDepthOfSearch.NumDisplayedSurfaces);
            x.Item("NumberOfSearchTeams", SelectedDepthOfSearch.NumberOfSearchTeams);
            x.Item("NumberOfInitialSurfaces", SelectedDepthOfSearch.NumberOfInitialSurfaces);
            x.Item("SurfaceAlteringIterations", SelectedDepthOfSearch.SurfaceAlteringIterations);
            x.Item("cuckoo_max_iterations", cuckoo_max_iterations);
            x.Item("cuckoo_num_nests", cuckoo_num_nests);
            x.Item("cuckoo_random_seed", cuckoo_random_seed);
            x.Item("cuckoo_max_reject_ratio", cuckoo_max_reject_ratio);
            x.Item("cuckoo_min_reject_ratio", cuckoo_min_reject_ratio);
            x.Item("cuckoo_is_search_region", cuckoo_is_search_region);
            writePoint(x, "cuckoo_sr_p1", cuckoo_sr_p1);
            writePoint(x, "cuckoo_sr_p2", cuckoo_sr_p2);
            x.Item("grid_radius_increment", grid_radius_increment);
            x.Item("pswrm_max_iterations", pswrm_max_iterations);
            x.Item("pswrm_num_particles", pswrm_num_particles);
            x.Item("pswrm_is_search_region", pswrm_is_search_region);
            writePoint(x, "pswrm_sr_p1", pswrm_sr_p1);
            writePoint(x, "pswrm_sr_p2", pswrm_sr_p2);
            x.Item("pswrm_is_multi_modal", pswrm_is_multi_modal);
            x.Item("pswrm_radius_span", pswrm_radius_span);
            x.Item("pswrm_max_num_mins", pswrm_max_num_mins);
            x.Item("pswrm_max_fs", pswrm_max_fs);
            x.Item("autorefine_max_iterations", autorefine_max_iterations);
            x.Item("autorefine_nx", autorefine_nx);
            x.Item("autorefine_ny", autorefine_ny);
            x.Item("autorefine_num_surf", autorefine_num_surf);
            // The optimization flag is stored as set, even for a wedge, for which
            // get_use_surface_altering_for_compute_file still gives false.
            x.Item("is_optimization", is_optimization);
            x.Item("conversion_grid_resolution", conversion_grid_resolution);
            x.Item("optimize_max_iteration", optimize_max_iteration);
            x.Item("optimize_iteration_tol", optimize_iteration_tol);
            x.Item("optimize_max_concave_angle", optimize_max_concave_angle);
            x.Item("is_min_elevation", is_min_elevation);
            x.Item("min_elevation", min_elevation);
            x.Item("is_max_elevation", is_max_elevation);
            x.Item("max_elevation", max_elevation);
            x.Item("is_min_depth", is_min_depth);
            x.Item("min_depth", min_depth);
            x.Item("is_max_depth", is_max_depth);
            x.Item("max_depth", max_depth);
            x.Item("is_min_volume", is_min_volume);
            x.Item("min_volume", min_volume);
            x.Item("is_max_volume", is_max_volume);
            x.Item("max_volume", max_volume);
            x.Item("is_min_weight", is_min_weight);
            x.Item("min_weight", min_weight);
            x.Item("is_max_weight", is_max_weight);
            x.Item("max_weight", max_weight);
            x.Item("weak_layers_active", weak_layers_active);
            x.Item("weak_layer_handling", weak_layer_handling);
            x.Item("weak_layer_extrapolate", weak_layer_extrapolate);
            // Returns the element it was given, now holding the added keys.
            return x;
        }
        #endregion XML
    }
}
