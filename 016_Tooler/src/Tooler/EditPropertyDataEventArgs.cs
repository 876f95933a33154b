using System;
using System.Collections.Generic;
using LORRAVIA;

namespace Tooler
{
    /// <summary>
    /// Sent by a tool that asks its owner to edit a property library, starting at one property.
    /// The owner's handler edits the library in its property dialog and fills in the outcome.
    /// </summary>
    public class EditPropertyDataEventArgs : EventArgs
    {
        public EditPropertyDataEventArgs(string currPropID)
        {
            InitialPropertyUID = currPropID;
        }

        /// <summary>
        /// The property selected when the dialog opened.
        /// </summary>
        public string InitialPropertyUID { get; }

        /// <summary>
        /// The property selected when the dialog closed; null or empty when none was picked.
        /// </summary>
        public string FinalPropertyUID { get; set; }

        /// <summary>
        /// False when the dialog was cancelled; the tool then keeps its library.
        /// </summary>
        public bool IsEdited { get; set; }

        /// <summary>
        /// The whole library after the edit.
        /// </summary>
        public IReadOnlyList<PropertyData> NewPropertyLibrary { get; set; }
    }
}
