/*
 * Event data pairing an MSAction with entities; Items starts as an empty list, not null.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;

namespace TDModelSpace2D
{
    public class PathChangedEventArgs : System.EventArgs
    {
        #region Properties

        public MSAction Action { get; set; }

        public IList<Entity> Items { get; set; } = new List<Entity>();

        #endregion
    }
}
