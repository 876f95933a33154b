/*
 * Contract for creating labels from a LabelModel and keeping them in a viewport layout. Creation,
 * placement and bulk updates take both the CAD and the staged view contexts. Later changes to
 * image, text, color, offset and visibility, and removal, act on a LORRAVIAViewportLayout instead.
 */
using System.Drawing;
using devDept.Eyeshot.Labels;
using Eyeshot3DView;
using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Not all project implementation would use a Label Factory.
    /// </summary>
    public interface ILabelFactory
    {
        Label createLabel(CADProjectViewContext cadContext, StagedProjectViewContext stageContext, LabelModel model);
        void addLabelToViewportLayout(LabelModel model, CADProjectViewContext cadContext, StagedProjectViewContext stageContext);
        void updateLabelImage(LabelModel model, LORRAVIAViewportLayout vl, Bitmap image);
        /// <summary>
        /// The is_nodal flag travels with the new text, so implementers can word nodal and
        /// non-nodal labels differently.
        /// </summary>
        void updateLabelText(LabelModel model, LORRAVIAViewportLayout vl, string text, bool is_nodal);
        void updateLabelColor(LabelModel model, LORRAVIAViewportLayout vl, Color color);
        void updateLabelOffset(LabelModel model, LORRAVIAViewportLayout vl, Vector3D offset);
        void setLabelVisibility(bool visible, LabelModel model, LORRAVIAViewportLayout vl);
        /// <summary>
        /// UpdateLabels takes both view contexts, as creation does, rather than a single viewport
        /// layout.
        /// </summary>
        void UpdateLabels(LabelModel model, CADProjectViewContext cadContext, StagedProjectViewContext stageContext);
        void removeLabelFromViewportLayout(LabelModel model, LORRAVIAViewportLayout vl);
    }
}
