using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// Values are implicit from 0, so reordering changes any stored number.
    /// </summary>
    public enum GWMethod
    {
        [Description("None")]
        GW_NONE = 0,				//no groundwater
        [Description("Phreatic Surfaces")]
        GW_SURFACES,		    		//groundwater calculated by wetting and drying


        [Description("Steady State")]
        GW_STEADYSTATE,		    	//steady-state groundwater flow
        [Description("Transient")]
        GW_TRANSIENT				    //time-dependent groundwater flow
    }
}
