/*
 * Label factory that can also list the labels in a viewport layout that match a caller-supplied
 * predicate.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface IQueryableLabelFactory : ILabelFactory
    {
        List<LabelModel> getMatchingLabels(Eyeshot3DView.LORRAVIAViewportLayout vl, Func<LabelModel, bool> doesLabelMatch);
    }
}
