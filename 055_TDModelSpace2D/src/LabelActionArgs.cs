/*
 * Immutable event data pairing a LabelAction with the affected labels; Labels is never null.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Labels;

namespace TDModelSpace2D
{
    public class LabelActionArgs
    {
        public LabelActionArgs()
        {
            Action = LabelAction.NONE;
            Labels = new List<Label>();
        }
        public LabelActionArgs(LabelAction a) : this()
        {
            Action = a;
        }
        public LabelActionArgs(LabelAction a, IList<Label> labels) : this()
        {
            Action = a;
            // A null list becomes an empty list.
            Labels = labels ?? new List<Label>();
        }
        public LabelAction Action { get; }
        public IList<Label> Labels { get; }
    }
}
