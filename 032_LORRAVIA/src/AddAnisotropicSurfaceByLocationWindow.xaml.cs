/*
 * Lets the user edit a list of anisotropic surfaces, each defined by its own set of 3D points,
 * before they are handed back to the caller. The constructor fills tcListDisplayed with copies of
 * the library entries, or with one default surface if the library is empty, and builds one shared
 * grid view model that shows the points of whichever set cur_set_indx points at. Selection
 * changes, add, delete and move handlers change the collection or the index and then push the
 * current set's name and points into that grid view model. OK checks every set's points and the
 * window parameters, then moves the data objects into aniso_list and closes through Okay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using devDept.Eyeshot.Labels;

using LORRAVIA;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    /// <summary>
    /// FE Anisotropic Surfaces window by point generator (other option is by polyline)
    /// </summary>
    public partial class AddAnisotropicSurfaceByLocationWindow : ModelessWindow
    {
        #region Fields

        IStagedProject proj;

        /// <summary>
        /// Count passed in by the caller; a default first surface is numbered one past it.
        /// </summary>
        int orig_num_aniso_surfaces;

        /// <summary>
        /// Raised while the constructor finishes and while a list selection pushes a new set into
        /// the grid, then cleared.
        /// </summary>
        public bool IsInitalizing = false;

        /// <summary>
        /// Index into tcListDisplayed of the set shown in the grid. The cur_point_set_name getter
        /// checks its range, but the setter and the grid refresh calls index with it directly.
        /// </summary>
        private int cur_set_indx;
        private Units units;

        /// <summary>
        /// Starts empty and is filled only by okayButtonHandler, with the same data objects the
        /// window edited.
        /// </summary>
        public PropertyList aniso_list;
        #endregion Fields

        #region Properties

        public SurfaceByLocationDataGridUserControlViewModel dataGridUserControlViewModel { get; set; }

        /// <summary>
        /// Example: with 2 existing surfaces this becomes 3, so an empty library yields a default
        /// set named with the role text and " 3".
        /// </summary>
        public int num_aniso_surfaces = 1;
        private List<Point3D> tempStorageMeanStress = new List<Point3D>();
        #endregion

        #region Constructors

        /// <summary>
        /// Each library item is copied into a fresh data object with copyFrom rather than wrapped
        /// directly, so the view models work on those new objects.
        /// </summary>
        public AddAnisotropicSurfaceByLocationWindow(Window parent, IStagedProject proj_, int numAnisoSurfaces, Units projectUnits, System.ComponentModel.ICollectionView surfaceByLocPropsLibrary) : base(parent, true)
        {
            IsInitalizing = true;

            proj = proj_;
            orig_num_aniso_surfaces = numAnisoSurfaces;
            num_aniso_surfaces = orig_num_aniso_surfaces + 1; // If the user "OK's" after adding a surface then this name will be used.

            this.DataContext = this;

            // Need to do some stuff after the window is rendered to df the sizing of the listbox 
            ContentRendered += OnPropDialogContentRendered;

            units = projectUnits;

            /// Generate a new list and then push it to the viewmodel structure for datavis
            /// We treat the list as defining the field data (ie: the legend is not fixed)
            tcListDisplayed = new ObservableCollection<AnisotropicSurfaceByLocationDataViewModel>();
            aniso_list = new PropertyList();

            if (surfaceByLocPropsLibrary.IsEmpty)
            {
                // The default set uses default colour 1 and takes its number from
                // num_aniso_surfaces rather than from the list count.
                AnisotropicSurfaceByLocationData newData = new AnisotropicSurfaceByLocationData(AnisotropicSurfaceData.getDefaultColor(1), CAD3DGraph.ANISOTROPICSURFACE_ROLE + " " + (num_aniso_surfaces).ToString(), proj);
                AnisotropicSurfaceByLocationDataViewModel newSurface = new AnisotropicSurfaceByLocationDataViewModel(newData);
                tcListDisplayed.Add(newSurface);
            }
            else
            {
                foreach (AnisotropicSurfaceByLocationData propItem in surfaceByLocPropsLibrary)
                {
                    AnisotropicSurfaceByLocationData anisoPropData = new AnisotropicSurfaceByLocationData(proj);
                    anisoPropData.copyFrom(propItem);

                    AnisotropicSurfaceByLocationDataViewModel newSurface2 = new AnisotropicSurfaceByLocationDataViewModel(anisoPropData);
                    tcListDisplayed.Add(newSurface2);
                }
            }


            // Both branches leave at least one entry, because a non-empty library gives one view
            // model per item, so index 0 is valid for the grid set-up below.
            cur_set_indx = 0;

            ((INotifyPropertyChanged)tcListDisplayed).PropertyChanged += OnGridSetChanged;

            StagedProject curProj = proj as StagedProject;
            // The grid view model is built from the first set's points and name, the units,
            // have_sets, the project's long-action handler and a file-dialog filter for .txt, .csv
            // and .xyz files.
            dataGridUserControlViewModel = new SurfaceByLocationDataGridUserControlViewModel(
                SurfaceByLocationDataGridUserControlViewModel.GetByLocationDictionary(projectUnits),
                tcListDisplayed[cur_set_indx].point3DViewModels,
                units,
                cur_point_set_name,
                have_sets,
                curProj.LongActionHandler,
                null,
                "Text Files(*.txt, *.csv, *.xyz)|*.txt;*.csv;*.xyz|All Files (*.*)|*.*");

            this.DataContext = this;
            InitializeComponent();

            IsInitalizing = true;
            // Delete stays disabled while only one set exists, so the list cannot be emptied from
            // the start.
            deleteButton.IsEnabled = (tcListDisplayed.Count > 1);
            IsInitalizing = false;
        }

        #endregion Constructors

        #region Methods

        private void OnPropDialogContentRendered(object sender, EventArgs e)
        {
            // Fixes the list box's maximum at its first rendered height, so adding sets later
            // cannot make it grow past that height.
            tcListBox.MaxHeight = tcListBox.ActualHeight; // Has to be done after initialization
        }

        /// <summary>
        /// Looks the set up by ID, not by position, so it still works after a Move. On a match it
        /// updates the index, list selection, grid and name binding. With no match nothing changes.
        /// </summary>
        public void SetActivePropByID(string id)
        {
            for(int i = 0; i<tcListDisplayed.Count; i++)
            {
                if(id == tcListDisplayed[i].anisotropicSurfaceByLocationData.ID)
                {
                    cur_set_indx = i;
                    tcListBox.SelectedIndex = cur_set_indx;

                    dataGridUserControlViewModel.RefreshPoints(cur_point_set_name, tcListDisplayed[cur_set_indx].point3DViewModels);
                    NotifyPropertyChanged("cur_point_set_name");
                    return;
                }
            }
        }

        /// <summary>
        /// Name of the current set, read and written by the bound controls. The getter returns ""
        /// when the index is out of range. The setter writes to the data object only when the text
        /// actually differs.
        /// </summary>
        public string cur_point_set_name
        {
            get
            {
                if(cur_set_indx >=0 && cur_set_indx < tcListDisplayed.Count)
                {
                    return tcListDisplayed[cur_set_indx].anisotropicSurfaceByLocationData.Name;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if(value != tcListDisplayed[cur_set_indx].anisotropicSurfaceByLocationData.Name)
                {
                    tcListDisplayed[cur_set_indx].anisotropicSurfaceByLocationData.Name = value;
                }
            }
        }
        /// <summary>
        /// Whenever we add/remove a new set force the bindings to update by notifying that cur_point_set_name and have_sets have changed.
        /// </summary>
        public void OnGridSetChanged(object sender, PropertyChangedEventArgs e)
        {
            // ObservableCollection raises PropertyChanged on add, remove and move. After a removal
            // the index is clamped to the last entry: it becomes -1 when the list is empty, and
            // the name getter then returns "".
            if(cur_set_indx>=tcListDisplayed.Count)
            {
                cur_set_indx = tcListDisplayed.Count - 1;
            }
            NotifyPropertyChanged("cur_point_set_name");
            NotifyPropertyChanged("have_sets");
        }

        #endregion Methods

        #region tcListDisplayed

        /// <summary>
        /// Gets or sets the property tcListDisplayed.
        /// </summary>
        public ObservableCollection<AnisotropicSurfaceByLocationDataViewModel> tcListDisplayed
        {
            get { return _materialListDisplayed; }
            // Only stores the new collection; no change notification is raised, and the grid-set
            // handler stays attached to the old collection.
            set
            {
                if (value != _materialListDisplayed)
                {
                    _materialListDisplayed = value;
                }
            }
        }

        #endregion

        #region _materialListDisplayed
        private ObservableCollection<AnisotropicSurfaceByLocationDataViewModel> _materialListDisplayed;
        #endregion

        #region SelectionChanged
        private void tcListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example while an item is being
            // removed, and the handler then leaves the grid as it was.
            int newIndx = tcListBox.SelectedIndex;

            if (newIndx < 0 || tcListDisplayed == null || newIndx >= tcListDisplayed.Count)
            {
                return;
            }
            cur_set_indx = newIndx;
            IsInitalizing = true;
            // The grid keeps showing the old set until RefreshPoints is given the newly selected
            // set's name and points.
            dataGridUserControlViewModel.RefreshPoints(cur_point_set_name, tcListDisplayed[cur_set_indx].point3DViewModels);

            NotifyPropertyChanged("cur_point_set_name");


            IsInitalizing = false;
        }
        #endregion
        #region Add and Delete Button Handlers
        public virtual void addButtonHandler(object sender, RoutedEventArgs args)
        {
            // The number comes from the list count. Example: with 2 sets the new one gets default
            // colour 3 and the role name with " 3".
            int newPointSetNumber = (tcListDisplayed.Count) + 1;

            if (tcListDisplayed.Count <= 0)
            {
                cur_set_indx = newPointSetNumber;
            }

            AnisotropicSurfaceByLocationData newData = new AnisotropicSurfaceByLocationData(AnisotropicSurfaceData.getDefaultColor(newPointSetNumber)
                , CAD3DGraph.ANISOTROPICSURFACE_ROLE + " " + (newPointSetNumber).ToString(), proj);

            AnisotropicSurfaceByLocationDataViewModel newSurface = new AnisotropicSurfaceByLocationDataViewModel(newData);
            tcListDisplayed.Add(newSurface);
            if (tcListDisplayed.Count <= 1)
            {
                deleteButton.IsEnabled = false;
            }
            else
            {
                deleteButton.IsEnabled = true;
            }
            // Selects cur_set_indx again, so the set selected before the add stays selected
            // instead of the new one.
            tcListBox.SelectedIndex = cur_set_indx;
            NotifyPropertyChanged("cur_point_set_name");
        }

        public bool have_sets
        {
            get
            {
                return tcListDisplayed.Count > 0;
            }
        }

        public virtual void deleteButtonHandler(object sender, RoutedEventArgs args)
        {
            int indx = tcListBox.SelectedIndex;
            // Nothing can be removed from an empty or missing list.
            if (tcListDisplayed == null || tcListDisplayed.Count == 0)
            {
                return;
            }

            if (indx < 0 || indx >= tcListDisplayed.Count) //hack fix for when there are more than two items an the deleted button is clicked it will delete the last item and not the one selected
            {
                // With no valid selection the last set is removed.
                indx = tcListDisplayed.Count - 1;
            }

            tcListDisplayed.RemoveAt(indx);

            // Reads the selection again after RemoveAt, because removing the selected item can
            // clear it. Example: with 3 sets, deleting index 2 leaves -1, which is clamped to 1,
            // the new last set.
            indx = tcListBox.SelectedIndex;
            if (indx < 0 || indx >= tcListDisplayed.Count)
            {
                indx = tcListDisplayed.Count - 1;
            }
            tcListBox.SelectedIndex = indx;

            // The clicked button, taken to be the delete button, is disabled once one set or fewer
            // remains.
            if (tcListDisplayed.Count <= 1)
            {
                (sender as Button).IsEnabled = false;
            }

            else
            {
                (sender as Button).IsEnabled = true;
            }
        }

        public virtual void MoveUpButtonHandler(object sender, RoutedEventArgs args)
        {
            var selectedIndx = tcListBox.SelectedIndex;
            // The first item cannot move up, and no selection (-1) is ignored.
            if (selectedIndx <= 0 || selectedIndx >= tcListDisplayed.Count())
                return;

            //save current view model
            var viewModel = tcListDisplayed[selectedIndx];

            // Move this object instead up in the list
            tcListDisplayed.Move(selectedIndx, selectedIndx - 1);

            // Restore ListBox focus
            SetActivePropByID(viewModel.anisotropicSurfaceByLocationData.ID) ;
        }

        public virtual void MoveDownButtonHandler(object sender, RoutedEventArgs args)
        {
            var selectedIndx = tcListBox.SelectedIndex;
            // The last item cannot move down; -1 and out-of-range selections are ignored.
            if (selectedIndx < 0 || selectedIndx >= (tcListDisplayed.Count() - 1))
                return;

            //save current view model
            var viewModel = tcListDisplayed[selectedIndx];

            // Move item down in the list
            tcListDisplayed.Move(selectedIndx, selectedIndx + 1);

            // Restore ListBox focus
            SetActivePropByID(viewModel.anisotropicSurfaceByLocationData.ID);
        }

        private bool CheckSurfaceValidity()
        {
            // Stops at the first set whose points fail the shared point-set check from
            // AddSurfaceFromPointsWindow. That check gets the label "Anisotropic Surface" and the
            // standard point view model creator.
            for (int i = 0; i < tcListDisplayed.Count; i++)
            {
                if (!AddSurfaceFromPointsWindow.CheckSurfaceValidity("Anisotropic Surface", tcListDisplayed[i].point3DViewModels, Point3DViewModel.StandardPoint3DViewModelCreator))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        #region WindowInitialized
        private void WindowInitialized(object sender, EventArgs e)
        {
            // Loads the first set into the grid and then binds the list box to the collection.
            dataGridUserControlViewModel.RefreshPoints(cur_point_set_name, tcListDisplayed[cur_set_indx].point3DViewModels);
            tcListBox.ItemsSource = tcListDisplayed;
        }
        #endregion
        #region ButtonClicked
        public override void okayButtonHandler(object sender, RoutedEventArgs e)
        {
            // The point sets are checked first; if one fails, ValidateParameters is not called at
            // all.
            if (!CheckSurfaceValidity() || !ValidateParameters())
            {
                return;
            }

            foreach (var surf in tcListDisplayed)
            {
                // Don't clone - layer needs updates
                aniso_list.Add(surf.anisotropicSurfaceByLocationData);
            }

            // Okay runs only after every set has been added to aniso_list.
            Okay();
        }

        #endregion

    }
}
