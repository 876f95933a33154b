using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Base of a program's display settings. The settings can be kept as a dictionary of
    /// key-value pairs (DisplaySettingsMap, read and written by displaySettingsFromDictionary and
    /// displaySettingsToDictionary) and in XML; derived settings add their own values to both.
    /// </summary>
    public class DisplaySettings : PropertyChangedRaiser
    {
        /// <summary>
        /// Settings with an empty dictionary.
        /// </summary>
        public DisplaySettings()
            : this(null)
        {
        }

        /// <summary>
        /// Settings kept in the given dictionary of key-value pairs.
        /// </summary>
        public DisplaySettings(Dictionary<string, Object> displaySettingsMap)
        {
            DisplaySettingsMap = displaySettingsMap ?? new Dictionary<string, Object>();
        }

        /// <summary>
        /// The settings as key-value pairs.
        /// </summary>
        public Dictionary<string, Object> DisplaySettingsMap { get; protected set; }

        /// <summary>
        /// Puts every value back to its default; program_defaults asks for the program's own
        /// defaults rather than the user's.
        /// </summary>
        public virtual void restore_defaults(bool program_defaults = false)
        {
        }

        /// <summary>
        /// Reads the values from DisplaySettingsMap.
        /// </summary>
        public virtual void displaySettingsFromDictionary()
        {
        }

        /// <summary>
        /// Writes the values into DisplaySettingsMap.
        /// </summary>
        public virtual void displaySettingsToDictionary()
        {
        }

        /// <summary>
        /// Takes the values of the other settings.
        /// </summary>
        public virtual void Copy(DisplaySettings sc)
        {
        }

        /// <summary>
        /// Reads the values from an XML element.
        /// </summary>
        public virtual void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
        }

        /// <summary>
        /// Writes the values into an XML element and returns it.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            return xElement;
        }
    }
}
