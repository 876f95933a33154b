using LORRAVIA;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class PlanarSectionRS2Exporter : PlanarSectionExporter
    {
        #region Joint, liner and beam properties

        /// <summary>
        /// Writes one name line and one positional data line per joint property in library order.
        /// Like the bolt record, every joint writes every field; the fields of the other slip
        /// criteria keep their zero defaults.
        /// </summary>
        private bool WriteJointProps()
        {
            _fw.WriteLine("\njoint properties:");
            List<InterfaceData> joints = _project.InterfaceLibrary.Cast<InterfaceData>().ToList();
            foreach (InterfaceData joint in joints)
            {
                double normal_stiffness = 0.0;
                double shear_stiffness = 0.0;
                double tensile = 0.0;
                double cohesion = 0.0;
                double friction = 0.0;
                double dilation = 0.0;
                bool has_residual = false;
                double tensile_residual = 0.0;
                double cohesion_residual = 0.0;
                double friction_residual = 0.0;
                double jcs = 0.0;
                double jrc = 0.0;
                double k = 0.0;

                switch (joint.InterfaceTypeProps)
                {
                    case MohrCoulombInterface mc:
                        normal_stiffness = mc.NormalStiffness;
                        shear_stiffness = mc.ShearStiffness;
                        tensile = mc.TensileStrength;
                        cohesion = mc.PeakCohesion;
                        friction = mc.PeakFrictionAngle;
                        dilation = mc.DilationAngle;
                        has_residual = mc.HasResidualStrength;
                        tensile_residual = mc.TensileStrengthResidual;
                        cohesion_residual = mc.CohesionResidual;
                        friction_residual = mc.FrictionAngleResidual;
                        break;
                    case BartonBandisInterface bb:
                        normal_stiffness = bb.NormalStiffness;
                        shear_stiffness = bb.ShearStiffness;
                        jcs = bb.JCS;
                        jrc = bb.JRC;
                        has_residual = bb.HasResidualStrength;
                        friction_residual = bb.FrictionAngleResidual;
                        break;
                    case GeosyntheticHyperbolicInterface gh:
                        normal_stiffness = gh.NormalStiffness;
                        shear_stiffness = gh.ShearStiffness;
                        cohesion = gh.PeakAdhesion;
                        friction = gh.PeakFrictionAngle;
                        cohesion_residual = gh.ResidualAdhesion;
                        friction_residual = gh.ResidualFrictionAngle;
                        k = gh.K;
                        break;
                    case MaterialDependentInterface _:
                        // The strength comes from the adjacent materials, so only the type is
                        // meaningful.
                        break;
                    default:
                        IssuesSet.AddIssue(joint.Name, "Is not supported for export.");
                        break;
                }

                _fw.WriteLine(joint.Name);
                // The joint record is positional in the same way as the bolt record: no field may
                // be inserted, removed or reordered.
                _fw.WriteLine(
                    (int)joint.InterfaceTypeIndex + " " + normal_stiffness.ToString() + " " + shear_stiffness.ToString() + " " +
                    tensile.ToString() + " " + cohesion.ToString() + " " + friction.ToString() + " " + dilation.ToString() + " " +
                    ((has_residual) ? 1 : 0).ToString() + " " + tensile_residual.ToString() + " " + cohesion_residual.ToString() + " " +
                    friction_residual.ToString() + " " + jcs.ToString() + " " + jrc.ToString() + " " + k.ToString() + " " +
                    ((joint.HasGroundWaterPorePressure) ? 1 : 0).ToString() + " " + ((joint.HasAdditionalPressure) ? 1 : 0).ToString() + " " +
                    joint.AdditionalPressure.ToString() + " " + ((joint.InitialJointDeformation) ? 1 : 0).ToString() + " " +
                    ((joint.IsPermeable) ? 1 : 0).ToString() + " " + joint.InPlanePermeability.ToString() + " " +
                    joint.OutPlanePermeabilityRatio.ToString() + " " + ((joint.ApplySSR) ? 1 : 0).ToString()
                    );
            }
            return true;
        }

        /// <summary>
        /// Writes one name line and one positional data line per liner property in library order.
        /// The record holds the fields of every layer type; those of the other types keep their
        /// zero defaults.
        /// </summary>
        private bool WriteLinerProps()
        {
            _fw.WriteLine("\nliner properties:");
            List<LinerLayerData> liners = _project.LinerLibrary.Cast<LinerLayerData>().ToList();
            foreach (LinerLayerData liner in liners)
            {
                double youngs_modulus = 0.0;
                double poissons_ratio = 0.0;
                bool is_plastic = false;
                double compressive_peak = 0.0;
                double compressive_residual = 0.0;
                double tensile_peak = 0.0;
                double tensile_residual = 0.0;
                double thickness = 0.0;
                double area = 0.0;
                double moment_of_inertia = 0.0;
                bool include_weight = false;
                double unit_weight = 0.0;

                switch (liner.LayerTypeProps)
                {
                    case StandardLinerLayer standard:
                        youngs_modulus = standard.Elastic_youngs_modulus;
                        poissons_ratio = standard.Elastic_poissons_ratio;
                        is_plastic = standard.IsPlastic;
                        compressive_peak = standard.Strength_compressive_peak;
                        compressive_residual = standard.Strength_compressive_residual;
                        tensile_peak = standard.Strength_tensile_peak;
                        tensile_residual = standard.Strength_tensile_residual;
                        thickness = standard.Geometry_thickness;
                        area = standard.Geometry_area;
                        moment_of_inertia = standard.Geometry_moment_of_inertia;
                        include_weight = standard.Is_analysis_include_weight;
                        unit_weight = standard.Unit_weight;
                        break;
                    case GeosyntheticLinerLayer geosynthetic:
                        youngs_modulus = geosynthetic.Tensile_modulus;
                        is_plastic = geosynthetic.IsPlastic;
                        tensile_peak = geosynthetic.Tensile_strength_peak;
                        tensile_residual = geosynthetic.Tensile_strength_residual;
                        break;
                    case ReinforcedConcreteLinerLayer concrete:
                        // The concrete values go in the common fields; the reinforcement is
                        // written with the structural beam types.
                        youngs_modulus = concrete.ConcreteYoungsModulus;
                        poissons_ratio = concrete.ConcretePoissonsRatio;
                        is_plastic = concrete.IsPlastic;
                        compressive_peak = concrete.ConcreteStrengthCompressive;
                        tensile_peak = concrete.ConcreteStrengthTensile;
                        thickness = concrete.Thickness;
                        include_weight = concrete.Is_analysis_include_weight;
                        unit_weight = concrete.ConcreteUnitWeight;
                        break;
                    default:
                        IssuesSet.AddIssue(liner.Name, "Is not supported for export.");
                        break;
                }

                _fw.WriteLine(liner.Name);
                _fw.WriteLine(
                    (int)liner.LayerType + " " + youngs_modulus.ToString() + " " + poissons_ratio.ToString() + " " +
                    ((is_plastic) ? 1 : 0).ToString() + " " + compressive_peak.ToString() + " " + compressive_residual.ToString() + " " +
                    tensile_peak.ToString() + " " + tensile_residual.ToString() + " " + thickness.ToString() + " " +
                    area.ToString() + " " + moment_of_inertia.ToString() + " " + ((include_weight) ? 1 : 0).ToString() + " " +
                    unit_weight.ToString()
                    );
            }
            return true;
        }

        /// <summary>
        /// Lists the joint property types: one section per joint property, numbered from 1 in
        /// library order, with its name, its slip criterion and a zero-based id.
        /// </summary>
        private bool WriteJointTypesIO()
        {
            List<InterfaceData> joints = _project.InterfaceLibrary.Cast<InterfaceData>().ToList();
            _fw.WriteLine("\njoint types:");
            _fw.AddOneIndent();
            _fw.Item("num joint types", joints.Count);
            for (int i = 0; i < joints.Count; i++)
            {
                _fw.StartSection("joint type " + (i + 1));
                _fw.Item("name", "\"" + joints[i].Name + "\"");
                _fw.Item("type", (int)joints[i].InterfaceTypeIndex);
                _fw.Item("id", i);
                _fw.EndSection();
            }
            _fw.RemoveOneIndent();
            return true;
        }

        /// <summary>
        /// Lists the beam property types, one section per beam property in library order, with
        /// their element formulation, stiffness, strength and geometry.
        /// </summary>
        private bool WriteBeamTypesIO()
        {
            List<BeamData> beams = _project.BeamPropsLibrary.Cast<BeamData>().ToList();
            _fw.WriteLine("\nbeam types:");
            _fw.AddOneIndent();
            _fw.Item("num beam types", beams.Count);
            for (int i = 0; i < beams.Count; i++)
            {
                BeamData beam = beams[i];
                _fw.StartSection("beam type " + (i + 1));
                _fw.Item("name", "\"" + beam.Name + "\"");
                _fw.Item("id", i);
                _fw.Item("type", (int)beam.BeamType);
                _fw.Item("formulation", (int)beam.ElementFormulation);
                _fw.Item("modulus", beam.Modulus);
                _fw.Item("poisson", beam.PoissonRatio);
                _fw.Item("plastic", beam.IsPlasticMaterial ? 1 : 0);
                _fw.Item("compressive_peak", beam.PeakCompressiveStrength);
                _fw.Item("compressive_residual", beam.ResidualCompressiveStrength);
                _fw.Item("tensile_peak", beam.PeakTensileStrength);
                _fw.Item("tensile_residual", beam.ResidualTensileStrength);
                _fw.Item("area", beam.Area);
                _fw.Item("moment_of_inertia", beam.IMax);
                _fw.Item("include_weight", beam.WeightInAnalysis ? 1 : 0);
                _fw.Item("unit_weight", beam.UnitWeight);
                _fw.EndSection();
            }
            _fw.RemoveOneIndent();
            return true;
        }

        /// <summary>
        /// Lists the structural (reinforced concrete) liner types: one section per reinforced
        /// concrete liner property, numbered in the order of the liner library, with its
        /// reinforcement and concrete.
        /// </summary>
        private bool WriteBeamTypesIOStructural()
        {
            List<LinerLayerData> structural = _project.LinerLibrary.Cast<LinerLayerData>()
                .Where(l => l.LayerType == LinerLayerType.REINFORCED_CONCRETE).ToList();
            _fw.WriteLine("\nstructural beam types:");
            _fw.AddOneIndent();
            _fw.Item("num structural types", structural.Count);
            for (int i = 0; i < structural.Count; i++)
            {
                ReinforcedConcreteLinerLayer rc = structural[i].LayerTypeProps as ReinforcedConcreteLinerLayer;
                _fw.StartSection("structural type " + (i + 1));
                _fw.Item("name", "\"" + structural[i].Name + "\"");
                _fw.Item("id", i);
                if (rc != null)
                {
                    _fw.Item("has_reinforcement", rc.HasReinforcement ? 1 : 0);
                    _fw.Item("spacing", rc.Spacing);
                    _fw.Item("section_depth", rc.SectionDepth);
                    _fw.Item("area", rc.Area);
                    _fw.Item("moment_of_inertia", rc.MomentOfInertia);
                    _fw.Item("reinforcement_modulus", rc.ReinforcementYoungsModulus);
                    _fw.Item("reinforcement_poisson", rc.ReinforcementPoissonsRatio);
                    _fw.Item("reinforcement_compressive", rc.ReinforcementStrengthCompressive);
                    _fw.Item("reinforcement_tensile", rc.ReinforcementStrengthTensile);
                    _fw.Item("reinforcement_unit_weight", rc.ReinforcementUnitWeight);
                    _fw.Item("has_concrete", rc.HasConcrete ? 1 : 0);
                    _fw.Item("thickness", rc.Thickness);
                    _fw.Item("concrete_modulus", rc.ConcreteYoungsModulus);
                    _fw.Item("concrete_poisson", rc.ConcretePoissonsRatio);
                    _fw.Item("concrete_compressive", rc.ConcreteStrengthCompressive);
                    _fw.Item("concrete_tensile", rc.ConcreteStrengthTensile);
                    _fw.Item("concrete_unit_weight", rc.ConcreteUnitWeight);
                    _fw.Item("include_weight", rc.Is_analysis_include_weight ? 1 : 0);
                    _fw.Item("sliding_gap", rc.Is_analysis_include_sliding_gap ? 1 : 0);
                    _fw.Item("locking_strain", rc.LockingStrain);
                }
                _fw.EndSection();
            }
            _fw.RemoveOneIndent();
            return true;
        }

        /// <summary>
        /// Lists the composite liner types: one section per lining property in library order, with
        /// its layers. A layer refers to a liner property by its 1-based position in the liner
        /// library (0 when it is none of them), the order the liner properties are written in.
        /// </summary>
        private bool WriteBeamTypesIOComposites()
        {
            List<LinerLayerData> liners = _project.LinerLibrary.Cast<LinerLayerData>().ToList();
            List<LiningData> linings = _project.LiningLibrary.Cast<LiningData>().ToList();
            _fw.WriteLine("\ncomposite beam types:");
            _fw.AddOneIndent();
            _fw.Item("num composite types", linings.Count);
            for (int i = 0; i < linings.Count; i++)
            {
                LiningData lining = linings[i];
                List<CompositeItem> layers = lining.Composition.ToList();
                _fw.StartSection("composite type " + (i + 1));
                _fw.Item("name", "\"" + lining.Name + "\"");
                _fw.Item("id", i);
                _fw.Item("has_interface", lining.HasInterface ? 1 : 0);
                _fw.Item("num layers", layers.Count);
                for (int j = 0; j < layers.Count; j++)
                {
                    CompositeItem layer = layers[j];
                    _fw.StartSection("layer " + (j + 1));
                    _fw.Item("liner", liners.IndexOf(layer.Item as LinerLayerData) + 1);
                    _fw.Item("install", layer.Installation);
                    _fw.Item("removed", layer.IsRemoved ? 1 : 0);
                    _fw.Item("remove", layer.Removal);
                    _fw.Item("interface_above", layer.HasInterfaceAbove ? 1 : 0);
                    _fw.Item("interface_below", layer.HasInterfaceBelow ? 1 : 0);
                    _fw.EndSection();
                }
                _fw.EndSection();
            }
            _fw.RemoveOneIndent();
            return true;
        }

        #endregion

        #region Field stress and stages

        /// <summary>
        /// Writes the project field stress in the section's frame, in the layout FieldStress
        /// produces for RS2. When the section does not line up with the principal stresses the
        /// values cannot be carried over: the section is left out and an issue is recorded.
        /// </summary>
        private bool WriteFieldStress()
        {
            bool isRS2SectionAligned;
            string vals = _project.FldStress.GetRS2TextFromRS3Settings(_sectionData.Strike, out isRS2SectionAligned);
            if (!isRS2SectionAligned)
            {
                IssuesSet.AddIssue("Field Stress", "The RS2 Section does not align with principal stress orientation, therefore, field stress is not exported.");
                return true;
            }

            _fw.WriteLine("\nfield stress:");
            _fw.WriteLine(vals);
            return true;
        }

        /// <summary>
        /// Lists the stage names in stage order, numbered from 1 like the stage sections.
        /// </summary>
        private void WriteStageNames()
        {
            _fw.WriteLine("\nstage names:");
            _fw.AddOneIndent();
            _fw.Item("num stages", _project.NumStages);
            int i = 1;
            foreach (Stage st in _project.Stages)
            {
                _fw.Item("stage " + i, "\"" + st.Name + "\"");
                i++;
            }
            _fw.RemoveOneIndent();
        }

        #endregion
    }
}
