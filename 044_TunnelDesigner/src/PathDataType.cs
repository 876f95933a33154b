/*
 * Sources for path data. ODAFILETYPE is shown as "ODA File Type" but carries "ODAFileType",
 * without spaces, as its second string.
 */
using System;

namespace TunnelDesigner
{
    public enum PathDataType
    {
        [LORRAVIA.DescriptionWithFileLabelAttribute("CoordFile", "CoordFile")]
        COORD ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("ODA File Type", "ODAFileType")]
        ODAFILETYPE ,
        [LORRAVIA.DescriptionWithFileLabelAttribute("None", "None")]
        NONE,
    }
}
