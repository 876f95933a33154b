/*
 * Builds and writes the "material types:" section of the compute file for one stage.
 * write_solid_materials first checks that there is something to write, then asks
 * get_solid_materials for an ordered list. That list holds the used solid materials, then the base
 * materials of SRF elastic pairs, then SSR and plastic-study-region entries gathered by
 * GetImplicitMaterial. The first stage of the project takes every material. Each later stage keeps
 * only the materials found in its set in stage_to_usedSolidMaterial. Material numbers come from
 * list positions or stored indexes, not from how many entries pass the stage filter.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Clamps the value to [0, 0.49] through InDomain; for example 0.5 becomes 0.49 and -0.1
        /// becomes 0.
        /// </summary>
        private double Nu(double nu)
        {
            return InDomain(nu, 0.0, 0.49);
        }

        private void write_solid_materials(Stage s)
        {
            var firstStage = project.Stages.First();

            //USE ------------------------------------------------------------
            if (!this.usedSolidMaterials.Any())
            {
                return;
            }
            // A later stage must have an entry in stage_to_usedSolidMaterial, because
            // get_solid_materials indexes that dictionary for every stage but the first and would
            // throw on a missing key.
            if (s != firstStage)
            {
                if (!this.stage_to_usedSolidMaterial.ContainsKey(s))
                {
                    return;
                }
            }

            //--USE----------------------------------------------------
            fw.WriteLine("material types:");

            //--BASE MATERIALS = USED SOLID MATERIAL----------------------------------------------------

            IReadOnlyList<SolidMaterialEntry> solidMaterials = get_solid_materials(s, out int num_materials, out int num_ssr_materials);

            if (solidMaterials != null)
            {
                foreach (var solidMaterial in solidMaterials)
                {
                    // Entries are written in list order: used materials, then base materials, then
                    // SSR entries, then plastic-study-region entries.
                    fw.Write(write_solid_material(solidMaterial.Name, solidMaterial.Data, s));
                }
            }


            fw.WriteLine();
        }

        public IReadOnlyList<SolidMaterialEntry> get_solid_materials(Stage s, out int num_materials, out int num_ssr_materials)
        {
            List<SolidMaterialEntry> solidMaterials = new List<SolidMaterialEntry>();

            var firstStage = project.Stages.First();

            //--BASE MATERIALS = USED SOLID MATERIAL----------------------------------------------------
            num_materials = 0;
            // A material keeps number i + 1 even when earlier materials are filtered out for this
            // stage, so the same material has the same number in every stage.
            for (int i = 0; i < usedSolidMaterials.Count; i++)
            {
                var mat = usedSolidMaterials[i];
                if (s == firstStage || stage_to_usedSolidMaterial[s].Contains(mat))
                {
                    var materialNumber = i + 1;
                    // Spaces in the name become underscores; for example, material 2 named "Soft
                    // Clay" gives "material 2: Soft_Clay".
                    var materialName = "material " + materialNumber + ": " + mat.Name.Replace(" ", "_");
                    solidMaterials.Add(new SolidMaterialEntry(materialNumber, materialName, mat));
                    num_materials++;
                }
            }

            //--BASE MATERIALS = MATERIAL "USED" IN SRF ELASTIC----------------------------------------------------
            for (int i = 0; i < usedSolidBaseMaterials.Count; i++)
            {
                var matpair = usedSolidBaseMaterials[i];
                if (s == firstStage || stage_to_usedSolidMaterial[s].Contains(matpair.Item2))
                {                    
                    // With 3 used materials, the entry at i = 1 gets number 3 + 1 + 1 = 5, whether
                    // or not the entry at i = 0 was written for this stage.
                    var materialNumber = usedSolidMaterials.Count + i + 1; //continue on from the end of the last one
                    var materialName = "material " + materialNumber + ": " + matpair.Item2.Name.Replace(" ", "_");
                    solidMaterials.Add(new SolidMaterialEntry(materialNumber, materialName, matpair.Item2));
                    num_materials++;
                }                
            }

            //--SSR MATERIALS = SRF ELASTIC AND PLASTIC MATERIALS-------------------------------------------
            num_ssr_materials = GetImplicitMaterial(s, out IList<SolidMaterialEntry> ssrMaterials, usedSolidMaterials_to_ssrSolidMaterials);
            if (ssrMaterials.Any())
            {
                solidMaterials.AddRange(ssrMaterials);
            }

            //--PSR MATERIALS-------------------------------------------
            GetImplicitMaterial(s, out IList<SolidMaterialEntry> psrMaterials, _PlasticStudyRegion.ElasticMaterials);
            // The count returned for plastic-study-region entries is not kept, so neither out
            // value includes them.
            if (psrMaterials.Any())
            {
                solidMaterials.AddRange(psrMaterials);
            }

            return solidMaterials;
        }

        /// <summary>
        /// Keeps the map entries whose source material is active in stage s, adds one named entry
        /// for each, and returns how many it added. The stored index is zero-based, so a
        /// value.Item1 of 7 gives "material 8: elasticSSRorPlastic_" followed by the source name.
        /// </summary>
        private int GetImplicitMaterial(
            Stage s,
            out IList<SolidMaterialEntry> solidMaterials,
            IReadOnlyDictionary<MaterialData, Tuple<int, MaterialData>> studyRegionMaterials)
        {
            solidMaterials = new List<SolidMaterialEntry>();

            var firstStage = project.Stages.First();

            int count = 0;
            foreach (var kvp in studyRegionMaterials)
            {
                var used = kvp.Key;
                if (s == firstStage || stage_to_usedSolidMaterial[s].Contains(used))
                {
                    var value = kvp.Value;
                    var plastic = value.Item2;
                    var materialNumber = value.Item1 + 1;
                    var materialName = "material " + materialNumber + ": elasticSSRorPlastic_" + used.Name.Replace(" ", "_");
                    // ExplicitData holds the source material and Data holds the copy stored in
                    // the dictionary.
                    solidMaterials.Add(new SolidMaterialEntry(materialNumber, materialName, used, plastic));
                    count++;
                }
            }
            return count;
        }
    }
}
