// Stand-in for FilterCriteria (outside library not served by any registry): which entities a DUF
// load takes, by parent (layer) id and by category number.
using System;
using System.Collections.Generic;

namespace Deswik.Duf
{
    public class FilterCriteria
    {
        public List<Guid?> ParentIds { get; set; }

        public List<int> Categories { get; set; }
    }
}
