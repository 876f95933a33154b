using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using DevExpress.Mvvm;
using devDept.Eyeshot.Entities;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA
{
    /// <summary>
    /// The view model for the dialog that adds items by surface
    /// </summary>
    public class GenericBySurfaceDialogViewModel : DialogViewModelBase
    {
        public ObservableCollection<GeometryNode> Surfaces { get; set; }
        public List<GeometryNode> SelectedSurfaces { get; protected set; }
        public List<PrimitiveGeomNode> SelectedTempSurfaces { get; protected set; }

        public bool editMode
        {
            get
            {
                return _editMode;
            }
            set
            {
                _editMode = value;
                NotifyPropertyChanged("editMode");
            }
        }
        

        private bool _editMode;
        private bool _enableColour;
        private bool _enableSurfaceSelection;
        private string _name;
        private Color _colour;
        private CAD3DGraph graph;

        public bool EnableColour
        {
            get { return _enableColour; }
            set
            {
                _enableColour = value;
                NotifyPropertyChanged("EnableColour");
            }
        }

        public bool EnableSurfaceSelection
        {
            get { return _enableSurfaceSelection; }
            set
            {
                _enableSurfaceSelection = value;
                NotifyPropertyChanged("EnableSurfaceSelection");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public Color Colour
        {
            get { return _colour; }
            set
            {
                _colour = value;
                NotifyPropertyChanged("Colour");
            }
        }

        /// <summary>
        /// Gets the default title of the dialog
        /// </summary>
        /// <remarks>
        /// This is the title used when none has been set
        /// </remarks>
        public override string DefaultTitle
        {
            get
            {
                return "Add By Surface";
            }
        }

        /// <summary>
        /// Initializes a new instance of the view model for adding new items
        /// </summary>
        /// <param name="geom_graph">The geometry graph</param>
        /// <param name="surface_geometry"> The model designed to hold the geometry data</param>
        /// <param name="temp_geometry">The initially selected temporary surfaces</param>
        /// <param name="enable_colour">bool if the colour attribute on the dialog is enabled or not</param>
        public GenericBySurfaceDialogViewModel(CAD3DGraph geom_graph, IEnumerable<GeometryNode> surface_geometry, List<PrimitiveGeomNode> temp_geometry, bool enable_colour = true)
        {
            graph = geom_graph;
            editMode = false;

            Surfaces = new ObservableCollection<GeometryNode>(surface_geometry);
            SelectedSurfaces = new List<GeometryNode>();
            SelectedTempSurfaces = temp_geometry;
            EnableColour = enable_colour;
            EnableSurfaceSelection = true;
        }

        /// <summary>
        /// Initializes a new instance of the view model for editing an existing item
        /// </summary>
        /// <param name="geom_graph">The geometry graph</param>
        /// <param name="selected_geometry"> The geometry that has been initially selected</param>
        /// <param name="data">The name and colour of the item</param>
        /// <param name="enable_colour">bool if the colour attribute on the dialog is enabled or not</param>
        public GenericBySurfaceDialogViewModel(CAD3DGraph geom_graph, GeometryNode selected_geometry, PropertyData data, bool enable_colour = true)
        {
            graph = geom_graph;
            editMode = true;

            Surfaces = new ObservableCollection<GeometryNode>();
            foreach (var grandparent in selected_geometry.ParentOperation.Parents)
            {
                Surfaces.Add(grandparent as GeometryNode);
            }

            SelectedSurfaces = new List<GeometryNode>();
            // Edit mode preselects the first parent surface. Where the parent operation has no
            // parents this throws.
            SelectedSurfaces.Add(Surfaces.First());

            EnableColour = enable_colour;

            Name = data.Name;
            Colour = data.Colour;
        }

        /// <summary>
        /// Applies the surface selection
        /// </summary>
        /// <remarks>
        /// This is the method called when pressing OK
        /// </remarks>
        public override void OnOkay(object parameter)
        {
            if (EnableSurfaceSelection)
            {
                var surfaces = new List<PrimitiveGeomNode>();
                List<devDept.Eyeshot.Entities.Mesh> temp_new_meshes;

                Geometer.getSurfaceMeshFromSelectedFaces(SelectedSurfaces.ToList().Cast<LORRAVIA.IViewIndependentEntityWrapper>(), out temp_new_meshes);

                // New temporary surfaces replace the selection only when the faces split into more
                // than one mesh. A single mesh keeps the surfaces selected in the dialog.
                if (temp_new_meshes.Count > 1)
                {
                    foreach (var mesh in temp_new_meshes)
                        surfaces.Add(new PrimitiveGeomNode(Guid.NewGuid().ToString(), "Surface", null, mesh, graph));

                    SelectedTempSurfaces = surfaces;
                    // The selection is cleared so the caller uses the new temporary surfaces in
                    // place of the original nodes.
                    SelectedSurfaces = new List<GeometryNode>();
                }
            }

            base.OnOkay(parameter);
        }
    }
}
