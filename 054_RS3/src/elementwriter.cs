using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StateModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// ElementWriter is a superclass and interface for writing many types of elements to the compute file
    /// It keeps a mapping from Geometry Node IDs to geometry nodes
    /// </summary>
    abstract class ElementWriterBase
    {
        #region fields
        /// <summary>
        /// May be null when the project or its geometry graph is missing; the material checks below
        /// then return false or AFTER_LAST.
        /// </summary>
        protected readonly Dictionary<string, GeometryNode> uID2GN; //map from geometry node ids to geometry nodes

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:RS3.ElementWriterBase"/>
        /// class.
        /// </summary>
        /// <param name="proj">Proj.</param>
        /// <param name="idx_base">Index base; 1 for RS3, 0 for RS2</param>
        /// <param name="prop_id_to_used_id">Property id to used identifier.</param>
        protected ElementWriterBase(RS3Project proj, int idx_base, Dictionary<int, int> prop_id_to_used_id)
        {
            Proj = proj;
            propID2UsedID = prop_id_to_used_id;
            IdxBase = idx_base;
            activeElements = new Dictionary<int, StagedElement>();
            // Read once at construction, so later geometry changes are not seen by this writer.
            uID2GN = Proj?.GeomGraph?.UID2ExternalVolumeLeafNode();
        }
        protected readonly Dictionary<int, int> propID2UsedID;

        #endregion

        #region methods

        /// <summary>
        /// Describes the element type.  The string describes this element's type in the format used in the RS3 .compute file.
        /// </summary>
        /// <param name="nids">the node ids of the element</param>
        /// <param name="type">the output string to write to .compute file</param>
        /// <returns></returns>
        protected abstract bool describeElementType(IList<int> nids, out String type);

        /// <summary>
        /// Using the proper string for this material type, formats text of the form "material: .. id:"
        /// </summary>
        /// <returns></returns>
        protected abstract string describeMaterialType();
        protected readonly Dictionary<int, StagedElement> activeElements;

        /// <summary>
        /// Formats text representing a property that will be written to the .compute file.
        /// </summary>
        /// <param name="id">mapped id of the material model</param>
        /// <param name="prop"></param>
        /// <returns></returns>
        protected virtual bool describeMaterialProperty(int id, out string prop)
        {
            // The id is shifted by IdxBase, so with base 1 the material with index 0 is written as
            // 1.
            prop = "material: " + describeMaterialType() + (id + IdxBase).ToString();
            return !String.IsNullOrEmpty(prop);
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets the fe mesh used for this project.  Note that this will update automatically when the FE mesh is updated
        /// </summary>
        /// <value>The fe mesh.</value>
        public TetrahedralMesher FEMesh => Proj?.GetFEMesh as TetrahedralMesher;
        #endregion
        public readonly RS3Project Proj;
        public readonly int IdxBase;

        /// <summary>
        /// Gets the index of the given property among the used properties of its type in the project
        /// </summary>
        /// <param name="data">the property</param>
        protected int indexOfUsedProperty<T>(T data) where T : PropertyData
        {
            if (data == null)
            {
                // -1 means not found; a caller adding IdxBase would get 0, so check for -1 first.
                return -1;
            }

            var properties = usedProperties<T>();
            if (properties == null || !properties.Any())
            {
                return -1;
            }

            // If data is not among the used properties the loop runs to the end and returns the
            // count, not -1.
            var idx = 0;
            foreach (var material in properties)
            {
                // Compared by reference, so an equal but separate object is not matched.
                if (data == material)
                {
                    break;
                }
                idx++;
            }

            return idx;
        }

        /// <summary>
        /// Gets the used properties of the project that are of the given type
        /// </summary>
        protected IEnumerable<T> usedProperties<T>() where T : PropertyData
        {
            if (Proj == null)
            {
                return null;
            }

            var propCollection = Proj.UsedProperties;
            if (propCollection == null)
            {
                return null;
            }

            // Keeps the project's order, which is what makes the index above stable.
            return propCollection.OfType<T>();
        }

        protected bool allElementsHaveMaterial(IEnumerable<int> eids, Stage s)
        {
            if (eids == null || uID2GN == null || FEMesh == null)
            {
                return false;
            }

            GeometryNode gn = null;
            foreach (var eid in eids)
            {
                // Stops at the first element with no geometry node, so an unmapped element makes
                // the whole set fail.
                if (!FEMesh.GetGeometryNodeOfSolidElement(eid, uID2GN, out gn))
                {
                    return false;
                }

                var material = getMaterial(gn, s);
                // Excavation material counts as no material.
                if (material == null || material is ExcavationMaterial)
                {
                    return false;
                }
            }

            return true;
        }

        protected bool oneElementHasMaterial(IEnumerable<int> eids, Stage s)
        {
            if (eids == null || uID2GN == null || FEMesh == null)
            {
                return false;
            }

            GeometryNode gn = null;
            foreach (var eid in eids)
            {
                // Elements with no geometry node are skipped here, unlike allElementsHaveMaterial;
                // an empty list gives false.
                if (FEMesh.GetGeometryNodeOfSolidElement(eid, uID2GN, out gn))
                {
                    var material = getMaterial(gn, s);
                    if (material != null && !(material is ExcavationMaterial) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Map list of element ids to geometry nodes of the elements. Given installation and current stages,
        /// identify at which stage material of any element in the list was changed to excavation stage material (unsupported_material stage material).
        /// Fail-safe: if any element doesn't have geometry node; returns RS3Stage.AFTER_LAST indicating no excavation/unsupported_material is found.
        /// </summary>
        /// <param name="eids"></param>
        /// <param name="installation_stage"></param>
        /// <returns>Stage at which material changed to excavating stage material to any of the geometry nodes that elements belong to</returns>
        protected Stage firstExcavatedStageAfterInstallation(IEnumerable<int> eids, Stage installation_stage)
        {
            if (eids == null || uID2GN == null || FEMesh == null || installation_stage == null || Proj == null)
            {
                // AFTER_LAST means no excavation found, so missing inputs read as never excavated.
                return RS3Stage.AFTER_LAST;
            }

            // Starts at AFTER_LAST so any earlier stage found replaces it; the result is the
            // earliest over all elements.
            Stage excavation_stage = RS3Stage.AFTER_LAST;
            GeometryNode gn = null;
            foreach (var eid in eids)
            {
                if (!FEMesh.GetGeometryNodeOfSolidElement(eid, uID2GN, out gn))
                {
                    // One unmapped element makes the whole result AFTER_LAST, dropping stages
                    // already found.
                    return RS3Stage.AFTER_LAST;
                }

                var stage = ElementWriterBaseExtension.FirstExcavationStageAfter(Proj, installation_stage, gn);//check stages after installation for ExcavationMaterial
                if (Proj.lessThan(stage, excavation_stage))
                {
                    excavation_stage = stage;//if earlier excavation stage is found update it
                }
            }

            return excavation_stage;
        }

        /// <summary>
        /// Gets the material or excavation material for a geometry node at given stage
        /// </summary>
        /// <param name="gn">geometry node</param>
        /// <param name="stage">stage</param>
        /// <returns>null if material at stage is not found (if material is never defined it returns null) else return the material</returns>
        protected PropertyData getMaterial(GeometryNode gn, Stage stage)
        {
            if (gn?.AppliedProperties == null)//which happens if nothing is assigned to the geometry node
            {
                return null;
            }

            PropertyData material;
            // An exact entry for the stage wins over any earlier one.
            if (gn.AppliedProperties.TryGetValue(stage, out material))
            {
                return material;
            }
            //if not found any value at the stage we look for the first item before the stage if exists
            foreach (var sv in gn.AppliedProperties.OrderedStageValues())
            {
                if(Proj.lessThan(sv.Key, stage))
                {
                    material = sv.Value;
                }
                if(Proj.lessThan(stage, sv.Key))
                {
                    // Stops once past the stage, since later entries cannot apply.
                    break;
                }
            }
            // Null if every entry is after the stage.
            return material;
        }
    }

    /// <summary>
    /// Contains the definition of the FirstExcavationStageAfter helper method
    /// </summary>
    public static class ElementWriterBaseExtension
    {
        /// <summary>
        /// Gets the first item in properties AppliedProperties after the given stage that has an ExcavationMaterial as a value
        /// </summary>
        /// <param name="proj">project (only needed to handle '<' and '>' of two stages)</param>
        /// <param name="s">stage</param>
        /// <param name="gn">geometry node</param>
        /// <returns>a stage at which the material ExcavationMaterial is applied to the gn. if doesnt find RS3Stage.AFTER_LAST</returns>
        public static Stage FirstExcavationStageAfter(IStagedProject proj, Stage s, GeometryNode gn)
        {
            if(proj == null || s == null)
            {
                return RS3Stage.AFTER_LAST;
            }

            var properties = gn?.AppliedProperties;
            if(properties == null || !properties.StageValues.Any())
            {
                return RS3Stage.AFTER_LAST;
            }

            var sortedStageValue = properties.OrderedStageValues();
            foreach(var sv in sortedStageValue)
            {
                // Compared through the project rather than by list position, since list order can
                // differ from stage order.
                if (!proj.lessThanOrEqual(sv.Key, s) && sv.Value is ExcavationMaterial)//sv.Key > s, because the order may be different (e.g: '{-Inf}' > '10' but -Inf appears before 10)
                {
                    return sv.Key;
                }
            }

            return RS3Stage.AFTER_LAST;
        }
    }
}
