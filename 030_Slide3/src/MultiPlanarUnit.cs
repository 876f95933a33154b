/*
 * Holds one selectable unit of a multi-planar definition: a name, a dip and dip-direction
 * orientation, a chosen material with its ID, and checked, editable and visible flags. The
 * material setter keeps material_id in step with the chosen material, but fromXML restores only
 * the ID, so after loading toXML writes the stored ID until a material is assigned. Changes to
 * is_checked reach bindings through PropertyChanged, together with the derived is_combo_enabled.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using LORRAVIA;

namespace Slide3
{
    public class MultiPlanarUnit : INotifyPropertyChanged
    {
        public MultiPlanarUnit()
        {
            // orientation is created here because fromXML and toXML use it straight away.
            orientation = new PlanarDirection();
            this.materials = new ObservableCollection<MaterialData>();
        }

        public MultiPlanarUnit(MultiPlanarUnit other)
        {
            // The collection is new, so adding or removing entries here leaves other.materials
            // unchanged.
            materials = new ObservableCollection<MaterialData>(other.materials);
            // Assigning material runs the setter, which sets material_id from it; material_id is
            // then overwritten with other's stored value, so an ID held without a material is
            // kept.
            material = other.material;
            name = other.name;
            material_id = other.material_id;
            // Only Dip and DipDirection are carried into a fresh PlanarDirection, so the copy
            // never shares other's orientation object.
            orientation = new PlanarDirection();
            orientation.Dip = other.orientation.Dip;
            orientation.DipDirection = other.orientation.DipDirection; 
            is_not_editable = other.is_not_editable;
            is_checked_ = other.is_checked_;
            is_checked_visible = other.is_checked_visible;
        }

        public ObservableCollection<MaterialData> materials { get; set; }
        public string name { get; set; }
        public string material_id { get; private set; }
        private MaterialData material_;
        public MaterialData material
        {
            get => material_;
            set
            {
                // The ID is only rewritten when a different value is assigned; assigning null
                // clears it to an empty string rather than null.
                if (value != material_)
                {
                    material_ = value;
                    if (value is not null)
                        material_id = material.ID;
                    else
                        material_id = "";
                }
            }
        }
        public void fromXML(XObjectElement xMultiPlanarUnit, XDocumentWithMetadata xDoc)
        {
            name = xMultiPlanarUnit.Item("name", name);
            orientation.fromXML(xMultiPlanarUnit.ObjectElement("unit_orientation"), xDoc);
            is_not_editable = xMultiPlanarUnit.Item("is_not_editable", is_not_editable);
            is_checked_ = xMultiPlanarUnit.Item("is_checked_", is_checked_);
            is_checked_visible = xMultiPlanarUnit.Item("is_checked_visible", is_checked_visible);
            // Only the ID is restored here and material is not touched.
            material_id = xMultiPlanarUnit.Item("material_id", material_id);
        }
        /// <summary>
        /// If material is null, the stored material_id is written instead, or an empty ID when there
        /// is none.
        /// </summary>
        public XObjectElement toXML(XObjectElement xMultiPlanarUnit, XDocumentWithMetadata xDoc)
        {
            xMultiPlanarUnit.Item("name", name);
            xMultiPlanarUnit.Add(orientation.toXML(new XObjectElement("unit_orientation", orientation.GetType()), xDoc));
            xMultiPlanarUnit.Item("is_not_editable", is_not_editable);
            xMultiPlanarUnit.Item("is_checked_", is_checked_);
            xMultiPlanarUnit.Item("is_checked_visible", is_checked_visible);
            // A derived material is written as the literal marker isDerivedMaterial instead of its
            // ID.
            if (material is not null && material.isDerivedMaterial)
                xMultiPlanarUnit.Item("material_id", "isDerivedMaterial");
            else
                xMultiPlanarUnit.Item("material_id", material is not null ? material.ID : material_id ?? "");

            return xMultiPlanarUnit;
        }
        public PlanarDirection orientation { get; set; }
        public bool is_not_editable { get; set; }
        /// <summary>
        /// Public field that the copy constructor and the XML methods read and write directly,
        /// which skips the notifications raised by is_checked; it starts as true.
        /// </summary>
        public bool is_checked_ = true;

        public bool is_checked
        {
            get
            {
                return is_checked_;
            }
            set
            {
                if (value != is_checked_)
                {
                    is_checked_ = value;
                    OnPropertyChanged("is_checked");
                    OnPropertyChanged("is_combo_enabled");
                }
            }
        }
        /// <summary>
        /// True only when the unit is checked and editable. For example, a checked unit with
        /// is_not_editable true gives false.
        /// </summary>
        public bool is_combo_enabled { get => is_checked && is_not_editable == false; }
        public bool is_checked_visible { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string prop, object new_val = null)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }
    }
}
