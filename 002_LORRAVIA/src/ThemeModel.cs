/*
 * A named, editable theme with a GUID identity. It raises PropertyChanged when Name is set, and
 * reads and writes its name, editable flag and GUID through an XML element.
 */
using System;

namespace LORRAVIA
{
    public class ThemeModel : PropertyChangedRaiser
    {
        private string _name;
        public ThemeModel()
        {
            _name = "";
            // Every new theme gets a fresh GUID; CopySettings leaves the GUID alone, so a copy
            // keeps its own identity.
            _guid = Guid.NewGuid();
            IsEditable = true;
        }

        public virtual void CopySettings(ThemeModel other)
        {
            // other.Name must not be null, or the Clone call throws.
            Name = other.Name.Clone() as string;
            IsEditable = other.IsEditable;
       }

        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }

        public bool IsEditable { get; set; }

        private Guid _guid;

        public Guid GUID { get { return _guid; } set { _guid = value; } }

        public virtual void fromXML(XObjectElement xml_element)
        {
            // Assigns the field directly, so loading a name raises no PropertyChanged.
            _name = xml_element.Item("name", _name);
            IsEditable = xml_element.Item("is_editable", IsEditable);
            string guid_str = "";
            guid_str = xml_element.Item("guid", guid_str);
            // An unparseable value sets _guid to Guid.Empty, replacing the GUID made in the
            // constructor.
            Guid.TryParse(guid_str, out _guid);
        }

        public virtual void toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {            
            xml_element.Item("name", Name);
            xml_element.Item("is_editable", IsEditable);
            xml_element.Item("guid", GUID.ToString());
        }
    }
}
