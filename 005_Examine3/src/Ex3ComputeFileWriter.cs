/*
 * Writes a text compute file for a staged solver, and then a binary helper file, from the prepared
 * data container held by the project's surface mesh. SaveComputeFile drives a fixed sequence. It
 * initializes the used properties and computes a coordinate offset. It then writes the header,
 * materials, zones, gravity, the node blocks, duplicate node lists, elements, restraints, field
 * points and one block per stage. Finally it closes the text file and saves the helper. Node
 * blocks share one 1-based numbering: regular nodes first, then joint (DD) nodes, then ground
 * surface nodes, so element, duplicate and restraint lines add the sizes of the preceding blocks
 * as offsets. The writer, offset and excavated joint number are fields set during the run, so the
 * write methods depend on being called from SaveComputeFile in its order. Cancellation is checked
 * between and inside sections, and progress goes out through the container's status and progress
 * callbacks.
 */
using Alphaleonis.Win32.Filesystem;
using devDept.Geometry;
using LORRAVIA;
using static Examine3.StressBuilder;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Examine3
{
    /// <summary>
    /// Holds the state of one write: the target file names, the project, the shared text writer,
    /// and values computed mid-run (offset, extra joint number, last reported progress step).
    /// </summary>
    public class Ex3ComputeFileWriter
    {
        /// <summary>
        /// Source of stages, analysis settings, geometry graph and the excavated material used
        /// throughout the writers.
        /// </summary>
        private Examine3Project proj;
        private string main_fileName, helper_fileName;
        /// <summary>
        /// Created in SaveComputeFile and used by every write_ method; it is null before that call,
        /// so the write_ methods cannot run on their own.
        /// </summary>
        private StreamWriter fw;
        /// <summary>
        /// Gets the total elapsed seconds appended only after a run that reaches the end of
        /// SaveComputeFile.
        /// </summary>
        private string _time_taken;

        /// <summary>
        /// Taken from the surface mesh in the constructor; it is null when the project, model graph
        /// or mesh is null, and SaveComputeFile then writes nothing.
        /// </summary>
        private PrepComputeFile _preppedComputeFile; // prepped data container
        private Examine3Mesh _surfaceMesh;

        private List<Point3D> _surfaceMeshPoints = new List<Point3D>();

        /// <summary>
        /// Used only as IDX_BEGIN - 1, which picks position 0 of a merged zone's list, its first
        /// original zone.
        /// </summary>
        private const int IDX_BEGIN = 1; // conversion between zero-based index and 1 based index

        /// <summary>
        /// Set in write_materials to one past the count of used joint materials when the excavated
        /// material sits on a joint node; write_elements uses it for joint elements with a negative
        /// material index. It stays 0 otherwise.
        /// </summary>
        int _excavatedJointID;
        /// <summary>
        /// Subtracted from every written coordinate and printed in the header, so calculate_offset
        /// must set it before write_header and the node writers run.
        /// </summary>
        Point3D _offset;
        /// <summary>
        /// Last step that produced a progress report; NotifyOfStepChange compares each new step
        /// against it to throttle reports.
        /// </summary>
        int _lastStep = 0; //Otherwise, the progress bar may not reset.

        /// <summary>
        /// Only stores references; with a null project or graph the null-conditional chain leaves
        /// both mesh fields null instead of throwing.
        /// </summary>
        public Ex3ComputeFileWriter(string main_file_name, string helper_file_name, Examine3Project project)
        {
            main_fileName = main_file_name;
            helper_fileName = helper_file_name;
            proj = project;
            _time_taken = "";
            _surfaceMesh = project?.Examine3ModelGraph?.SurfaceMesh;
            _preppedComputeFile = _surfaceMesh?.ComputeFilePrep;
        }

        /// <summary>
        /// Writes the main text file and then the helper file. log is cleared first and only the
        /// helper writer can set it, so every early return leaves it empty. It does nothing unless
        /// the mesh exists and has been post-processed.
        /// </summary>
        public void SaveComputeFile(out string log)
        {
            log = "";

            if (_surfaceMesh == null || _preppedComputeFile == null)
            {
                return;
            }

            if (!_surfaceMesh.MeshExists || !_surfaceMesh.MeshPostProcessed)
            {
                return;
            }

            // File.Create replaces any existing file, so a cancelled run leaves only the sections
            // written before the cancel. The using block disposes the writer after any explicit
            // Close.
            using (fw = new StreamWriter(Alphaleonis.Win32.Filesystem.File.Create(main_fileName)))
            {
                Stopwatch sw = new Stopwatch();
                sw.Restart();

                /// this preparation is necessary to remove unused elements and joints before creating the compute file.
                _preppedComputeFile.InitializeUsedProperties();

                // Each cancellation check between sections closes the writer and returns, so the
                // helper file is not written and no time is recorded.
                if(_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Calculating Offset");
                // Must precede write_header, which prints _offset, and every node or field point
                // writer that subtracts it.
                this.calculate_offset();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Header");
                this.write_header();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Solid Materials");
                // Must precede write_elements, because it sets _excavatedJointID, which joint
                // elements with a negative material index use.
                this.write_materials();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Zones");
                this.write_zones();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Gravity");
                this.write_gravity();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Nodes");
                // Regular nodes, joint nodes and ground surface nodes must keep this order,
                // because each later block numbers its nodes after the counts of the earlier
                // blocks.
                this.write_nodes();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Joint Nodes");
                this.write_joint_nodes();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Ground Surface Nodes");
                this.write_gs_nodes();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Duplicate Nodes");
                // Duplicate lists use the numbering of the node blocks above, so they come after
                // them.
                this.write_duplicate_nodes();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Elements");
                // Element lines reference node numbers from all three node blocks and the zone
                // numbers from write_zones.
                this.write_elements();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing DD Restraints");
                this.write_dd_fict_restraints();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Field Points");
                this.write_field_points();

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Writing Stage Data");
                // Stage 1 has no STAGE line and no added or changed zones; its data follows the
                // global sections directly. Later stages open with a separator and their 1-based
                // number, so with 3 stages the lines are STAGE: 2 and STAGE: 3. Every stage writes
                // deleted zones, initial stresses, field point stresses and tractions, and ends
                // with END STAGE.
                for (int i_stg = 0; i_stg < proj.Stages.Count; i_stg++)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        fw.Close();
                        return;
                    }

                    // Steps run 1..count, so the last stage reports (count+1)/(count+1) = 1.
                    this.NotifyOfStepChange(i_stg + 1, proj.Stages.Count);

                    // zone materials (added, changed, deleted)
                    if (i_stg > 0)
                    {
                        fw.WriteLine("#===========================================================");
                        fw.WriteLine(string.Concat("STAGE: ", (i_stg + 1).ToString()));
                        fw.WriteLine();
                        write_add_zone(i_stg);
                        write_change_zone(i_stg);
                    }
                    // Also runs for stage 1, where a zone without material at that stage is listed
                    // as deleted.
                    write_delete_zone(i_stg);

                    // initial stresses
                    write_initial_stresses(i_stg);

                    // field points
                    write_fp_initial_stresses(i_stg);

                    // tractions
                    write_tractions(i_stg);

                    fw.WriteLine("END STAGE");
                    fw.WriteLine();
                }

                // The text file is complete here; the helper file written next does not use fw.
                fw.Close();


                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStatusChange("Saving Binary Aux Info File");
                // Passes log through to the helper writer, which is the only place it is assigned
                // after the initial clear.
                save_binary_auxilary_node_info_file(out log);

                // Only reached when no cancellation occurred, so the timing text is added only for
                // complete runs.
                _time_taken += "All file writing: " + sw.Elapsed.TotalSeconds + " seconds\n";
            }
        }

        /// <summary>
        /// Announces a new phase and sets progress back to 0; either callback may be null and is
        /// then skipped.
        /// </summary>
        private void NotifyOfStatusChange(string newStatus)
        {
            _preppedComputeFile?.StatusChanged?.Invoke(newStatus);
            _preppedComputeFile?.ProgressChanged?.Invoke(0);
        }

        /// <summary>
        /// Throttles progress to about one report per hundredth of total. frequency = total / 100
        /// uses integer division, so totals under 100 give 0 and every call reports. Example: total
        /// 1000 gives frequency 10, so with _lastStep 0 steps 1 to 9 are skipped and step 10
        /// reports 11/1001. The fraction (step+1)/(total+1) reaches exactly 1 when step equals
        /// total.
        /// </summary>
        private void NotifyOfStepChange(int step, int total)
        {
            int frequency = total / 100;
            // A step lower than the last one means a new phase started counting from 0, so the
            // baseline restarts and that phase's first report is not suppressed.
            if (step < _lastStep)
            {
                _lastStep = 0;
            }

            if (step - _lastStep >= frequency)
            {
                _lastStep = step;
                _preppedComputeFile?.ProgressChanged?.Invoke((step + 1.0) / (total + 1.0));
            }
        }

        /// <summary>
        /// With ShiftComputeNodesToOrigin set, the offset is the mean of all nodes, joint nodes,
        /// ground surface nodes and field point nodes, so written coordinates are centred on the
        /// origin. Example: nodes (0,0,0) and (2,4,6) give offset (1,2,3), and they are written as
        /// (-1,-2,-3) and (1,2,3). Otherwise the offset is the negated global offset of the
        /// geometry graph, so subtracting it adds the global offset to every point.
        /// </summary>
        void calculate_offset()
        {
            this.NotifyOfStepChange(0, 5);
            if (proj.ShiftComputeNodesToOrigin)
            {
                // case for when origin is the mean of the nodes:

                List<Point3D> temp = new List<Point3D>();


                // A cancel here returns with _offset unchanged; SaveComputeFile then sees the same
                // token and stops before anything uses it.
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }
                temp.AddRange(_preppedComputeFile.AllNodes);
                this.NotifyOfStepChange(1, 5);

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }
                temp.AddRange(_preppedComputeFile.JointNodes);
                this.NotifyOfStepChange(2, 5);

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }
                temp.AddRange(_preppedComputeFile.GSurfNodes);
                this.NotifyOfStepChange(3, 5);

                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }
                temp.AddRange(_preppedComputeFile.FieldPointNodes);
                this.NotifyOfStepChange(4, 5);

                // Aggregate folds the points into one sum and dividing by the count gives the
                // mean; Aggregate throws on an empty sequence, so an empty list takes the origin
                // instead.
                if (temp.Any()) _offset = temp.Aggregate((total, next) => total + next) / temp.Count;
                else _offset = Point3D.Origin;
            }
            else
            {
                // case for when center of project is origin
                _offset = -1 * proj.GeomGraph.GlobalOffset.AsPoint;
            }
            this.NotifyOfStepChange(5, 5);
        }

        /// <summary>
        /// Writes the helper file as count-prefixed sections in a fixed order, and a reader must
        /// follow the same order. The sections are: node coordinates, original zone solid uids,
        /// elements, merged zone member lists, field point objects, duplicate field point indices,
        /// joint objects, joint node coordinates, duplicate-to-original joint node pairs, joint
        /// elements, field point volume indices, ground surface node coordinates and ground surface
        /// elements. Coordinates are written without the offset, and indices are written as stored,
        /// without the +1 the text file adds.
        /// </summary>
        void save_binary_auxilary_node_info_file(out string log)
        {
            this.NotifyOfStepChange(0, 12);
            log = "";
            SerialHierarchicalDocumentWithMetadata sd = new SerialHierarchicalDocumentWithMetadata();
            sd.addVersionMetadata("EXAMINE3_FILE_VERSION", 1.025, "F3");

            string bytesError = "";
            var ow = sd.beginSaveToFile(helper_fileName, "Node_Helper", out bytesError, System.IO.FileMode.Create);
            // A null writer ends the method with log still empty and no helper file content.
            if (ow == null)
            {
                return;
            }

            // write ALL nodes
            List<Point3D> allNodes = _preppedComputeFile.AllNodes;
            // Raw coordinates, unlike write_nodes, which subtracts _offset.
            ow.Write(allNodes.Count);
            for (int i_node = 0; i_node < allNodes.Count; i_node++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    // Cancellation ends the save with the same endSave(false) call used at normal
                    // completion, leaving the sections written so far.
                    sd.endSave(false);
                    return;
                }

                ow.Write(allNodes[i_node].X);
                ow.Write(allNodes[i_node].Y);
                ow.Write(allNodes[i_node].Z);
            }
            this.NotifyOfStepChange(1, 12);

            // write *ORIGINAL* zones and guids of materials
            List<PrepComputeFile.Ex3Zone> origZones = _preppedComputeFile.OriginalZones;
            ow.Write(origZones.Count);
            for (int i_zone = 0; i_zone < origZones.Count; i_zone++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                // Uses the original, unmerged zones, so a reader indexes this list with the zi and
                // zo values written for elements below.
                ow.Write(origZones[i_zone].uid_of_solid);
            }
            this.NotifyOfStepChange(2, 12);

            // write ALL elements, these are one based - v1, v2, v3,
            List<PrepComputeFile.Ex3Element> allElements = _preppedComputeFile.AllEls;
            ow.Write(allElements.Count);
            for (int i_el = 0; i_el < allElements.Count; i_el++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(allElements[i_el].v1);
                ow.Write(allElements[i_el].v2);
                ow.Write(allElements[i_el].v3);
                ow.Write(allElements[i_el].bimat);
                ow.Write(allElements[i_el].zi);
                ow.Write(allElements[i_el].zo);
                // The merged zone of the inner zone is written as returned; a -1 stays -1 here,
                // while write_elements maps it to the last merged zone.
                ow.Write(_preppedComputeFile.IndexOfMergedZoneFromOriginal(allElements[i_el].zi));
            }
            this.NotifyOfStepChange(3, 12);

            // write MERGED indicies of nodes that make up zones
            #region zone ids
            List<List<int>> mergedZoneIDs = _preppedComputeFile.MergedZones;
            // Each merged zone is written as its member count followed by its original zone
            // indices.
            ow.Write(mergedZoneIDs.Count);
            for (int i_mz = 0; i_mz < mergedZoneIDs.Count; i_mz++)
            {
                ow.Write(mergedZoneIDs[i_mz].Count);
                for (int k = 0; k < mergedZoneIDs[i_mz].Count; k++)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        sd.endSave(false);
                        return;
                    }

                    ow.Write(mergedZoneIDs[i_mz][k]);
                }
            }
            this.NotifyOfStepChange(4, 12);
            #endregion

            #region field point nodes
            // Tracks the largest last index over all field point objects, which sets where the
            // duplicate indices start.
            int max_index = 0;
            var ffll = _preppedComputeFile.FieldPointObjects;
            ow.Write(ffll.Count);
            for (int i_fp = 0; i_fp < ffll.Count; i_fp++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(ffll[i_fp].uid_of_gn);
                ow.Write(ffll[i_fp].first);
                ow.Write(ffll[i_fp].last);
                max_index = Math.Max(ffll[i_fp].last, max_index);
            }
            this.NotifyOfStepChange(5, 12);

            // Duplicate field point indices are numbered consecutively from one past that maximum.
            // Example: objects with last 4 and 9 give start 10, so two duplicate entries with 2
            // and 1 members receive 10, 11 and 12.
            int duplicate_index_start = max_index + 1;

            // duplicate field point indices
            var dupFPList = _preppedComputeFile.FieldStressBuilder.DuplicateFieldPointList;
            ow.Write(dupFPList.Count);
            foreach (var m in dupFPList)
            {
                // Item1 is written as it is; Item2 only contributes its count, and the written
                // indices come from the running counter.
                ow.Write(m.Item1);
                ow.Write(m.Item2.Count);
                for (int k = 0; k < m.Item2.Count; k++)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        sd.endSave(false);
                        return;
                    }

                    ow.Write(duplicate_index_start++);
                }
            }
            this.NotifyOfStepChange(6, 12);

            #endregion
            #region joint lists
            // joint points
            var jointObjs = _preppedComputeFile.JointObjects;
            ow.Write(jointObjs.Count);
            foreach (var d in jointObjs)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                // Each joint object carries its uid and the inclusive node and element index
                // ranges it owns.
                ow.Write(d.UIDOfJoint);
                ow.Write(d.FirstNodeIndex);
                ow.Write(d.LastNodeIndex);
                ow.Write(d.FirstElementIndex);
                ow.Write(d.LastElementIndex);
            }
            this.NotifyOfStepChange(7, 12);

            var jointNodesList = _preppedComputeFile.JointNodes;
            ow.Write(jointNodesList.Count);
            foreach (var jp in jointNodesList)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(jp.X);
                ow.Write(jp.Y);
                ow.Write(jp.Z);
            }
            this.NotifyOfStepChange(8, 12);

            var dupToOrigJNodeList = _preppedComputeFile.DuplicateJointNodeToOriginalNode;
            // Pairs from the dictionary are written key first, in the dictionary's enumeration
            // order.
            ow.Write(dupToOrigJNodeList.Count);
            foreach (KeyValuePair<int, int> pair in dupToOrigJNodeList)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(pair.Key);
                ow.Write(pair.Value);
            }
            this.NotifyOfStepChange(9, 12);

            var jointElsList = _preppedComputeFile.JointElements;
            ow.Write(jointElsList.Count);
            foreach (PrepComputeFile.Ex3JointElement d in jointElsList)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                // Joint element vertices are written in V1, V2, V3 order, while the text file
                // reverses them.
                ow.Write(d.V1);
                ow.Write(d.V2);
                ow.Write(d.V3);
            }
            this.NotifyOfStepChange(10, 12);
            #endregion

            var fp_nodes = _preppedComputeFile.FieldStressBuilder.FieldPoints;
            // One volume index per field point; write_fp_node treats -1 as the air volume.
            ow.Write(fp_nodes.Count);
            for (int i = 0; i < fp_nodes.Count; i++)
            {
                ow.Write(fp_nodes[i].volume_ind);
            }

            var groundSUrfNodeList = _preppedComputeFile.GSurfNodes;
            ow.Write(groundSUrfNodeList.Count);
            foreach (Point3D p in groundSUrfNodeList)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(p.X);
                ow.Write(p.Y);
                ow.Write(p.Z);
            }
            this.NotifyOfStepChange(11, 12);

            // Ground surface elements use indices into the ground surface node list just written.
            var groundSurfaceElList = _preppedComputeFile.GSurfElements;
            ow.Write(groundSurfaceElList.Count);
            foreach (PrepComputeFile.Ex3Element d in groundSurfaceElList)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    sd.endSave(false);
                    return;
                }

                ow.Write(d.v1);
                ow.Write(d.v2);
                ow.Write(d.v3);
            }
            this.NotifyOfStepChange(12, 12);

            sd.endSave(false);

        }


        /// <summary>
        /// Writes the model description block: solver choice and tolerances, preconditioner,
        /// scaling limits, units, counts of merged zones, stages and load steps, and the coordinate
        /// offset. The zones count includes the last merged zone, which the zone writers treat as
        /// air.
        /// </summary>
        void write_header()
        {
            AnalysisSettings s = proj.AnalysisSetting;
            this.NotifyOfStepChange(0, 1);
            fw.WriteLine("model description:");
            fw.WriteLine("title: EX3 compute file");
            fw.WriteLine("description: ");

            string solver;
            // Only the traditional mode honours the solver choice (direct: pardiso, iterative:
            // GMRES). The fast multipole mode writes GMRES_FMM.
            if (s.AnalysisMode == AnalysisSettings.eAnalysisMode.AM_TRADITIONAL)
            {
                if (s.Solver == AnalysisSettings.SolverType.DIRECT)
                {
                    solver = "pardiso";
                }
                else
                {
                    solver = "GMRES";
                }
            }
            else
            {
                solver = "GMRES_FMM";
            }
            fw.WriteLine("solver: " + solver);
            fw.WriteLine("tolsolver: " + s.Tolerance.ToString());
            fw.WriteLine("maxiter: " + s.Iterations.ToString());

            // NONE is written when no preconditioner is used or when the type is neither Jacobi
            // variant.
            string precond = "NONE";
            if (s.UsingPreconditioner)
            {
                switch (s.IterativePreconditioner)
                {
                    case AnalysisSettings.eIterativePreconditioner.LEFT_JACOBI:
                        precond = "LEFT_JACOBI";
                        break;
                    case AnalysisSettings.eIterativePreconditioner.RIGHT_JACOBI:
                        precond = "RIGHT_JACOBI";
                        break;
                    default: break;
                }
            }
            fw.WriteLine("preconditioner: " + precond);

            fw.WriteLine("upper_bound_scaling_limit: " + s.UpperBoundScalingLimit.ToString());
            fw.WriteLine("lower_bound_scaling_limit: " + s.LowerBoundScalingLimit.ToString());
            fw.WriteLine("units: " + s.Units.Name);
            fw.WriteLine("zones: " + _preppedComputeFile.MergedZones.Count.ToString());
            fw.WriteLine("stages: " + proj.NumStages.ToString());
            // The automatic load step type always writes a single step, whatever NumberOfLoadSteps
            // is set to.
            fw.WriteLine("steps: " + (proj.AnalysisSetting.LoadStepType == AnalysisSettings.eLoadStepType.LoadAuto ? 1 : proj.AnalysisSetting.NumberOfLoadSteps).ToString());

            // Adding these values to the coordinates written in the node blocks gives back the
            // model's own coordinates.
            fw.WriteLine("origin_offset: x: " + _offset.X.ToString() + " y: " + _offset.Y.ToString() + " z: " + _offset.Z.ToString());

            fw.WriteLine();
            this.NotifyOfStepChange(1, 1);
        }

        /// <summary>
        /// Writes the used solid materials as material 1..n and the used joint materials as joint
        /// 1..m, numbered by list position, so the other writers map an ID to its number with
        /// FindIndex + 1. When no solid material is used it returns before the header, so no joint
        /// materials or trailing blank line are written either.
        /// </summary>
        void write_materials()
        {
            List<MaterialData> solid_materials = _preppedComputeFile.UsedSolidMaterials;
            List<JointData> joint_materials = _preppedComputeFile.UsedJointMaterials;
            if (!solid_materials.Any())
            {
                return;
            }

            fw.WriteLine("material types:");

            for (int im = 0; im < solid_materials.Count; im++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                // Progress restarts per list; the status change below resets the bar for the joint
                // list.
                this.NotifyOfStepChange(im, solid_materials.Count);
                string matName = "material " + (im + 1).ToString() + ": rock" + (im + 1).ToString();
                fw.WriteLine(matName);

                // write_solid_material ends its text with a newline, so Write is used here rather
                // than WriteLine.
                fw.Write(write_solid_material(solid_materials[im]));
            }

            this.NotifyOfStatusChange("Writing Joint Materials");
            for (int k = 0; k < joint_materials.Count; k++)
            {
                this.NotifyOfStepChange(k, joint_materials.Count);
                string matName = "joint " + (k + 1).ToString() + ": joint" + (k + 1).ToString();
                fw.WriteLine(matName);

                fw.WriteLine(this.write_joint_material(joint_materials[k]));
            }

            // write extra model joint for excavated
            bool foundJointDefinedStage = false;
            var jointNodes = proj.GeomGraph.Nodes.Where(gn => gn is JointNode).Cast<JointNode>();
            foreach (var jn in jointNodes)
            {
                foreach (var stageProp in jn.AppliedProperties)
                {
                    if (proj.ExcavatedMaterialOb().ID == stageProp.Value.ID)
                    {
                        foundJointDefinedStage = true;
                        break;
                    }
                }
                if (foundJointDefinedStage) break;
            }
            if (foundJointDefinedStage)
            {
                _excavatedJointID = joint_materials.Count + 1;
                fw.WriteLine("joint " + _excavatedJointID.ToString() + ": joint" + _excavatedJointID.ToString());
                // A null joint produces Kn 0, Ks 0 and an Elastic failure entry.
                fw.WriteLine(write_joint_material(null));
            }

            fw.WriteLine();
        }

        /// <summary>
        /// Only isotropic stiffness produces a property line; any other stiffness type returns an
        /// empty string, so its material name line is followed directly by the next entry. rho,
        /// bodyforce and gravity are written as the literal 1.
        /// </summary>
        string write_solid_material(MaterialData m)
        {
            string result = "";

            switch (m.Stiffness)
            {
                case IsotropicStiffness s:
                    result += "  E: " + s.YoungsModulus.ToString() +
                                      "  nu: " + s.PoissonsRatio.ToString() +
                                      "  rho: " + 1 +
                                      "  bodyforce: " + 1 +
                                      "  gravity: " + 1 +
                                      "\n";
                    break;
                default:
                    break;
            }


            return result;
        }

        /// <summary>
        /// Builds one line with normal and shear stiffness and a failure criterion. For
        /// Mohr-Coulomb the peak values go to Cjo, Ajo and Tjo, and the residual fields take
        /// residual values when DefineResidualValues is set and the peak values otherwise. Example:
        /// peak cohesion 10 and residual 2 with residuals defined write Cjo 10 and CResjo 2;
        /// without them both are 10.
        /// </summary>
        string write_joint_material(JointData joint)
        {
            //form entry: Kn Ks c phi T flag
            string result = "";
            result += " Kn: " + (joint?.NormalStiffness ?? 0d).ToString();
            result += " Ks: " + (joint?.ShearStiffness ?? 0d).ToString();

            result += " failure: ";
            // Switching on a nullable value sends a null joint to the default branch, which writes
            // Elastic.
            switch (joint?.FailureCriterionType)
            {
                case JointFailureCriterionType.ELASTIC:
                    result += "Elastic";
                    break;
                case JointFailureCriterionType.MOHR_COULOMB:
                    var mohr = (JointMohrCoulombFailureCriterion)joint.FailureCriterion;
                    double cohesion = mohr.DefineResidualValues ? mohr.ResidualCohesion : mohr.PeakCohesion;
                    double angle = mohr.DefineResidualValues ? mohr.ResidualFrictionAngle : mohr.PeakFrictionAngle;
                    double tensile = mohr.DefineResidualValues ? mohr.ResidualTensileStrength : mohr.PeakTensileStrength;
                    result += "Mohr-Coulomb";
                    result += " Cjo: " + mohr.PeakCohesion.ToString();
                    result += " Ajo: " + mohr.PeakFrictionAngle.ToString();
                    result += " Tjo: " + mohr.PeakTensileStrength.ToString();
                    result += " CResjo: " + cohesion;
                    result += " AResjo: " + angle;
                    result += " TResjo: " + tensile;
                    break;
                case JointFailureCriterionType.BARTON_BANDIS:
                    var bb = (JointBartonBandisFailureCriterion)(joint.FailureCriterion);
                    result += "Barton-Bandis";
                    result += " JCS: " + bb.CompressiveStrength;
                    result += " JRC: " + bb.RoughnessCoefficient;
                    result += " PFA: " + bb.ResidualFrictionAngle;
                    // The residual flag is written as 1 or 0 rather than as a boolean word.
                    result += " Residual: " + (bb.UseResidualStrength ? 1 : 0);
                    break;
                default:
                    result += "Elastic";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Writes two blocks over the merged zones: each zone's material at the first stage, then
        /// its material at every stage. A merged zone takes the material of its first original
        /// zone. The last merged zone is treated as air and gets material 1 in both blocks.
        /// </summary>
        void write_zones()
        {
            fw.WriteLine("zone material:");

            List<MaterialData> material_ids = _preppedComputeFile.UsedSolidMaterials;

            // Returns the zero-based position of the ID in the used solid materials. It returns -1
            // for an empty ID, for the excavated material and for an ID not in the list. Callers
            // add 1, so those cases are written as material 0.
            int MaterialIDFromUID(string mat_id)
            {
                //find the material's index which has the passed in ID
                //then write the name of the material so it can be matched back up with the materials written earlier in the file.
                int idx = -1;
                if (mat_id != "" && mat_id != proj.ExcavatedMaterialOb().ID)
                {
                    idx = material_ids.FindIndex(x => x.ID == mat_id);
                }
                return idx;
            }

            List<List<int>> merged_zone_ids = _preppedComputeFile.MergedZones;

            // initial zone materials
            for (int i = 0; i < merged_zone_ids.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(i, merged_zone_ids.Count * 2);
                int orig_zone = 0;
                if (i < merged_zone_ids.Count - 1)
                {
                    int first_zone_ind = merged_zone_ids[i][IDX_BEGIN - 1];
                    // Staged materials are looked up by stage object, here the first project
                    // stage.
                    string mat_id = _preppedComputeFile.OriginalZones[first_zone_ind].staged_mat_id[proj.Stages.First()];

                    orig_zone = MaterialIDFromUID(mat_id);
                }
                else
                {
                    orig_zone = 0; // air
                }

                // Example: a zone whose first-stage material sits at index 2 writes "zone 1:
                // material 3"; an excavated zone writes material 0.
                fw.WriteLine("zone " + (i + 1) + ": material " + (orig_zone + 1));
            }
            fw.WriteLine();

            //// zone history
            fw.WriteLine("zone history:");
            for (int i = 0; i < merged_zone_ids.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                // Progress continues from the first loop, so the two loops share one total of
                // twice the zone count.
                this.NotifyOfStepChange(merged_zone_ids.Count + i, merged_zone_ids.Count * 2);
                string line = "zone " + (i + 1) + ":";

                if (i < merged_zone_ids.Count - 1)
                {
                    // merged zone not air write
                    int first_zone_ind = merged_zone_ids[i][IDX_BEGIN - 1];
                    var stagedMaterials = _preppedComputeFile.OriginalZones[first_zone_ind].staged_mat_id;
                    // Writes one number per staged entry of the zone, in the dictionary's
                    // enumeration order.
                    foreach(var sm in stagedMaterials)
                    {
                        string second_mat_id = sm.Value;
                        int orig_second_zone = MaterialIDFromUID(second_mat_id);

                        line += " " + (orig_second_zone + 1) + ",";
                    }
                    // Drops the trailing comma. Example: stages holding material index 1, the
                    // excavated material and index 1 give "zone 2: 2, 0, 2".
                    line = line.Remove(line.Count() - 1, 1);
                }
                else
                {
                    // merged zone is air
                    foreach (var stage in proj.Stages)
                    {
                        // Air gets " 1" once per project stage.
                        line += " 1,";
                    }
                    line = line.Remove(line.Count() - 1, 1);
                }

                fw.WriteLine(line);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes the gravity the analysis uses: its magnitude in the project's unit system and
        /// its direction.
        /// </summary>
        void write_gravity()
        {
            AnalysisSettings s = proj.AnalysisSetting;
            this.NotifyOfStepChange(0, 1);
            fw.WriteLine("gravity: " + s.GravityMagnitude().ToString());
            fw.WriteLine("vec_gravity: x: " + s.GravityDirection.X + " y: " + s.GravityDirection.Y + " z: " + s.GravityDirection.Z);
            fw.WriteLine();
            this.NotifyOfStepChange(1, 1);
        }

        /// <summary>
        /// Writes regular nodes numbered 1..N with the offset subtracted; N then becomes the base
        /// that the joint and ground surface blocks build on.
        /// </summary>
        void write_nodes()
        {
            fw.WriteLine("nodes: ");
            List<Point3D> allnodes = _preppedComputeFile.AllNodes;

            for (int i = 0; i < allnodes.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(i, allnodes.Count);
                Point3D pt = allnodes[i] - _offset; // writing node to file
                int outNodeIDX = i + 1; // cit_library is a 1 based index

                fw.WriteLine("\t" + outNodeIDX + "\t x: " + pt.X + "\t y: " + pt.Y + "\t z: " + pt.Z);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Joint nodes continue the numbering after the regular nodes. Example: 100 regular nodes
        /// make the first joint node 101.
        /// </summary>
        void write_joint_nodes()
        {
            fw.WriteLine("nodes_DD: ");

            List<Point3D> jointNodes = _preppedComputeFile.JointNodes;
            int joint_nodes_ind_start = _preppedComputeFile.AllNodes.Count;
            for (int i = 0; i < jointNodes.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(i, jointNodes.Count);
                Point3D pt = jointNodes[i] - _offset; //transform
                int outNodeIDX = i + joint_nodes_ind_start + 1; // +1 since this is written to file in cit_library 1 based index

                fw.WriteLine("\t" + outNodeIDX + "\t x: " + pt.X + "\t y: " + pt.Y + "\t z: " + pt.Z);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Ground surface nodes follow both earlier blocks. Example: 100 regular nodes and 20 joint
        /// nodes make the first ground surface node 121.
        /// </summary>
        void write_gs_nodes()
        {
            fw.WriteLine("nodes_GS: ");
            List<Point3D> gs = _preppedComputeFile.GSurfNodes;
            int gnodes_ind_start = _preppedComputeFile.AllNodes.Count + _preppedComputeFile.JointNodes.Count;
            for (int i = 0; i < gs.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(i, gs.Count);
                Point3D pt = gs[i] - _offset; // writing node to file
                int outNodeIDX = i + gnodes_ind_start + 1; // +1 since this is written to file in cit_library 1 based index

                fw.WriteLine("\t" + outNodeIDX + "\t x: " + pt.X + "\t y: " + pt.Y + "\t z: " + pt.Z);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes two lists. The first gives each DuplicateNodes value as a comma list of 1-based
        /// regular node numbers, without its key. The second gives each original joint node and
        /// then its duplicates, in the joint-node numbering based at AllNodes.Count + 1. Example:
        /// with 100 nodes, key 0 with duplicates 5 and 6 writes "101,106,107".
        /// </summary>
        void write_duplicate_nodes() // non DD for top of tunne/excavation joints + ground surface joint only
        {
            #region non dd nodes
            fw.WriteLine("duplicate nodes: ");

            int step = 0;
            foreach (var n in _preppedComputeFile.DuplicateNodes)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                // One progress total covers both lists, so step keeps counting into the second
                // loop.
                this.NotifyOfStepChange(step++, _preppedComputeFile.DuplicateNodes.Count + _preppedComputeFile.OriginalJointNodeToDuplicatedNodes.Count);
                string line = "";
                foreach (int m in n.Value)
                {
                    line += (m + 1) + ",";
                }
                // Strips the trailing comma; an empty value set writes an empty line.
                if (line.Length > 0 && line[line.Length - 1] == ',')
                {
                    line = line.Remove(line.Length - 1);
                }
                fw.WriteLine(line);
            }
            fw.WriteLine();
            #endregion

            #region dd nodes
            fw.WriteLine("duplicate nodes DD: ");

            int start_ind = _preppedComputeFile.AllNodes.Count + 1;
            foreach (var j in _preppedComputeFile.OriginalJointNodeToDuplicatedNodes)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(step++, _preppedComputeFile.DuplicateNodes.Count + _preppedComputeFile.OriginalJointNodeToDuplicatedNodes.Count);
                fw.Write((j.Key + start_ind).ToString());
                foreach (var m in j.Value)
                {
                    fw.Write("," + (m + start_ind).ToString());
                }
                fw.Write('\n');
            }
            fw.WriteLine();
            #endregion
        }

        /// <summary>
        /// Writes every element with one running number across three groups: regular elements
        /// (BiMat or Fict), DD joint elements and ground surface elements (Gelem). Each group turns
        /// its local vertex indices into the shared node numbering by adding the start of its own
        /// node block.
        /// </summary>
        void write_elements()
        {
            fw.WriteLine("elements: ");

            int numElements = _preppedComputeFile.AllEls.Count +
                              _preppedComputeFile.JointElements.Count +
                              _preppedComputeFile.GSurfElements.Count;

            int i_el = 1; // i_el increments THROUGHOUT below for loops, don't reset.

            {
                #region elements 
                // all bimat and fict (non-joint) elements
                foreach (PrepComputeFile.Ex3Element el in _preppedComputeFile.AllEls)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        fw.Close();
                        return;
                    }

                    this.NotifyOfStepChange(i_el, numElements);
                    // An element whose inner zone maps to no merged zone gets -1 here, which is
                    // then mapped to the last merged zone (air).
                    int merged_zone_ind = _preppedComputeFile.IndexOfMergedZoneFromOriginal(el.zi); // -1 -> last index (air)
                    // The fallback index is the last merged zone, which the zone writers treat as
                    // air.
                    if (merged_zone_ind == -1) merged_zone_ind = _preppedComputeFile.MergedZones.Count - 1;

                    string str1 = i_el + " type: ";
                    if (el.bimat)
                    {
                        str1 += "BiMat";
                    }
                    else
                    {
                        str1 += "Fict";
                    }
                    // Vertices are written reversed (v3, v2, v1), each +1. Example: v1=0, v2=1,
                    // v3=2 writes [3,2,1].
                    str1 += " [" + (el.v3 + 1) + "," + (el.v2 + 1) + "," + (el.v1 + 1) + "] zone_id: " + (merged_zone_ind + 1);
                    fw.WriteLine(str1);
                    i_el++;
                }
                #endregion

                #region dd joint elements
                // set all elements to the external zone that aren't connected to a regular or fictitious element
                int external_zn_orig_ind = -1;
                // If several original zones have the uid "external", the last one wins; -1 remains
                // when there is none and is passed on as it is.
                for (int ii = 0; ii < _preppedComputeFile.OriginalZones.Count; ii++)
                {
                    if (_preppedComputeFile.OriginalZones[ii].uid_of_solid == "external")
                    {
                        external_zn_orig_ind = ii;
                    }
                }

                // Joint element vertices index the joint node block, which starts after the
                // regular nodes.
                int joint_el_start_off = _preppedComputeFile.AllNodes.Count + 1; // index cit_list from one
                for (int icol = 0; icol < _preppedComputeFile.JointElements.Count; icol++)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        fw.Close();
                        return;
                    }

                    this.NotifyOfStepChange(_preppedComputeFile.AllEls.Count + icol, numElements);
                    PrepComputeFile.Ex3JointElement elem = _preppedComputeFile.JointElements[icol];
                    // A joint element with a negative original zone index falls back to the
                    // external zone.
                    int merged_zn_ind = _preppedComputeFile.IndexOfMergedZoneFromOriginal(elem.OriginalZoneIndex >= 0 ? elem.OriginalZoneIndex : external_zn_orig_ind);
                    // A negative joint material index selects the extra excavated joint numbered
                    // in write_materials; others become 1-based joint numbers.
                    string mat_write_num = "joint " + (elem.JointMaterialIndex < 0 ? _excavatedJointID : elem.JointMaterialIndex + 1);

                    // DD vertices are also reversed. Example: with 100 nodes, V1=0, V2=1, V3=2
                    // writes [103,102,101].
                    string str1 = i_el++ + " type: DD [" + (elem.V3 + joint_el_start_off) + "," + (elem.V2 + joint_el_start_off) + "," + (elem.V1 + joint_el_start_off) + "] zone_id: " + (merged_zn_ind + 1);
                    str1 += " joint_material: " + mat_write_num;
                    fw.WriteLine(str1);
                }

                #endregion

                #region ground surface elements
                int gnode_el_start_off = _preppedComputeFile.AllNodes.Count + _preppedComputeFile.JointNodes.Count + 1; // index cit_list from one
                for (int i = 0; i < _preppedComputeFile.GSurfElements.Count; i++)
                {
                    if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                    {
                        fw.Close();
                        return;
                    }

                    this.NotifyOfStepChange(_preppedComputeFile.AllEls.Count + _preppedComputeFile.JointElements.Count + i, numElements);
                    PrepComputeFile.Ex3Element elem = _preppedComputeFile.GSurfElements[i];
                    // Every ground surface element uses the external zone, and its vertices keep
                    // v1, v2, v3 order, offset past the regular and joint nodes.
                    int merged_zn_ind = _preppedComputeFile.IndexOfMergedZoneFromOriginal(external_zn_orig_ind);
                    string str1 = i_el++ + " type: Gelem [" + (elem.v1 + gnode_el_start_off) + "," + (elem.v2 + gnode_el_start_off) + "," + (elem.v3 + gnode_el_start_off) + "] zone_id: " + (merged_zn_ind + 1);
                    fw.WriteLine(str1);
                }
                #endregion
                fw.WriteLine();
            }
        }

        /// <summary>
        /// For each joint edge entry, writes one line per node in the joint-node numbering based at
        /// AllNodes.Count + 1. A node is free when the edge condition is OPEN and fixed for any
        /// other condition.
        /// </summary>
        void write_dd_fict_restraints()
        {
            fw.WriteLine("dd_fict restraints: ");

            int ind_for_nodes_start = _preppedComputeFile.AllNodes.Count + 1;

            int step = 0;
            foreach (var t in _preppedComputeFile.AllJointEdgeNodes)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(step++, _preppedComputeFile.AllJointEdgeNodes.Count);
                string minor_side_str = t.Item1 == eJointEdgeConditions.OPEN ? "free" : "fixed"; // support -> fixed since we're defining factor of safety against slip

                foreach (int ind in t.Item2) // for each node
                {
                    fw.WriteLine("n: " + (ind + ind_for_nodes_start) + " DD: " + minor_side_str);
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Concatenates regular node data, joint point data and generated ground surface entries in
        /// the same order as the node blocks, because write_initial_stresses_main numbers entries
        /// by list position.
        /// </summary>
        void write_initial_stresses(int stg_ind)
        {
            List<NodeData> fs_nodes_final = new List<NodeData>(_preppedComputeFile.FieldStressBuilder.Nodes.Count
                + _preppedComputeFile.FieldStressBuilder.JointPoints.Count + _preppedComputeFile.GSurfNodes.Count);
            fs_nodes_final.AddRange(_preppedComputeFile.FieldStressBuilder.Nodes);
            fs_nodes_final.AddRange(_preppedComputeFile.FieldStressBuilder.JointPoints);
            if (_preppedComputeFile.GSurfNodes.Count > 0)
            {
                // Ground surface entries are generated from the ground surface nodes rather than
                // taken from the builder's stored lists.
                fs_nodes_final.AddRange(_preppedComputeFile.FieldStressBuilder.generate_ground_surf_zero_stresses_list(_preppedComputeFile.GSurfNodes));
            }
            this.write_initial_stresses_main(stg_ind, "initial_stress", fs_nodes_final);
        }

        void write_fp_initial_stresses(int stg_ind)
        {
            this.write_initial_stresses_main(stg_ind, "FieldPoint_initial_stress", _preppedComputeFile.FieldStressBuilder.FieldPoints);
        }

        /// <summary>
        /// The header is written only once an entry has stresses for this stage, so a stage with
        /// none gets just the blank line. Entries without the stage are skipped but still use up a
        /// number, since node_id is position + 1.
        /// </summary>
        void write_initial_stresses_main(int stg_ind, string s_header_name, List<NodeData> fs_nodes)
        {
            Stage stage = proj.Stages[stg_ind];
            bool init_st_started = false;
            for (int i = 0; i < fs_nodes.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                NodeData nd = fs_nodes[i];
                // write stage initial stresses
                if (nd.sc.ContainsKey(stage)) // should be true. only stresses that matter written...
                {
                    if (!init_st_started)
                    {
                        this.fw.WriteLine(s_header_name + ": ");
                        init_st_started = true;
                    }
                    StressComponents ss = nd.sc[stage];
                    fw.WriteLine("node_id: \t" + (i + 1) + " Sxx: \t" + ss.sigxx
                                                        + " Syy: \t" + ss.sigyy
                                                        + " Szz: \t" + ss.sigzz
                                                        + " Sxy: \t" + ss.sigxy
                                                        + " Syz: \t" + ss.sigyz
                                                        + " Sxz: \t" + ss.sigxz);
                }
            }
            fw.WriteLine();
        }

        /// <summary>
        /// Writes each field point's id, offset coordinates and 1-based merged zone. With a null
        /// builder list, or with field point nodes but no builder entries, it stops right after the
        /// header, and no blank line follows.
        /// </summary>
        void write_field_points()
        {
            fw.WriteLine("Field_Points: ");
            List<NodeData> fieldpoints = _preppedComputeFile.FieldStressBuilder.FieldPoints;
            if (fieldpoints == null || _preppedComputeFile.FieldPointNodes.Count > 0 && fieldpoints.Count == 0)
            {
                return; // no more write
            }
            for (int i = 0; i < fieldpoints.Count; i++)
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                this.NotifyOfStepChange(i, fieldpoints.Count);
                Point3D pt = fieldpoints[i].pt - _offset;
                this.write_fp_node(i, pt, fieldpoints[i].volume_ind);
            }
            fw.WriteLine();
        }

        /// <summary>
        /// A vol_ind of -1 writes zone 1. Any other volume is mapped to its merged zone, and an
        /// unmapped volume goes to the last (external) merged zone, then +1. Example: with 5 merged
        /// zones, an unmapped volume writes zone_id 5.
        /// </summary>
        void write_fp_node(int i, Point3D pt, int vol_ind)
        {
            int nid = 1 + i;
            int merged_ind = 0;
            if (vol_ind != -1)
            {
                merged_ind = _preppedComputeFile.IndexOfMergedZoneFromOriginal(vol_ind);
                if (merged_ind == -1) merged_ind = _preppedComputeFile.MergedZones.Count - 1; // external
                merged_ind++;
            }
            else
            {
                merged_ind = 1; // air volume, applies to stage 1
            }

            fw.WriteLine("\tNode_id: " + nid + "\t x: " + pt.X + "\t y: " + pt.Y + "\t z: " + pt.Z + "\t zone_id: " + merged_ind);
        }

        /// <summary>
        /// Writes the stage's per-element loads, keyed by stage UID, with each element key +1 as e.
        /// The header and trailing blank line are written even when the stage has no loads or the
        /// index is out of range.
        /// </summary>
        void write_tractions(int stg_ind)
        {
            fw.WriteLine("tractions: ");
            if (stg_ind >= 0 && stg_ind < proj.Stages.Count)
            {
                if (_preppedComputeFile?.PerStageElementLoading != null)
                {
                    var stg = proj.Stages[stg_ind];
                    if (_preppedComputeFile.PerStageElementLoading.TryGetValue(stg.UID,
                        out Dictionary<int, Point3D> eleLoads))
                    {
                        foreach (KeyValuePair<int, Point3D> stgelt in eleLoads)
                        {
                            if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                            {
                                fw.Close();
                                return;
                            }
                            fw.WriteLine($"e: {stgelt.Key + 1} tx: {stgelt.Value.X} ty: {stgelt.Value.Y} tz: {stgelt.Value.Z}");
                        }
                    }
                }
            }

            fw.WriteLine();
        }

        /// <summary>
        /// Lists merged zones, air excluded, that were empty or excavated in the previous stage and
        /// hold a material now, with their 1-based solid material number. No header is written when
        /// no zone qualifies. Stage 1 is skipped.
        /// </summary>
        void write_add_zone(int stg_ind)
        {
            if (stg_ind <= 0) return;

            bool installed_zone_found = false;

            List<List<int>> merged_zone_ids = _preppedComputeFile.MergedZones;
            List<PrepComputeFile.Ex3Zone> _originalZones = _preppedComputeFile.OriginalZones;

            for (int i = 0; i < merged_zone_ids.Count - 1; i++) // skip air (last) index
            {
                int first_zone_ind = merged_zone_ids[i][0];
                var orig_zone = _originalZones[first_zone_ind];
                string mat_last_id = orig_zone.staged_mat_id[proj.Stages[stg_ind - 1]];
                // An empty ID and the excavated material both count as no material.
                bool last_is_excavation = mat_last_id == "" || mat_last_id == proj.ExcavatedMaterialOb().ID;
                string mat_this_id = orig_zone.staged_mat_id[proj.Stages[stg_ind]];
                bool this_is_excavation = mat_this_id == "" || mat_this_id == proj.ExcavatedMaterialOb().ID;
                if (last_is_excavation && !this_is_excavation) // installed!
                {
                    if (!installed_zone_found)
                    {
                        fw.WriteLine("added zones: ");
                        installed_zone_found = true;
                    }
                    // FindIndex gives -1 for an ID missing from the used materials, which is
                    // written as material 0.
                    int mat_this_ind = mat_this_id != "" ? _preppedComputeFile.UsedSolidMaterials.FindIndex(x => x.ID == mat_this_id) : -1;
                    fw.WriteLine("z: " + (i + 1) + " material: material " + (mat_this_ind + 1));
                }
            }

            if (installed_zone_found) fw.WriteLine();
        }

        /// <summary>
        /// Lists merged zones, air excluded, that had material in the previous stage and are empty
        /// or excavated now; no header is written when none qualify.
        /// </summary>
        void write_delete_zone(int stg_ind)
        {
            bool deleted_zone_found = false;

            List<List<int>> merged_zone_ids = _preppedComputeFile.MergedZones;
            List<PrepComputeFile.Ex3Zone> _originalZones = _preppedComputeFile.OriginalZones;
            for (int i = 0; i < merged_zone_ids.Count - 1; i++) // skip air (last) index
            {
                if (_preppedComputeFile.CancellationToken.NullSafeCancellationRequested())
                {
                    fw.Close();
                    return;
                }

                int first_zone_ind = merged_zone_ids[i][0];
                bool last_zone_had_mat = true;
                // For stage 1 (index 0) the previous stage is assumed to have had material. So a
                // zone that is empty at stage 1 is reported deleted there.
                if (stg_ind > 0)
                {
                    string mat_last_id = _originalZones[first_zone_ind].staged_mat_id[proj.Stages[stg_ind - 1]];
                    last_zone_had_mat = (mat_last_id == "" || mat_last_id == proj.ExcavatedMaterialOb().ID) ? false : true;
                }
                string mat_this_id = _originalZones[first_zone_ind].staged_mat_id[proj.Stages[stg_ind]];
                bool this_zone_has_mat = (mat_this_id == "" || mat_this_id == proj.ExcavatedMaterialOb().ID) ? false : true;

                if (last_zone_had_mat == true && this_zone_has_mat == false) // was excavated
                {
                    if (!deleted_zone_found)
                    {
                        fw.WriteLine("delete zones: ");
                        deleted_zone_found = true;
                    }
                    // Only the 1-based zone number is written; a deleted zone needs no material.
                    fw.WriteLine("z: " + (i + 1));
                }
            }
            if (deleted_zone_found) fw.WriteLine();
        }

        /// <summary>
        /// Lists zones that hold a real material in both stages but a different one. Excavated
        /// counts as empty here, so changes to or from excavation appear only in the added and
        /// deleted lists.
        /// </summary>
        void write_change_zone(int stg_ind)
        {
            if (stg_ind <= 0) return;

            bool replaced_zone_found = false;

            List<List<int>> merged_zone_ids = _preppedComputeFile.MergedZones;
            List<PrepComputeFile.Ex3Zone> _originalZones = _preppedComputeFile.OriginalZones;
            for (int i = 0; i < merged_zone_ids.Count - 1; i++) // skip air i.e. last index
            {
                int first_zone_ind = merged_zone_ids[i][0];
                string mat_last_id = _originalZones[first_zone_ind].staged_mat_id[proj.Stages[stg_ind - 1]];
                if (mat_last_id == proj.ExcavatedMaterialOb().ID) mat_last_id = "";

                string mat_this_id = _originalZones[first_zone_ind].staged_mat_id[proj.Stages[stg_ind]];
                if (mat_this_id == proj.ExcavatedMaterialOb().ID) mat_this_id = "";
                if (mat_last_id != "" && mat_this_id != "" && mat_last_id != mat_this_id)
                {
                    if (!replaced_zone_found)
                    {
                        fw.WriteLine("change zone material: ");
                        replaced_zone_found = true;
                    }
                    int mat_this_ind = _preppedComputeFile.UsedSolidMaterials.FindIndex(x => x.ID == mat_this_id);
                    // The new material is written by its 1-based position among the used solid
                    // materials, matching the numbering from write_materials.
                    fw.WriteLine("z: " + (i + 1) + " material: material " + (mat_this_ind + 1));
                }
            }

            if (replaced_zone_found) fw.WriteLine();
        }
    }
}
