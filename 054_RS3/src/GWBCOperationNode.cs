/*
 * Applies a groundwater boundary condition property to geometry and keeps its stage duration
 * consistent with the project's groundwater analysis setup. perform rebuilds one child geometry
 * node per applied geometry piece and then calls ValidateDuration, which narrows the installation
 * and removal stages to the stages where the condition can apply and writes the narrowed duration
 * back. Property-change notifications for AppliedProperties or AppliedProperty rerun that
 * validation, and a "type" change is re-raised under a reentrancy flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Serialization;


using System.Collections;
using LORRAVIA;

namespace RS3
{
    public class GWBCOperationNode : LORRAVIA.PropertyApplicatorNode
    {
        /// <summary>
        /// Set only while "type" is being re-raised, so that if the re-raised event reaches the
        /// handler again it is not raised a second time.
        /// </summary>
        private bool raisingType;

        public GWBCOperationNode(string uid, string name, IList<GeometryNode> geometryNodes,
            IList<EntityPiece> subEntities, PropertyData appliedProperty,
            BoundaryApplicationDuration duration, RS3ModelGraph graph)
            : base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = "GWBCOperationNode";
            AppliedProperty.PropertyChanged += new PropertyChangedEventHandler(AppliedProperty_PropertyChanged);
            this.PropertyChanged += new PropertyChangedEventHandler(GWBCOperationNode_PropertyChanged);
        }
        public RS3ModelGraph RS3Graph
        {
            get
            {
                return GeomGraph as RS3ModelGraph;
            }
        }

        void GWBCOperationNode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "type" && !raisingType)
            {
                raisingType = true;
                try
                {
                    RaisePropertyChanged("type");
                }
                finally
                {
                    raisingType = false;
                }
            }
            if (e.PropertyName == "AppliedProperties")
            {
                ValidateDuration();
            }
            if (e.PropertyName == "AppliedProperty")
            {
                ValidateDuration();
            }
        }
        void AppliedProperty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Returns false and leaves Duration untouched when base validation fails, the project is
        /// not in transient or steady-state mode, or no usable stage range remains; Duration is
        /// replaced by the adjusted copy only on success.
        /// </summary>
        public override bool ValidateDuration()
        {
            if (!base.ValidateDuration())
                return false;

            RS3Project project = RS3Graph.RS3Proj;

            if (project.GWSetting.Method != GWMethod.GW_TRANSIENT && project.GWSetting.Method != GWMethod.GW_STEADYSTATE)
                return false;

            var gwData = AppliedProperty as GWBCData;
            var newDuration = new BoundaryApplicationDuration(Duration);
            if (project.GWSetting.PWPMethodByStage)
            {
                //check install stage and remove stage
                //make them both at a steady or transient stage
                Stage installStage = Duration.InstallationStage;
                if (gwData.is_transient)
                {
                    if (project.GWSetting.Method != GWMethod.GW_TRANSIENT)
                        return false;

                    List<Stage> validStages = new List<Stage>();

                    // Collects every transient stage in the half-open range from installation up
                    // to removal, then spans the first to the stage after the last. Example: S1
                    // steady, S2 transient, S3 steady, S4 transient, removal S5 gives installation
                    // S2 and removal S5, so the steady S3 stays inside.
                    while (installStage != Duration.RemovalStage)
                    {
                        if (RS3Stage.GetGWMethod(installStage) == GWMethod.GW_TRANSIENT)
                        {
                            validStages.Add(installStage);
                        }
                        installStage = GeomGraph.StagedProject.next(installStage);
                    }
                    if (validStages.Count == 0)
                        return false;
                    newDuration.InstallationStage = validStages.First();
                    newDuration.RemovalStage = GeomGraph.StagedProject.next(validStages.Last());

                    // An installation equal to removal would be an empty range, so it is rejected.
                    if (newDuration.InstallationStage == newDuration.RemovalStage)
                        return false;
                }
                else
                {
                    List<Stage> validStages = new List<Stage>();

                    // Accepts transient or steady stages but stops at the first other stage once a
                    // run has begun, so only the first contiguous run is kept. Example: S1 none,
                    // S2 steady, S3 none, S4 steady, removal S5 gives installation S2 and removal
                    // S3.
                    while (installStage != Duration.RemovalStage && installStage != RS3Stage.AFTER_LAST)
                    {
                        if ((RS3Stage.GetGWMethod(installStage) == GWMethod.GW_TRANSIENT
                            || RS3Stage.GetGWMethod(installStage) == GWMethod.GW_STEADYSTATE))
                        {
                            validStages.Add(installStage);
                        }
                        else
                        {
                            if (validStages.Count > 0)
                                break;
                        }
                        installStage = GeomGraph.StagedProject.next(installStage);
                    }
                    if (validStages.Count == 0)
                        return false;

                    newDuration.InstallationStage = validStages.First();
                    newDuration.RemovalStage = GeomGraph.StagedProject.next(validStages.Last());
                    if (newDuration.InstallationStage == newDuration.RemovalStage)
                        return false;

                }
            }
            else
            {
                // Without per-stage methods a transient condition may not start at the first
                // stage, so it is moved to the second; a single-stage project has nowhere to move
                // it.
                if (gwData.is_transient)
                {
                    if (project.GWSetting.Method != GWMethod.GW_TRANSIENT)
                        return false;

                    if (GeomGraph.StagedProject.Stages.Count == 1)
                        return false;
                    if (newDuration.InstallationStage == GeomGraph.StagedProject.Stages.First())
                    {
                        newDuration.InstallationStage = GeomGraph.StagedProject.next(newDuration.InstallationStage);
                    }
                    // Example: stages S1, S2, S3 with installation S1 and removal S2 become
                    // installation S2 and removal S2, which is rejected.
                    if (newDuration.InstallationStage == newDuration.RemovalStage)
                        return false;
                }
            }

           
            Duration = newDuration;
            return true;
        }

        public override bool perform()
        {
            //Add child with the applied geometry
            //Do parent based clearing (only keep the invariant one)
            this.clearChildren();
            // Each applied geometry entry yields one child named from the property name plus its
            // entity level name, under a new GUID.
            foreach (var appliedGeom in AppliedGeometry)
            {
                var newUID = Guid.NewGuid().ToString();
                var name = AppliedProperty.Name + " " + EntityLevelNamer.getName(appliedGeom.Item2);

                //Make sure name is unique
                var newName = GeomGraph.NodeNames.AddOrMakeUniqueName(newUID, name);

                GWBCGeometryNode newChild = new GWBCGeometryNode(newUID, newName, this, appliedGeom, false);

                addChild(newChild);
            }
            // The children stay added even when validation fails; only the returned flag reports
            // it.
            return ValidateDuration(); ;
        }

    }
}
