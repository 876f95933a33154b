/*
 * Turns XML elements of a saved model into geometry, query, tunnel and DFN graph nodes. Most
 * Read...Node overrides only take the UID from their child element and store a branch reader under
 * it in branches. A branch reader, when invoked with the element, reserves the UID in idToNode
 * with null, reads name, label, role, flags and property assignments into locals, and enqueues a
 * closure on queue that constructs the node. Those closures read the fields origEntity,
 * cleanEntity, stages and propertyData, and the project graphs, when they run rather than when
 * they are queued, so those fields must hold the right values by then. ReadOrigBody,
 * ReadTransformedBody and ReadImportanceDistanceBranch build their nodes at once instead, and the
 * tunnel, DFN and imprint overrides enqueue directly without a branch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LORRAVIA;
using System.Linq;
using System.Linq.Expressions;
using System.Globalization;
using CSVModel;
using System.Xml.Linq;
using RFCCore;
using RFCCollections;
using RS3_Model.OutputModel;
using TunnelDesigner;
using Tooler;
using EntityOperators;
using devDept.Geometry;
using Utilities;
using Xceed.Wpf.Toolkit;
using IndexLocation = Tooler.IndexLocation;
using CursorLocation = Tooler.CursorLocation;
using Vector3D = devDept.Geometry.Vector3D;
using Point = System.Drawing.Point;
using PrimitiveBoxParameters = LORRAVIA.PrimitiveBoxParameters;
using AuxiliaryGlue = EntityOperators.AuxiliaryGlue;

namespace RS3
{
    public partial class RS3NodeReader : NodeReader
    {
        /// <summary>
        /// Forwards to project rather than to cad_project, which the branch readers use. Both
        /// arguments go by ref, so the project may replace the element or the UID that the caller
        /// sees afterwards.
        /// </summary>
        override protected void ReadTransform(ref XElement xe, ref string UID)
        {
            project.ReadTransform(ref xe, ref UID);
        }
        override protected void ReadOrigBody(ref XElement xe, ref string UID)
        {
            // Stores the entity in the origEntity field and then builds a PFPGeometryNode from the
            // current field values of Name, cleanEntity, appliedOn, subEntitiesIdx and label.
            // Whatever cleanEntity holds at this moment goes into the node unchanged.
            origEntity = ReadEntity(ref xe);
            PFPGeometryNode n = new PFPGeometryNode(UID, Name, origEntity,
                cleanEntity, appliedOn, subEntitiesIdx,
                label, cad_project.GeomGraph);

            // ReadTransformedBody assigns the same two keys, so after both have run for one UID,
            // the maps hold the node from whichever ran last.
            idToNode[UID] = n;
            versions_to_node[UID] = n;
        }
        override protected void ReadTransformedBody(ref XElement xe, ref string UID)
        {
            // Mirror of ReadOrigBody for the cleanEntity field. If ReadOrigBody already ran for
            // this UID, origEntity holds that entity, so the node built here carries both the
            // original and the transformed body.
            cleanEntity = ReadEntity(ref xe);
            PFPGeometryNode n = new PFPGeometryNode(UID, Name, origEntity,
                cleanEntity, appliedOn, subEntitiesIdx,
                label, cad_project.GeomGraph);

            idToNode[UID] = n;
            versions_to_node[UID] = n;
        }
        override protected void ReadPFPGeometryNode(ref XElement xe)
        {
            // Only the UID is parsed here, and the rest of the element is read only when the
            // registered branch reader is invoked. A missing "TransformedGeometryNode" child or
            // "UID" attribute throws a NullReferenceException.
            string UID = xe.Element("TransformedGeometryNode").Attribute("UID").Value;
            // Stores the method group as the handler for this UID, so a later element with the
            // same UID replaces the earlier handler.
            branches[UID] = ReadPFPGeometryBranch;
        }

        /// <summary>
        /// The application properties, both location lists and pfpToFace are not inspected here.
        /// The closure captures them and hands them to the PFPGeometryNode constructor unchanged.
        /// </summary>
        private void ReadPFPGeometryBranch(ref XElement xe, string UID, LORRAVIA.PFPApplicationProperties pfpAppProps,
            List<Point3D> startLocations, List<Point3D> endLocations, List<int> pfpToFace)
        {
            PFPGeometryNode n = null;
            // Name, appliedOn, subEntitiesIdx and label are locals that hide the fields of the
            // same names read by ReadOrigBody, so nothing read here changes those fields.
            string Name = null;
            // This stays 0 when there is no "OrigGeometryNode" child, so the node then gets
            // whichever EntityLevel member has the value 0.
            EntityLevel appliedOn = 0;
            List<int> subEntitiesIdx = null;
            LabelModel label = null;


            // The "TransformedGeometryNode" child is required. Without it xb is null and the next
            // Element call throws.
            XElement xb = xe.Element("TransformedGeometryNode");
            XElement sub = xb.Element("OrigGeometryNode");
            // The label starts as an empty LabelModel and is kept as it is when there is no
            // "OrigGeometryNode" child or no "Labels" element under it.
            label = new LabelModel();
            // Reserves the UID as seen before the node exists. The deferred constructor fills in
            // the real node once the graph is ready.
            idToNode[UID] = null;
            if (sub != null)
            {
                Name = sub.Attribute("Name").Value;
                string tempAppliedOn = sub.Attribute("AppliedOn").Value;
                // The null checks come after the attribute's Value has already been read, so a
                // missing "AppliedOn" fails on the previous line. Any value other than "0" or "1"
                // maps to Vertex.
                appliedOn = tempAppliedOn == "0" && sub.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && sub.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = sub.Element("SubEntitySelection");
                // Without "SubEntitySelection" the index list stays null rather than empty, and
                // the constructor receives that null.
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = sub.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            // Construction waits until every branch has been read. origEntity and cleanEntity are
            // fields, so the closure sees their values at run time, not their values at enqueue
            // time.
            queue.Enqueue(() =>
            {
                // The trailing true and the null operation node are passed the same way by every
                // deferred construction in this reader.
                n = new PFPGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx,
                    label, cad_project.GeomGraph, (LORRAVIA.OperationNode)null, pfpAppProps,
                    startLocations, endLocations, pfpToFace, true);
            });
        }
        override protected void ReadBeamGeometryNode(ref XElement xe)
        {
            string UID = xe.Element("TransformedGeometryNode").Attribute("UID").Value;
            // Registers the beam reader under a UID taken from the same "TransformedGeometryNode"
            // element that the PFP registration uses.
            branches[UID] = ReadBeamGeometryBranch;
        }

        /// <summary>
        /// Same layout as the PFP branch, but it passes beam application properties and takes no
        /// location lists.
        /// </summary>
        private void ReadBeamGeometryBranch(ref XElement xe, string UID, LORRAVIA.BeamApplicationProperties beamAppProps)
        {
            BeamGeometryNode n = null;
            string Name = null;
            EntityLevel appliedOn = 0;
            List<int> subEntitiesIdx = null;
            LabelModel label = null;


            XElement xb = xe.Element("TransformedGeometryNode");
            XElement sub = xb.Element("OrigGeometryNode");
            label = new LabelModel();
            // As in the PFP reader, the key exists with a null value from here on. This method
            // never stores the built node in idToNode itself.
            idToNode[UID] = null;
            if (sub != null)
            {
                Name = sub.Attribute("Name").Value;
                string tempAppliedOn = sub.Attribute("AppliedOn").Value;
                // For AppliedOn="1" the first test fails and the second yields FACE. A value such
                // as "2" or an empty string fails both and yields VERTEX.
                appliedOn = tempAppliedOn == "0" && sub.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && sub.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = sub.Element("SubEntitySelection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = sub.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            // The closure captures beamAppProps and the locals read above. origEntity and
            // cleanEntity are read from the fields when it runs.
            queue.Enqueue(() =>
            {
                n = new BeamGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx,
                    label, cad_project.GeomGraph, (LORRAVIA.OperationNode)null, beamAppProps, true);
            });
        }
        /// <summary>
        /// Reads a staged discharge section. Property assignments are resolved against stages and
        /// propertyData only inside the queued action, so both must be filled in before the queue
        /// runs.
        /// </summary>
        private void ReadStagedGeometryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            // UID is passed by ref, so the transform reader may replace it. The idToNode key below
            // uses whatever value comes back.
            cad_project.ReadTransform(ref xe, ref UID);
            idToNode[UID] = null;
            XElement xGeomNode = xe.Element("StagedGeometryNode");
            if (xGeomNode != null)
            {
                // These are out arguments, so ReadEntityData must assign all six locals. The
                // defaults above matter only when the "StagedGeometryNode" child is missing.
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            DischargeSectionGeometryNode n = null;
            // The closure captures UID after ReadTransform has run, so the node is built with the
            // UID as ReadTransform left it.
            queue.Enqueue(() =>
            {
                // DischargeSectionGeometryNode takes a label but neither appliedOn nor a
                // sub-entity list, unlike the on-boundary discharge section read further on.
                n = new DischargeSectionGeometryNode(UID, Name, origEntity, cleanEntity, label,
                    (LORRAVIA.OperationNode)null, cad_project.GeomGraph, true);
                // Entity data from the cleanEntity field is applied first. Role, the property
                // assignments and selection follow, in that order.
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                // appliedProperties stays null if the "StagedGeometryNode" element is missing, and
                // this loop would then throw when the action runs.
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    // This GUID-suffixed marker stands for an explicit "no property" in a stage
                    // and is applied as null. Any other key must exist in propertyData. This
                    // branch does not check that the stage exists first.
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                // Selection is restored last, after every property assignment has been applied.
                n.IsSelected = isSelected;
            });
        }
        override protected void ReadDischargeSectionGeometryNode(ref XElement xe)
        {
            // The reader registered here builds a DischargeSectionOnBoundaryGeometryNode. The
            // staged DischargeSectionGeometryNode is built by ReadStagedGeometryBranch instead.
            string UID = xe.Element("DischargeSectionGeometryNode").Attribute("UID").Value;
            branches[UID] = ReadDischargeSectionGeometryBranch;
        }

        /// <summary>
        /// Reads no transform, and takes "OrigGeometryNode" from inside
        /// "DischargeSectionGeometryNode" rather than "TransformedGeometryNode". In every other
        /// respect it follows the PFP reader.
        /// </summary>
        private void ReadDischargeSectionGeometryBranch(ref XElement xe, string UID)
        {
            DischargeSectionOnBoundaryGeometryNode n = null;
            string Name = null;
            EntityLevel appliedOn = 0;
            List<int> subEntitiesIdx = null;
            LabelModel label = null;


            XElement xb = xe.Element("DischargeSectionGeometryNode");
            XElement sub = xb.Element("OrigGeometryNode");
            label = new LabelModel();
            idToNode[UID] = null;
            if (sub != null)
            {
                Name = sub.Attribute("Name").Value;
                string tempAppliedOn = sub.Attribute("AppliedOn").Value;
                appliedOn = tempAppliedOn == "0" && sub.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && sub.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = sub.Element("SubEntitySelection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = sub.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            queue.Enqueue(() =>
            {
                // This constructor gets appliedOn and the sub-entity list, but no operation node.
                // No Role, property assignments or selection are restored for this node.
                n = new DischargeSectionOnBoundaryGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn,
                    subEntitiesIdx, label, cad_project.GeomGraph, true);
            });
        }
        /// <summary>
        /// Reads the shared entity data and then overrides Name and appliedOn from the
        /// "OrigGeometryNode" child. The sub-entity selection here is read from "Selection", not
        /// "SubEntitySelection".
        /// </summary>
        private void ReadPWPInterpolationSurfaceGeometryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            XElement xSub = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            // UID may be replaced here before it becomes the idToNode key and is captured by the
            // closure.
            cad_project.ReadTransform(ref xe, ref UID);
            idToNode[UID] = null;
            XElement xGeomNode = xe.Element("PWPInterpolationSurfaceGeometryNode");
            if (xGeomNode != null)
            {
                // The Name and label set here are provisional. An "OrigGeometryNode" child below
                // overwrites Name and may replace label.
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            // xGeomNode is dereferenced without a null check, so a missing
            // "PWPInterpolationSurfaceGeometryNode" element throws here even though the block
            // above allows it.
            XElement origPWP = xGeomNode.Element("OrigGeometryNode");
            // This stays 0 when "OrigGeometryNode" is absent, and subEntitiesIdx then stays null.
            EntityLevel appliedOn = 0;
            
            List<int> subEntitiesIdx = null;
            if (origPWP != null)
            {
                // This one reads "AppliedOn" without any null guard. "0" maps to Entity, "1" maps
                // to Face, and anything else maps to Vertex.
                appliedOn = origPWP.Attribute("AppliedOn").Value == "0" ? EntityLevel.ENTITY :
                  origPWP.Attribute("AppliedOn").Value == "1" ? EntityLevel.FACE : EntityLevel.VERTEX;
                Name = origPWP.Attribute("Name").Value;
                xSub = origPWP.Element("Selection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);
                XElement xLabels = origPWP.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
                
            PWPInterpolationSurfaceGeometryNode n = null;
            
            queue.Enqueue(() =>
            {
                // Of the readers here that call ReadEntityData, this is the only one that also
                // passes appliedOn and subEntitiesIdx to its constructor.
                n = new PWPInterpolationSurfaceGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn,
                    subEntitiesIdx, label, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                // Each assignment is looked up with stages[...] directly, without the
                // stages.Contains filter used by the anisotropic, joint, tunnel and DFN readers.
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        
        override protected void ReadStagedAnisotropicSurfaceGeometryNode(ref XElement xe)
        {
            string UID = xe.Element("StagedAnisotropicSurfaceGeometryNode").Attribute("UID").Value;
            // Registers the staged anisotropic reader under the UID of its
            // "StagedAnisotropicSurfaceGeometryNode" child.
            branches[UID] = ReadStagedAnisotropicSurfaceGeometryBranch;
        }
        /// <summary>
        /// Reads no "OrigGeometryNode", so Name and label come only from ReadEntityData, and the
        /// node receives no appliedOn or sub-entity list.
        /// </summary>
        private void ReadStagedAnisotropicSurfaceGeometryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            cad_project.ReadTransform(ref xe, ref UID);
            idToNode[UID] = null;
            XElement xGeomNode = xe.Element("StagedAnisotropicSurfaceGeometryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            AnisotropicSurfaceByLocationNode n = null;
            queue.Enqueue(() =>
            {
                // AnisotropicSurfaceByLocationNode takes neither an operation node nor appliedOn.
                // Its graph is cad_project.GeomGraph.
                n = new AnisotropicSurfaceByLocationNode(UID, Name, origEntity, cleanEntity, label,
                    cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    // Assignments that name a stage not in the loaded stage list are skipped
                    // silently instead of throwing.
                    if (stages.Contains(t_item.Item1))
                    {
                        // For a pair ("s1", "p7") that passes the Contains test,
                        // propertyData["p7"] is applied at stages["s1"]. A pair ("s1", marker)
                        // applies null at that stage instead.
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = isSelected;
            });
        }

        override protected void ReadAnisotropicSurfaceGeometryNode(ref XElement xe)
        {
            string UID = xe.Element("AnisotropicSurfaceGeometryNode").Attribute("UID").Value;
            // Registers the plain anisotropic reader, which, unlike the staged one, also reads an
            // "OrigGeometryNode" child.
            branches[UID] = ReadAnisotropicSurfaceGeometryBranch;
        }

        /// <summary>
        /// The queued action reads the origEntity and cleanEntity fields, so the node is
        /// constructed with the loaded entities.
        /// </summary>
        private void ReadAnisotropicSurfaceGeometryBranch(ref XElement xe, string UID)
        {
            List<int> subEntitiesIdx = null;
            AnisotropicSurfaceGeometryNode n = null;
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            cad_project.ReadTransform(ref xe, ref UID);
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("AnisotropicSurfaceGeometryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            // The Name read from "OrigGeometryNode" overrides the one from ReadEntityData.
            // appliedOn and subEntitiesIdx are read but are not passed to this node's constructor.
            XElement xb = xGeomNode.Element("OrigGeometryNode");
            EntityLevel appliedOn = 0;
            if (xb != null)
            {
                Name = xb.Attribute("Name").Value;
                string tempAppliedOn = xb.Attribute("AppliedOn").Value;
                appliedOn = tempAppliedOn == "0" && xb.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && xb.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = xb.Element("SubEntitySelection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = xb.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            queue.Enqueue(() =>
            {
                // Passes a null operation node. this.origEntity and this.cleanEntity are the same
                // fields that the other closures read without the prefix.
                n = new AnisotropicSurfaceGeometryNode(UID, Name, this.origEntity, this.cleanEntity, label,
                    (LORRAVIA.OperationNode)null, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(this.cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    if (stages.Contains(t_item.Item1))
                    {
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = isSelected;
            });
        }
        /// <summary>
        /// Reads no "OrigGeometryNode". Name and Role go to the constructor, which takes no label,
        /// appliedOn or sub-entity list.
        /// </summary>
        private void ReadJointSurfaceGeometryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            string Role = null;
            bool isExternalDivided = false;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;
            cad_project.ReadTransform(ref xe, ref UID);
            idToNode[UID] = null;
            XElement xGeomNode = xe.Element("JointSurfaceGeometryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            JointSurfaceGeometryNode n = null;
            queue.Enqueue(() =>
            {
                // The constructor receives Role directly, and Role is set again on the next lines.
                n = new JointSurfaceGeometryNode(UID, Name, Role, origEntity, cleanEntity, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    // Assignments whose stage is not in stages are skipped. A joint surface loaded
                    // against a shorter stage list keeps only the matching ones.
                    if (stages.Contains(t_item.Item1))
                    {
                        // Unlike the other branches, the "no property" marker maps to the
                        // project's dummy property object, not to null. If the project is not an
                        // RS3Project, the value becomes null.
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? (project as RS3Project)?.DummyPropOb() : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = isSelected;
            });

        }

        
        override protected void ReadImportanceDistanceNode(ref XElement xe)
        {
            string UID = xe.Element("ImportanceDistanceNode").Attribute("UID").Value;
            branches[UID] = ReadImportanceDistanceBranch;
        }

        /// <summary>
        /// This branch builds its node right away, not through the queue, and registers it in
        /// idToNode and versions_to_node itself. UID is taken by ref, unlike the other branch
        /// signatures.
        /// </summary>
        private void ReadImportanceDistanceBranch(ref XElement xe, ref string UID)
        {
            string Name = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            // ReadTransform(xe) returns a Transform, or null, which selects the fallback below.
            Transform t = ReadTransform(xe);
            // When the element has no transform, the root is re-applied with its own transform
            // from its parent. The NoHistory flag keeps this load-time step out of the undo
            // history.
            cad_project.Root.Transform((t ?? cad_project.Root.GetTransformFromParent()), LORRAVIA.CAD3DGraph.HistoryRecord.Flags.NoHistory);

            PrimitiveBoxParameters param = null;
            // The primitive box parameters read from xe go unchanged to the node constructor. This
            // node receives no entity at all.
            param = ReadPrimitiveBoxParameters(xe);

            // This null reservation is overwritten further down in the same call once the node
            // exists, unless a step in between throws.
            idToNode[UID] = null;
            XElement xGeomNode = xe.Element("ImportanceDistanceNode");
            if (xGeomNode != null)
            {
                // The label output is discarded, because ImportanceDistanceGeometryNode takes no
                // label.
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out _, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }
            ImportanceDistanceGeometryNode n = null;

            n = new ImportanceDistanceGeometryNode(UID, Name, param, cad_project.GeomGraph, true);
           
            // Set through the IsExternalDivided property, not through
            // CAD3DGraph.SetIsExternalDivided as the queued readers do.
            n.IsExternalDivided = isExternalDivided;
            n.Role = Role;

            // appliedProperties is null if the "ImportanceDistanceNode" element is absent, and
            // this loop then throws immediately.
            foreach (Tuple<string, string> t_item in appliedProperties)
            {
                n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
            }

            // Registered in both maps only after every property has been applied, so an exception
            // in the loop leaves the null reservation in idToNode.
            idToNode[UID] = n;
            versions_to_node[UID] = n;
            n.IsSelected = isSelected;
        }

        override protected void ReadIsosurfaceNode(ref XElement xe)
        {
            string UID = xe.Element("IsosurfaceNode").Attribute("UID").Value;
            // Registers the isosurface reader, which reads its mesh reference and strength from
            // the same "IsosurfaceNode" element.
            branches[UID] = ReadIsosurfaceBranch;
        }
        private void ReadIsosurfaceBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            cad_project.ReadTransform(ref xe, ref UID);
            
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("IsosurfaceNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            // Both "IsosurfaceData" and "MeshReference" are required. "Strength" is parsed with
            // the invariant culture, so it does not depend on the machine's locale.
            XElement dataNode = xGeomNode.Element("IsosurfaceData");
            XElement providerNode = dataNode.Element("MeshReference");
            // For example, a Strength of "2.5" parses to 2.5 on any machine. A missing "Strength"
            // element throws before parsing starts.
            double strength = Double.Parse(dataNode.Element("Strength").Value, CultureInfo.InvariantCulture);
            IsosurfaceNode n = null;
            // The provider is built from the "MeshReference" element and the parsed strength, with
            // null as the second argument.
            IModelDataProvider provider = RS3IsosurfaceProvider(providerNode, null, strength);
            // The provider is registered with the project now, during reading. The node itself is
            // created later and gets a fresh, empty RS3IsosurfaceData.
            cad_project.Add(provider);


            queue.Enqueue(() =>
            {
                n = new IsosurfaceNode(UID, Name, label, cad_project.GeomGraph, true, new RS3IsosurfaceData());
                // The constructor takes no entity, yet the cleanEntity field is still passed to
                // SetEntityData when the action runs.
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }

        /// <summary>
        /// Collects CSV reference entries keyed by ProviderID, each mapped to its GraphID and a
        /// white-list flag.
        /// </summary>
        private void ReadCSVReferences(ref XElement xe)
        {
            IEnumerable<XElement> CSVReference = xe.Elements("CSVReference");
            if (CSVReference.Any())
            {
                foreach (XElement reference in CSVReference)
                {
                    // GraphID and ProviderID are optional elements and stay null when absent. For
                    // GraphID "g1", ProviderID "p1" and OnWhiteList "true", the entry added is p1
                    // mapped to (g1, true).
                    string GraphID = null;
                    string ProviderID = null;
                    XElement gid = reference.Element("GraphID");
                    if (gid != null)
                        GraphID = gid.Value;
                    XElement pid = reference.Element("ProviderID");
                    if (pid != null)
                        ProviderID = pid.Value;

                    // bool.TryParse ignores case, so "True" and "true" both give true. A value
                    // such as "yes" or "1" leaves the flag false.
                    bool OnWhiteList = false;
                    // "OnWhiteList" is required as an element. If its text does not parse as a
                    // bool, TryParse leaves the flag false.
                    bool.TryParse(reference.Element("OnWhiteList").Value, out OnWhiteList);
                    
                    // Add throws on a duplicate ProviderID, and also when ProviderID is null
                    // because its element is missing, if CSVReferences is a dictionary.
                    CSVReferences.Add(ProviderID, new KeyValuePair<string, bool>(GraphID, OnWhiteList));
                }
            }
        }

        override protected void ReadYieldedElementsNode(ref XElement xe)
        {
            string UID = xe.Element("YieldedElementSet").Attribute("UID").Value;
            // Registers the yielded-element reader under the UID of its "YieldedElementSet" child.
            branches[UID] = ReadYieldedElementsBranch;
        }

        /// <summary>
        /// The result query branches from here on read no transform and leave the entity unread.
        /// They use cleanEntity as it stands in the field when the queued action runs.
        /// </summary>
        private void ReadYieldedElementsBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;

            
            // No transform is read, so the UID is reserved exactly as it was registered.
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("YieldedElementSet");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            YieldedElementSet n = null;

            queue.Enqueue(() =>
            {
                // The constructor takes only UID, Name, label and the CAD geometry graph. The
                // entity is attached afterwards through SetEntityData.
                n = new YieldedElementSet(UID, Name, label, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }

        override protected void ReadExteriorQueryNode(ref XElement xe)
        {
            string UID = xe.Element("ExteriorQueryNode").Attribute("UID").Value;
            branches[UID] = ReadExteriorQueryBranch;
        }

        /// <summary>
        /// Same steps as the yielded element set, applied to the "ExteriorQueryNode" child. It
        /// reads no transform and has no stage filter.
        /// </summary>
        private void ReadExteriorQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;


            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("ExteriorQueryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            ExteriorQueryNode n = null;
            queue.Enqueue(() =>
            {
                // Built with the CAD geometry graph and no entity or operation node arguments,
                // like the yielded element set.
                n = new ExteriorQueryNode(UID, Name, label, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        override protected void ReadExcavationQueryNode(ref XElement xe)
        {
            string UID = xe.Element("ExcavationQueryNode").Attribute("UID").Value;
            branches[UID] = ReadExcavationQueryBranch;
        }

        /// <summary>
        /// Same steps as the exterior query, applied to the "ExcavationQueryNode" child.
        /// </summary>
        private void ReadExcavationQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false;


            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("ExcavationQueryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            ExcavationQueryNode n = null;
            queue.Enqueue(() =>
            {
                // The node goes into cad_project.GeomGraph, and the cleanEntity field supplies its
                // entity when the action runs.
                n = new ExcavationQueryNode(UID, Name, label, cad_project.GeomGraph, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        override protected void ReadModelFacetQueryNode(ref XElement xe)
        {
            string UID = xe.Element("ModelFacetQueryNode").Attribute("UID").Value;
            branches[UID] = ReadModelFacetQueryBranch;
        }

        /// <summary>
        /// Query reader that also reads a result material number from "ModelFacetQueryData". Its
        /// node lands in a different graph from the other queries.
        /// </summary>
        private void ReadModelFacetQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false; ;

            
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("ModelFacetQueryNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            int resultMaterial = 0;
            // xGeomNode must exist here, while the data element under it is optional.
            XElement returns = xGeomNode.Element("ModelFacetQueryData");
            // A missing "ModelFacetQueryData" or "ResultMaterials" element leaves resultMaterial
            // at 0. A present but non-numeric value throws in Int32.Parse.
            var val = returns?.Element("ResultMaterials")?.Value;

            if (val != null)
                resultMaterial = Int32.Parse(val);

            ModelFacetQueryNode n = null;
            queue.Enqueue(() =>
            {
                // This query node is attached to the RS3 model graph, not to the CAD geometry
                // graph that the other query nodes use.
                n = new ModelFacetQueryNode(UID, Name, label, rs3_project.RS3ModelGraph,
                    (ModelFacetQueryOperationNode)null, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        override protected void ReadDisplacementQueryNode(ref XElement xe)
        {
            // The UID is taken from "DisplacementVectorsNode", the same element the branch reader
            // later reads its data from.
            string UID = xe.Element("DisplacementVectorsNode").Attribute("UID").Value;
            branches[UID] = ReadDisplacementQueryBranch;
        }

        private void ReadDisplacementQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false; ;

           
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("DisplacementVectorsNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            int resultMaterial = 0;
            // ResultMaterials is read from "DisplacementVectorsData" under the same rules as the
            // model facet query.
            XElement returns = xGeomNode.Element("DisplacementVectorsData");
            var val = returns?.Element("ResultMaterials")?.Value;

            if (val != null)
                resultMaterial = Int32.Parse(val);

            DisplacementVectorsNode n = null;
            queue.Enqueue(() =>
            {
                // Unlike the model facet query, this node goes into the CAD geometry graph, with a
                // null DisplacementVectorsOperationNode.
                n = new DisplacementVectorsNode(UID, Name, label, cad_project.GeomGraph,
                    (DisplacementVectorsOperationNode)null, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        override protected void ReadDeformationQueryNode(ref XElement xe)
        {
            // The UID comes from "DeformationNode", which the branch reader also reads.
            string UID = xe.Element("DeformationNode").Attribute("UID").Value;
            branches[UID] = ReadDeformationQueryBranch;
        }

        private void ReadDeformationQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false; ;

            
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("DeformationNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            int resultMaterial = 0;
            // The result material number comes from "DeformationData", and is 0 when that element
            // or "ResultMaterials" is missing.
            XElement returns = xGeomNode.Element("DeformationData");
            var val = returns?.Element("ResultMaterials")?.Value;

            if (val != null)
                resultMaterial = Int32.Parse(val);

            DeformationNode n = null;
            queue.Enqueue(() =>
            {
                // Built in the CAD geometry graph with a null DeformationOperationNode and the
                // result material number read above.
                n = new DeformationNode(UID, Name, label, cad_project.GeomGraph,
                    (DeformationOperationNode)null, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });
        }
        

        override protected void ReadVelocityQueryNode(ref XElement xe)
        {
            // The UID comes from "DischargeVelocityNode", which the velocity branch reader also
            // reads.
            string UID = xe.Element("DischargeVelocityNode").Attribute("UID").Value;
            branches[UID] = ReadVelocityQueryBranch;
        }

        private void ReadVelocityQueryBranch(ref XElement xe, string UID)
        {
            string Name = null;
            LabelModel label = null;
            bool isExternalDivided = false;
            string Role = null;
            List<Tuple<string, string>> appliedProperties = null;
            bool isSelected = false; ;

           
            idToNode[UID] = null;

            XElement xGeomNode = xe.Element("DischargeVelocityNode");
            if (xGeomNode != null)
            {
                GeometryNode.ReadEntityData(xGeomNode, out Name,
                    out label, out isExternalDivided, out Role,
                    out appliedProperties, out isSelected);
            }

            int resultMaterial = 0;
            // The optional data element here is "DischargeVelocityData", and the parse rules match
            // the other result queries.
            XElement returns = xGeomNode.Element("DischargeVelocityData");
            var val = returns?.Element("ResultMaterials")?.Value;

            if (val != null)
                resultMaterial = Int32.Parse(val);

            DischargeVelocityNode n = null;
            queue.Enqueue(() =>
            {
                // Built in the CAD geometry graph with a null DischargeVelocityOperationNode.
                n = new DischargeVelocityNode(UID, Name, label, cad_project.GeomGraph,
                    (DischargeVelocityOperationNode)null, resultMaterial, true);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                n.Role = Role;
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                }
                n.IsSelected = isSelected;
            });

        }

        

        // Tunnelling Sequence Operation Node
        override protected void ReadTunnelSequenceOperationNode(ref XElement xe)
        {
            var xn = xe.Element("TunnelSequenceOperationNode");
            // A missing "TunnelSequenceOperationNode" element yields a random UID here, but the
            // next access to xn throws anyway. A missing UID attribute also throws, because of
            // .Value.
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            // Without the data element or its "ApplicationSettings" child, the node is skipped
            // entirely and nothing is enqueued.
            var dataElement = xn.Element("TunnelSequenceOperationData");
            if (dataElement == null)
            {
                return;
            }

            var appDataElement = dataElement.Element("ApplicationSettings");
            if (appDataElement == null)
            {
                return;
            }

            // The "Name" attribute is required once both the data and the settings elements are
            // present.
            var Name = xn.Attribute("Name").Value;
            // Each tunnel sequence gets its own TunnelModel that wraps the project's shared
            // designer model.
            var tunnel_model = new TunnelDesigner.TunnelModel(rs3_project.DesignerModel.DesignerModel);

            // The application settings are deserialized now, at read time, and the closure only
            // passes the resulting object on.
            var app_data = TunnelDesigner.TunnelApplicationSettings.Deserialize(appDataElement);
            
            // These maps and this set start empty. Nothing in this reader fills them, so the
            // operation node is built with no attached operations, no regions, no beam references
            // and no auxiliary stages.
            var operations_attached = new Dictionary<string, string>();
            var operation_to_region = new Dictionary<string, ReapplicationFlat>();
            var beam_subs = new Dictionary<string, BeamAuxRefs>();
            var aux_stages = new HashSet<string>();
            TunnelSequenceOperationNode n = null;

            // No idToNode entry is reserved and no entity is read. The node is built from
            // rs3_project, the tunnel model and the prepared settings.
            queue.Enqueue(() =>
            {
                // The parent node is passed as null, and aux_stages is converted to a new list
                // only when the action runs.
                n = new TunnelSequenceOperationNode(UID, Name, tunnel_model, (LORRAVIA.CAD3DNode)null, rs3_project, app_data,
                    operations_attached, operation_to_region, beam_subs, aux_stages.ToList());
            });

        }

        // Tunnelling Sequence Node
        override protected void ReadTunnelSequenceNode(ref XElement xe)
        {
            // Reads the "TunnelSequenceGeometryNode" child. As with the tunnel operation, a
            // generated UID is used only when that child is missing.
            var xn = xe.Element("TunnelSequenceGeometryNode");
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            var name = xn.Attribute("Name").Value;
            // The tunnel sequence node has no label and no role. IsExternalDivided is optional
            // here and defaults to false.
            var isExternalDividedVal = xn.Element("IsExternalDivided")?.Value;
            bool isExternalDivided = false;
            if (isExternalDividedVal != null)
                isExternalDivided = bool.Parse(isExternalDividedVal);

            // This local hides the origEntity field and is never assigned, so the constructor
            // further down receives null for the original entity.
            Entity origEntity = null;

            Entity geometry = null;
            // The "EntityData" child is optional, and geometry stays null without it.
            XElement ygeom = xn.Element("EntityData");

            // geometry and origEntity are read or set but are never passed on. The node is built
            // from the cleanEntity field.
            if (ygeom != null)
                geometry = ReadEntity(ygeom);

            // Properties
            List<Tuple<string, string>> appliedProperties = ReadAppliedProperties(xn);

            TunnelSequenceNode n = null;
            queue.Enqueue(() =>
            {
                // The node is built in the RS3 model graph, with the local null origEntity and the
                // cleanEntity field.
                n = new TunnelSequenceNode(UID, name, origEntity, cleanEntity, rs3_project.RS3ModelGraph);
                GeometryNode.SetEntityData(cleanEntity, n);
                LORRAVIA.CAD3DGraph.SetIsExternalDivided(n, isExternalDivided);
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    if (stages.Contains(t_item.Item1))
                    {
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                // Selection is never restored for tunnel and DFN nodes; they always load
                // unselected.
                n.IsSelected = false;
            });

        }

        // Embedded DFN Set Node
        override protected void ReadEmbeddedDFNSetNode(ref XElement xe)
        {
            var xn = xe.Element("EmbeddedDFNSetNode");
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            var name = xn.Attribute("Name").Value;


            Entity geometry = null;

            XElement ygeom = xn.Element("EntityData");

            if (ygeom != null)
                geometry = ReadEntity(ygeom);

            // Properties
            List<Tuple<string, string>> appliedProperties = ReadAppliedProperties(xn);

            DFNSetNode n = null;
            queue.Enqueue(() =>
            {
                // The DFN set node is built with a transparent color, and the stored color is not
                // read back.
                n = new DFNSetNode(UID, name, rs3_project, cleanEntity, System.Windows.Media.Colors.Transparent);
                // The cleanEntity field is used both as the node's geometry and for its entity
                // data.
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    if (stages.Contains(t_item.Item1))
                    {
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = false;
            });
        }

        // Embedded DFN Node
        override protected void ReadDFNNode(ref XElement xe)
        {
            var xn = xe.Element("DFNGeometryNode");
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            var name = xn.Attribute("Name").Value;


            Entity geometry = null;

            XElement ygeom = xn.Element("EntityData");

            if (ygeom != null)
                geometry = ReadEntity(ygeom);

            // Properties
            List<Tuple<string, string>> appliedProperties = ReadAppliedProperties(xn);


            // DFN set and reference
            var dfnSetEle = xn.Element("DFNSet");
            // "DFNSet", "SetID" and "DFNID" are required, and a missing one throws. "DFNParts" is
            // optional and leaves the part list empty.
            var setID = dfnSetEle.Element("SetID").Value;
            var dfnID = dfnSetEle.Element("DFNID").Value;

            var parts = new List<DFN3DModel.DFNModel.DFNPartType>();
            // TryGetElement returns the "DFNParts" child through the out variable when it exists.
            // Every child under it, whatever its name, is deserialized as one DFNPartType in
            // document order.
            if (xn.TryGetElement("DFNParts", out var dfnPartsEle))
            {
                foreach (var partEle in dfnPartsEle.Elements())
                {
                    parts.Add(DFN3DModel.DFNModel.DFNPartType.Deserialize(partEle));
                }
            }


            DFNGeometryNode n = null;
            queue.Enqueue(() =>
            {
                // The set ID, the DFN ID and the parsed parts together identify which generated
                // network this geometry belongs to.
                n = new DFNGeometryNode(UID, name, null, rs3_project, cleanEntity, null,
                    new DFNToolModelID(setID, dfnID, parts));
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    if (stages.Contains(t_item.Item1))
                    {
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = false;
            });
        }

        override protected void ReadDFNControlVolumeNode(ref XElement xe)
        {
            var xn = xe.Element("DFNControlVolumeNode");
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            var name = xn.Attribute("Name").Value;


            Entity geometry = null;

            XElement ygeom = xn.Element("EntityData");

            if (ygeom != null)
                geometry = ReadEntity(ygeom);

            // Properties
            List<Tuple<string, string>> appliedProperties = ReadAppliedProperties(xn);

            DFNControlVolumeNode n = null;
            queue.Enqueue(() =>
            {
                // Unlike the other readers in this file, this node takes rs3_project.GeomGraph
                // rather than cad_project.GeomGraph.
                n = new DFNControlVolumeNode(UID, name, cleanEntity, rs3_project.GeomGraph);
                GeometryNode.SetEntityData(cleanEntity, n);
                foreach (Tuple<string, string> t_item in appliedProperties)
                {
                    if (stages.Contains(t_item.Item1))
                    {
                        n.ApplyProperty(stages[t_item.Item1], t_item.Item2 == "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" ? null : propertyData[t_item.Item2]);
                    }
                }
                n.IsSelected = false;
            });
        }

        // DFN Operation Node
        override protected void ReadDFNOperationNode(ref XElement xe)
        {
            var xn = xe.Element("DFNOperationNode");
            var UID = xn?.Attribute("UID").Value;
            if (UID == null)
                UID = RandomGen.NewID();

            // The "Name" attribute is read before the data checks, so a missing name throws even
            // for an operation that would then be dropped.
            var name = xn.Attribute("Name").Value;

            // Like the tunnel operation, a DFN operation without data or application settings is
            // dropped and never enqueued.
            var dataElement = xn.Element("DFNOperationNodeData");
            if (dataElement == null)
            {
                return;
            }

            var appDataElement = dataElement.Element("ApplicationSettings");
            if (appDataElement == null)
            {
                return;
            }

            // The settings come from DFN3DModel's deserializer and are read now, not when the
            // queued action runs.
            var app_data = DFN3DModel.DFNApplicationSettings.Deserialize(appDataElement);

            DFNOperationNode n = null;
            queue.Enqueue(() =>
            {
                // Built with null in the third and last argument positions, together with
                // rs3_project and the deserialized settings.
                n = new DFNOperationNode(UID, name, null, rs3_project, app_data, null);
            });
        }


        /// <summary>
        /// Reads an imprint node from its "SampleTrendNode" UID and "HostID". Each "Mapping" child
        /// gives one integer, kept in document order.
        /// </summary>
        override protected void ReadEmbeddedImprintNode(ref XElement xe)
        {
            // The UID comes from the nested "SampleTrendNode" element, while "HostID" is read from
            // "EmbeddedImprintNode" itself. Both elements and both attributes are required.
            var yn = xe.Element("EmbeddedImprintNode");
            var ste = yn.Element("SampleTrendNode");
            string UID = ste.Attribute("UID").Value;
            string host_id = yn.Attribute("HostID").Value;

            // This local cleanEntity shadows the field, so the closure captures the entity read
            // from this element.
            Entity cleanEntity = ReadEntity(xe);
            // Children <Mapping>4</Mapping> and <Mapping>7</Mapping> give the list [4, 7]. With no
            // Mapping children the list is empty.
            List<int> mapping = new List<int>();
            foreach (XElement me in yn.Elements("Mapping"))
            {
                // Int32.Parse throws on a mapping value that is not an integer.
                mapping.Add(Int32.Parse(me.Value));
            }
            EmbeddedImprintNode n = null;
            queue.Enqueue(() =>
            {
                // No idToNode entry is reserved for this UID. The node gets the host ID, the local
                // entity and the mapping list.
                n = new EmbeddedImprintNode(UID, host_id, cleanEntity, cad_project.GeomGraph, mapping, true);
            });

        }

        /// <summary>
        /// Same shape as the PFP branch, but it uses bolt locations and a bolt-to-face map and
        /// takes no application properties.
        /// </summary>
        private void ReadBoltGeometryNodeBranch(ref XElement xe, string UID, LORRAVIA.BoltApplicationProperties boltAppProps,
            List<Point3D> startLocations, List<Point3D> endLocations, List<int> boltToFace)
        {
            BoltGeometryNode n = null;
            string Name = null;
            EntityLevel appliedOn = 0;
            List<int> subEntitiesIdx = null;
            LabelModel label = null;


            XElement xb = xe.Element("TransformedGeometryNode");
            XElement sub = xb.Element("OrigGeometryNode");
            label = new LabelModel();
            // The UID passed in is used unchanged, because no transform is read.
            idToNode[UID] = null;
            if (sub != null)
            {
                Name = sub.Attribute("Name").Value;
                string tempAppliedOn = sub.Attribute("AppliedOn").Value;
                appliedOn = tempAppliedOn == "0" && sub.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && sub.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = sub.Element("SubEntitySelection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = sub.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            queue.Enqueue(() =>
            {
                // The bolt location lists and boltToFace are captured as passed in and reach the
                // constructor unchanged.
                n = new BoltGeometryNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx,
                    label, cad_project.GeomGraph, (LORRAVIA.OperationNode)null,
                    startLocations, endLocations, boltToFace, true);
            });
        }

        /// <summary>
        /// A surface load branch. It reads "OrigGeometryNode" from inside "WP_LoadNode" rather than
        /// from the transformed geometry element.
        /// </summary>
        private void ReadSurfaceLoadNodeBranch(ref XElement xe, string UID)
        {
            WP_LoadNode n = null;
            string Name = null;
            EntityLevel appliedOn = 0;
            List<int> subEntitiesIdx = null;
            LabelModel label = null;


            XElement xb = xe.Element("WP_LoadNode");
            // Without an "OrigGeometryNode" under "WP_LoadNode", Name stays null, appliedOn stays
            // 0 and the label stays an empty LabelModel.
            XElement sub = xb.Element("OrigGeometryNode");
            label = new LabelModel();
            idToNode[UID] = null;
            if (sub != null)
            {
                Name = sub.Attribute("Name").Value;
                string tempAppliedOn = sub.Attribute("AppliedOn").Value;
                appliedOn = tempAppliedOn == "0" && sub.Attribute("AppliedOn") != null ? EntityLevel.ENTITY :
                    tempAppliedOn == "1" && sub.Attribute("AppliedOn") != null ? EntityLevel.FACE : EntityLevel.VERTEX;

                XElement xSub = sub.Element("SubEntitySelection");
                if (xSub != null)
                    subEntitiesIdx = ReadSubEntitiesIdx(ref xSub);

                XElement xLabels = sub.Element("Labels");
                if (xLabels != null)
                    label = ReadLabel(xe);
            }
            queue.Enqueue(() =>
            {
                // WP_LoadNode takes the entity pair, appliedOn and the sub-entity list, but no
                // operation node. No Role, properties or selection are restored here.
                n = new WP_LoadNode(UID, Name, origEntity, cleanEntity, appliedOn, subEntitiesIdx,
                    label, cad_project.GeomGraph, true);
            });
        }
    }
}
