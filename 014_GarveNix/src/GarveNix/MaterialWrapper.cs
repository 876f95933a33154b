using JointBlock_Model;

namespace GarveNix
{
    /// <summary>
    /// One row of the stage water assignment: a material and the water chosen for it.
    /// </summary>
    public class MaterialWrapper
    {
        public MaterialWrapper(MaterialData m)
        {
            material = m;
        }

        public MaterialData material { get; set; }

        public PhreaticCondition selected_water { get; set; }
    }
}
