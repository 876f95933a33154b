/*
 * Holds imported geometry as a flat list of entity rows plus a file, layer and entity tree used
 * for selection. AddLeft links a new entity into that tree by matching its FileName and LayerName
 * against existing nodes, and RemoveLeft unlinks it. Both also drop the cached extents. Files must
 * be added with AddFiles, with their layers filled in, before any entity that refers to them.
 * calculateExtents rebuilds the bounding box of all entities on demand, so ExtentsMin and
 * ExtentsMax are null after any change until it runs again.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public class GeometryImportViewModel
    {
        public List<GeometryImportEntityViewModel> ents { get; set; }
        public List<FileSelectionObj> files { get; set; }

        public void clone(GeometryImportViewModel tocopy)
        {
        }
        public GeometryImportViewModel()
        {
            ents = new List<GeometryImportEntityViewModel>();
            files = new List<FileSelectionObj>();
        }
        /// <summary>
        /// Stores the given lists themselves, not copies, so later changes by either side are seen
        /// by both.
        /// </summary>
        public GeometryImportViewModel(List<GeometryImportEntityViewModel> en, List<FileSelectionObj> fl)
        {
            ents = en;
            files = fl;
        }
        public void RemoveLeft(GeometryImportEntityViewModel one)
        {
            // Unlinks from the layer node first; the entity keeps its file_selection and
            // layer_selection references.
            one.layer_selection.entity_selection_obj.Remove(one);
            ents.Remove(one);
            clearExtents();
        }

        public void AddFiles(List<FileSelectionObj> add_files)
        {
            foreach (var file in add_files)
                this.files.Add(file);
        }

        public void AddLeft(GeometryImportEntityViewModel one)
        {
            // First throws InvalidOperationException when no file or layer name matches, so the
            // entity is not added in that case. Names compare with ordinal string equality, and a
            // duplicate name links to the first match.
            one.file_selection = files.Where(i => i.file_name == one.FileName).First();
            one.layer_selection = one.file_selection.layer_selection_obj.Where(i => i.layer_name == one.LayerName).First();
            one.layer_selection.entity_selection_obj.Add(one);
            ents.Add(one);
            clearExtents();
        }

        /// <summary>
        /// Nulls the cached bounds; they stay null until calculateExtents runs again.
        /// </summary>
        private void clearExtents()
        {
            ExtentsMin = null;
            ExtentsMax = null;
        }

        public Point3D ExtentsMin { get; private set; }
        public Point3D ExtentsMax { get; private set; }

        /// <summary>
        /// Starts from inverted extremes so the first entity's box replaces them; for example,
        /// boxes spanning X 0..2 and X -1..1 give X -1..2. With no entities the result stays
        /// inverted, with min at double.MaxValue and max at double.MinValue.
        /// </summary>
        public void calculateExtents()
        {
            ExtentsMin = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            ExtentsMax = new Point3D(double.MinValue, double.MinValue, double.MinValue);
            foreach (var ent in ents)
            {
                ExtentsMin.X = Math.Min(ExtentsMin.X, ent.ent.BoxMin.X);
                ExtentsMin.Y = Math.Min(ExtentsMin.Y, ent.ent.BoxMin.Y);
                ExtentsMin.Z = Math.Min(ExtentsMin.Z, ent.ent.BoxMin.Z);

                ExtentsMax.X = Math.Max(ExtentsMax.X, ent.ent.BoxMax.X);
                ExtentsMax.Y = Math.Max(ExtentsMax.Y, ent.ent.BoxMax.Y);
                ExtentsMax.Z = Math.Max(ExtentsMax.Z, ent.ent.BoxMax.Z);
            }
        }
    }

    /// <summary>
    /// Root of the selection tree: one node per imported file, holding its layers and having no
    /// parent.
    /// </summary>
    public class FileSelectionObj : SelectionObj
	{
		bool _isFileSelected = false;

		public FileSelectionObj(IFilterPickedSource filterPickedSource) : base(filterPickedSource)
		{
			layer_selection_obj = new List<LayerSelectionObj>();
            isFileSelected = false;
            file_name = "File";
            parentItem = null;
        }

		public override List<SelectionObj> GetChildren()
		{
			List<SelectionObj> parents;
			// When the picked filter is on, layers that are fully or partly picked (isPicked true
			// or null) are listed and unpicked ones are dropped.
			if (_filterPickedSource != null && _filterPickedSource.getShowInListJustPicked())
				parents = layer_selection_obj.Where(x => x.isPicked != false).Cast<SelectionObj>().ToList();
			else
				parents = layer_selection_obj.Cast<SelectionObj>().ToList();

			return parents;
		}

		public override bool ShowColor { get { return false; } }

		public bool isFileSelected
		{
			get
			{
				return _isFileSelected;
			}
			set
			{
				// Selecting a file selects or clears each of its layers, which pass the value on
				// to their entities unless the layer is hidden by the filter.
				foreach (var v in layer_selection_obj)
				{
					v.isSelected = value;
				}
				_isFileSelected = value;
				NotifyPropertyChanged("isFileSelected");
			}
		}

		public List<LayerSelectionObj> layer_selection_obj { get; set; }
		public string file_name { get; set; }

		public override string DisplayName { get { return file_name; } }

    }
    /// <summary>
    /// Middle level of the tree: one layer of a file, holding that layer's entity rows and pointing
    /// back to the node given as parent.
    /// </summary>
    public class LayerSelectionObj : SelectionObj
    {
		public override List<SelectionObj> GetChildren()
		{
			List<SelectionObj> children;
			if (_filterPickedSource != null && _filterPickedSource.getShowInListJustPicked())
				children = entity_selection_obj.Where(x => x.isPicked != false).Cast<SelectionObj>().ToList();
			else
				children = entity_selection_obj.Cast<SelectionObj>().ToList();

			return children;
		}

		/// <summary>
		/// used for rendering the layer - especially when layer is over selected
		/// </summary>
		public System.Drawing.Color blended_color { get; set; }

        public override System.Windows.Media.Color color
        {
            get
            {
                return ColourManagement.ConvertColour(blended_color);
            }
        }

        public override bool ShowColor { get { return false; } }

        public override bool isSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
				// A filtered-out layer ignores selection changes; otherwise each entity is set to
				// the value before the layer itself.
				if (isHiddenByFilter)
					return;

				foreach (var v in entity_selection_obj)
                {
                    v.isSelected = value;
                }
                _isSelected = value;
            }
        }

        public override bool isVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
				if (isHiddenByFilter)
					return;

				// Returning on an unchanged value avoids pushing visibility to every entity again
				// and raising a needless change notice.
				if (value == _isVisible)
					return;

				foreach (var v in entity_selection_obj)
                {
                    v.isVisible = value;
                }
                _isVisible = value;
				NotifyPropertyChanged("isVisible");
			}
        }

        public List<GeometryImportEntityViewModel> entity_selection_obj { get; set; }

        public string layer_name { get; set; }

        public override string DisplayName { get { return layer_name; } }

        public LayerSelectionObj(SelectionObj parent, IFilterPickedSource filterPickedSource) : base(filterPickedSource)
        {
            entity_selection_obj = new List<GeometryImportEntityViewModel>();
            layer_name = "Layer";
            parentItem = parent;
        }
    }
}
