/*
 * A named, editable theme identified by a GUID, with change notice on Name and XML load and save
 * of all three values.
 */
using System;
using System.Runtime.CompilerServices;

namespace LORRAVIA {
  public class ThemeModel : PropertyChangedRaiser
  {
    public ThemeModel() : base()
    {
      _name = "";
      _guid = Guid.NewGuid();
      IsEditable = true;
    }

    /// <summary>
    /// Copies name and editability but keeps this theme's own GUID.
    /// </summary>
    public virtual void CopySettings(ThemeModel other)
    {
      this.Name = other.Name.Clone() as String;
      this.IsEditable = other.IsEditable;
    }

    #region Properties

    private String _name;
    public String Name
    {
      get { return _name; }
      set {
        _name = value;
        RaisePropertyChanged("Name");
      }
    }

    public Boolean IsEditable { get; set; }

    private Guid _guid;
    public Guid GUID
    {
      get { return _guid; }
      set { _guid = value; }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Fields are set directly, so loading raises no PropertyChanged for Name. If the guid text
    /// doesn't parse, TryParse sets the GUID to Guid.Empty, replacing the one made by the
    /// constructor.
    /// </summary>
    public virtual void fromXML(XObjectElement xml_element)
    {
      _name = xml_element.Item("name", _name);
      IsEditable = xml_element.Item("is_editable", IsEditable);
      
      String _guid_str = "";
      _guid_str = xml_element.Item("guid", _guid_str);
      Guid.TryParse(_guid_str, out _guid);
    }

    public virtual void toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
    {
      xml_element.Item("name", Name);
      xml_element.Item("is_editable", IsEditable);
      xml_element.Item("guid", GUID.ToString());
    }

    #endregion
  }


  
}
