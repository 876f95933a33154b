/*
 * Holds two reversible edits to annotation nodes. One swaps a text box's text and auto-scale flag
 * between stored old and new values. The other copies one display-settings object onto many
 * polyline annotations, after first keeping a per-node snapshot so each node can get its own
 * earlier settings back.
 */
using LORRAVIA.AppActions;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class EditTextBoxTextAction : CAD2DNonDatabaseAction
    {
        private readonly AnnotationTextBoxNode _node;
        private readonly string _oldText;
        private readonly string _newText;
        private readonly bool _oldAutoScale;
        private readonly bool _newAutoScale;

        public override string Name
        {
            get { return "Edit Textbox Text"; }
        }

        /// <summary>
        /// The argument order is uneven: text comes new then old, but auto-scale comes old then
        /// new, so callers must match this order exactly.
        /// </summary>
        public EditTextBoxTextAction(AnnotationTextBoxNode node, string newText, string oldText, bool oldAutoScale, bool newAutoScale)
        {
            _node = node;
            _oldText = oldText;
            _newText = newText;
            _oldAutoScale = oldAutoScale;
            _newAutoScale = newAutoScale;
        }

        public override bool Do()
        {
            _node.input_text = _newText;
            _node.autoScale = _newAutoScale;
            return true;
        }

        public override bool Undo()
        {
            _node.input_text = _oldText;
            _node.autoScale = _oldAutoScale;
            return true;
        }
    }

    public class ApplyDisplaySettingsToAllAction : CAD2DNonDatabaseAction
    {
        private readonly IList<AnnotationPolylineNode> _nodes;
        private readonly AnnotationDisplaySettings _newDisplaySettings;
        private readonly IList<AnnotationDisplaySettings> _oldDisplaySettings;

        public override string Name
        {
            get { return "Applied Display Settings"; }
        }

        /// <summary>
        /// The snapshot is taken in the constructor, so Undo restores the settings as they were
        /// when the action was built, not when Do ran.
        /// </summary>
        public ApplyDisplaySettingsToAllAction(IList<AnnotationPolylineNode> nodes, AnnotationDisplaySettings newDisplaySettings)
        {
            _nodes = nodes;
            _newDisplaySettings = newDisplaySettings;
            _oldDisplaySettings = new List<AnnotationDisplaySettings>(nodes.Count);
            foreach (AnnotationPolylineNode n in nodes)
            {
                // A settings object for the node's annotation type is fetched and then filled from
                // the node's current settings. This keeps the snapshot as a separate object from
                // the node's live settings.
                AnnotationDisplaySettings results =
                    CAD2DDisplaySettings.getAnnotationDisplaySettings(n.annotation_type, null);
                results.copy_settings(n.displaySettings);
                _oldDisplaySettings.Add(results);
            }
        }

        public override bool Do()
        {
            foreach (AnnotationPolylineNode n in _nodes)
            {
                // The shared new settings are copied into each node's own settings object rather
                // than assigned, so the nodes do not end up referencing one instance.
                n.displaySettings.copy_settings(_newDisplaySettings);
            }

            return true;
        }
        public override bool Undo()
        {
            // Snapshots are paired with nodes by index. The node list must keep the same order and
            // count between construction and Undo.
            for (int i = 0; i < _oldDisplaySettings.Count; i++)
            {
                _nodes[i].displaySettings.copy_settings(_oldDisplaySettings[i]);
            }

            return true;
        }
    }

}
