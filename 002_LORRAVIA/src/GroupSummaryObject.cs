using System;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Groups listed in summaries; GUID is empty unless the caller passes one in.
    /// </summary>
    public class GroupSummaryObject
    {
        public string GroupName { get; private set; }
        public Color GroupColour { get; private set; }

        // NOT the group Guid, but a new one. Used to track groups for collection
        public string GUID { get; private set; }

        public GroupSummaryObject(string name, Color colour, string uid = "")
        {
            GroupName = name;
            GroupColour = colour;
            GUID = uid;
        }
    }
}
