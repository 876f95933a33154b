/*
 * Adds loads to the selected model, offering uniform, spring and ponded water load types and
 * exposing the ponded water load from the RS3 load conditions it was given.
 */
using LORRAVIA;

namespace RS3
{
    public class RS3AddLoadToSelectedModel : AddLoadToSelectedModel
    {
        RS3LoadConditions _loadConditions;

        public RS3AddLoadToSelectedModel(RS3Project project, RS3LoadConditions lc, IGravityDirection gravityDirection, System.Collections.Generic.List<EntityPiece> edited_subents = null) 
            : base(project, lc, gravityDirection,null, edited_subents)
        {
            // The load conditions are kept here as the RS3 type so that PondedWaterLoad can be
            // read without a cast.
            _loadConditions = lc;
        }

        public override void AddLoadTypes()
        {
            LoadTypes = new System.Collections.Generic.List<LoadConditions.LoadType>()
            {
                LoadConditions.LoadType.UNIFORM,
                LoadConditions.LoadType.SPRING,
                LoadConditions.LoadType.PONDED_WATER
            };
        }

        public override LORRAVIA.PondedWaterLoad PondedWaterLoad
        {
            get
            {
                return _loadConditions.PondedWaterLoad;
            }
        }
    }
}
