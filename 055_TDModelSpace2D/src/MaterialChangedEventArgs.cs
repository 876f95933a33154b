/*
 * Event data carrying the selected Region entities for a material change.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace TDModelSpace2D
{
    public class MaterialChangedEventArgs : System.EventArgs
    {
        #region Properties

        public IList<Region> Selection { get; set; }

        #endregion
    }
}
