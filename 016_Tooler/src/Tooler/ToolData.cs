/*
 * Base for named, coloured tool records identified by a GUID string, with XML reading and writing
 * of the ID, name and colour, plus a collection keyed by ID. Reading an object also registers it
 * in the document's ArbitraryData under its ID. Objects that share an ID while one document loads
 * must therefore compare equal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using LORRAVIA;

namespace Tooler
{
    public abstract class ToolData : IXMLConvertible
    {
        protected abstract void CloneData(ToolData other);
        public ToolData(string name, string filelabel, System.Windows.Media.Color colour)
        {
            this.ID = System.Guid.NewGuid().ToString();
            this.Name = name;
            this.FileLabel = filelabel;
            this.Colour = colour;
        }
        /// <summary>
        /// A copy gets a fresh ID unless cloneID is set, so a plain copy is a separate entry in an
        /// ID2ToolData.
        /// </summary>
        public ToolData(ToolData p, bool cloneID = false) : this(p.Name, p.FileLabel, p.Colour)
        {
            if (cloneID) this.ID = p.ID;
            this.Name = p.Name;
            this.FileLabel = p.FileLabel;
            this.Colour = p.Colour;
        }

        public string ID { get; protected set; }
        public string Name { get; set; }
        public string FileLabel { get; protected set; }
        public System.Windows.Media.Color Colour { get; set; }

        /// <summary>
        /// The ID is read before the registry check, which looks up the loaded ID. A missing ID
        /// keeps the current one and a missing name becomes "noName". An object already stored
        /// under that ID that does not compare equal causes a throw.
        /// </summary>
        public virtual void fromXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            this.ID = xPropertyData.Item("ID", this.ID);
            this.Name = xPropertyData.Item("Name", "noName");
            this.Colour = xPropertyData.Item("Colour", this.Colour);

            // Check Against Current List!
            object obj;
            if (xDoc.ArbitraryData.TryGetValue(this.ID, out obj))
            {
                if (!obj.Equals(this)) throw new NotImplementedException("Same ID but different object?");
            }
            else
            {
                xDoc.ArbitraryData.Add(this.ID, this);
            }
        }

        /// <summary>
        /// FileLabel is not written here and is not read in fromXML.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xPropertyData, XDocumentWithMetadata xDoc)
        {
            xPropertyData.Item("ID", this.ID);
            xPropertyData.Item("Name", this.Name);
            xPropertyData.Item("Colour", this.Colour);

            return xPropertyData;
        }
        public void CloneID(ToolData p) { this.ID = p.ID; }
    }

    /// <summary>
    /// Items are found by their ID at insertion time, so changing an ID later, for example through
    /// CloneID, leaves the item under its old key.
    /// </summary>
    public class ID2ToolData<T> : KeyedCollection<string, T> where T : ToolData
    {
        protected override string GetKeyForItem(T tooldata)
        {
            return tooldata.ID;
        }

        /// <summary>
        /// Puts tooldata in the place of the stored item with the same ID; false when there is none.
        /// </summary>
        public bool Replace(T tooldata)
        {
            if (!Contains(tooldata.ID))
            {
                return false;
            }
            // SetItem keeps the stored position and swaps the new item in under the same key.
            SetItem(IndexOf(this[tooldata.ID]), tooldata);
            return true;
        }
    }
}
