/*
 * Resolves which groundwater method applies at a given stage, letting stages choose their own
 * method only when the project is transient and set to assign the method by stage.
 */
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public class RS3GroundwaterSettings : GroundwaterSettings
    {
        public RS3GroundwaterSettings() : base() { }

        public RS3GroundwaterSettings(RS3Project project) : base(project) { }

        public RS3GroundwaterSettings(GroundwaterSettings other) : base(other) { }

        public GWMethod getMethod(Stage stage)
        {

            GWMethod pwpType = GWMethod.GW_NONE;

            // Any other combination returns the project-wide Method for every stage, including
            // steady-state projects with by-stage assignment turned on.
            if (Method == GWMethod.GW_TRANSIENT && PWPMethodByStage == true)
            {
                pwpType = RS3Stage.GetGWMethod(stage);
            }
            else
            {
                //prevents transient before install of PWP BC
                pwpType = Method;
            }
            return pwpType;
        }

        public static GWMethod GetGWMethod(GroundwaterSettings input, Stage stage )
        {
            // Settings that are null or not RS3 give GW_NONE.
            GWMethod ret = GWMethod.GW_NONE;
            if (input != null && input is RS3GroundwaterSettings)
            {
                ret = (input as RS3GroundwaterSettings).getMethod(stage);
            }
            return ret;
        }
    }


}
