/*
 * Lists how a stress history is specified: constant, by depth or by elevation. Each member carries
 * matching description and file label text.
 */
using LORRAVIA;

namespace Slide3
{
	public enum StressHistoryTypeMethod
    {
        [DescriptionWithFileLabel(
            description:"Constant", 
            label:"Constant" )]
        CONSTANT,
        [DescriptionWithFileLabel(
            description: "Depth",
            label: "Depth" )]
        DEPTH,
        [DescriptionWithFileLabel(
            description: "Elevation",
            label: "Elevation" )]
        ELEVATION
    }
}
