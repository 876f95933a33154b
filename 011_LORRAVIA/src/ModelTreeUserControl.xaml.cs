/*
 * Code-behind for a tree of model items with search filtering, bulk expand and collapse,
 * select-all and visibility toggling. TreeItems and activeProject are dependency properties so
 * XAML can bind to them, and SetItems also raises PropertyChanged for TreeItems. Search is
 * debounced: each text change restarts a half-second DispatcherTimer, and only when it fires
 * without a further keystroke is the text passed to every root item's recursive filter.
 * skipSelectionChange is true while the mouse is over elements wired to the enter and leave
 * handlers, and each change is announced through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace LORRAVIA
{
    public partial class ModelTreeUserControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TreeItemsProperty = DependencyProperty.Register("TreeItems", typeof(ObservableCollection<ModelTreeItem>), typeof(ModelTreeUserControl));
        public static readonly DependencyProperty activeProjectProperty = DependencyProperty.Register("activeProject", typeof(ICAD2DStagedProject), typeof(ModelTreeUserControl));
        /// <summary>
        /// Read here only by IsVisible_Click, which acts only when two or more items are listed.
        /// </summary>
        public List<ModelTreeItem> selectedItems { get; set; } = new List<ModelTreeItem>();
        object _lastClickObject = null;
        public ModelTreeUserControl()
        {
            // Created before InitializeComponent so the timer exists if TextChanged fires while
            // the XAML loads.
            _searchBoxTimer = new DispatcherTimer();
            _searchBoxTimer.Interval = TimeSpan.FromSeconds(0.5);
            _searchBoxTimer.Tick += _searchBoxTimer_Tick;

            InitializeComponent();
        }

        public void SetItems(ObservableCollection<ModelTreeItem> new_items)
        {
            TreeItems = new_items;
            // The dependency property is registered without change callbacks, so this raises the
            // notification for INotifyPropertyChanged listeners.
            NotifyPropertyChanged("TreeItems");
        }

        public ObservableCollection<ModelTreeItem> TreeItems
        {
            get
            {
                return (ObservableCollection<ModelTreeItem>)GetValue(TreeItemsProperty);
            }
            set
            {
                SetValue(TreeItemsProperty, value);
            }
        }
        public ICAD2DStagedProject activeProject
        {
            get
            {
                return (ICAD2DStagedProject)GetValue(activeProjectProperty);
            }
            set
            {
                SetValue(activeProjectProperty, value);
            }
        }
        public object LastClickObject
        {
            get
            {
                return _lastClickObject;
            }

            set
            {
                _lastClickObject = value;
            }
        }

        private ObservableCollection<ModelTreeItem> items
        {
            get
            {
                return TreeItems;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        bool _skipSelectionChange = false;
        public bool skipSelectionChange
        {
            get
            {
                return _skipSelectionChange;
            }

            set
            {
                // Notification is raised only on a real change, so repeated mouse enter or leave
                // events stay silent.
                if (_skipSelectionChange != value)
                {
                    _skipSelectionChange = value;
                    NotifyPropertyChanged("skipSelectionChange");
                }
            }
        }

        /// <summary>
        /// Selects the item bound to the clicked element and all its descendants, not the whole
        /// tree.
        /// </summary>
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
            {
                var item = (sender as FrameworkElement).DataContext;

                if (item is ModelTreeItem)
                {
                    (item as ModelTreeItem).SetIsSelectedRecursively(true);
                }
            }
        }

        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ModelTreeItem item in items)
                item.SetPropertyRecursively("IsExpanded", true);
        }

        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ModelTreeItem item in items)
                item.SetPropertyRecursively("IsExpanded", false);
        }

        /// <summary>
        /// Changes visibility only on selected node items, but recursion visits every child
        /// whatever the parent's selection, so selected items deep under unselected ones are also
        /// updated.
        /// </summary>
        private void SetIsVisibleRecursively(bool val, ModelTreeItem item)
        {
            if (item is NodeModelTreeItem && (item as NodeModelTreeItem).IsSelected)
                (item as NodeModelTreeItem).IsVisible = val;
            foreach (ModelTreeItem child in item.children)
            {
                SetIsVisibleRecursively(val, child);
            }
        }

        private void IsVisible_Click(object sender, RoutedEventArgs e)
        {
            bool val = (sender as CheckBox).IsChecked.Value;

            // With fewer than two selected items the click changes nothing here.
            if (selectedItems.Count < 2)
                return;

            foreach (ModelTreeItem item in items)
            {
                SetIsVisibleRecursively(val, item);
            }
        }
        private void SkipSelectionElement_MouseEnter(object sender, MouseEventArgs e)
        {
            skipSelectionChange = true;
        }
        private void SkipSelectionElement_MouseLeave(object sender, MouseEventArgs e)
        {
            skipSelectionChange = false;
        }
        private void DeleteSearch_Click(object sender, RoutedEventArgs e)
        {
            if (SearchTextBox != null && items != null)
            {
                // Setting Text raises TextChanged, which restarts the debounce timer; stopping it
                // right after cancels that filter run, and every item is then marked as a match
                // directly.
                SearchTextBox.Text = "";

                _searchBoxTimer?.Stop();

                foreach (ModelTreeItem item in items)
                {
                    item.SetPropertyRecursively(nameof(ModelTreeItem.IsFilterMatch), true);
                }
            }
        }
        /// <summary>
        /// Stop then Start resets the interval; keystrokes at 0, 0.3 and 0.6 seconds give one
        /// filter run at about 1.1 seconds.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _searchBoxTimer?.Stop();
            _searchBoxTimer?.Start();
        }

        private readonly DispatcherTimer _searchBoxTimer;
        private void _searchBoxTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each pause in typing produce exactly one filter run.
            _searchBoxTimer?.Stop();
            filterNodes();
        }

        /// <summary>
        /// Does nothing before items are set; otherwise the raw text is handed to each root item's
        /// recursive filter.
        /// </summary>
        private void filterNodes()
        {
            if (items == null)
                return;

            var search = SearchTextBox.Text;

            foreach (ModelTreeItem item in items)
            {
                item.FilterItemsRecursively(search);
            }
        }
    }
}
