/*
 * Dialog for surface reconstruction settings: three integer settings read from and written to
 * their controls, plus a growing set of bounding-box tabs. Selecting the tab named AddTab inserts
 * a new BoundingBoxTab before the last item and selects it. The new tab is recorded in the list
 * exposed by BoundingBoxes, and its DataChanged is forwarded through this window's DataChanged.
 * The create-button click handler raises CreateButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for SurfaceReconWindow.xaml
    /// </summary>
    public partial class SurfaceReconWindow : ModelessGeometryWindow
    {
        List<BoundingBoxTab> boxes;

        public EventHandler CreateButtonClicked;

        public EventHandler DataChanged;

        public SurfaceReconWindow(System.Windows.Window parent, devDept.Geometry.Vector3D offset) : base(parent, offset)
        {
            this.InitializeComponent();
            this.boxes = new List<BoundingBoxTab>();
        }

        public int MaxTreeDepth
        {
            get
            {
                return (int)this.maxTreeDepth.Value;
            }
            set
            {
                this.maxTreeDepth.Value = value;
            }
        }

        public int MinTreeDepth
        {
            get
            {
                return (int)this.minTreeDepth.Value;
            }
            set
            {
                this.minTreeDepth.Value = value;
            }
        }

        public int SamplesPerNode
        {
            get
            {
                return (int)this.samplesPerNode.Value;
            }
            set
            {
                this.samplesPerNode.Value = value;
            }
        }

        public List<BoundingBoxTab> BoundingBoxes
        {
            get
            {
                return this.boxes;
            }
        }

        public void createButtonHandler(object sender, RoutedEventArgs args)
        {
        }

        private void SurfaceTabCtrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.AddTab.IsSelected)
            {
                // Inserting at Count - 1 places the new tab before the last item. For example,
                // with only the add tab present, Count is 1, so the tab is built with index 0 and
                // inserted at 0.
                int indexToAdd = this.SurfaceTabCtrl.Items.Count;
                BoundingBoxTab newBoundingBox = new BoundingBoxTab(indexToAdd - 1);
                newBoundingBox.DataChanged += this.HandleDataChanged;
                this.SurfaceTabCtrl.Items.Insert(indexToAdd - 1, newBoundingBox);
                // Moving the selection off the add tab means the SelectionChanged this causes does
                // not add another tab.
                this.SurfaceTabCtrl.SelectedIndex = indexToAdd - 1;
                this.boxes.Add(newBoundingBox);
            }
        }

        public void onCreateButtonClick(object sender, RoutedEventArgs args)
        {
            // Raised without a null check, so a handler must be attached before the button is
            // clicked.
            this.CreateButtonClicked(this, new EventArgs());
        }

        private void HandleDataChanged(object sender, EventArgs e)
        {
            if (this.DataChanged != null)
            {
                // Forwards with the originating tab as sender, so listeners can tell which box
                // changed. The tab's own event arguments are replaced by empty ones.
                this.DataChanged(sender, new EventArgs());
            }
        }

    }
}
