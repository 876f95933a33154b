/*
 * Tracks which kinds of viewport pick are active (nodes, vertices or segments) as flags held by a
 * ByteFlags base. Named query, set and toggle helpers for each kind forward to the base flag
 * methods.
 */
namespace LORRAVIA
{
    public class ViewportSelectionMode : ByteFlags<eSelectionMode>
    {
        public ViewportSelectionMode(params eSelectionMode[] selectionModes) : base(selectionModes)
        {
        }

        public ViewportSelectionMode() : base()
        {
        }

        public ViewportSelectionMode(ViewportSelectionMode other) : base(other)
        {

        }

        /// <summary>
        /// Copies through the copy constructor and returns the concrete type.
        /// </summary>
        public ViewportSelectionMode Clone()
        {
            return new ViewportSelectionMode(this);
        }

        /// <summary>
        /// Each kind-specific query routes through here to the base IsFlagPresent.
        /// </summary>
        public bool IsSelecting(eSelectionMode modeToTest)
        {
            return IsFlagPresent(modeToTest);
        }
        
        public bool IsSelectingNodes()
        {
            return IsSelecting(eSelectionMode.SelectNodes);
        }
        
        public bool IsOnlySelectingNodes()
        {
            return IsFlagOnlyPresent(eSelectionMode.SelectNodes);
        }

        public bool IsSelectingVertices()
        {
            return IsSelecting(eSelectionMode.SelectVertices);
        }
        
        public bool IsSelectingSegments()
        {
            return IsSelecting(eSelectionMode.SelectSegments);
        }

        public bool IsSelectingAnything()
        {
            return AnyFlagsPresent();
        }

        /// <summary>
        /// Returns true when this mode selects any of the three kinds that validSelectionModes does
        /// not; extra kinds in the valid set do not matter. E.g. nodes plus vertices against a
        /// valid set of nodes only gives true, while nodes only against nodes plus segments gives
        /// false.
        /// </summary>
        public bool ContainsInvalidSelection(ViewportSelectionMode validSelectionModes)
        {
            if (IsSelectingNodes() && !validSelectionModes.IsSelectingNodes())
            {
                return true;
            }

            if (IsSelectingVertices() && !validSelectionModes.IsSelectingVertices())
            {
                return true;
            }

            if (IsSelectingSegments() && !validSelectionModes.IsSelectingSegments())
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Toggling flips the current state of a kind; the Set methods below force it to a given
        /// state instead.
        /// </summary>
        public void ToggleSelecting(eSelectionMode modeToToggle)
        {
            ToggleFlag(modeToToggle);
        }

        public void ToggleSelectingNodes()
        {
            ToggleSelecting(eSelectionMode.SelectNodes);
        }

        public void ToggleSelectingVertices()
        {
            ToggleSelecting(eSelectionMode.SelectVertices);
        }

        public void ToggleSelectingSegments()
        {
            ToggleSelecting(eSelectionMode.SelectSegments);
        }

        public void SetUsingSelectionMode(eSelectionMode modeToSet, bool isActive)
        {
            SetFlag(modeToSet, isActive);
        }

        public void SetSelectingNodes(bool isSelecting)
        {
            SetUsingSelectionMode(eSelectionMode.SelectNodes, isSelecting);
        }
        
        public void SetSelectingVertices(bool isSelecting)
        {
            SetUsingSelectionMode(eSelectionMode.SelectVertices, isSelecting);
        }
        
        public void SetSelectingSegments(bool isSelecting)
        {
            SetUsingSelectionMode(eSelectionMode.SelectSegments, isSelecting);
        }

        public void SetNoSelection()
        {
            ClearFlags();
        }

        /// <summary>
        /// Turns on only the three named kinds, one at a time, through SetSelectingNodes,
        /// SetSelectingVertices and SetSelectingSegments.
        /// </summary>
        public void SetSelectingAll()
        {
            SetSelectingNodes(true);
            SetSelectingVertices(true);
            SetSelectingSegments(true);
        }
    }
}
