using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Property application node of dynamic boundary conditions.
    /// </summary>
    public class DynamicBCOperationNode : PropertyApplicatorNode
    {
        private EntityLevel AppliedOn;
        private bool raisingType;
        /// <summary>Constructor.</summary>
        /// <param name="uid">uid</param>
        /// <param name="name">name</param>
        /// <param name="geometryNodes">geometry nodes which are appended as parents</param>
        /// <param name="appliedProperty">property which is applied</param>
        /// <param name="duration">property application stage duration</param>
        public DynamicBCOperationNode(string uid, string name,
            IList<GeometryNode> geometryNodes, IList<EntityPiece> subEntities,
            PropertyData appliedProperty, BoundaryApplicationDuration duration, RS3ModelGraph graph) :
            base(uid, name, geometryNodes, subEntities, appliedProperty, duration, graph)
        {
            FileLabel = typeof(DynamicBCOperationNode).Name;
            // Subscribes to the applied property and never unsubscribes, so the property keeps a
            // reference to this node.
            this.AppliedProperty.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.AppliedProperty_PropertyChanged);
            this.PropertyChanged += this.DynamicBCOperationNode_PropertyChanged;
        }

        public RS3ModelGraph RS3Graph => (RS3ModelGraph)this.GeomGraph;
        void DynamicBCOperationNode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;

            // Re-raises this node's own event once when it handles "type"; the flag stops the
            // re-raised event from raising it again.
            if (e.PropertyName == "type" && !raisingType)
            {
                raisingType = true;
                try
                {
                    this.RaisePropertyChanged("type");
                }
                finally
                {
                    raisingType = false;
                }
            }
            if ("AppliedProperties" == e.PropertyName)
            {
                // Either kind of property change moves the duration to the stage window where
                // dynamic analysis is active.
                this.ValidateDuration();
            }
            if ("AppliedProperty" == e.PropertyName)
            {
                this.ValidateDuration();
            }

        }
        // custom property changed handler
        void AppliedProperty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// Checks that the condition is applied on suitable faces.
        /// </summary>
        /// <param name="log">reason when the location is not valid</param>
        /// <returns></returns>
        public bool ValidateLocation(out string log)
        {
            log = null;

            if (this.AppliedProperty is DynamicBCData bound )
            {
                // the piece id is defined on a per face level...

                if(bound.type == DynamicBCType.Transmit)
                {
                    // AppliedOn holds the level of the last child built in perform, so perform
                    // must run before this check.
                    if (AppliedOn != EntityLevel.FACE)
                    {
                        log = "Transmit Condition is applicable to faces only.";
                        return false;
                    }
                    if ((this.GeomGraph as RS3ModelGraph)?.External == null)
                    {
                        // This message is only kept if the piece check fails; otherwise that check
                        // resets the log and validation goes on.
                        log = "Transmit Condition is applicable to external.";
                    }

                    // Transmit needs vertical faces, whose normals are orthogonal to Z.
                    if (!this.validPieces(true, "Transmit Condition", out log))
                    {
                        return false;
                    }

                }
            }

            if (this.AppliedProperty is DynamicLoadData load)
            {
                // the piece id is defined on a per face level...

                if (load.compliant_base)
                {
                    if (AppliedOn != EntityLevel.FACE)
                    {
                        log = "Compliant Base Enabled Load is applicable to faces only.";
                        return false;
                    }
                    if ((this.GeomGraph as RS3ModelGraph)?.External == null)
                    {
                        log = "Compliant Base Enabled Load is applicable to external.";
                    }

                    // Compliant base needs horizontal faces, whose normals are parallel to Z.
                    if (!this.validPieces(false, "Compliant Base Enabled Load", out log))
                    {
                        return false;
                    }

                }
            }

            return true;
        }

        protected bool validPieces(bool vertical_face, string suffix, out string log, double tol = 0.1)
        {
            log = "";
            // Returns false with an empty log when there are no pieces to check.
            if (this.SubEntityPieces == null) // this shape's no good
            {
                return false;
            }
            Vector3D normal;
            var verticalAxis = Vector3D.AxisZ;
            foreach (EntityPiece pieceid in this.SubEntityPieces)  // loop through each id
            {
                normal = pieceid?.GetNormal(null);
                // A piece with a null or zero normal counts as a failure, the same as a wrongly
                // oriented face.
                if (normal != null && !normal.IsZero)
                {
                    if (vertical_face) { if (Vector3D.AreOrthogonal(normal, verticalAxis, tol)) continue; }
                    else { if (Vector3D.AreParallel(normal, verticalAxis, tol)) continue; }
                }
                log = $"{(string.IsNullOrEmpty(suffix)? "This" : suffix)} is applicable to {(vertical_face? "vertical" : "horizontal")} faces only.";
                return false;
            }
            return true;
        }

        public override bool ValidateDuration()
        {
            if (!base.ValidateDuration())
            {
                return false;
            }
            var oldDuration = new BoundaryApplicationDuration(this.Duration);
            RS3Project proj = this.RS3Graph.RS3Proj;
            var newDuration = new BoundaryApplicationDuration(this.Duration);
            Stage currentStage = this.Duration.InstallationStage;

            // With dynamic analysis off, the duration is always invalid.
            if (!proj.DynamicSetting.is_dynamic_on)
                return false;

            List<Stage> stagesWithDynamicLoadActive = new List<Stage>();


            // Go through the list of stages to start, if current stage uses dynamic loading store it, till we find a stage that does not use dynamic loading
            for (; currentStage != this.Duration.RemovalStage; currentStage = this.GeomGraph.StagedProject.next(currentStage))
            {
                if (RS3Stage.IsStageDynamic(currentStage))
                {
                    // If this Stage is dynamic, add it to our list
                    stagesWithDynamicLoadActive.Add(currentStage);
                }
                else if (stagesWithDynamicLoadActive.Count > 0)
                {
                    // If the stage is not dynamic, and we already have one stage that is, break
                    break;
                }
            }

            if (stagesWithDynamicLoadActive.Count == 0)
            {
                // If we don't have any stages with dynamic stage, no need to continue
                return false;
            }

            // Take the first and last stage that's in the dynamic loading list.
            newDuration.InstallationStage = stagesWithDynamicLoadActive.First();
            // Removal is the stage right after the last dynamic one, so the window covers the
            // whole run.
            newDuration.RemovalStage = this.GeomGraph.StagedProject.next(stagesWithDynamicLoadActive.Last());

            // If next() gives the same stage, there is no window, and the duration is left as it
            // was.
            if (newDuration.InstallationStage == newDuration.RemovalStage)
            {
                return false;
            }

            // Setting Duration may raise property changes that call ValidateDuration again; it has
            // the same window then, so it stops there.
            this.Duration = newDuration;
            return true;

        }

        /// <summary>
        /// Override to compute boundary condition on collided geometry nodes.
        /// </summary>
        /// <returns>Returns true if operation is performed successfully.</returns>
        public override bool perform()
        {
            this.clearChildren();
            foreach (var part in this.AppliedGeometry)
            {
                var id = Guid.NewGuid().ToString();
                var name = string.Concat(this.AppliedProperty.Name, " ",
                    EntityLevelNamer.getName(part.Item2));
                name = this.GeomGraph.NodeNames.AddOrMakeUniqueName(id, name);
                // One child for each applied piece, each with a fresh GUID and a name made unique
                // within the graph.
                BoundaryApplicationGeometryNode bcGeom = new DynamicBCGeometryNode(id, name, this, part, false);
                this.addChild(bcGeom);
                this.AppliedOn = ((DynamicBCGeometryNode)bcGeom).AppliedOn;
            }
            // The non-short-circuit & runs both checks, so the location log is filled in even when
            // the duration fails.
            return ValidateDuration() & ValidateLocation(out _log);
        }

        private string _log;
        public string Log => _log;
    }
}
