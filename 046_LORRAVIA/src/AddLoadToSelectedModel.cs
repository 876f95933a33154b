/*
 * Holds the editable state behind a load-definition panel: a LoadConditions record, a
 * LinearDirection view of its orientation, and stage settings built from that record's stage
 * factors. The three selection methods fill the non-uniform and elevation point lists from picked
 * faces, edges or vertices, then reset the load's name to the default for that entity level.
 * Orientation edits flow one way, from LinearDir into LoadPropertyData, through a PropertyChanged
 * handler that the LinearDir getter attaches. UpdateLoadType recomputes elevation magnitudes and
 * the name after a type change, and ValidateParameters checks the values against the rule for the
 * current load type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using devDept.Geometry;
using System.Windows;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// This contains the backing properties for <see cref="LoadConditionsUserControl"/>
    /// </summary>
    public abstract class AddLoadToSelectedModel : PropertyChangedRaiser
    {
        /// <summary>
        /// Set from the constructor's optional edited_subents argument, so it is null when none is
        /// given.
        /// </summary>
        public List<EntityPiece> EditedSubents;
        /// <summary>
        /// Null makes the GravityDirection property fall back to straight down, (0, 0, -1).
        /// </summary>
        private IGravityDirection _gravityDirection;
        /// <summary>
        /// Null makes ExcessPorePressure false.
        /// </summary>
        private IExcessPorePressure _excessPP;
        /// <summary>
        /// Null when the project or its geometry graph is missing; UpdatePropertyName then stores
        /// the plain default name.
        /// </summary>
        protected NameUtility _nameUtility;
        /// <summary>
        /// Default names picked by GetDefaultPropertyName from the entity level the load is applied
        /// on; the ponded water name takes precedence over the level.
        /// </summary>
        const string DEFAULT_FACE_LOAD_NAME = "Surface Load";
        const string DEFAULT_EDGE_LOAD_NAME = "Line Load";
        const string DEFAULT_VERTEX_LOAD_NAME = "Point Load";
        const string DEFAULT_PONDED_WATER_LOAD_NAME = "Ponded Water Load";



        #region - Constructor - 
        /// <summary>
        /// May be null; the constructor reaches into it only through null-conditional access when
        /// it looks up the name utility.
        /// </summary>
        public CAD3DProject Project { get; private set; }

        /// <summary>
        /// Order matters here: LoadPropertyData must be set before the stage settings read its
        /// StageFactors. AddLoadTypes is an abstract call made from a base constructor, so the
        /// subclass override runs before the subclass constructor body.
        /// </summary>
        public AddLoadToSelectedModel(CAD3DProject project, 
                                        LoadConditions lc, 
                                        IGravityDirection gravityDirection = null,
                                        IExcessPorePressure excessPP = null,
                                        List<EntityPiece> edited_subents = null)
        {
            Project = project;
            LoadPropertyData = lc;
            _gravityDirection = gravityDirection;
            _excessPP = excessPP;
            EditedSubents = edited_subents;
            _nameUtility = project?.GeomGraph?.NodeNames;

            // Built once and kept for the object's life; InstallStage, RemovalStage and the other
            // stage properties below forward to it.
            LoadStageFactorsSetting = new LoadingStageFactorsSetting(project, null);
            LoadStageFactorsSetting.InitStageFactorsCollection(LoadPropertyData.StageFactors.OrderedStageValues());
            AddLoadTypes();       
        }
        
        /// <summary>
        /// Set true by the handler that LinearDir attaches, whenever an edit actually changes
        /// LoadPropertyData; nothing in this class sets it back to false.
        /// </summary>
        public bool LinearDirChanged = false;
        /// <summary>
        /// Created lazily by the LinearDir getter from the values in LoadPropertyData.
        /// </summary>
        private LinearDirection _LinearDir;
        #endregion

        #region - On-Change Events - 

        /// <summary>
        /// Update load conditions based on changed linear direction data.
        /// <para>
        /// Returns whether or not the direction was "changed."
        /// </para>
        /// </summary>
        /// <param name="changed">The string representation of the changed property. <see cref="INotifyPropertyChanged"/></param>
        public bool UpdateLinearDirection(string changed)
        {
            // Copies only the one field named by changed from LinearDir into LoadPropertyData, and
            // returns true only if the stored value differed; any other property name falls
            // through to false. Example: a "Trend" notice with DegTrend 30 while Trend is already
            // 30 returns false.
            switch (changed)
            {
                case "X":
                    if (LoadPropertyData.VectorX != LinearDir.X)
                    {
                        LoadPropertyData.VectorX = LinearDir.X;
                        return true;
                    }
                    break;

                case "Y":
                    if (LoadPropertyData.VectorY != LinearDir.Y)
                    {
                        LoadPropertyData.VectorY = LinearDir.Y;
                        return true;
                    }
                    break;

                case "Z":
                    if (LoadPropertyData.VectorZ != LinearDir.Z)
                    {
                        LoadPropertyData.VectorZ = LinearDir.Z;
                        return true;
                    }
                    break;

                case "Trend":
                    if (LoadPropertyData.Trend != LinearDir.DegTrend)
                    {
                        LoadPropertyData.Trend = LinearDir.DegTrend;
                        return true;
                    }
                    break;

                case "Plunge":
                    if (LoadPropertyData.Plunge != LinearDir.DegPlunge)
                    {
                        LoadPropertyData.Plunge = LinearDir.DegPlunge;
                        return true;
                    }
                    break;

                case "FlipDirection":
                    if (LoadPropertyData.FlipOrientation != LinearDir.FlipDirection)
                    {
                        LoadPropertyData.FlipOrientation = LinearDir.FlipDirection;
                        return true;
                    }
                    break;

                // A switch to trend/plunge or vector form also clears FlipOrientation; the normal
                // and local-axis forms keep it.
                case "DirectionType":
                    switch (LinearDir.DirectionType)
                    {
                        case LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.TREND_PLUNGE)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.TREND_PLUNGE;
                                LoadPropertyData.FlipOrientation = false;
                                return true;
                            }
                            break;

                        case LinearDirectionType.LINEAR_DIRECTION_VECTOR:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.VECTOR_XYZ)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.VECTOR_XYZ;
                                LoadPropertyData.FlipOrientation = false;
                                return true;
                            }
                            break;

                        case LinearDirectionType.LINEAR_DIRECTION_NORMAL:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.NORMAL)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.NORMAL;
                                return true;
                            }
                            break;

                        case LinearDirectionType.LINEAR_DIRECTION_LOCAL_X:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.LOCAL_X)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.LOCAL_X;
                                return true;
                            }
                            break;

                        case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.LOCAL_Y)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.LOCAL_Y;
                                return true;
                            }
                            break;

                        case LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z:
                            if (LoadPropertyData.OrientationType != LoadConditions.LoadOrientationType.LOCAL_Z)
                            {
                                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.LOCAL_Z;
                                return true;
                            }
                            break;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Call this after LoadTypeIndex changes. Elevation magnitudes are refreshed, ponded water
        /// is forced to a normal orientation, and the name is reset to the default for the new
        /// type, replacing whatever name was there.
        /// </summary>
        public void UpdateLoadType(EntityLevel appliedOn)
        {
            UpdateMagnitudes();
            if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
            {
                LoadPropertyData.OrientationType = LoadConditions.LoadOrientationType.NORMAL;
            }
            UpdatePropertyName(LoadPropertyData.LoadTypeIndex, appliedOn);
        }

        /// <summary>
        /// Ponded water ignores appliedOn; other types choose by level, and any level other than
        /// face, edge or vertex gets "Load".
        /// </summary>
        public static string GetDefaultPropertyName(LoadConditions.LoadType loadType, EntityLevel appliedOn)
        {
            string defaultName = string.Empty;
            if (loadType == LoadConditions.LoadType.PONDED_WATER)
            {
                defaultName = DEFAULT_PONDED_WATER_LOAD_NAME;
            }
            else
            {
                defaultName = appliedOn == EntityLevel.FACE ? DEFAULT_FACE_LOAD_NAME :
                    appliedOn == EntityLevel.EDGE ? DEFAULT_EDGE_LOAD_NAME :
                        appliedOn == EntityLevel.VERTEX ? DEFAULT_VERTEX_LOAD_NAME :
                            "Load";
            }
            return defaultName;
        }

        /// <summary>
        /// When the project supplied a name utility, the default is passed through
        /// PreviewUniqueName; otherwise the bare default is stored.
        /// </summary>
        void UpdatePropertyName(LoadConditions.LoadType loadType, EntityLevel appliedOn)
        {
            string defaultName = GetDefaultPropertyName(loadType, appliedOn);
            if (_nameUtility != null)
            {
                defaultName = _nameUtility?.PreviewUniqueName(defaultName);
            }
            LoadPropertyData.Name = defaultName;
        }

        /// <summary>
        /// Only elevation loads are recomputed here, and only when the non-uniform point list
        /// exists; the magnitudes written belong to ElevationLoad's points.
        /// </summary>
        public void UpdateMagnitudes()
        {
            if (LoadPropertyData.NonUniformLoad.Points != null)
            {
                if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
                {
                    SetElevationMagnitudes();
                }
            }
        }

        /// <summary>
        /// Overwrites the magnitude of every non-uniform point with newMagnitude, except when
        /// editing a load of uniform type, where the point magnitudes are left alone.
        /// </summary>
        public void ChangeAllMagnitudes(bool isEdit, double newMagnitude)
        {
            if (!isEdit || LoadPropertyData.LoadTypeIndex != LoadConditions.LoadType.UNIFORM)
            {
                for (int i = 0; i < LoadPropertyData.NonUniformLoad.Points.Count; i++)
                {
                    LoadPropertyData.NonUniformLoad.Points[i].Magnitude = newMagnitude;
                }
            }
        }

        /// <summary>
        /// Gravity is negated to give the upward direction, so with no gravity source (0, 0, -1)
        /// becomes (0, 0, 1). The top magnitude, the change per unit length, that direction and
        /// ElevationLoad's points are then passed to LoadGeometryNode.setElevationMagnitudes.
        /// </summary>
        public void SetElevationMagnitudes()
        {
            double topElevationMagnitude = LoadPropertyData.ElevationLoad.TopElevationMagnitude;
            double deltaElevationPerLengthMagnitude = LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength;
            // GravityDirection builds a new vector on each call, so negating it leaves the gravity
            // source untouched.
            Vector3D gravity = GravityDirection;
            gravity.Negate();
            LoadGeometryNode.setElevationMagnitudes(topElevationMagnitude, deltaElevationPerLengthMagnitude, gravity, LoadPropertyData.ElevationLoad.Points);
        }


        #endregion

        /// <summary>
        /// Checks only the rule for the current load type; types not handled below always pass.
        /// Only the last message set is kept, and it is shown in a message box when showMessage is
        /// true.
        /// </summary>
        public bool ValidateParameters(EntityLevel appliedOn, bool showMessage = true)
        {
            var msg = "";
            var valid = true;

            // Uniform force load
            if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.UNIFORM)
            {
                if (LoadPropertyData.UniformLoad.Magnitude == 0.0)
                {
                    msg = "Specified magnitude cannot be 0.";
                    valid = false;
                }
            }
            // Elevation Dependant Load
            else if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.ELEVATION)
            {
                if (LoadPropertyData.ElevationLoad.TopElevationMagnitude == 0 && LoadPropertyData.ElevationLoad.DeltaElevationPerUnitLength == 0)
                {
                    msg = "Top Magnitude and Delta Magnitude cannot be 0 at the same time.";
                    valid = false;
                }
            }
            // Ponded Water load
            else if (LoadPropertyData.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER)
            {
                // For ponded water, a non-face level and a low head both fail; if both apply, the
                // head message replaces the face message.
                if (appliedOn != EntityLevel.FACE)
                {
                    msg = "Ponded Water Load can be applied to faces only.";
                    valid = false;
                }
                // Find the lowest point along the surface.
                var minZ = LoadPropertyData.NonUniformLoad.Points[0].Point.Z;

                // The Points[0] read above needs at least one non-uniform point. Example: points
                // with Z values 3, 1 and 5 give minZ 1.
                foreach (var point in LoadPropertyData.NonUniformLoad.Points)
                {
                    if (point.Point.Z < minZ)
                    {
                        minZ = point.Point.Z;
                    }
                }

                // PondedWaterLoad is null in this base class, so this check relies on a subclass
                // override. With minZ 1, a total head of 1 or less fails unless the head is
                // derived.
                if (PondedWaterLoad.TotalHead <= minZ && !PondedWaterLoad.isDerived())
                {
                    msg = "Specified total head cannot be less than the lowest selected elevation.";
                    valid = false;
                }
            }

            // msg.Any() is true for any non-empty message.
            if (showMessage && msg.Any())
            {
                MessageBox.Show(msg);
            }

            return valid;
        }

        #region - Selection -

        /// <summary>
        /// Populates the location dependent loads with the points of the selected faces.
        /// </summary>
        /// <param name="faces">The selected faces.</param>
        public void FaceSelectionInitialize(List<Entity> faces)
        {
            // Both lists receive the same coordinates, but each gets its own LoadPoint objects
            // because the points are built separately per list.
            List<NonUniformLoad> loadingWithLocationDependency = new List<NonUniformLoad>()
            {
                LoadPropertyData.NonUniformLoad,
                LoadPropertyData.ElevationLoad
            };

            foreach (var load in loadingWithLocationDependency)
            {
                // Cleared once per load, so the mesh nodes of every selected face are kept.
                load.Points.Clear();
                foreach (var ent in faces)
                {
                    // Make a mesh from the entity
                    Mesh mesh = Geometer.ConvertToMesh(ent);
                    mesh.ComputeEdges();

                    // This face's points start here; earlier faces' points keep their numbers.
                    int first = load.Points.Count;
                    // Use all mesh nodes as collection points; a node shared with an earlier face
                    // is not added twice.
                    for (int i = 0; i < mesh.Vertices.Length; i++)
                    {
                        // Uses exact coordinate equality against every point already in the list,
                        // earlier faces included. A node skipped here keeps its earlier Index, and
                        // it is not marked as boundary for this face, because the search below
                        // starts at first.
                        if (load.Points.Any(lp => lp.Point == mesh.Vertices[i]))
                            continue;
                        LoadPoint point = new LoadPoint(new Point3D(mesh.Vertices[i].X, mesh.Vertices[i].Y, mesh.Vertices[i].Z), 0.0)
                        {
                            Index = load.Points.Count
                        };
                        load.Points.Add(point);
                    }

                    // Boundary vertices are matched to this face's new points. processed stops a
                    // vertex shared by two curves from being counted twice, so edgeSize ends at
                    // first plus the number of boundary points.
                    var edges = Geometer.getBoundingCurves(mesh);
                    var edgeSize = first;
                    // Sized to the whole list, but only the slots from first onward are used.
                    bool[] processed = new bool[load.Points.Count];
                    foreach (ICurve c in edges)
                    {
                        var vert = ((Entity)c).Vertices;
                        for (int i = 0; i < vert.Length; i++)
                        {
                            for (int pointIndex = first; pointIndex < load.Points.Count; pointIndex++)
                            {
                                if (load.Points[pointIndex].Point == vert[i] && !processed[pointIndex])
                                {
                                    load.Points[pointIndex].IsBoundary = true;
                                    processed[pointIndex] = true;
                                    edgeSize++;
                                    break;
                                }
                            }

                        }
                    }
                    // Interior points are renumbered after the boundary count, while boundary
                    // points keep the Index they were created with. Example: first 0, five new
                    // points, three of them on the boundary; edgeSize starts at 3, so the two
                    // interior points get Index 3 and 4.
                    for (int i = first; i < load.Points.Count; i++)
                    {
                        if (!processed[i])
                        {
                            load.Points[i].Index = edgeSize;
                            processed[i] = true;
                            edgeSize++;
                        }
                    }
                }
            }
            // Named as a uniform face load, whatever LoadTypeIndex currently is.
            UpdatePropertyName(LoadConditions.LoadType.UNIFORM, EntityLevel.FACE);
        }

        /// <summary>
        /// Adds each distinct vertex of the picked polylines to both point lists as a boundary
        /// point, numbered in the order each vertex is first seen in that list.
        /// </summary>
        public void EdgeSelectionInitialize(List<Entity> edges)
        {
            List<NonUniformLoad> loadingWithLocationDependency = new List<NonUniformLoad>()
            {
                LoadPropertyData.NonUniformLoad,
                LoadPropertyData.ElevationLoad
            };

            foreach (var load in loadingWithLocationDependency)
            {
                HashSet<Point3D> uniquePoints = new HashSet<Point3D>();
                foreach (var ent in edges)
                {
                    Point3D[] vertices = null;
                    // A MultiLinearPath contributes its Points and a LinearPath its Vertices; any
                    // other entity type is skipped without error.
                    if (ent is MultiLinearPath MLP)
                    {
                        vertices = MLP.Points.ToArray();
                    }
                    else if (ent is LinearPath LP)
                    {
                        vertices = ent.Vertices;
                    }
                    else
                    {
                        continue;
                    }

                    for (int i = 0; i < vertices.Length; i++)
                    {
                        // The hash set removes exactly equal points across all picked edges. Index
                        // is the set's size before the add, so the numbers run 0 to n-1.
                        if (!uniquePoints.Contains(vertices[i]))
                        {
                            LoadPoint point = new LoadPoint(vertices[i], 0)
                            {
                                Index = uniquePoints.Count
                            };
                            point.IsBoundary = true;
                            load.Points.Add(point);
                            uniquePoints.Add(vertices[i]);
                        }
                    }
                }
            }
            UpdatePropertyName(LoadConditions.LoadType.UNIFORM, EntityLevel.EDGE);
        }

        /// <summary>
        /// Reads each point cloud's flat coordinate array as x, y, z triples and adds each distinct
        /// point to both lists, numbered by first appearance and not marked as boundary.
        /// </summary>
        public void VertexSelectionInitialize(List<Entity> vertices)
        {
            List<NonUniformLoad> loadingWithLocationDependency = new List<NonUniformLoad>()
            {
                LoadPropertyData.NonUniformLoad,
                LoadPropertyData.ElevationLoad
            };

            foreach (var load in loadingWithLocationDependency)
            {
                List<Point3D> addedPoints = new List<Point3D>();
                foreach (var ent in vertices)
                {
                    FastPointCloud PC = ent as FastPointCloud;
                    // The Length - 2 bound drops a trailing partial triple: an array of length 7
                    // is read as triples at 0 and 3 only.
                    for (int j = 0; j < PC.PointArray.Length - 2; j += 3)
                    {
                        Point3D vert = new Point3D(PC.PointArray[j], PC.PointArray[j + 1], PC.PointArray[j + 2]);
                        var duplicate = false;
                        // A linear scan over the points already added to this list, so the cost
                        // grows with the square of the point count.
                        for (int i = 0; i < addedPoints.Count; i++)
                        {
                            if (vert == addedPoints[i])
                            {
                                duplicate = true;
                                break;
                            }
                        }
                        if (!duplicate)
                        {
                            load.Points.Add(new LoadPoint(vert, 0) { Index = addedPoints.Count });
                            addedPoints.Add(vert);
                        }
                    }
                }
            }

            UpdatePropertyName(LoadConditions.LoadType.UNIFORM, EntityLevel.VERTEX);
        }

        #endregion
        #region - Public Properties -
        /// <summary>
        /// Current load condition properties required to define the load.
        /// </summary>
        public LoadConditions LoadPropertyData { get; set; }

        /// <summary>
        /// Collection of load types.
        /// </summary>
        public List<LoadConditions.LoadType> LoadTypes { get; set; }

        /// <summary>
        /// Built on first read from LoadPropertyData: its orientation type is mapped onto a
        /// direction type, and the vector, trend, plunge and flip values are copied. The attached
        /// change handler then pushes later edits back through UpdateLinearDirection.
        /// </summary>
        public LinearDirection LinearDir
        {
            get
            {
                if(_LinearDir == null)
                {
                    _LinearDir = new LinearDirection();
                    // switch load orienation type to cast to Linear Direction
                    switch (LoadPropertyData.OrientationType)
                    {
                        // The first read of LinearDir clears FlipOrientation for trend/plunge and
                        // vector loads, the same thing UpdateLinearDirection does on a switch to
                        // those forms.
                        case LoadConditions.LoadOrientationType.TREND_PLUNGE:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
                            LoadPropertyData.FlipOrientation = false;
                            break;

                        case LoadConditions.LoadOrientationType.VECTOR_XYZ:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                            LoadPropertyData.FlipOrientation = false;
                            break;

                        case LoadConditions.LoadOrientationType.NORMAL:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_NORMAL;
                            break;

                        case LoadConditions.LoadOrientationType.LOCAL_X:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_X;
                            break;

                        case LoadConditions.LoadOrientationType.LOCAL_Y:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_Y;
                            break;

                        case LoadConditions.LoadOrientationType.LOCAL_Z:
                            _LinearDir.DirectionType = LinearDirectionType.LINEAR_DIRECTION_LOCAL_Z;
                            break;
                    }
                    _LinearDir.X = LoadPropertyData.VectorX;
                    _LinearDir.Y = LoadPropertyData.VectorY;
                    _LinearDir.Z = LoadPropertyData.VectorZ;
                    _LinearDir.DegTrend = LoadPropertyData.Trend;
                    _LinearDir.DegPlunge = LoadPropertyData.Plunge;
                    _LinearDir.FlipDirection = LoadPropertyData.FlipOrientation;

                    // Attached once, to the instance created here.
                    _LinearDir.PropertyChanged += (s, e) =>
                    {
                        if (UpdateLinearDirection(e.PropertyName))
                        {
                            LinearDirChanged = true;
                        }
                    };
                }
                
                return _LinearDir;
            }
            set
            {
                // The comparison goes through the getter, which first creates the default instance
                // if none exists yet.
                if (LinearDir != value)
                {
                    _LinearDir = value;
                }
            }
        }

        /// <summary>
        /// Reads the gravity source on each call and copies it into a new vector; with no source,
        /// the default points down the negative Z axis.
        /// </summary>
        private Vector3D GravityDirection
        {
            get
            {
                if (_gravityDirection == null)
                {
                    return new Vector3D(0, 0, -1);
                }
                return new Vector3D(_gravityDirection.GravityDirection.X, _gravityDirection.GravityDirection.Y, _gravityDirection.GravityDirection.Z);
            }
        }

        /// <summary>
        /// Subclasses override these to expose load actions, excess pore pressure and staging; the
        /// base class offers no load actions.
        /// </summary>
        public virtual bool UseLoadActions => false;
        public virtual LoadConditions.eLoadAction LoadAction { get; set; }
        /// <summary>
        /// True only when a source was supplied and it reports excess pore pressure as on.
        /// </summary>
        public virtual bool ExcessPorePressure => _excessPP != null && _excessPP.IsExcessPPOn;
        /// <summary>
        /// True when the project implements ICAD3DStagedProject.
        /// </summary>
        public virtual bool IsProjectStaged => (Project is ICAD3DStagedProject);



        /// <summary>
        /// The stage properties below all forward to this object, so they read and write its state
        /// directly.
        /// </summary>
        public LoadingStageFactorsSetting LoadStageFactorsSetting { get; }


        public Stage InstallStage { 
                                    get => LoadStageFactorsSetting.InstallStage;
                                    set => LoadStageFactorsSetting.InstallStage = value; 
                                    }

        public System.Collections.ObjectModel.ObservableCollection<Stage> RemovalStages => LoadStageFactorsSetting.RemovalStages;

        public Stage RemovalStage { 
                                    get => LoadStageFactorsSetting.RemovalStage; 
                                    set => LoadStageFactorsSetting.RemovalStage = value; 
                                }
        public BoundaryApplicationDuration Duration { get => LoadStageFactorsSetting.Duration; }



        #endregion
        #region - Abstracts - 

        /// <summary>
        /// Called once from the base constructor, before the subclass constructor body runs, so an
        /// override can rely only on state set by the base constructor and by field initializers.
        /// </summary>
        public abstract void AddLoadTypes();

        /// <summary>
        /// Null here; ValidateParameters reads this for ponded water, so subclasses that support
        /// that load type return their load.
        /// </summary>
        public virtual PondedWaterLoad PondedWaterLoad => null;


        #endregion
    }
}
