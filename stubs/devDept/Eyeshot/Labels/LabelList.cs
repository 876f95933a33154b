// Stand-in for devDept.Eyeshot.Labels.LabelList (outside library not served by any registry): the screen labels of a viewport: a plain list with selection helpers.
using System.Collections.Generic;

namespace devDept.Eyeshot.Labels
{

    public class LabelList : List<Label>
    {
        /// <summary>Regenerates the labels for display; nothing is displayed, so this does nothing.</summary>
        public void Regen()
        {
        }

        public void SelectAll()
        {
            foreach (Label label in this)
                label.Selected = true;
        }

        public void ClearSelection()
        {
            foreach (Label label in this)
                label.Selected = false;
        }

        public void InvertSelection()
        {
            foreach (Label label in this)
                label.Selected = !label.Selected;
        }

        /// <summary>Removes the selected labels.</summary>
        public void DeleteSelected()
        {
            RemoveAll(label => label.Selected);
        }
    }
}
