/*
 * Holds an Examine3 model's surface mesh and runs the background work that builds and prepares it.
 * The mesh is a shared point list plus a map from (volume UID, face id) to triangle index triples
 * into that list. From it the class derives per-volume triangles, per-geometry-node meshes with
 * consistent winding, and a compute-file preparation. BeginConstructMesh and BeginPostProcessMesh
 * each start a wrapper task that takes a one-slot semaphore, waits out earlier work and launches
 * the real task, with meshing chaining into post-processing. LoadMesh and WriteMesh share one
 * version-gated section order, and ComputeMeshQuality counts inverted and badly shaped triangles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using EyeshotExtensions;
using LORRAVIA;

namespace Examine3
{
    public class Examine3Mesh : INotifyPropertyChanged
    {
        /// <summary>
        /// Section label passed to both beginLoad and beginSaveToFile, so a file is only read back
        /// under the label it was written with.
        /// </summary>
        private const string SURFACE_MESH_LABEL = "Examine3 Surface Mesh";

        #region pointer to the graph

        /// <summary>
        /// Owning graph; it supplies the project, runs CreateSurfaceMesh and CancelMeshing, and
        /// holds the mesh quality settings and external volume leaves.
        /// </summary>
        private Examine3ModelGraph _graph;

        #endregion

        private Examine3Project _ex3Project;

        /// <summary>
        /// Null until RefreshComputePrep or a LoadMesh of a post-processed file creates it;
        /// GetNumModel* and WriteMesh dereference it without a null check, so they need one of
        /// those to have run first.
        /// </summary>
        private PrepComputeFile _computeFilePrep;
        public PrepComputeFile ComputeFilePrep => _computeFilePrep;

        /// <summary>
        /// Set while AwaitMeshingCancel waits for the construct task; the construct task and
        /// MeshPerGeometryNode poll it and stop early when it is true.
        /// </summary>
        private bool _requestingMeshCancel;
        /// <summary>
        /// Set while AwaitPostProcessMeshingCancel waits; the post-processing task checks it
        /// between its steps and returns before publishing results once it is true.
        /// </summary>
        private bool _requestingMeshPostProcessCancel;
        /// <summary>
        /// Queued-restart flag: set when BeginPostProcessMesh is called while a wrapper task holds
        /// the semaphore, and consumed by CheckForMeshCancellation, which starts post-processing
        /// again.
        /// </summary>
        private bool _cancelPostProcessInstantiation;
        /// <summary>
        /// Queued-restart flag for meshing; when set it wins over the post-process flag in
        /// CheckForMeshCancellation, because a rebuilt mesh goes through post-processing anyway.
        /// </summary>
        private bool _cancelMeshingInstantiation;
        /// <summary>
        /// Raised from the post-processing worker thread, not through the dispatcher, once the
        /// compute prep is done and not cancelled.
        /// </summary>
        public RFCGenericEventHandler NotifyMeshFinishedPostProcessing;
        /// <summary>
        /// Thrown inside the wrapper tasks to jump to their catch when a restart has been queued;
        /// it is caught and discarded there.
        /// </summary>
        public class InitializationCancellationException : Exception { public InitializationCancellationException() : base() { } }

        private Task _postProcessMeshingTask;
        public Task PostProcessMeshingTask=> _postProcessMeshingTask;
        private Task _constructMeshTask;
        public Task ConstructMeshTask => _constructMeshTask;
        /// <summary>
        /// Per-geometry-node meshes, each with its own compacted vertex list; built by
        /// MeshPerGeometryNode or read by LoadMesh.
        /// </summary>
        private Dictionary<string, Mesh> _meshPerGeometryNode;
        /// <summary>
        /// Per-geometry-node triangles whose indices still refer to the full SurfaceMeshPoints
        /// list, stored before vertex compaction.
        /// </summary>
        private Dictionary<string, List<IndexTriangle>> _triListPerGeometryNode;
        /// <summary>
        /// One slot, so only one wrapper task from BeginConstructMesh or BeginPostProcessMesh does
        /// its setup at a time; CurrentCount of 0 means a wrapper is running.
        /// </summary>
        private readonly SemaphoreSlim _taskInstantiation = new SemaphoreSlim(1, 1);

        /// <summary>
        /// True when a geometry node's oriented triangles still contain flipped ones; also restored
        /// from files of version 1.012 or later.
        /// </summary>
        public bool MeshHasNormalIssue { get; private set; }
        /// <summary>
        /// Set when a save or load included the post-processed compute data; cleared whenever
        /// meshing or post-processing restarts.
        /// </summary>
        public bool FullMeshHasBeenSaved { get; private set; }

        #region Mesh

        private bool _meshExists;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes, so setting false twice in a
        /// row notifies once.
        /// </summary>
        public bool MeshExists
        {
            get => _meshExists;
            set
            {
                if (_meshExists != value)
                {
                    _meshExists = value;
                    NotifyOfChange();
                }
            }
        }

        private bool _meshPostProcessed;
        /// <summary>
        /// Background code sets this through the dispatcher; LoadMesh writes the backing field
        /// directly, so no change notification is raised there.
        /// </summary>
        public bool MeshPostProcessed
        {
            get => _meshPostProcessed;
            set
            {
                if (_meshPostProcessed != value)
                {
                    _meshPostProcessed = value;
                    NotifyOfChange();
                }
            }
        }

        /// <summary>
        /// Sums plain, joint and gsurf node counts from the compute prep; fails if no prep has been
        /// created yet.
        /// </summary>
        public int GetNumModelNodes()
        {
            return _computeFilePrep.get_num_nodes() + _computeFilePrep.get_num_all_joint_nodes() +
                   _computeFilePrep.get_num_all_gsurf_nodes();
        }

        /// <summary>
        /// Same three-way sum as GetNumModelNodes but for elements; ComputeMeshQuality uses it as
        /// the total element count.
        /// </summary>
        public int GetNumModelElements()
        {
            return _computeFilePrep.get_num_elements() + _computeFilePrep.get_num_all_joint_elements() +
                   _computeFilePrep.get_num_all_gsurf_elements();
        }

        public int GetNumModelFieldPoints()
        {
            return _computeFilePrep.get_num_all_field_points();
        }

        /// <summary>
        /// Key is (volume UID, face id); each value is a set of vertex index triples into
        /// SurfaceMeshPoints. Null until SetNewMesh assigns a map, and reset to null by RemoveMesh.
        /// </summary>
        public KeyedHashset<(string volumeUID, int faceID), (int v1, int v2, int v3)> FID2Tris { get; private set; }

        /// <summary>
        /// Finds the face by scanning every entry rather than by key lookup, and returns a fresh
        /// list, so callers may modify it. No mesh or no matching face both give an empty list,
        /// never null.
        /// </summary>
        public List<IndexTriangle> GetElementsForFace(string volumeUID, int faceID)
        {
            if (FID2Tris == null)
            {
                return new List<IndexTriangle>();
            }
            foreach (KeyValuePair<(string UID, int fid), HashSet<(int, int, int)>> kv in FID2Tris)
            {
                if (kv.Key.UID == volumeUID &&
                    kv.Key.fid == faceID)
                {
                    return kv.Value.Select(v3 => new IndexTriangle(v3.Item1, v3.Item2, v3.Item3)).ToList();
                }
            }

            return new List<IndexTriangle>();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyOfChange([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Points shared by every triangle triple in FID2Tris; replaced together with FID2Tris by
        /// SetNewMesh.
        /// </summary>
        private List<Point3D> _surfaceMeshPoints;
        public List<Point3D> SurfaceMeshPoints => _surfaceMeshPoints;
        /// <summary>
        /// Flattens every face's triangles, drops exact duplicate triples (a triangle listed under
        /// two faces with the same vertex order), and drops triples convert rejects as invalid.
        /// Rebuilt on each get; null when no mesh is set.
        /// </summary>
        public List<IndexTriangle> SurfaceMeshTriangles
        {
            get
            {
                if (FID2Tris == null)
                {
                    return null;
                }
                return FID2Tris.SelectMany(kv => kv.Value)
                               .Distinct()
                               .Select((tri) => this.convert(tri))
                               .Where((tri) => tri != null)
                               .ToList();
            }
        }
        /// <summary>
        /// Regroups FID2Tris by volume UID alone, discarding the face id and skipping invalid keys,
        /// null sets and invalid triples. Built anew on every get, which is why MeshPerGeometryNode
        /// reads it once into a local.
        /// </summary>
        public KeyedHashset<string, (int, int, int)> UID2Tris
        {
            get
            {
                if (FID2Tris == null)
                {
                    return null;
                }
                var result = new KeyedHashset<string, (int, int, int)>(0);
                foreach(var kv in FID2Tris)
                {
                    (string UID, int fid) = kv.Key;
                    HashSet<(int, int, int)> tris = kv.Value;
                    if (MeshUtility.IsInvalid(kv.Key) || tris == null)
                    { continue; }
                    foreach(var tri in tris)
                    {
                        if (MeshUtility.IsInvalid(tri))
                        { continue; }
                        result.Add(key: UID, tri);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Forwards to the compute prep; null when no prep exists yet.
        /// </summary>
        public Tuple<List<Point3D>, List<IndexTriangle>> GetPostProcessedMeshForVolume(string volumeGUID, Stage currentStage)
        {
            return this._computeFilePrep?.GetPostProcessedMeshForVolume(volumeGUID, currentStage);
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public Examine3Mesh(Examine3ModelGraph graph)
        {
            // The project is taken from the graph at construction, so the graph must already have
            // its project set.
            this._graph = graph;
            this._ex3Project = this._graph.Examine3Proj;
        }

        /// <summary>
        /// With hardBlock the calling thread blocks on the task. Without it, this async void method
        /// returns to the caller at the first Task.Delay and keeps polling every 10 ms in the
        /// background. CancelPrep is called on the prep the task is using, before a new one is
        /// made.
        /// </summary>
        protected async void AwaitPostProcessMeshingCancel(bool hardBlock)
        {
            if(IsPostProcessingMesh() && this._computeFilePrep != null)
            {
                this._requestingMeshPostProcessCancel = true;
                this._graph.CancelMeshing();
                this._computeFilePrep.CancelPrep();
                if (hardBlock)
                {
                    this._postProcessMeshingTask.Wait();
                }
                else
                {
                    // ShouldAwait is the same test IsPostProcessingMesh uses to decide that the
                    // task is still running.
                    while (this._postProcessMeshingTask.ShouldAwait())
                    {
                        await Task.Delay(10);
                    }
                }
                // Cleared only after the task is seen as finished, so the task keeps seeing the
                // request up to its last check.
                this._requestingMeshPostProcessCancel = false;
            }
        }
        /// <summary>
        /// Same pattern as AwaitPostProcessMeshingCancel but for the construct task; there is no
        /// prep to cancel, only the graph's meshing.
        /// </summary>
        protected async void AwaitMeshingCancel(bool hardBlock)
        {
            if(IsConstructingMesh())
            {
                this._requestingMeshCancel = true;
                this._graph.CancelMeshing();
                if (hardBlock)
                {
                    this._constructMeshTask.Wait();
                }
                else
                {
                    while (this._constructMeshTask.ShouldAwait())
                    {
                        await Task.Delay(10);
                    }
                }
                this._requestingMeshCancel = false;
            }
        }

        /// <summary>
        /// Cancels the currently running post process
        /// </summary>
        /// <param name="hardBlock">True if blocking, False if not</param>
        public void CancelPostProcessMeshing(bool hardBlock)
        {
            // Cleared before and after the wait: the running task may set MeshPostProcessed true
            // through the dispatcher while it winds down. With hardBlock false the wait returns at
            // its first delay, so the second clear can come before the task ends.
            this.MeshPostProcessed = false;
            this.AwaitPostProcessMeshingCancel(hardBlock);
            this.MeshPostProcessed = false;
        }
        /// <summary>
        /// Cancels the currently running meshing
        /// </summary>
        /// <param name="hardBlock">True if blocking, False if not</param>
        public void CancelMeshing(bool hardBlock)
        {
            // Cleared on both sides of the wait for the same reason as in
            // CancelPostProcessMeshing.
            this.MeshExists = false;
            this.AwaitMeshingCancel(hardBlock);
            this.MeshExists = false;
        }

        /// <summary>
        /// Cancel every task that could be running... but only if necessary
        /// </summary>
        public void CancelAllBackgroundIfNecessary()
        {
            // Takes the semaphore so no wrapper task can start new work while the running tasks
            // are being cancelled. The non-blocking cancels return quickly, so the semaphore is
            // released before those tasks have actually stopped.
            this._taskInstantiation.Wait();
            if(this.IsConstructingMesh())
                this.CancelMeshing(false);
            if(this.IsPostProcessingMesh())
                this.CancelPostProcessMeshing(false);
            this._taskInstantiation.Release();
        }

        /// <summary>
        /// Starts the post processing
        /// </summary>
        public void BeginPostProcessMesh()
        {
            // Results are invalidated up front, even when the call only queues a restart below.
            this.MeshPostProcessed = false;
            this._ex3Project.IsTempComputeSaved = false;
            this.FullMeshHasBeenSaved = false;
            // If a wrapper already holds the semaphore, or a restart is already queued, only the
            // flag is set; the running wrapper's continuation, CheckForMeshCancellation, starts
            // post-processing again when it finishes.
            if (this._taskInstantiation.CurrentCount == 0 || this._cancelPostProcessInstantiation)
            {
                this._cancelPostProcessInstantiation = true;
                return;
            }
            // Wrapper task: does the blocking setup off the calling thread and releases the
            // semaphore at its end. CheckForMeshCancellation runs after it whatever the outcome.
            Task t1 = new Task(() =>
            {
                try
                {
                    this._taskInstantiation.Wait();
                    // Blocks until any earlier post-processing task has stopped, so it cannot
                    // write into the prep that RefreshComputePrep is about to replace.
                    this.AwaitPostProcessMeshingCancel(true);
                    this._requestingMeshPostProcessCancel = false;
                    // Checked between steps so a restart requested during setup abandons this run
                    // early; the continuation then starts a new one.
                    if (this._cancelPostProcessInstantiation)
                        throw new InitializationCancellationException();

                    // A new prep per run, wired to the progress handlers; the old prep is unhooked
                    // so its events no longer move the progress bar.
                    this.RefreshComputePrep();

                    if (this._cancelPostProcessInstantiation)
                        throw new InitializationCancellationException();

                    Application.Current.Dispatcher.Invoke(() => this.MeshPostProcessed = false);
                    if (this._cancelPostProcessInstantiation)
                        throw new InitializationCancellationException();

                    // Field point nodes are gathered from the graph's leaves on the wrapper
                    // thread, before the worker starts.
                    List<FieldPointNode> fieldNodes = this._ex3Project.Examine3ModelGraph.getLeaves().Where(cn => cn is FieldPointNode).Cast<FieldPointNode>().ToList();
                    this._postProcessMeshingTask = Task.Run(() =>
                    {
                        // If the field points cannot all be built, the run ends without
                        // post-processing and without a progress notification.
                        if (this._ex3Project.Examine3ModelGraph.ConstructAllFieldPoints(fieldNodes) == false)
                        {
                            return;
                        }

                        // Without a mesh the prep steps are skipped and the run ends with only a
                        // progress notification.
                        if (this.MeshExists)
                        {
                            this._computeFilePrep.PrepMesh(fieldNodes);
                            if (this._requestingMeshPostProcessCancel)
                                return;

                            // MeshPostProcessed turns true after PrepMesh and before
                            // PrepInitialStress, so it can be true while initial stress is still
                            // being prepared.
                            Application.Current.Dispatcher.Invoke(() => this.MeshPostProcessed = true);
                            this._computeFilePrep.PrepInitialStress();

                            //Everything that can be done is done, and everything that can be cancelled was not
                            if (this.MeshExists && this.MeshPostProcessed && !this._requestingMeshPostProcessCancel)
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    this._ex3Project.BackGroundTaskName = "Saving Compute File:";
                                    this._ex3Project.BackGroundTaskProgress = 0;
                                    this._ex3Project.BackGroundTaskInformation = "";
                                    this._ex3Project.NotifyOfBackGroundTaskChange();
                                });

                                // IsTempComputeSaved takes WriteToTemp's result, and is left false
                                // when a cancel arrives during the write.
                                bool success = this._computeFilePrep.WriteToTemp();
                                if(this._requestingMeshPostProcessCancel)
                                {
                                    return;
                                }

                                _ex3Project.NotifyOfBackGroundTaskChange();
                                Application.Current.Dispatcher.Invoke(() => this._ex3Project.IsTempComputeSaved = success);
                            }
                            if (this._requestingMeshPostProcessCancel)
                                return;

                            NotifyMeshFinishedPostProcessing?.Invoke();
                        }

                        if (this._requestingMeshPostProcessCancel)
                            return;

                        this._ex3Project.NotifyOfBackGroundTaskChange();
                    });

                    // The post-processing task is already running here; throwing now only skips
                    // setting the progress label.
                    if (this._cancelPostProcessInstantiation)
                        throw new InitializationCancellationException();

                    // The progress label is set after the worker starts, so the worker's later
                    // "Saving Compute File:" label replaces it.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this._ex3Project.BackGroundTaskName = "Post-Processing Mesh:";
                        this._ex3Project.BackGroundTaskProgress = 0;
                        this._ex3Project.BackGroundTaskInformation = "";
                        this._ex3Project.NotifyOfBackGroundTaskChange();
                    });
                }
                catch (InitializationCancellationException)
                {
                }
                catch (Exception)
                {
                }
                // Releases the slot taken at the top of the wrapper, whether setup finished or was
                // abandoned.
                this._taskInstantiation.Release();
            });
            t1.ContinueWith(this.CheckForMeshCancellation);
            t1.Start();
        }

        /// <summary>
        /// Starts the meshing
        /// </summary>
        public void BeginConstructMesh()
        {
            this.MeshExists = false;
            this._ex3Project.IsTempComputeSaved = false;
            this.FullMeshHasBeenSaved = false;
            // Queues a meshing restart and also sets the post-process flag, so a post-process
            // wrapper that is running gives up at its next check.
            if (this._taskInstantiation.CurrentCount == 0 || this._cancelMeshingInstantiation)
            {
                this._cancelMeshingInstantiation = true;
                this._cancelPostProcessInstantiation = true;
                return;
            }
            Task t1 = new Task(() =>
            {
                // The semaphore is taken before the try; the catches below let Release run on
                // every path.
                this._taskInstantiation.Wait();
                try
                {
                    // Both earlier tasks are waited out, blocking, so the old mesh is not removed
                    // while either is still using it.
                    this.AwaitMeshingCancel(true);
                    this.AwaitPostProcessMeshingCancel(true);
                    this._requestingMeshCancel = false;
                    this._requestingMeshPostProcessCancel = false;
                    if (this._cancelMeshingInstantiation)
                        throw new InitializationCancellationException();

                    // Clears points, face map and flags before the new mesh is built, so readers
                    // see no mesh rather than a stale one.
                    this.RemoveMesh();

                    if (this._cancelMeshingInstantiation)
                        throw new InitializationCancellationException();

                    this._constructMeshTask = Task.Run(() =>
                    {
                        // CreateSurfaceMesh runs on the pool thread; the mesh itself is expected
                        // to arrive through SetNewMesh.
                        this._graph.CreateSurfaceMesh();

                        // Unless cancelled, meshing chains straight into BeginPostProcessMesh on
                        // the dispatcher thread.
                        if (!this._requestingMeshCancel)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.BeginPostProcessMesh();
                            });
                            this._ex3Project.NotifyOfBackGroundTaskChange();
                        }
                    });

                    if (this._cancelMeshingInstantiation)
                        throw new InitializationCancellationException();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this._ex3Project.BackGroundTaskName = "Constructing Mesh:";
                        this._ex3Project.BackGroundTaskProgress = 0;
                        this._ex3Project.BackGroundTaskInformation = "";
                        this._ex3Project.NotifyOfBackGroundTaskChange();
                    });
                }
                catch (InitializationCancellationException)
                {
                }
                catch (Exception)
                {
                }
                this._taskInstantiation.Release();
            });
            t1.ContinueWith(this.CheckForMeshCancellation);
            t1.Start();
        }

        /// <summary>
        /// Checks for a cancellation signal for the post process
        /// </summary>
        protected void CheckForMeshCancellation(Task unusedTaskResult)
        {
            if (this._cancelMeshingInstantiation)
            {
                this._cancelMeshingInstantiation = false;
                this._cancelPostProcessInstantiation = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.BeginConstructMesh();
                });
            }
            else if (this._cancelPostProcessInstantiation)
            {
                this._cancelPostProcessInstantiation = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    this.BeginPostProcessMesh();
                });
            }
        }

        /// <summary>
        /// Updates the progress to the new step
        /// </summary>
        public void UpdateProgressStep(double newValue)
        {
            Application.Current.Dispatcher.Invoke(() =>
                this._ex3Project.BackGroundTaskProgress = (int)((100.0) * newValue));
        }

        /// <summary>
        /// Updates the progress to the new status
        /// </summary>
        public void UpdateProgressStatus(string newStatus)
        {
            Application.Current.Dispatcher.Invoke(() =>
                this._ex3Project.BackGroundTaskInformation = newStatus);
        }

        /// <summary>
        /// Creates a new compute file preparation
        /// </summary>
        public void RefreshComputePrep()
        {
            if (this._computeFilePrep != null)
            {
                this._computeFilePrep.ProgressChanged -= this.UpdateProgressStep;
                this._computeFilePrep.StatusChanged -= this.UpdateProgressStatus;
            }
            this._computeFilePrep = new PrepComputeFile(this._ex3Project);
            this._computeFilePrep.ProgressChanged += this.UpdateProgressStep;
            this._computeFilePrep.StatusChanged += this.UpdateProgressStatus;
        }

        /// <summary>
        /// Called from the construct wrapper's background thread; only MeshPostProcessed is routed
        /// through the dispatcher here.
        /// </summary>
        public void RemoveMesh()
        {
            this.SetNewMesh(null, null);
            this.MeshExists = false;
            Application.Current.Dispatcher.Invoke(() => this.MeshPostProcessed = false);
        }

        /// <summary>
        /// Replaces points and face map together; the derived UID2Tris and SurfaceMeshTriangles
        /// follow on their next get, but the per-geometry-node caches are left as they are.
        /// </summary>
        public void SetNewMesh(List<Point3D> meshPoints, KeyedHashset<(string, int), (int, int, int)> fid2tri)
        {
            this._surfaceMeshPoints = meshPoints;
            this.FID2Tris = fid2tri;
        }

        public bool IsMeshDefined()
        {
            return this.MeshExists;
        }

        /// <summary>
        /// True only while a construct task exists and ShouldAwait reports it as still running.
        /// </summary>
        public bool IsConstructingMesh()
        {
            return (this._constructMeshTask != null) && this._constructMeshTask.ShouldAwait();
        }

        public bool IsPostProcessingMesh()
        {
            return (this._postProcessMeshingTask != null) && this._postProcessMeshingTask.ShouldAwait();
        }

        /// <summary>
        /// Invalid triples map to null, which callers filter out. reversed swaps the first and
        /// third vertex, e.g. (4,7,9) becomes (9,7,4), flipping the winding.
        /// </summary>
        private IndexTriangle convert((int, int, int) tri, bool reversed = false)
        {
            if (MeshUtility.IsInvalid(tri)) return null;
            return reversed
                ? new IndexTriangle(v1: tri.Item3, v2: tri.Item2, v3: tri.Item1)
                : new IndexTriangle(v1: tri.Item1, v2: tri.Item2, v3: tri.Item3);
        }

        #region Each CAD Part
        /// <summary>
        /// Builds and caches the per-node meshes; false means the inputs were missing or meshing
        /// was cancelled partway.
        /// </summary>
        public bool ConstructMeshToGeometryNodeCollection(IEnumerable<GeometryNode> gns)
        {
            this._meshPerGeometryNode = this.MeshPerGeometryNode(gns);
            return this._meshPerGeometryNode != null;
        }
        public List<IndexTriangle> TrianglesOfInconsistentNormal { get; private set; }
        /// <summary>
        /// For each distinct non-null node, splits its triangles into disjoint groups, orients each
        /// group from one seed triangle matched against the CAD face normal, and compacts the
        /// vertices into a Mesh keyed by UID. Cancellation returns null for the whole result. It
        /// also resets and refills TrianglesOfInconsistentNormal, MeshHasNormalIssue and the
        /// triangle cache.
        /// </summary>
        public Dictionary<string, Mesh> MeshPerGeometryNode(IEnumerable<GeometryNode> gns, bool normal_outward = true)
        {
            this.TrianglesOfInconsistentNormal = new List<IndexTriangle>();
            this.MeshHasNormalIssue = false;
            this._triListPerGeometryNode = new Dictionary<string, List<IndexTriangle>>();
            if ((gns == null) ||
                (this.SurfaceMeshPoints == null) ||
                (this.FID2Tris == null) ||
                (this.UID2Tris == null))
            { return null; }
            var UID2Tris = this.UID2Tris;
            // Inverse map from each triangle to the (UID, face id) keys that list it, used by
            // orientTris to find which CAD face a seed triangle lies on.
            var tri2fids = this.FID2Tris.InverseMap();
            var result = new Dictionary<string, Mesh>();
            foreach (GeometryNode gn in gns.Where(gn => gn != null).Distinct())
            {
                if (this._requestingMeshCancel) return null;
                //existent element into UID2Tris
                if (!UID2Tris.TryGetValue(key: gn.UID, value: out var tris) ||
                    tris == null
                ) { continue; }
                // ts and the converted array both enumerate the same unmodified set, so the index
                // lists from FindDisjoint select matching triangles in ts.
                var ts = tris.ToArray();
                if (!MeshUtility.Tri.FindDisjoint(tris: tris.Select(tri => this.convert(tri)).ToArray(),
                                                  triLists: out var tIdLists
                                                  )
                ) { continue; } // no triangle found
                List<IndexTriangle> mts = new List<IndexTriangle>();
                foreach (var tIdList in tIdLists)
                {
                    if (this._requestingMeshCancel) return null;
                    var tri = ts.SubSet(tIdList);
                    // A group whose orientation cannot be settled is kept with its stored winding,
                    // so it still renders, and is recorded as inconsistent.
                    if (!orientTris(tris: tri, gn: gn, out var mt))
                    {
                        //unavoidable... then just give rendering
                        var rt = tri.Select(t => new IndexTriangle(v1: t.Item1, v2: t.Item2, v3: t.Item3));
                        this.TrianglesOfInconsistentNormal.AddRange(rt);
                        mts.AddRange(rt);
                        continue;
                    }
                    else
                    {
                        mts.AddRange(mt);
                    }
                }
                if (this._requestingMeshCancel) return null;
                if (this._triListPerGeometryNode == null) { return null; }
                // Stored as a copy before compaction, so these triangles keep indices into
                // SurfaceMeshPoints while the Mesh below uses reindexed ones.
                this._triListPerGeometryNode[key: gn.UID] = new List<IndexTriangle>(mts);
                //ensure that we have normal consistency for each surface
                if (MeshUtility.AnyFlip(mts, out var incorrect, 0, true))
                {
                    this.TrianglesOfInconsistentNormal.AddRange(incorrect);
                    this.MeshHasNormalIssue = true;
                }
                // Keeps only the points the node's triangles use and reindexes the triangles to
                // match.
                Filter.FilterOutUnusedVertices(mts, this.SurfaceMeshPoints,
                                               out mts, out var reducedVertices, out var _);
                result.Add(key: gn.UID, new Mesh(reducedVertices, mts));
            }
            return result;

            // Finds the first valid triangle lying on a face of this node whose CAD normal gives a
            // clear sign against the triangle normal. It reverses that seed if needed and lets
            // OrientTriangles make the rest agree with it. Returns false when no seed qualifies or
            // on cancel.
            bool orientTris(IEnumerable<(int, int, int)> tris, GeometryNode gn, out List<IndexTriangle> mts)
            {
                mts = null;
                SubEntityList sub = gn?.Sub;
                string UID = gn?.UID;
                if ((tris == null) || (sub == null) || string.IsNullOrEmpty(UID) == true)
                { return false; }
                Tuple<(int, int, int), bool> satisfied = null;
                foreach (var tri in tris)
                {
                    if (this._requestingMeshCancel)
                        return false;
                    if (MeshUtility.IsInvalid(tri))
                    { continue; }
                    if (!tri2fids.TryGetValue(tri, out var fids))
                    { continue; }
                    //smallest triangle normal
                    var tri_normal = MeshUtility.Tri.GetNormal(v1: tri.Item1, v2: tri.Item2, v3: tri.Item3, pts: this.SurfaceMeshPoints);
                    if (tri_normal == null) { continue; }
                    //mesh_normal: correct face normal
                    Vector3D mesh_normal = null;
                    // Uses the first face of this node with a non-zero CAD normal; faces of other
                    // volumes sharing the triangle are skipped.
                    foreach (var fid in fids)
                    {
                        if (this._requestingMeshCancel)
                            return false;
                        if (MeshUtility.IsInvalid(fid))
                        { continue; }
                        if (fid.Item1 != UID)
                        { continue; }
                        var fn = sub.GetFaceNormal(fid.Item2);
                        if (!fn.IsZero)
                        {
                            mesh_normal = fn;
                            break;
                        }
                    }
                    if (mesh_normal == null) { continue; }
                    //still can be 90 degress or -90 degress- outside and inside can be determined of SMALL TRIANGLE
                    double inner_product = Vector3D.Dot(a: mesh_normal, b: tri_normal);
                    // Dot products within 0.001 of zero mean the two normals are near
                    // perpendicular, so the sign cannot decide inside or outside.
                    if (Math.Abs(inner_product) < 0.001)
                    { continue; } //normal vector is not clear
                    bool sameOrientation = inner_product > 0.001;
                    // Example: face normal (0,0,1) and triangle normal (0,0,-1) give -1, so
                    // sameOrientation is false. With normal_outward true the seed is marked to be
                    // reversed; with normal_outward false it is kept.
                    satisfied = new Tuple<(int, int, int), bool>(tri, sameOrientation == normal_outward);
                    break;
                }
                if (satisfied == null)
                { return false; }
                //mark correct small triangle which satisfies the element normal
                int satisfied_index = -1;
                mts = new List<IndexTriangle>();
                // Every valid triangle is added with its stored winding except the seed, which is
                // reversed when its flag says so; satisfied_index records the seed's position in
                // mts.
                foreach ((int, int, int) tri in tris)
                {
                    if (this._requestingMeshCancel)
                        return false;
                    if (!MeshUtility.IsInvalid(tri))
                    {
                        bool same_orientation = true;
                        if (tri == satisfied.Item1)
                        {
                            satisfied_index = mts.Count;
                            same_orientation = satisfied.Item2;
                        }
                        mts.Add(this.convert(tri, reversed: !same_orientation));
                    }
                }
                if (satisfied_index == -1)
                { return false; }
                // should be correct orientation now
                MeshUtility.OrientTriangles(mts, baseIndex: satisfied_index);
                return mts.Count > 0;
            }
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, so changes to it show up in later WriteMesh
        /// output; null unless both caches exist and hold the UID.
        /// </summary>
        public List<IndexTriangle> GetMeshForGeometryNode(string UID)
        {
            if (this._meshPerGeometryNode == null) { return null; }
            if ((this._triListPerGeometryNode == null) ||
                !this._triListPerGeometryNode.ContainsKey(UID))
            { return null; }
            return this._triListPerGeometryNode[UID];
        }
        #endregion

        /// <summary>
        /// Reads the sections in WriteMesh's order; a version number from the metadata decides
        /// which later sections are present. A missing file or an unreadable root leaves the
        /// current mesh untouched.
        /// </summary>
        public void LoadMesh(string meshFileName, Examine3ModelGraph ex3Graph)
        {
            if (File.Exists(meshFileName))
            {
                SerialHierarchicalDocumentWithMetadata doc = new SerialHierarchicalDocumentWithMetadata();
                var root = doc.beginLoad(meshFileName, SURFACE_MESH_LABEL, out var _);
                if (root == null)
                    return;

                double ver = doc.getVersionMetadata("EXAMINE3_FILE_VERSION");
                // Section 1: point count followed by x, y, z doubles per point.
                int numMeshPoints = root.ReadInt32();
                List<Point3D> mpoints = new List<Point3D>(numMeshPoints);
                for (int i = 0; i < numMeshPoints; i++)
                {
                    var v1 = root.ReadDouble();
                    var v2 = root.ReadDouble();
                    var v3 = root.ReadDouble();
                    mpoints.Add(new Point3D(v1, v2, v3));
                }

                // Section 2: face map entry count, then per entry the UID string, face id,
                // triangle count and index triples.
                var size = root.ReadInt32();
                var fids = new KeyedHashset<(string, int), (int, int, int)>(size);
                for (int i = 0; i < size; i++)
                {
                    var UID = root.ReadString();
                    var fid = root.ReadInt32();
                    HashSet<(int, int, int)> tris = new HashSet<(int, int, int)>();
                    var ntris = root.ReadInt32();
                    for(int j = 0; j < ntris; j ++)
                    {
                        var t1 = root.ReadInt32();
                        var t2 = root.ReadInt32();
                        var t3 = root.ReadInt32();
                        tris.Add((t1, t2, t3));
                    }
                    fids.Add((UID, fid), tris);
                }


                // Per-node meshes, written from version 1.002; for older files
                // _meshPerGeometryNode keeps whatever it held before.
                if (ver >= 1.002)
                {
                    int numMeshes = root.ReadInt32();
                    this._meshPerGeometryNode = new Dictionary<string, Mesh>(numMeshes);
                    for (int geoIndex = 0; geoIndex < numMeshes; geoIndex++)
                    {
                        string uid = root.ReadString();
                        int numPoints = root.ReadInt32();
                        List<Point3D> points = new List<Point3D>(numPoints);
                        for (int i = 0; i < numPoints; i++)
                        {
                            var v1 = root.ReadDouble();
                            var v2 = root.ReadDouble();
                            var v3 = root.ReadDouble();
                            points.Add(new Point3D(v1, v2, v3));
                        }

                        int numTri = root.ReadInt32();
                        List<IndexTriangle> mtri = new List<IndexTriangle>(numTri);
                        for (int i = 0; i < numTri; i++)
                        {
                            int t1 = root.ReadInt32();
                            int t2 = root.ReadInt32();
                            int t3 = root.ReadInt32();
                            mtri.Add(new IndexTriangle(t1, t2, t3));
                        }

                        var mesh = new Mesh(points, mtri);
                        this._meshPerGeometryNode.Add(uid, mesh);
                    }
                }

                // Post-processed flag, then the prep's own data read from the same document, so
                // this must stay ahead of the triangle-list section.
                if (ver >= 1.003)
                {
                    // The backing field is written directly, so no PropertyChanged is raised for
                    // MeshPostProcessed.
                    this._meshPostProcessed = root.ReadBoolean();
                    if (this._meshPostProcessed)
                    {
                        this.FullMeshHasBeenSaved = true;
                        this._computeFilePrep = new PrepComputeFile(this._ex3Project);
                        this._computeFilePrep.ReadFromFile(doc, root);
                    }
                }
                // Per-node triangle lists in full-mesh indices, written from version 1.011.
                if (ver >= 1.011)
                {
                    int numTriIds = root.ReadInt32();
                    this._triListPerGeometryNode = new Dictionary<string, List<IndexTriangle>>(numTriIds);
                    for (int geoIndex = 0; geoIndex < numTriIds; geoIndex++)
                    {
                        string uid = root.ReadString();
                        int numTri = root.ReadInt32();
                        this._triListPerGeometryNode[key: uid] = new List<IndexTriangle>(numTri);
                        for (int i = 0; i < numTri; i++)
                        {
                            int t1 = root.ReadInt32();
                            int t2 = root.ReadInt32();
                            int t3 = root.ReadInt32();
                            this._triListPerGeometryNode[key: uid]
                                .Add(new IndexTriangle(t1, t2, t3));
                        }
                    }
                }

                if (ver >= 1.012)
                {
                    this.MeshHasNormalIssue = root.ReadBoolean();
                }

                doc.endLoad(false);

                // The mesh is installed and MeshExists raised only after the whole document has
                // been read.
                SetNewMesh(mpoints, fids);
                MeshExists = true;
            }
        }
        /// <summary>
        /// Writes nothing unless MeshExists; it then needs the points and face map to be set.
        /// Version 1.025 covers every section the loader gates on, so a file from this method is
        /// read back in full.
        /// </summary>
        public void WriteMesh(string meshFileName)
        {
            if (MeshExists)
            {
                SerialHierarchicalDocumentWithMetadata doc = new SerialHierarchicalDocumentWithMetadata();
                doc.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025, "F3");

                var root = doc.beginSaveToFile(meshFileName, SURFACE_MESH_LABEL, out var _);
                if (root == null)
                    return;

                root.Write(_surfaceMeshPoints.Count);
                for (int i = 0; i < _surfaceMeshPoints.Count; i++)
                {
                    root.Write(_surfaceMeshPoints[i].X);
                    root.Write(_surfaceMeshPoints[i].Y);
                    root.Write(_surfaceMeshPoints[i].Z);
                }
                root.Write(this.FID2Tris.Count);
                foreach(var kv in this.FID2Tris)
                {
                    root.Write(kv.Key.Item1);//UID
                    root.Write(kv.Key.Item2);//fid
                    root.Write(kv.Value.Count);
                    foreach(var tri in kv.Value)
                    {
                        root.Write(tri.Item1);
                        root.Write(tri.Item2);
                        root.Write(tri.Item3);
                    }
                }

                // Count 0 is written when there is no per-node mesh cache, so the reader's loop
                // reads nothing for it.
                root.Write(this._meshPerGeometryNode != null ? this._meshPerGeometryNode.Count : 0);
                if (this._meshPerGeometryNode != null)
                {
                    foreach (var kv in this._meshPerGeometryNode)
                    {
                        root.Write(kv.Key);
                        var pts = kv.Value.Vertices.ToList();
                        var tris = kv.Value.Triangles.ToList();
                        root.Write(pts.Count);
                        for (int i = 0; i < pts.Count; i++)
                        {
                            root.Write(pts[i].X);
                            root.Write(pts[i].Y);
                            root.Write(pts[i].Z);
                        }
                        root.Write(tris.Count);
                        for (int i = 0; i < tris.Count; i++)
                        {
                            root.Write(tris[i].V1);
                            root.Write(tris[i].V2);
                            root.Write(tris[i].V3);
                        }
                    }
                }
                
                
                var meshPostProcessed = this.MeshPostProcessed;
                root.Write(meshPostProcessed);
                // The prep's data is nested right after this flag; the loader reads it at the same
                // position.
                if (meshPostProcessed)
                {
                    this.FullMeshHasBeenSaved = true;
                    _computeFilePrep.WriteToFile(doc, root);
                }

                root.Write(this._triListPerGeometryNode != null ? this._triListPerGeometryNode.Count : 0);
                if (this._triListPerGeometryNode != null)
                {
                    foreach (var kv in this._triListPerGeometryNode)
                    {
                        root.Write(kv.Key);
                        root.Write(kv.Value.Count);
                        foreach (var tri in kv.Value)
                        {
                            root.Write(tri.V1);
                            root.Write(tri.V2);
                            root.Write(tri.V3);
                        }
                    }
                }
                root.Write(this.MeshHasNormalIssue);
                doc.endSave(false);
            }
        }
        
        /// <summary>
        /// For each external volume, uses the post-processed mesh of the given stage to count
        /// flipped triangles and triangles whose side-length ratio, smallest angle or largest angle
        /// falls outside the given limits. Angle limits are in degrees. Does nothing unless
        /// settings exist and at least one display option is on.
        /// </summary>
        public void ComputeMeshQuality(Stage currentStage, double sideLengthRatioInput, double minimumInteriorAngleInput,
            double maximumInteriorAngleInput)
        {
            MeshQualitySetting meshQualitySetting = this._graph?.MeshQualitySettings;
            if (meshQualitySetting == null)
            {
                return;
            }

            if (!meshQualitySetting.ShowPoorQltyElements && !meshQualitySetting.ShowInvertedElements)
            {
                return;
            }

            var surfaceNodes = this._graph.getExternalVolumeLeaves();
            if (surfaceNodes == null)
            {
                return;
            }

            // Counters and per-UID lists are reset on each call, so results always describe a
            // single run.
            meshQualitySetting.InvertedElmtNumber = 0;
            meshQualitySetting.PoorQltyElmtNumber = 0;
            meshQualitySetting.PoorSideLengthElmtNumber = 0;
            meshQualitySetting.PoorMinAngleElmtNumber = 0;
            meshQualitySetting.PoorMaxAngleElmtNumber = 0;
            meshQualitySetting.TotalElmtNumber = _graph.SurfaceMesh.GetNumModelElements();

            meshQualitySetting.PoorQltyTrisWithUID = new Dictionary<string, List<IndexTriangle>>();
            meshQualitySetting.InvertedTrisWithUID = new Dictionary<string, List<IndexTriangle>>();

            foreach (var gn in surfaceNodes)
            {
                var postMeshTrisAndVertices = this._graph.SurfaceMesh.GetPostProcessedMeshForVolume(gn.UID, currentStage);
                if (postMeshTrisAndVertices?.Item1 == null || postMeshTrisAndVertices.Item2 == null)
                {
                    continue;
                }

                var postMeshTris = postMeshTrisAndVertices.Item2;
                var postMeshVertices = postMeshTrisAndVertices.Item1;

                //partial duplication in this function and the general input mesh quality checker
                if (meshQualitySetting.ShowInvertedElements && MeshUtility.AnyFlip(postMeshTris, out var flipped, 0, true))
                {
                    meshQualitySetting.InvertedTrisWithUID[gn.UID] = flipped;
                    meshQualitySetting.InvertedElmtNumber += flipped.Count;
                }

                if (meshQualitySetting.ShowPoorQltyElements)
                {
                    // Degenerate triangles fail calculateSideLengthRatio and are not counted here.
                    var sideLengthRatioOutOfTolerance = postMeshTris.Where(triangle =>
                    {
                        var v1 = postMeshVertices[triangle.V1];
                        var v2 = postMeshVertices[triangle.V2];
                        var v3 = postMeshVertices[triangle.V3];
                        return calculateSideLengthRatio(v1, v2, v3, out double ratio) && ratio > sideLengthRatioInput;
                    });
                    meshQualitySetting.PoorSideLengthElmtNumber += sideLengthRatioOutOfTolerance.Count();

                    // Lazy query: the angles are recomputed for each Count and Union below.
                    var interiorAnglesForTris = postMeshTris.Select(triangle =>
                    {
                        var v1 = postMeshVertices[triangle.V1];
                        var v2 = postMeshVertices[triangle.V2];
                        var v3 = postMeshVertices[triangle.V3];
                        getAngles(v1, v2, v3, out double minAngle, out double maxAngle);
                        // angle_to results are converted from radians to degrees, so they compare
                        // with the degree inputs.
                        minAngle = minAngle * 180 / Math.PI;
                        maxAngle = maxAngle * 180 / Math.PI;
                        return (triangle, minAngle, maxAngle);
                    });

                    var minAngleOutOfTolerance = interiorAnglesForTris.Where(triangle =>
                        triangle.minAngle < minimumInteriorAngleInput);
                    meshQualitySetting.PoorMinAngleElmtNumber += minAngleOutOfTolerance.Count();

                    var maxAngleOutOfTolerance = interiorAnglesForTris.Where(triangle =>
                        triangle.maxAngle > maximumInteriorAngleInput);
                    meshQualitySetting.PoorMaxAngleElmtNumber += maxAngleOutOfTolerance.Count();

                    // Union removes a triangle that fails several tests, since each sequence
                    // yields the same triangle objects from postMeshTris. PoorQltyElmtNumber can
                    // therefore be less than the sum of the three per-test counters.
                    var poorQualityForVolume = sideLengthRatioOutOfTolerance.Union(
                        minAngleOutOfTolerance.Select(element => element.triangle)).Union(
                        maxAngleOutOfTolerance.Select(element => element.triangle)).ToList();
                    meshQualitySetting.PoorQltyTrisWithUID[gn.UID] = poorQualityForVolume;
                    meshQualitySetting.PoorQltyElmtNumber += poorQualityForVolume.Count;
                }
            }
        }

        /// <summary>
        /// Longest side over shortest, e.g. a 3-4-5 triangle gives 5/3 ≈ 1.667. A shortest side
        /// below double.Epsilon gives NaN and false, so zero-length edges are never counted as
        /// poor.
        /// </summary>
        protected static bool calculateSideLengthRatio(Point3D v1, Point3D v2, Point3D v3, out double ratio)
        {
            ratio = double.NaN;
            if (v1 == null || v2 == null || v3 == null)
            {
                return false;
            }

            var side1 = CustomVector.AbsDist(v1, v2);
            var side2 = CustomVector.AbsDist(v1, v3);
            var side3 = CustomVector.AbsDist(v2, v3);
            var minSide = min(side1, side2, side3);
            ratio = minSide < double.Epsilon
                ? double.NaN
                : max(side1, side2, side3) /
                  minSide;
            return !double.IsNaN(ratio);
        }

        /// <summary>
        /// angle1 is the angle at v1, angle2 at v3 (both vectors point into v3), and angle3 at v2.
        /// For the right triangle (0,0,0), (3,0,0), (0,4,0) the degree values are 90, about 53.13
        /// and about 36.87. The caller ignores the return value, and NaN angles fail both tolerance
        /// comparisons.
        /// </summary>
        protected static bool getAngles(Point3D v1, Point3D v2, Point3D v3,
            out double min_angle, out double max_angle)
        {
            min_angle = double.NaN;
            max_angle = double.NaN;
            if (v1 == null || v2 == null || v3 == null)
            {
                return false;
            }

            var side1 = new Vector3D(v1, v2);
            var side2 = new Vector3D(v1, v3);
            var side3 = new Vector3D(v2, v3);
            var angle1 = side1.angle_to(side2);
            var angle2 = side2.angle_to(side3);
            var angle3 = new Vector3D(v2, v1).angle_to(side3);
            min_angle = min(angle1, angle2, angle3);
            max_angle = max(angle1, angle2, angle3);
            return !double.IsNaN(min_angle) && !double.IsNaN(max_angle);
        }

        /// <summary>
        /// Three-way minimum used by the side-length and angle checks; max below is its
        /// counterpart.
        /// </summary>
        protected static double min(double a, double b, double c)
        {
            double temp = a < b ? a : b;
            return temp < c ? temp : c;
        }

        protected static double max(double a, double b, double c)
        {
            double temp = a > b ? a : b;
            return temp > c ? temp : c;
        }
    }
}
