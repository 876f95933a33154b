/*
 * Presents an imported DFN model to the UI. Name, PreserveFeatures and Filename are forwarded to
 * the wrapped ImportDFNModel, and a change notification is raised only when a value actually
 * differs. Renaming also moves every entity in Geometry onto a layer with the new name. The
 * constructor adds the Filename entry to the property grid list. UpdateDFNProperty runs the base
 * update first, then re-fetches the linked property from the parent's library.
 */
using System.ComponentModel;

namespace DFN3D
{
    internal class ImportDFNViewModel : DFNViewModel
    {
        private DFN3DModel.ImportDFNModel _ImportDFN;

        public ImportDFNViewModel(DFNSetViewModel parent, DFN3DModel.ImportDFNModel dfn) : base(parent, dfn)
        {
            // Stored as the concrete import model so its FileName and PreserveFeatures can be
            // reached directly.
            _ImportDFN = dfn;
            InitializePropertyGrid();
        }
        public override string Name {
            get
            {
                return _ImportDFN.Name;
            }
            set
            {
                if (_ImportDFN.Name != value)
                {
                    string oldName = _ImportDFN.Name;
                    _ImportDFN.Name = value;

                    // This runs after the model name is set, because this.Name reads back from the
                    // model; renaming "A" to "B" moves each entity to layer "B".
                    foreach (devDept.Eyeshot.Entities.Entity item in Geometry)
                    {
                        item.LayerName = this.Name;
                    }

                    // The old name is passed along with the new one, whereas the other setters
                    // pass only the new value.
                    RaisePropertyChanged("Name", oldName, _ImportDFN.Name);
                }
            }
        }
        [Category("General Settings"), DisplayName("Preserve Features")]
        public bool PreserveFeatures
        {
            get
            {
                return _ImportDFN.PreserveFeatures;
            }
            set
            {
                if (_ImportDFN.PreserveFeatures != value)
                {
                    _ImportDFN.PreserveFeatures = value;
                    RaisePropertyChanged("PreserveFeatures", value);
                }
            }
        }
        
        [Category("General Settings"), DisplayName("Filename")]
        public string Filename
        {
            get
            {
                return _ImportDFN.FileName;
            }
            set
            {
                if (_ImportDFN.FileName != value)
                {
                    _ImportDFN.FileName = value;
                    RaisePropertyChanged("Filename", value);
                }
            }
        }
        public override void UpdateDFNProperty()
        {
            base.UpdateDFNProperty();
            // Looks up the entry for the model's DFNPropertyID and overwrites _dfnProperty through
            // the out parameter, so the notification carries that entry's Name.
            _parentVM.DFNPropertyLibray.GetProperty(_ImportDFN.DFNPropertyID, out _dfnProperty);
            RaisePropertyChanged("DFNProperty", _dfnProperty.Name);
        }
        protected void InitializePropertyGrid()
        {
            _PropertyGridItems.Add(new PropertyGridItem { PropertyName = "Filename" });
        }
        public override string this[string property]
        {
            get
            {

                // Every property name yields an empty string.
                return "";
            }
        }
    }
}
