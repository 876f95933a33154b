/*
 * View model for a dialog that lists a project's selection groups and lets the user remove or
 * rename them. The constructor copies the currently selected geometry into iviews_to_add. It also
 * wraps each group's name and id, in the order of selection_group_ids, and preselects the first
 * wrapper. Both commands act only on selectedItem and change the wrapper collection or a wrapper's
 * name; the remove command also moves the selection to a neighbour.
 */
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LORRAVIA.ViewModel
{
    public class SelectionGroupsEditWindowViewModel : DialogViewModelBase
    {
        #region fields

        /// <summary>
        /// ToList takes a copy, so later changes to the display control's selection do not alter
        /// this list.
        /// </summary>
        public IList<IViewIndependentEntityWrapper> iviews_to_add;

        CAD3DProject _project;

        #endregion

        #region constructors

        public SelectionGroupsEditWindowViewModel(CAD3DProject project)
            : base()
        {
            _project = project;

            iviews_to_add = project.GeomGraph.GeometryDisplayControl.SelectedGeometry.ToList();

            foreach (var item in project.GeomGraph.GeometryDisplayControl.selection_group_ids)
            {
                var group = project.GeomGraph.GeometryDisplayControl.selection_group_by_id(item);

                this._add_selection_group(group.name, group.id);
            }

            // selection_groups is never null here, since its initializer runs before the
            // constructor body; with no groups, nothing is preselected.
            selectedItem = selection_groups?.Count > 0 ? selection_groups.First() : null;
        }
        #endregion

        #region properties
        public override string DefaultTitle { get { return "Edit Selection Groups"; } }

        #endregion

        #region commands
        /// <summary>
        /// The initializer guarantees the collection exists when the constructor calls
        /// _add_selection_group.
        /// </summary>
        public ObservableCollection<SelectionGroupWrapper> selection_groups { get; set; } = new ObservableCollection<SelectionGroupWrapper>();

        /// <summary>
        /// Selected Item.
        /// </summary>
        SelectionGroupWrapper selectedItem_;
        /// <summary>
        /// The setter raises the change notification even when the same item is assigned again.
        /// </summary>
        public SelectionGroupWrapper selectedItem
        {
            get { return this.selectedItem_; }
            set
            {
                this.selectedItem_ = value;

                this.NotifyPropertyChanged("selectedItem");
            }
        }

        #region private methods
        void _add_selection_group(string groupName, string groupID)
        {
            selection_groups.Add(new SelectionGroupWrapper(groupName, groupID));
        }
        #endregion

        #region public methods
        public void ShowAsAddDialog()
        {
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(this, true);
        }
        #endregion

        #region remove
        /// <summary>
        /// A new RelayCommand is built on every get; it is enabled only while an item is selected.
        /// </summary>
        public RelayCommand remove_selection_group_command
        {
            get => new RelayCommand((object param) =>
            {
                int ix = this.selection_groups.IndexOf(this.selectedItem);

                if (ix == -1)
                    return;

                this.selection_groups.Remove(this.selectedItem);

                // With [A, B, C] and B removed (ix 1), C now sits at index 1 and becomes selected.
                if (ix < this.selection_groups.Count)
                {
                    //select the next item after the item being removed                    
                    this.selectedItem = this.selection_groups[ix];
                }
                else
                {
                    //select the previous item instead
                    ix = ix - 1;

                    // Removing C from [A, B, C] gives ix 1 and selects B; removing the only item
                    // gives ix -1 and clears the selection.
                    this.selectedItem = (this.selection_groups.Count > ix && ix >= 0 ? this.selection_groups[ix] : null);
                }

            }, (object param) =>
            {
                return this.selectedItem != null;
            });
        }
        #endregion

        #region rename
        /// <summary>
        /// Renames through a popup, and the new name is applied only if the popup reports a
        /// positive result when it closes.
        /// </summary>
        public RelayCommand edit_selection_group_command
        {
            get => new RelayCommand((object param) =>
            {
                //edit the selected group
                if (this.selectedItem != null)
                {
                    var editpopup = new EditTextPopup(RFCApp.CurrentRFCApp.MainWindow, selectedItem.groupName, "Edit Selection Group Name for '" + selectedItem.groupName + "'");

                    // The handler is attached before ShowDialog so it is in place when the popup
                    // closes.
                    editpopup.Closed += delegate (object sender, EventArgs args)
                    {
                        if (!editpopup.ModelessResult)
                            return;

                        this.selectedItem.groupName = editpopup.new_ent_name;
                    };

                    editpopup.ShowDialog();
                }
            }, (object param) =>
            {
                return this.selectedItem != null;
            });
        }
        #endregion

        #endregion
        #region nested types
        /// <summary>
        /// Pairs a group's display name with its id; only the name can change, and setting an equal
        /// name raises no notification.
        /// </summary>
        public class SelectionGroupWrapper : ViewModelBase
        {
            #region cons
            public SelectionGroupWrapper(string _groupName, string _groupID)
            {
                groupName_ = _groupName;
                groupID_ = _groupID;
            }
            #endregion

            #region properties

            string groupName_;
            public string groupName
            {
                get { return this.groupName_; }
                set
                {
                    if (groupName_ == value)
                        return;

                    groupName_ = value;
                    this.NotifyPropertyChanged("groupName");

                }
            }

            string groupID_;
            public string groupID { get { return this.groupID_; } }

            #endregion
        }
        #endregion
    }
}
