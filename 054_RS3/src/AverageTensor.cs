/*
 * Collects scalar tensor components per material. TensorComponent keeps one TensorComponentLookup
 * per material ID: add builds a running sum and count, average turns every sum into a mean in
 * place, and get_average_value and get_count read the results back. Calls must go add, then
 * average, then reads, because value holds a sum until average runs. AverageTensorLookupData
 * groups a stress type, stage type, material and reference material as one lookup description.
 */
using System;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Simple aggregation of tensors with valid materials.
    /// </summary>
    public class TensorComponentLookup
    {
        /// <summary>
        /// Holds the running sum while samples are added and the mean after average;
        /// Double.MaxValue marks a lookup that was averaged with no samples.
        /// </summary>
        public double value;
        public int count;
        public MaterialData material;

        //constructor
        public TensorComponentLookup()
        {
            reset();
        }

        /// <summary>
        /// Reset total and number, and remove material
        /// </summary>
        public void reset()
        {
            value = 0.0;
            count = 0;
            material = null;
        }

        /// <summary>
        /// Turns the sum into a mean in place, so a sum of 6.0 over count 2 becomes 3.0. With count
        /// below one there is nothing to divide, so value is set to Double.MaxValue, the same
        /// sentinel get_average_value returns for an unknown material.
        /// </summary>
        public void average()
        {
            // divide total by number
            if (count < 1)
            {
                value = System.Double.MaxValue;
                return;
            }
            value /= count;
        }

        public void increment(double added_value)
        {
            value += added_value;
            count += 1;
        }

        /// <summary>
        /// Starts a lookup with one sample. The material must be set before the lookup goes into
        /// the keyed collection, because its key is read from material.ID.
        /// </summary>
        public void initialize(double added_value, MaterialData added_material)
        {
            material = added_material;
            value = added_value;
            count = 1;
        }
    }

    class TensorComponentByMaterialIDCollection : System.Collections.ObjectModel.KeyedCollection<string, TensorComponentLookup>
    {
        /// <summary>
        /// The key is the material ID, so a lookup with a null material cannot be added, and two
        /// materials that share an ID share one lookup.
        /// </summary>
        protected override string GetKeyForItem(TensorComponentLookup item)
        {
            return item.material.ID;
        }
    }

    /// <summary>
    /// Aggregation of TensorComponentLookup's
    /// </summary>
    public class TensorComponent
    {
        /// <summary>
        /// Removes all component lookups
        /// </summary>
        public void reset()
        {
            m_mat_data.Clear();
        }

        public void average()
        {
            foreach (var mat in m_mat_data)
            {
                mat.average();
            }
        }
        /// <summary>
        /// Adds a sample to the lookup for material.ID and creates that lookup on first use. Adding
        /// 2.0 and then 4.0 for one material gives sum 6.0 and count 2. material must be non-null
        /// because its ID is read.
        /// </summary>
        public void add(double added_value, MaterialData material)
        {
            TensorComponentLookup mat;
            if (m_mat_data.Contains(material.ID))
            {
                mat = m_mat_data[material.ID];
                mat.increment(added_value);
            }
            else
            {
                mat = new TensorComponentLookup();
                mat.initialize(added_value, material);
                m_mat_data.Add(mat);
            }
        }

        /// <summary>
        /// Returns the stored value, which is a mean only after average has run. An unknown
        /// material gives Double.MaxValue here, and get_count gives 0 for the same case.
        /// </summary>
        public double get_average_value(MaterialData material)
        {
            double retVal = double.MaxValue;
            if (m_mat_data.Contains(material.ID))
            {
                retVal = m_mat_data[material.ID].value;
            }
            return retVal;
        }

        public int get_count(MaterialData material)
        {
            int retVal = 0;
            if (m_mat_data.Contains(material.ID))
            {
                retVal = m_mat_data[material.ID].count;
            }
            return retVal;
        }

        private TensorComponentByMaterialIDCollection m_mat_data = new TensorComponentByMaterialIDCollection();
    }

    // This class holds the stress type, stage type, material and reference material
    // which together describe an Average Tensor lookup
    public class AverageTensorLookupData
    {
        public AverageTensorLookupData(eAverageTensorStressType stress_type, eAverageTensorStageType stage_type, MaterialData material, MaterialData reference_material, AverageTensor pReferenceTensor)
        {
            set_all(stress_type, stage_type, material, reference_material);
        }

        /// <summary>
        /// Copies another lookup's stress type and both materials but takes a new stage type.
        /// </summary>
        public AverageTensorLookupData(AverageTensorLookupData other, eAverageTensorStageType stage_type)
        {
            set_all(other.m_stress_type, stage_type, other.m_material, other.m_reference_material);
        }

        public void set_stage_type(eAverageTensorStageType stage_type) { m_stage_type = stage_type; }
        public void set_stress_type(eAverageTensorStressType stress_type) { m_stress_type = stress_type; }

        // sets all four properties
        private void set_all(eAverageTensorStressType stress_type, eAverageTensorStageType stage_type, MaterialData material, MaterialData reference_material)
        {
            m_stress_type = stress_type;
            m_stage_type = stage_type;
            m_material = material;
            m_reference_material = reference_material;
        }

        public eAverageTensorStageType m_stage_type { get; private set; } // Stage type and stress type are both enums and should not be null
        public eAverageTensorStressType m_stress_type { get; private set; } 
        public MaterialData m_material { get; private set; }
        public MaterialData m_reference_material { get; private set; }
    }
}
