using System.Collections.Generic;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// Gives the water a material can take: the model's water surfaces and water grids, and
    /// whether a water node is used by some material.
    /// </summary>
    public interface IPhreaticWaterProvider
    {
        List<PhreaticCondition> getPhreaticWaterSurfaceProperties();

        List<PhreaticCondition> getWaterGridsProperties();

        bool isWaterActiveInAnyStage(CAD3DNode node);

        BoreholeSettings boreholeSettings { get; }
    }
}
