/*
 * Event signature passing intersection maps from before and after a remap, each integer key
 * holding double-and-point pairs.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public delegate void IntersectionRemapEventHandler(object sender,
        Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> oldIntersections,
        Dictionary<int, List<Tuple<double, LORRAVIA2DPoint>>> newIntersections);
}
