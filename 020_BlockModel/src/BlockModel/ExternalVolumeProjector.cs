/*
 * Projects block model materials onto the meshes of external volumes and hands each result to an
 * ExternalProjectionDecorator for display. The batch entry narrows candidates to projectable
 * external leaves and projects them in parallel inside a long action, collecting successes under a
 * lock; the single-volume entry can verify its target first and projects it inside a long action.
 * Both snapshot the block model function and build a material-ID map before projecting, and apply
 * decorations after the DoLongAction call. Clearing is a separate static path that runs the
 * decorator's removal inside a long action.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using BlockModel;
using System.ComponentModel;
using System.Windows;

namespace BlockModel
{
    public class ExternalVolumeProjector
    {
        /// <summary>
        /// When false, views already in projection mode are skipped, both here and in the
        /// decorator.
        /// </summary>
        private readonly bool _forceProjection;
        private readonly IExternalVolumeProjectableChecker _projectableChecker;
        /// <summary>
        /// Material source handed to the near-miss query of every projection this instance runs.
        /// </summary>
        private readonly MaterialExample _matDim;
        private readonly BlockModelFunctionData _bmFunc;
        private readonly ExternalProjectionDecorator _projectionDecor;

        public ExternalVolumeProjector(
            BlockModelFunctionData bmFunc, 
            MaterialExample materialDim, 
            IExternalVolumeProjectableChecker projectableChecker, 
            ExternalProjectionDecorator projectionDecor, 
            bool forceProjection = true
        )
        {
            _projectableChecker = projectableChecker;
            _forceProjection = forceProjection;
            _matDim = materialDim;
            _bmFunc = bmFunc;
            _projectionDecor = projectionDecor;
        }

        public void ProjectBlockModelOnExternalVolumes(CADProjectViewContext viewContext, IEnumerable<GeometryNode> volumes)
        {
            var projectables = GetProjectableExternalVolumes(viewContext.CAD3DProject.GeomGraph, volumes, viewContext.CurrentStage);

            // Null comes back when candidates or the graph's external leaves are null. The result
            // is a lazy query, so Any, Count and Parallel.ForEach each re-run the checker.
            if (projectables == null || !projectables.Any())
            {
                return;
            }

            List<Tuple<GeometryNodeView, List<Entity>>> externalProjections = new List<Tuple<GeometryNodeView, List<Entity>>>();

            // If LongActionHandler is null the lambda never runs, nothing is collected and no
            // decoration happens.
            var progress = (viewContext.CADProject as Project).LongActionHandler;
            progress?.SetupLongAction("Projecting block model on all external volumes...");
            progress?.DoLongAction((sender, a) =>
            {
                // Shared by the worker threads to guard both the result list and the progress
                // counter.
                object obj = new object();
                int completed = 0;
                var bw = sender as RFCBackgroundWorker;
                int projectablesCnt = projectables.Count();
                // Built once and shared by every parallel projection.
                BlockModelMaterialFunctionInformation bmInfo = new BlockModelMaterialFunctionInformation(_bmFunc.UUID, _bmFunc.Name, _bmFunc.BlockModel, _bmFunc.BlockModelNew, _bmFunc.Parameters);

                var projectProperties = GetPropertyDataIDMapFromProject(viewContext.CAD3DProject);
                Parallel.ForEach(projectables, (external) =>
                {
                    if (!TryProjectBlockModelOnExternalVolume(external, bmInfo, projectProperties, viewContext, out Tuple<GeometryNodeView, List<Entity>> externalProj, out var errorMsg))
                    {
                        // A failing volume shows its own message and does not stop the others.
                        MessageBox.Show($"Cannot project block model on volume {external.Name}, reason: {errorMsg}");
                    }
                    else
                    {
                        lock (obj)
                        {
                            externalProjections.Add(externalProj);
                        }
                    }

                    lock (obj)
                    {
                        // The value is taken before the increment: with four volumes the reports
                        // are 0, 25, 50 and 75.
                        bw?.ReportProgress((int)(completed++ * 100d / projectablesCnt));
                    }
                });
            }, null);

            // Decoration runs on this thread, in sequence, after the parallel loop.
            if (externalProjections.Any())
            {
                ApplyProjectionOnVolumes(externalProjections);
            }
        }

        public void ProjectBlockModelOnExternalVolume(GeometryNode target, CADProjectViewContext viewContext, bool verifyTargetProjectable = true)
        {
            // A target passes only if it is an external volume or external piece and the checker
            // accepts it for the current stage.
            if (verifyTargetProjectable && !VerifyExternalVolumeProjectable(target, viewContext.CAD3DProject.GeomGraph, viewContext.CurrentStage))
            {
                MessageBox.Show($"Cannot project block model on volume {target.Name} because it is not projectable");
                return;
            }

            GeometryNodeView externalView = viewContext.GetViewForGeometryFromUID(target.UID);

            // Same early exit as in the decorator, taken here before any projection work is done.
            if (!_forceProjection && externalView.RenderMode.Description == "By Block Model Projection")
            {
                return;
            }

            var progress = (viewContext.CADProject as Project).LongActionHandler;
            List<Tuple<GeometryNodeView, List<Entity>>> externalProjections = new List<Tuple<GeometryNodeView, List<Entity>>>();

            // Captured by the lambda; if the long action never runs they stay false and empty, so
            // no message is shown and an empty list is applied.
            bool result = false;
            string errorMsg = string.Empty;
            progress?.SetupLongAction($"Projecting block model on external volume {target.Name}...");
            progress?.DoLongAction((sender, _) =>
            {
                BlockModelMaterialFunctionInformation bmInfo = 
                    new BlockModelMaterialFunctionInformation(_bmFunc.UUID, _bmFunc.Name, _bmFunc.BlockModel, _bmFunc.BlockModelNew, _bmFunc.Parameters);

                var projectProperties = GetPropertyDataIDMapFromProject(viewContext.CAD3DProject);
                result = TryProjectBlockModelOnExternalVolume(target, bmInfo, projectProperties, viewContext, out var externalProj, out errorMsg);
                if (result)
                {
                    externalProjections.Add(externalProj);
                }
            }, null);

            // A failure without a message falls through and applies an empty list, which changes
            // nothing.
            if (!result && !string.IsNullOrEmpty(errorMsg))
            {
                MessageBox.Show($"Cannot project block model on volume {target.Name}, reason: {errorMsg}");
                return;
            }

            ApplyProjectionOnVolumes(externalProjections);
        }

        private bool TryProjectBlockModelOnExternalVolume(
            GeometryNode targetVolume,
            BlockModelMaterialFunctionInformation bmInfo,
            IReadOnlyDictionary<string, PropertyData> projectProperties,
            CADProjectViewContext viewContext,
            out Tuple<GeometryNodeView, List<Entity>> externalProjections,
            out string errorMsg
            
        )
        {
            // Stays null on every failure path.
            externalProjections = null;
            GeometryNodeView externalVolumeView = viewContext.GetViewForGeometryFromUID(targetVolume.UID);
            try
            {
                // The projector reads the volume's applied properties for the current stage and
                // resolves material IDs through projectProperties.
                MeshBlockModelProjector mbProjector = new MeshBlockModelProjector(
                    targetVolume.AppliedProperties[viewContext.CurrentStage],
                    new TriangleCentroidProjectionApproach(new NearMissCorrectedValueHavingQuery<string>(_matDim, new AdjoiningNeighborBlockIndexFixer<string>())),
                    projectProperties
                );

                ProjectionResult res = mbProjector.DoProjection(
                    externalVolumeView.ViewedGeometry.Entity as Mesh,
                    bmInfo,
                    viewContext.CAD3DProject.GeomGraph.GlobalOffset
                );
                // Copied before the success check, so a successful result may still carry a
                // message.
                errorMsg = res.ErrorMessage;
                if (res.IsSuccess)
                {
                    // Each material mesh points back to the view's geometry model and is made
                    // unpickable on its own.
                    foreach (var e in res.MeshByMaterials)
                    {
                        e.EntityData = externalVolumeView.GeometryModel;
                        e.Selectable = false;
                    }

                    externalProjections = Tuple.Create(externalVolumeView, res.MeshByMaterials.ToList());
                }
                return res.IsSuccess;
            }
            catch (Exception e)
            {
                // Any exception becomes the error message and the method returns false.
                errorMsg = e.Message;
            }
            return false;
        }

        public static void ClearBlockModelProjectionOnVolume(GeometryNode target, CADProjectViewContext viewContext)
        {
            var externalVolumeView = viewContext.GetViewForGeometryFromUID(target.UID);

            var progress = (viewContext.CADProject as Project).LongActionHandler;
            progress.SetupLongAction($"Clearing block model projection on volume {target.Name}...", true);
            progress.DoLongAction((sender, args) =>
            {
                // Exceptions thrown by the removal are caught and discarded.
                try
                {
                    ExternalProjectionDecorator.OnRemoveProjectionFromExternal(externalVolumeView);
                } catch (Exception)
                {
                };
            }, null);
            
        }

        /// <summary>
        /// Uses the injected checker; the static overload below applies the same filter with a
        /// checker passed in.
        /// </summary>
        public IEnumerable<GeometryNode> GetProjectableExternalVolumes(CAD3DGraph graph, IEnumerable<GeometryNode> candidates, Stage stage)
        {
            if (candidates == null)
            {
                return null;
            }

            var externals = graph.getExternalGeometryLeaves();

            if (externals == null)
            {
                return null;
            }

            // Intersect uses GeometryNode's default equality, drops duplicates and keeps the order
            // of the external leaves.
            return externals.Intersect(candidates)
                .Where(gn => _projectableChecker.IsExternalVolumeProjectable(gn, graph, stage));
        }

        public static bool IsNodeExternalVolume(GeometryNode target)
        {
            // A piece of an external volume counts as external too.
            return CAD3DGraph.GetIsExternal(target) || CAD3DGraph.GetIsExternalPiece(target);
        }

        private bool VerifyExternalVolumeProjectable(GeometryNode targetVolume, CAD3DGraph graph, Stage stage)
        {
            return IsNodeExternalVolume(targetVolume) && _projectableChecker.IsExternalVolumeProjectable(targetVolume, graph, stage);
        }

        /// <summary>
        /// Maps each MaterialProperty in the property library by its ID; Dictionary.Add throws if
        /// two materials share an ID.
        /// </summary>
        private static Dictionary<string, PropertyData> GetPropertyDataIDMapFromProject(CAD3DProject proj)
        {
            Dictionary<string, PropertyData> propDataMp = new Dictionary<string, PropertyData>();
            foreach (var e in proj.PropertyLibrary.OfType<MaterialProperty>())
            {
                propDataMp.Add(e.ID, e);
            }

            return propDataMp;
        }

        public static IEnumerable<GeometryNode> GetProjectableExternalVolumes(CAD3DGraph graph, 
            IEnumerable<GeometryNode> candidates, 
            Stage stage,
            IExternalVolumeProjectableChecker volumeProjectableChecker)
        {
            if(candidates == null)
            {
                return null;
            }

            var externals = graph.getExternalGeometryLeaves();

            if(externals == null)
            {
                return null;
            }


            return externals.Intersect(candidates)
                .Where(gn => volumeProjectableChecker.IsExternalVolumeProjectable(gn, graph, stage));
        }

        private void ApplyProjectionOnVolumes(List<Tuple<GeometryNodeView, List<Entity>>> volumeProjections)
        {
            // Decorations are applied in list order, each with this instance's force flag.
            foreach (var proj in volumeProjections)
            {
                _projectionDecor.OnDecorateExternalWithProjection(proj.Item1, proj.Item2, _forceProjection);
            }
        }
    }
}
