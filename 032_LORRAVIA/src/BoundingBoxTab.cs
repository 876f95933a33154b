/*
 * A WPF tab that lets the user edit an axis-aligned box as two corner points plus an integer
 * depth. Six spin edits, one per coordinate of each corner, sit in a grid under x/y/z headers. The
 * Corner0 and Corner1 properties convert between those decimal editors and Point3D. Any corner
 * edit raises DataChanged with the tab as sender, so listeners read the new values back from the
 * properties. The depth editor is not wired to DataChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using devDept.Geometry;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class BoundingBoxTab : TabItem
    {
        // Add Unique ID to this BoundingBox so it can be Identified easier.
        private int boxId;
        /// <summary>
        /// Changing BoxId after construction leaves the Header text showing the id given to the
        /// constructor.
        /// </summary>
        public int BoxId
        {
            get
            {
                return boxId;
            }
            set
            {
                boxId = value;
            }
        }

        private LORRAVIASpinEdit depth;
        /// <summary>
        /// The getter casts the editor's value to int, so any fractional part is dropped.
        /// IsFloatValue is false for this editor. Editing depth raises no DataChanged from this
        /// class.
        /// </summary>
        public int Depth
        {
            get
            {
                return (int)depth.Value;
            }
            set
            {
                depth.Value = value;
            }
        }

        // First corner of the box
        private LORRAVIASpinEdit cornerX0, cornerY0, cornerZ0;
        /// <summary>
        /// The getter builds a new Point3D from the three editors on each read, so changing the
        /// returned point does not change the box. The setter casts each double to decimal, which
        /// throws OverflowException for NaN, infinity or values beyond decimal range.
        /// </summary>
        public Point3D Corner0
        {
            get
            {
                return new Point3D((double)cornerX0.Value, (double)cornerY0.Value, (double)cornerZ0.Value);
            }
            set
            {
                // The setter writes X, Y and Z one at a time. If the editor raises
                // EditValueChanged for code-set values, listeners may see a point where only some
                // coordinates have changed yet.
                cornerX0.Value = (decimal)value.X;
                cornerY0.Value = (decimal)value.Y;
                cornerZ0.Value = (decimal)value.Z;
            }
        }

        // Second corner of the box
        private LORRAVIASpinEdit cornerX1, cornerY1, cornerZ1;
        /// <summary>
        /// Works the same way as Corner0, but for the three editors in the second-corner row.
        /// </summary>
        public Point3D Corner1
        {
            get
            {
                return new Point3D((double)cornerX1.Value, (double)cornerY1.Value, (double)cornerZ1.Value);
            }
            set
            {
                cornerX1.Value = (decimal)value.X;
                cornerY1.Value = (decimal)value.Y;
                cornerZ1.Value = (decimal)value.Z;
            }
        }

        /// <summary>
        /// This is a public delegate field, not an event, so callers can subscribe with += or
        /// overwrite it. It stays null until a caller sets it, so OnDoubleChanged does nothing
        /// before then.
        /// </summary>
        public EventHandler DataChanged;

        public BoundingBoxTab(int id)
        {
            // For example, an id of 3 gives the header "BoundingBox3".
            Header = "BoundingBox" + id;
            boxId = id;

            Grid internalGrid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
            // The label column sizes to its text. The three coordinate columns are star-sized with
            // weight 1, so they split the remaining width equally.
            ColumnDefinition labelColumn = new ColumnDefinition();
            labelColumn.Width = GridLength.Auto;
            ColumnDefinition xColumn = new ColumnDefinition();
            xColumn.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinition yColumn = new ColumnDefinition();
            yColumn.Width = new GridLength(1, GridUnitType.Star);
            ColumnDefinition zColumn = new ColumnDefinition();
            zColumn.Width = new GridLength(1, GridUnitType.Star);
            internalGrid.ColumnDefinitions.Add(labelColumn);
            internalGrid.ColumnDefinitions.Add(xColumn);
            internalGrid.ColumnDefinitions.Add(yColumn);
            internalGrid.ColumnDefinitions.Add(zColumn);

            RowDefinition headerRow = new RowDefinition();
            headerRow.Height = GridLength.Auto;
            RowDefinition row1 = new RowDefinition();
            row1.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition row3 = new RowDefinition();
            row2.Height = new GridLength(1, GridUnitType.Star);
            RowDefinition row4 = new RowDefinition();
            row3.Height = GridLength.Auto;

            internalGrid.RowDefinitions.Add(headerRow);
            internalGrid.RowDefinitions.Add(row1);
            internalGrid.RowDefinitions.Add(row2);
            internalGrid.RowDefinitions.Add(row3);
            internalGrid.RowDefinitions.Add(row4);

            // The header row labels
            Label xLabel = new Label();
            xLabel.Content = "x";
            xLabel.HorizontalAlignment = HorizontalAlignment.Center;
            xLabel.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(xLabel, 0);
            Grid.SetColumn(xLabel, 1);

            Label yLabel = new Label();
            yLabel.Content = "y";
            yLabel.HorizontalAlignment = HorizontalAlignment.Center;
            yLabel.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(yLabel, 0);
            Grid.SetColumn(yLabel, 2);

            Label zLabel = new Label();
            zLabel.Content = "z";
            zLabel.HorizontalAlignment = HorizontalAlignment.Center;
            zLabel.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(zLabel, 0);
            Grid.SetColumn(zLabel, 3);

            internalGrid.Children.Add(xLabel);
            internalGrid.Children.Add(yLabel);
            internalGrid.Children.Add(zLabel);

            // Column label
            Label corner0Label = new Label();
            corner0Label.Content = "First Corner:";
            corner0Label.HorizontalAlignment = HorizontalAlignment.Right;
            corner0Label.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(corner0Label, 1);
            Grid.SetColumn(corner0Label, 0);

            Label corner1Label = new Label();
            corner1Label.Content = "Second Corner:";
            corner1Label.HorizontalAlignment = HorizontalAlignment.Right;
            corner1Label.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetRow(corner1Label, 2);
            Grid.SetColumn(corner1Label, 0);

            internalGrid.Children.Add(corner0Label);
            internalGrid.Children.Add(corner1Label);

            // First Corner
            cornerX0 = new LORRAVIASpinEdit();
            // Each corner editor subscribes to OnDoubleChanged before its initial value is set.
            // DataChanged is still null while the constructor runs, so those initial values raise
            // no notification.
            cornerX0.IsTabStop = true;
            cornerX0.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerX0, 1);
            Grid.SetColumn(cornerX0, 1);

            cornerY0 = new LORRAVIASpinEdit();
            cornerY0.IsTabStop = true;
            cornerY0.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerY0, 1);
            Grid.SetColumn(cornerY0, 2);

            cornerZ0 = new LORRAVIASpinEdit();
            cornerZ0.IsTabStop = true;
            cornerZ0.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerZ0, 1);
            Grid.SetColumn(cornerZ0, 3);

            internalGrid.Children.Add(cornerX0);
            internalGrid.Children.Add(cornerY0);
            internalGrid.Children.Add(cornerZ0);

            // Seconde Corner
            cornerX1 = new LORRAVIASpinEdit();
            cornerX1.IsTabStop = true;
            cornerX1.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerX1, 2);
            Grid.SetColumn(cornerX1, 1);

            cornerY1 = new LORRAVIASpinEdit();
            cornerY1.IsTabStop = true;
            cornerY1.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerY1, 2);
            Grid.SetColumn(cornerY1, 2);

            cornerZ1 = new LORRAVIASpinEdit();
            cornerZ1.IsTabStop = true;
            cornerZ1.EditValueChanged += OnDoubleChanged;
            Grid.SetRow(cornerZ1, 2);
            Grid.SetColumn(cornerZ1, 3);

            internalGrid.Children.Add(cornerX1);
            internalGrid.Children.Add(cornerY1);
            internalGrid.Children.Add(cornerZ1);

            // Depth goes in row 3, under the x column, with no label beside it.
            depth = new LORRAVIASpinEdit();
            depth.IsFloatValue = false;
            depth.IsTabStop = true;
            Grid.SetRow(depth, 3);
            Grid.SetColumn(depth, 1);

            internalGrid.Children.Add(depth);

            // Set Initial Values
            cornerX0.Value = 0;
            cornerY0.Value = 0;
            cornerZ0.Value = 0;
            cornerX1.Value = 0;
            cornerY1.Value = 0;
            cornerZ1.Value = 0;
            depth.Value = 7;

            // Puts the grid in place as the tab's content.
            this.AddChild(internalGrid);
        }

        /// <summary>
        /// The sender passed on is this tab, not the spin edit that changed. A listener therefore
        /// cannot tell which coordinate moved and has to read Corner0 and Corner1 again. A new
        /// empty EventArgs is created for each call.
        /// </summary>
        public void OnDoubleChanged(object sender, RoutedEventArgs args)
        {
            if (DataChanged != null)
            {
                DataChanged(this, new EventArgs());
            }
        }
    }
}
