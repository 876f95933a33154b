/*
 * Splits a parent volume by a splitter geometry into positive and negative pieces, adding each as
 * a SplittedGeometryNode child. perform first checks that the two clean entities overlap, then
 * cuts. An open-surface splitter is subtracted twice, once as oriented and once with flipped
 * normals. A closed solid gives an intersection and a difference. Each piece takes its role and
 * materials from the parent, from the splitter, or from a BoreholeSurfaceNode's two materials.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.StageFactors;
using System;
using System.Linq;

namespace LORRAVIA
{
    public class ExternalSplitterNode : SplitterNode
    {
        public ExternalSplitterNode(string uid, string name, GeometryNode volume, GeometryNode splitter, CAD3DGraph graph) 
            : base(uid, name, volume, splitter, graph)
        {
            FileLabel = "ExternalSplitterNode";
        }

        /// <summary>
        /// Finds the volume of a solid by meshing it and summing the mesh's triangles through
        /// VolumeProperties.
        /// </summary>
        static double GetVolume(Solid solid_in)
        {
            Mesh msh = MeshUtility.ConvertFromSolid(solid_in);
            VolumeProperties vp = new VolumeProperties();
            vp.Add(msh.Vertices, msh.Triangles);
            return vp.Volume;
        }

        public override bool perform()
        {
            var ret_val = false;

            //perform intersection with clean entities
            var pn = Geometer.ConvertToSolid(ParentVolume.CleanEntity);
            var sn = Geometer.ConvertToSolid(Splitter.CleanEntity);

            // These early returns come before clearChildren, so children from an earlier run stay
            // in place.
            if (pn == null || sn == null)
            {
                return ret_val;
            }

            var intersection = Solid.Intersection(pn, sn);
            if (intersection == null || !intersection.Any())
            {
                return ret_val;
            }

            //Perform the actual splits
            clearChildren(); //clear children in case this is a new calculation seed    
            ParentVolume.CleanEntity.Regen(0);
            Splitter.CleanEntity.Regen(0);

            Solid[] positiveChildVolumes = null;
            Solid[] negativeChildVolumes = null;

            if (Geometer.IsOpenSurface(Splitter.CleanEntity))
            {                
                // The splitter is cloned so that flipping normals for the second cut leaves the
                // splitter's own entity unchanged.
                var so = Splitter.CleanEntity.Clone() as Solid;
                so.Regen(0);

                try
                {
                    // Subtracting the surface as oriented gives the negative side; after
                    // FlipNormal, the same subtraction gives the positive side. A failing boolean
                    // leaves that side null.
                    negativeChildVolumes = Solid.Difference(ParentVolume.CleanEntity as Solid, so);
                }  
                catch (Exception) { negativeChildVolumes = null; }

                so.FlipNormal();

                try
                { 
                    positiveChildVolumes = Solid.Difference(ParentVolume.CleanEntity as Solid, so);
                } 
                catch (Exception) { positiveChildVolumes = null; }

            }
            else
            {
                //Split the boundary and positive side (or inside and outside)
                positiveChildVolumes = CustomIntersection.Intersection(ParentVolume.CleanEntity as Solid, Splitter.CleanEntity as Solid);
                
                //Split the negative side (or outside to keep consistent with above)
                try
                {
                    // A failing difference leaves the negative side null, which later stops any
                    // child from being made.
                    negativeChildVolumes = Solid.Difference(ParentVolume.CleanEntity as Solid, Splitter.CleanEntity as Solid);
                }
                catch (Exception)
                {                    
                    negativeChildVolumes = null;
                }
            }

            var splitter_vol = 0.0;
            var parent_vol = 0.0;
            // When a predivided splitter yields a single positive piece, the parent takes the
            // splitter's properties if the two volumes differ by less than 5% of the parent's. For
            // example, parent 100 and splitter 97 give 3 < 5. This runs before the children copy
            // the parent's properties, so they inherit the change.
            if(positiveChildVolumes != null && 1 == positiveChildVolumes.Length && Splitter.Role == CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED)
            {
                splitter_vol = GetVolume(Splitter.CleanEntity as Solid);
                parent_vol = GetVolume(ParentVolume.CleanEntity as Solid);
                if(Math.Abs(parent_vol - splitter_vol) < parent_vol * 0.05)
                {
                    ParentVolume.ApplyProperties(Splitter);
                }
            }

            //Add intersecting volumes as children of the intersection node
            var count = 0;
            string pname = NameUtility.GetNumberedName(ParentVolume.Name);
            // Children are made only when both sides have at least one piece; otherwise perform
            // returns false with the children already cleared.
            if (((positiveChildVolumes != null && positiveChildVolumes.Length != 0) && (negativeChildVolumes != null && negativeChildVolumes.Length != 0)))
            {
                foreach (Solid mesh in positiveChildVolumes)
                {
                    count++;
                    string uid = Guid.NewGuid().ToString();
                    GeometryNode node = new SplittedGeometryNode(uid, pname, (Entity)null, (Entity)mesh, this, this.GeomGraph);
                    // The excavation role wins if either the parent or the splitter has it.
                    if (ParentVolume.Role == CAD3DGraph.EXCAVATION_ROLE || Splitter.Role == CAD3DGraph.EXCAVATION_ROLE)
                        node.Role = CAD3DGraph.EXCAVATION_ROLE;
                    else
                    {
                        node.Role = ParentVolume.Role;
                    }
                    BoreholeSurfaceNode bore_node = Splitter as BoreholeSurfaceNode;
                    if (bore_node == null)
                    {
                        // With a closed splitter solid, positive pieces take the splitter's value
                        // for each stage. Derived materials are the exception: they take the
                        // parent's value for that same stage.
                        if((Splitter.CleanEntity as Solid).IsClosed)
                        {
                            foreach (var stage_and_value in Splitter.AppliedProperties.OrderedStageValues())
                            {
                                if(stage_and_value.Value is MaterialProperty && (stage_and_value.Value as MaterialProperty).isDerivedMaterial)
                                {
                                    PropertyData derived_as_parent = ParentVolume.AppliedProperties[stage_and_value.Key];
                                    node.ApplyProperty(stage_and_value.Key, derived_as_parent);
                                }
                                else
                                    node.ApplyProperty(stage_and_value.Key, stage_and_value.Value);
                            }
                        }
                        else
                        {
                            // With an open, non-borehole splitter, positive pieces keep the
                            // parent's properties.
                            node.ApplyProperties(ParentVolume);

                        }
                    }
                    else
                    {
                        // With a borehole surface splitter, every stage of the project gets
                        // MaterialPositive.
                        foreach (Stage s in GeomGraph.StagedProject.Stages)
                        {
                            node.ApplyProperty(s, bore_node.MaterialPositive);
                        }
                    }
                    addChild(node);                    
                }
                foreach (Solid mesh in negativeChildVolumes)
                {
                    count++;
                    string uid = Guid.NewGuid().ToString();
                    GeometryNode node = new SplittedGeometryNode(uid, pname, (Entity)null, (Entity)mesh, this, this.GeomGraph);
                    // Negative pieces always keep the parent's role, even when the splitter is an
                    // excavation.
                    node.Role = ParentVolume.Role;
                    BoreholeSurfaceNode bore_node = Splitter as BoreholeSurfaceNode;
                    if (bore_node == null)
                    {
                        node.ApplyProperties(ParentVolume);
                    }
                    else
                    {
                        // Same as the positive side, but with MaterialNegative.
                        foreach (Stage s in GeomGraph.StagedProject.Stages)
                        {
                            node.ApplyProperty(s, bore_node.MaterialNegative);
                        }
                    }

                    addChild(node);
                }
                ret_val = true;
            }

            return ret_val;
        }
    }
}
