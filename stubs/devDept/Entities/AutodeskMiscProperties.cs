// Stand-in for devDept.Eyeshot.Entities.AutodeskMiscProperties (outside library not served by any registry): the
// extra data an entity carries for the DWG/DXF formats: its extended data, a list of (group code, value) pairs.
using System.Collections.Generic;

namespace devDept.Eyeshot.Entities
{
    public class AutodeskMiscProperties
    {
        public AutodeskMiscProperties(List<KeyValuePair<short, object>> xData)
        {
            XData = xData;
        }

        public List<KeyValuePair<short, object>> XData { get; set; }
    }
}
