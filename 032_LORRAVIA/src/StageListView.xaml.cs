/*
 * A stage strip built on a ListView, which treats its items as laid out left to right across its
 * width. It follows the active project's active geometry node to expose that node's per-stage
 * property map. It follows the mouse to find the stage under it and the stages next to it, and
 * passes them to a StagePopup shown over the list. Two adorners draw over the list: a translucent
 * band that follows the mouse, and tick lines with 1-based stage numbers. Both are refreshed
 * through UpdateAdorners when items, size, template or mouse position change. The converters at
 * the end turn a list item into its number, compare two stage view models, or look a stage up in
 * the property map to give a tag colour, a derived-material flag or a visibility.
 */
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Uses single selection. Stage positions, the band width and the popup window are all worked
    /// out from x coordinates, ActualWidth and Items.Count, as if every item had the same width.
    /// </summary>
    internal class StageListView : ListView
    {
        #region private members

        private StageSelectAdorner stageHighlight;
        private StageLinesAdorner stageLines;
        /// <summary>
        /// Fraction of the width covered by the highlight band, also used to size the popup window.
        /// It equals min(11 / Items.Count, 0.1), so it stays at 0.1 up to 110 items and shrinks
        /// after that; for example, 220 items give 0.05.
        /// </summary>
        private double percentHighlightCoverage;
        /// <summary>
        /// Upper bound on how many stages the popup window lists. Through percentHighlightCoverage
        /// it also makes the band span about this many items once the list is long.
        /// </summary>
        private const int maxStagesInPopup = 11;

        #endregion private members

        #region events

        /// <summary>
        /// Raised through NotifyPropertyChange from the StageUnderMouse, StagesUnderMouse and
        /// ItemTemplateToUse setters.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region dependency properties

        /* Dependency properties are .NET properties that are backed by a Dependency Property store.
         * The WPF property system allows a property to get its value from various different sources,
         * one of which is the DependencyProperty.
         * This allows us to bind data between elements that way that if the source of a Dependency
         * Property changes, then the WPF Framework will automatically update the UI.
        */

        // Register the DependencyProperty for our ActiveProjectViewContext
        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext",
                typeof(StagedProjectViewContext),
                typeof(StageListView),
                new FrameworkPropertyMetadata(OnActiveProjectViewChanged)
            );

        // gets or sets ActiveProjectViewContext
        public StagedProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        /// <summary>
        /// Per-stage property data of the active geometry node, read by the tag converters below.
        /// It is null when there is no active node.
        /// </summary>
        public static readonly DependencyProperty StageTagPropertyMapProperty =
            DependencyProperty.Register("StageTagPropertyMap",
                typeof(StageDictionary<PropertyData>),
                typeof(StageListView)
            );

        // gets or sets StageTagPropertyMap
        public StageDictionary<PropertyData> StageTagPropertyMap
        {
            get { return (StageDictionary<PropertyData>)GetValue(StageTagPropertyMapProperty); }
            set { SetValue(StageTagPropertyMapProperty, value); }
        }

        /// <summary>
        /// Runs when ActiveProjectViewContext is replaced. Handlers are taken off the old project
        /// and its active node before they are put on the new ones, so the view stops reacting to a
        /// project it no longer shows. removeActiveNode clears the map before addActiveNode fills
        /// it from the new node. Both contexts are cast to CAD3DProject.
        /// </summary>
        private static void OnActiveProjectViewChanged(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args
        )
        {
            StageListView stageListView = dependencyObject as StageListView;

            if (args.OldValue != null)
            {
                CAD3DProject oldProject = (args.OldValue as StagedProjectViewContext).StagedProject as CAD3DProject;
                stageListView.removeActiveNode(oldProject.GeomGraph.GeometryDisplayControl.ActiveNode as GeometryNode);
                oldProject.PropertyChangedExtended -= stageListView.OnPropertyLibraryChanged;
                oldProject.PropertyChangedExtended -= stageListView.OnProjectIsTimeOnChanged;
                oldProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended -= stageListView.OnActiveNodeChanged;
            }

            if (args.NewValue != null)
            {
                CAD3DProject newProject = (args.NewValue as StagedProjectViewContext).StagedProject as CAD3DProject;
                newProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += stageListView.OnActiveNodeChanged;
                newProject.PropertyChangedExtended += stageListView.OnPropertyLibraryChanged;
                newProject.PropertyChangedExtended += stageListView.OnProjectIsTimeOnChanged;
                stageListView.addActiveNode(newProject.GeomGraph.GeometryDisplayControl.ActiveNode as GeometryNode);
            }
        }

        // Event handler for PropertyLibrary changed in our StagedProject
        private void OnPropertyLibraryChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // The project's PropertyChangedExtended event also reaches OnProjectIsTimeOnChanged,
            // so this handler only acts on the property library.
            if (args.PropertyName == "PropertyLibrary")
            {
                if (ActiveProjectViewContext == null)
                {
                    StageTagPropertyMap = null;
                    return;
                }

                GeometryNode activeNode = ((ActiveProjectViewContext.StagedProject as ICAD3DProject).GeomGraph.GeometryDisplayControl.ActiveNode as GeometryNode);
                if (activeNode == null)
                {
                    StageTagPropertyMap = null;
                    return;
                }

                // Setting a dependency property to the reference it already holds raises no
                // change. The map is therefore set to null first, so bindings on
                // StageTagPropertyMap re-run against the changed contents when it is assigned
                // again.
                if (StageTagPropertyMap == activeNode.AppliedProperties)
                {
                    StageTagPropertyMap = null;
                }

                StageTagPropertyMap = activeNode.AppliedProperties;
            }
        }

        private void OnActiveNodeChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Moves the AppliedProperties subscription from the previous active node to the new
            // one. Either may be null, and both helpers accept that.
            if (args.PropertyName == "ActiveNode")
            {
                removeActiveNode(args.OldValue as GeometryNode);
                addActiveNode(args.NewValue as GeometryNode);
            }
        }

        private void removeActiveNode(GeometryNode node)
        {
            // Cleared even when node is null, so the map is never left over from a node that is no
            // longer active.
            StageTagPropertyMap = null;
            if (node != null)
            {
                node.PropertyChangedExtended -= OnAppliedPropertyChanged;
            }
        }

        private void addActiveNode(GeometryNode node)
        {
            // With a null node nothing is subscribed and the map is left as it is.
            if (node != null)
            {
                node.PropertyChangedExtended += OnAppliedPropertyChanged;
                StageTagPropertyMap = node.AppliedProperties;
            }
        }

        // Event handler for AppliedProperties changed in our StagedProject
        private void OnAppliedPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "AppliedProperties")
            {
                GeometryNode activeNode = sender as GeometryNode;
                // Same null-then-reassign step as in OnPropertyLibraryChanged. It makes bindings
                // refresh when the node reports AppliedProperties for the same dictionary object.
                if (StageTagPropertyMap == activeNode.AppliedProperties)
                {
                    StageTagPropertyMap = null;
                }

                StageTagPropertyMap = activeNode.AppliedProperties;
            }
        }

        // Register the DependencyProperty for StagePopup
        public static DependencyProperty StagePopupProperty =
            DependencyProperty.Register("StagePopup",
                typeof(StagePopup),
                typeof(StageListView)
            );

        /// <summary>
        /// Must be assigned before the pointer moves over the list, because the mouse handlers and
        /// UpdatePopupStages use it directly.
        /// </summary>
        public object StagePopup
        {
            get { return GetValue(StagePopupProperty) as Popup; }
            set { SetValue(StagePopupProperty, value); }
        }

        // Register the DependencyProperty for StageUnderMouse
        public static readonly DependencyProperty StageUnderMouseProperty =
            DependencyProperty.Register("StageUnderMouse",
                typeof(StageViewModel),
                typeof(StageListView)
            );

        /// <summary>
        /// View model of the hovered stage. SetStagesUnderMouse writes it and UpdatePopupStages
        /// passes it to the popup as HoverItem.
        /// </summary>
        public StageViewModel StageUnderMouse
        {
            get { return GetValue(StageUnderMouseProperty) as StageViewModel; }
            set
            {
                SetValue(StageUnderMouseProperty, value);
                NotifyPropertyChange("StageUnderMouse");
            }
        }

        // Register the DependencyProperty for StagesUnderMouse
        public static readonly DependencyProperty StagesUnderMouseProperty =
            DependencyProperty.Register("StagesUnderMouse",
                typeof(StageObservableCollection),
                typeof(StageListView)
            );

        /// <summary>
        /// Window of stages around the hovered one, listed by the popup. It is created on the first
        /// mouse move and then refilled in place through Reset instead of being replaced.
        /// </summary>
        public StageObservableCollection StagesUnderMouse
        {
            get { return GetValue(StagesUnderMouseProperty) as StageObservableCollection; }
            set
            {
                SetValue(StagesUnderMouseProperty, value);
                NotifyPropertyChange("StageUnderMouse");
            }
        }

        // Register the DependencyProperty for ItemTemplateToUse
        public static readonly DependencyProperty ItemTemplateToUseProperty =
            DependencyProperty.Register("ItemTemplateToUse",
                typeof(StageTemplateTypes),
                typeof(StageListView)
            );

        /// <summary>
        /// Chosen by UpdateTemplateSetter from the width per item. Any value above Min also turns
        /// the adorners on and lets the popup open.
        /// </summary>
        public StageTemplateTypes ItemTemplateToUse
        {
            get { return (StageTemplateTypes)GetValue(ItemTemplateToUseProperty); }
            set
            {
                SetValue(ItemTemplateToUseProperty, value);
                NotifyPropertyChange("UseMinTemplate");
            }
        }

        // Register the DependencyProperty for StageToViewModel
        public static readonly DependencyProperty StageToViewModelProperty =
            DependencyProperty.Register("StageToViewModel",
                typeof(IReadOnlyDictionary<Stage, StageViewModel>),
                typeof(StageListView)
            );

        /// <summary>
        /// Maps each project stage to its view model. SetStagesUnderMouse looks up every stage it
        /// shows here, so each stage it reaches needs an entry.
        /// </summary>
        public IReadOnlyDictionary<Stage, StageViewModel> StageToViewModel
        {
            get { return (IReadOnlyDictionary<Stage, StageViewModel>)GetValue(StageToViewModelProperty); }
            set { SetValue(StageToViewModelProperty, value); }
        }
        #endregion dependency properties

        #region normal properties

        // Gets or sets the mouse position relative to this element
        public Point MousePosition { get; set; }

        #endregion normal properties

        #region public methods

        // Constructor
        public StageListView()
        {
            this.SelectionMode = SelectionMode.Single;
            this.PreviewMouseDown += new MouseButtonEventHandler(PreviewMouseDownHandler);

            // With no items yet, the coverage stays at its default of 0 until OnItemsChanged
            // computes it.
            if (this.Items.Count < 1)
            {
                return;
            }

            // For example, 11 / 55 = 0.2 is capped to 0.1, while 11 / 220 = 0.05 is kept.
            percentHighlightCoverage = Math.Min((double)StageListView.maxStagesInPopup / this.Items.Count, 0.1);
        }

        // Called when we've finished initialization
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Gets the root AdornerLayer
            AdornerLayer rootAdornerLayer = AdornerLayer.GetAdornerLayer(this);
            rootAdornerLayer.Visibility = Visibility.Visible;

            // Add new StageHighlight adorner.
            stageHighlight = new StageSelectAdorner(this, percentHighlightCoverage);
            // The adorners exist only from here on. Before this, both UpdateAdorners overloads
            // return early because these fields are null.
            stageLines = new StageLinesAdorner(this);
            rootAdornerLayer.Add(stageHighlight);
            rootAdornerLayer.Add(stageLines);

            UpdateAdorners();
        }

        // Called when the Mouse moves
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The hovered stage is found first because UpdatePopupStages hands StageUnderMouse to
            // the popup. The adorners are redrawn last, with the new position for the band.
            base.OnMouseMove(e);

            // snatch of mouse position
            Point mousePos = e.MouseDevice.GetPosition(this);

            // Update which stages are under mouse.
            SetStagesUnderMouse(e);

            // Update popups
            UpdatePopupStages(this.SelectedItem as StageViewModel);

            // Update popup's position
            UpdatePopupPosition(e, this.ActualWidth);

            // Update adorners
            UpdateAdorners(mousePos);
        }

        // Called when Mouse leaves this element
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Update popup.
            StagePopup popup = this.StagePopup as StagePopup;
            // If the pointer left the list for the popup itself, the popup stays open. The popup's
            // own OnMouseLeave closes it unless the pointer is back over its placement target.
            popup.IsOpen = popup.IsMouseOver;

            // Update adorners.
            UpdateAdorners();
        }

        // Called when the items in this control change
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            // Recomputed on every change. With no items, 11 / 0 is positive infinity for doubles,
            // so the minimum falls back to 0.1.
            percentHighlightCoverage = Math.Min((double)StageListView.maxStagesInPopup / this.Items.Count, 0.1);

            // The item count changes the width per item, so the template and adorners are chosen
            // again.
            UpdateTemplateSetter();

            // beacuse this will always have a hidden stage for EOS we add one onto the alternation count.
            this.AlternationCount = this.Items.Count + 1;

            UpdateAdorners();
        }

        // Called when the render size of this element changes
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A new width can move the width per item across a template threshold.
            UpdateTemplateSetter();

            // Update adorners.
            stageHighlight.InvalidateVisual();
            stageLines.InvalidateVisual();
        }

        // Called when the selection changes
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // Until a popup is assigned there is nothing to update.
            if (StagePopup == null)
            {
                return;
            }

            // Only a change that adds exactly one item is passed on; with single selection that is
            // the new stage. A cleared selection adds none and leaves the popup's SelectedItem as
            // it was.
            if (e.AddedItems.Count == 1)
            {
                UpdatePopupStages(e.AddedItems[0] as StageViewModel);
            }
        }

        // Preview Mouse down does not allow out selection as to be ctrl+clicked.
        private void PreviewMouseDownHandler(object sender, MouseEventArgs args)
        {
            // Marking the event handled while either Ctrl key is down keeps the ListView from
            // processing the click, so a ctrl-click cannot change the selection.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                args.Handled = true;
            }
        }


        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // A positive Delta (wheel up) moves the selection one stage back, and a negative one
            // moves it one stage forward, whatever the size of Delta.
            int scrollVal = e.Delta > 0 ? -1 : 1;

            int selIdx = SelectedIndex + scrollVal;
            // Kept in range: from no selection (-1), wheel up gives -2, which becomes 0, and wheel
            // down at the last stage stays there. With no items the result is -1, which means no
            // selection.
            if (selIdx < 0)
            {
                selIdx = 0;
            }
            if (selIdx >= Items.Count)
            {
                selIdx = Items.Count - 1;
            }

            SelectedIndex = selIdx;
            // Handling the wheel here stops the ListView from also scrolling.
            e.Handled = true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Unlike the other project handlers, this one looks for its key in args.Properties instead
        /// of comparing PropertyName.
        /// </summary>
        public void OnProjectIsTimeOnChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("isTimeOn"))
            {
                UpdateTemplateSetter();
            }
        }

        // Updates the list item's template setter
        public void UpdateTemplateSetter()
        {
            // Without a measured width or any items there is no width per item, so the current
            // template is kept.
            if (ActualWidth <= 0 || Items.Count <= 0)
            {
                return;
            }

            // For example, 600 pixels with 30 items gives 20 per item, so Min. With 15 items it
            // gives 40, so NumberOnly. With 8 items it gives 75, so NameOnly.
            if (ActualWidth / Items.Count < 25.0)
            {
                ItemTemplateToUse = StageTemplateTypes.Min;
            }
            else if (ActualWidth / Items.Count < 60.0)
            {
                ItemTemplateToUse = StageTemplateTypes.NumberOnly;
            }
            else
            {
                ItemTemplateToUse = StageTemplateTypes.NameOnly;
            }

            UpdateAdorners();
        }

        // Updates adorners
        private void UpdateAdorners()
        {
            if (stageHighlight == null || stageLines == null)
            {
                return;
            }

            // Passes on the latest coverage, which may have changed with the item count since the
            // adorner was created.
            stageHighlight.percentWidth = percentHighlightCoverage;

            // Show the highlighter when mouse is over.
            if ((int)this.ItemTemplateToUse > (int)StageTemplateTypes.Min)
            {
                // Above Min, the band shows only while the pointer is over the list and the tick
                // lines always show. With Min, both adorners are collapsed.
                stageHighlight.Visibility = this.IsMouseOver ? Visibility.Visible : Visibility.Collapsed;
                stageLines.Visibility = Visibility.Visible;
            }
            else
            {
                stageHighlight.Visibility = Visibility.Collapsed;
                stageLines.Visibility = Visibility.Collapsed;
            }

            // The tick adorner needs the count to give each item one slot of the width.
            stageLines.numItems = Items.Count;
            stageLines.InvalidateVisual();
            stageHighlight.InvalidateVisual();
        }

        private void UpdateAdorners(Point newMousePos)
        {
            if (stageHighlight == null || stageLines == null)
            {
                return;
            }

            // Only the band follows the pointer; the rest is the same refresh as UpdateAdorners().
            stageHighlight.mousePosition = newMousePos;

            UpdateAdorners();
        }

        // Notifies that a property has changed
        private void NotifyPropertyChange(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        // Gets the index of the list view item under our mouse
        private int GetCurrentIndex(MouseEventArgs e)
        {
            Rect bounds; 
            int index = -1;
            // First hit-tests each generated container's drawn bounds in item order and takes the
            // first one that contains the pointer.
            for (int i = 0; i < Items.Count; ++i)
            {
                ListViewItem item = GetListViewItem(i);
                if (item == null)
                {
                    continue;
                }
                bounds = VisualTreeHelper.GetDescendantBounds(item);
                Point mousePos = e.GetPosition(item);
                if (bounds.Contains(mousePos))
                {
                    index = i;
                    break;
                }
            }

            // If no container is hit, for example before containers are generated, the index is
            // taken from the pointer's share of the width. For example, x = 150 of 300 pixels with
            // 20 items gives 10.
            if (index < 0)
            {
                index = Convert.ToInt32((e.GetPosition(this).X / ActualWidth) * Items.Count);
            }

            // A pointer at the far right edge gives Items.Count, which is pulled back to the last
            // item.
            if (Items.Count <= index)
            {
                index = Items.Count - 1;
            }

            return index;
        }

        // Returns a ListViewItem at specified int if index exists.
        private ListViewItem GetListViewItem(int index)
        {
            // ContainerFromIndex is only asked once the generator reports that its containers
            // exist. Before then this returns null and GetCurrentIndex uses the width estimate.
            if (this.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }

            return this.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }

        // Set StagesUnderMouse
        private void SetStagesUnderMouse(MouseEventArgs e)
        {
            int index = GetCurrentIndex(e);
            // An index of -1 is mapped to the last stage.
            if (index < 0)
            {
                index = Items.Count - 1;
            }

            // Item positions are used as indexes into the project's Stages, so the list must show
            // the stages in project order. The project is read from DataContext, not from
            // ActiveProjectViewContext.
            Stage hoverStage = (DataContext as StagedProjectViewContext).StagedProject.Stages[index];

            // Moving within the same stage leaves the hovered item and the popup window as they
            // are.
            if (StageUnderMouse != null && StageUnderMouse.Stage == hoverStage)
            {
                return;
            }

            StageUnderMouse = StageToViewModel[hoverStage];

            if (StagesUnderMouse == null)
            {
                StagesUnderMouse = new StageObservableCollection();
            }

            // find the stage under the mouse and those around it to display in a popup.
            int firstIndex = 0;
            // Half the band's width in pixels, used to tell when the band has reached the right
            // edge.
            double halfSelectWidth = ActualWidth * percentHighlightCoverage * 0.5f;
            // The window size is the number of items the band covers, made odd so the hovered
            // stage can sit in the middle, then capped at 11. For example, 50 items at 0.1 give 5.
            // 40 items give 4, which becomes 5. 300 items at about 0.037 give 11.
            int numItemsToShow = Convert.ToInt32(Math.Round(Items.Count * percentHighlightCoverage));
            if (numItemsToShow % 2 == 0)
            {
                numItemsToShow += 1;
            }
            numItemsToShow = Math.Min(numItemsToShow, maxStagesInPopup);

            // Near the right edge the window instead ends at the last stage. It starts about one
            // band's worth of items before the end and takes everything after that, so its length
            // is not forced to be odd.
            if (e.GetPosition(this).X >= ActualWidth - halfSelectWidth)
            {
                firstIndex = Convert.ToInt32(Items.Count * (1 - percentHighlightCoverage) - 0.5f);
                numItemsToShow = Items.Count - firstIndex;
            }
            else
            {
                // The window starts half its size before the hovered stage. For example,
                // index 20 with 5 shown gives 18. A negative start near the left edge is clamped
                // to 0 by the Skip below, so the window then begins at the first stage.
                firstIndex = index - numItemsToShow / 2;
            }

            // Take stops at the end of Stages, so the window can hold fewer than numItemsToShow
            // stages.
            var newStages = (DataContext as StagedProjectViewContext).StagedProject.Stages
                        .Skip(Math.Max(firstIndex, 0))
                        .Take(numItemsToShow)
                        .Select(s => StageToViewModel[s]);

            StagesUnderMouse.Reset(newStages);

            // If the window came out empty, the popup still lists the hovered stage.
            if (!StagesUnderMouse.Any())
            {
                StagesUnderMouse.Add(StageUnderMouse);
            }
        }

        // Set the position of the popup
        private void UpdatePopupPosition(MouseEventArgs e, double parentWidth)
        {
            StagePopup popup = this.StagePopup as StagePopup;
            // Centres the popup on the pointer, then keeps its left edge between 0 and parentWidth
            // minus the popup's width. With a 100-pixel popup on a 500-pixel list, x = 10 gives 0
            // and x = 480 gives 400. The Min is applied last, so a popup wider than the list gets
            // a negative offset.
            popup.HorizontalOffset = Math.Min(
                Math.Max(e.GetPosition(this).X - popup.Child.RenderSize.Width / 2, 0.0f),
                parentWidth - popup.Child.RenderSize.Width
            );

            // Moves the popup up by its own rendered height, less 2 pixels.
            popup.VerticalOffset = -popup.Child.RenderSize.Height + 2.0f;
            // The popup opens only when the template is above Min, the same rule UpdateAdorners
            // uses for the adorners.
            popup.IsOpen = (int)this.ItemTemplateToUse > (int)StageTemplateTypes.Min;
        }

        // Set the items displayed in the popup
        private void UpdatePopupStages(StageViewModel selectedItem)
        {
            StagePopup popup = this.StagePopup as StagePopup;
            // HoverItem follows the pointer and SelectedItem follows the list selection. Setting
            // SelectedItem also sets the project's CurrentStage through StagePopup.
            popup.HoverItem = StageUnderMouse;
            popup.SelectedItem = selectedItem;
        }

        #endregion private methods
    }

    /* This is the adorner which intersects the current element being hovered
     * the idea behind the Adorner is that we are just telling the object what
     * to draw above this object and because it's an adorner we can tell where that graphical method will be rendered
     * = above this object in our case 
    */
    public class StageSelectAdorner : Adorner
    {
        #region public members

        // Specifies the colour we highlight the stages
        public static readonly Color selectColour = Colors.CornflowerBlue;

        /// <summary>
        /// Set through UpdateAdorners(Point) on each mouse move; the band is centred on its x
        /// coordinate.
        /// </summary>
        public Point mousePosition;
        /// <summary>
        /// Band width as a fraction of the adorned element's width, kept in step with
        /// percentHighlightCoverage.
        /// </summary>
        public double percentWidth;

        #endregion public members

        #region public methods

        public StageSelectAdorner(UIElement adornedElement, double initialPercentWidth)
            : base(adornedElement)
        {
            // Not hit-testable, so mouse input passes through the overlay to the list beneath.
            this.IsHitTestVisible = false;

            percentWidth = initialPercentWidth;
            mousePosition = new Point(0, 0);
        }

        #endregion 

        #region protected methods

        /// <summary>
        /// Draws one translucent rectangle over the element's full height. Its width is a fixed
        /// share of the element's width, and it is centred on the pointer but kept inside the
        /// element. With a 400-pixel element and 0.1, the band is 40 wide; x = 10 puts it at 0 and
        /// x = 395 puts it at 360.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect adornedElementRect = new Rect(AdornedElement.DesiredSize);

            SolidColorBrush renderBrush = new SolidColorBrush(selectColour);
            renderBrush.Opacity = 0.4f;

            Pen renderPen = new Pen(new SolidColorBrush(selectColour), 0.5f);

            // Values for the adorner
            double adornerWidth = AdornedElement.RenderSize.Width * percentWidth;
            double adornerHeight = AdornedElement.RenderSize.Height;

            // Calculate the x position of our adorners
            double renderX = Math.Min(
                AdornedElement.RenderSize.Width - adornerWidth,
                Math.Max(mousePosition.X - adornerWidth / 2, 0)
            );

            // create the rectangle to represent the adorner
            drawingContext.DrawRectangle(
                renderBrush,
                renderPen,
                new Rect(renderX, adornedElementRect.Top, adornerWidth, adornerHeight)
            );
        }

        #endregion
    }

    // Adds lines to represent stage locations.
    public class StageLinesAdorner : Adorner
    {
        #region public members

        // Specifies the colour we render the text and numbers of lines
        public static readonly Color textColour = Colors.Black;

        // Specifies the colour of our lines
        public static readonly Color lineColour = Colors.Black;

        /// <summary>
        /// Number of stage slots across the width. It starts at 1 until UpdateAdorners sets it to
        /// Items.Count.
        /// </summary>
        public int numItems;

        #endregion public members

        #region public methods

        // Constructor
        public StageLinesAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            this.IsHitTestVisible = false;
            numItems = 1;
        }

        #endregion public methods

        #region protected methods

        // Called when we're to render our drawn objects
        protected override void OnRender(DrawingContext drawingContext)
        {
            SolidColorBrush renderBrush = new SolidColorBrush(lineColour);
            renderBrush.Opacity = 0.2f;

            SolidColorBrush textBrush = new SolidColorBrush(textColour);

            Rect adornedElementRect = new Rect(AdornedElement.DesiredSize);
            Rect adornerRect = new Rect(AdornedElement.RenderSize);

            Pen renderPen = new Pen(new SolidColorBrush(lineColour), 0.0);

            // Values for the adorner
            double adornerWidth = 2.0f;
            double adornerHeight = AdornedElement.RenderSize.Height;

            // Gives about one intermediate label per tenth of the stages. For example, 35 stages
            // give a step of 3, labelling 4, 7, 10 and so on. Under 10 stages the integer division
            // gives 0, which becomes -1. The loop then starts at stage 0, whose centre lies left
            // of the element, and stops at once, so only the first and last labels are drawn.
            int displayIncrement = Convert.ToInt32(numItems / 10);
            if (displayIncrement == 0)
            {
                displayIncrement = -1;
            }

            // Create the first text
            FormattedText firstText = new FormattedText(
                    "1",
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    12,
                    textBrush,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip
                );

            // Creat the last text
            FormattedText lastText = new FormattedText(
                    numItems.ToString(),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    12,
                    textBrush,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip
                );

            // Draw first text
            drawingContext.DrawText(firstText, new Point(0, adornerRect.Bottom / 2.0f));

            // Draw the intermediate texts
            for (int i = 1 + displayIncrement; i <= numItems; i += displayIncrement)
            {
                // Find the center of the stage displaying
                double renderX = adornerRect.Width / (float)numItems * (i - 0.5f);

                // Create our test so we can get its size
                FormattedText middleText = new FormattedText(
                        i.ToString(),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface("Verdana"),
                        12,
                        textBrush,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip
                    );

                // Break if there is no longer room to display
                if (renderX + middleText.Width > adornerRect.Width - lastText.Width
                    || renderX < firstText.Width)
                {
                    // Either test ends the whole loop. Past the right limit, every later label
                    // would lie further right as well. A first label that falls over the "1" label
                    // leaves no intermediate ticks or labels at all.
                    break;
                }

                // create the rectangle to represent the adorner
                drawingContext.DrawRectangle(
                    renderBrush,
                    renderPen,
                    new Rect(renderX - adornerWidth / 2, adornedElementRect.Top, adornerWidth, adornerHeight)
                );

                // Draw the text
                drawingContext.DrawText(
                    middleText,
                    new Point(renderX - middleText.Width / 2, adornerRect.Bottom / 2.0f));
            }

            // Draw the last text
            drawingContext.DrawText(
                lastText,
                new Point(adornerRect.Width - lastText.Width, adornerRect.Bottom / 2.0f));
        }

        #endregion protected methods
    }

    #region class StageObservableCollection

    // An observable collection which has updated AddRange method which also calls OnPropertyChanged exactly once.
    internal class StageObservableCollection : ObservableCollection<StageViewModel>
    {
        public StageObservableCollection() : base() {}
        public StageObservableCollection(IEnumerable<StageViewModel> collection) : base(collection) {}
        public StageObservableCollection(List<StageViewModel> list) : base(list) {}

        /// <summary>
        /// Adding to Items writes to the underlying list without raising per-item notifications.
        /// The whole range is then announced by one Count, one indexer and one Reset notification.
        /// An empty range still raises all three.
        /// </summary>
        public void AddRange(IEnumerable<StageViewModel> range)
        {
            foreach(var item in range)
            {
                Items.Add(item);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public void Reset(IEnumerable<StageViewModel> range)
        {
            // ClearItems raises its own Reset notification before AddRange raises a second one.
            ClearItems();
            AddRange(range);
        }
    }

    #endregion StageObservableCollection

    #region class StagePopup
    // Helper class for our stage selection popup
    internal class StagePopup : Popup
    {
        #region dependency properties
        /// <summary>
        /// Each change to SelectedItem is passed to the project's CurrentStage by
        /// OnSelectedItemPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem",
                typeof(StageViewModel),
                typeof(StagePopup),
                new UIPropertyMetadata(null, OnSelectedItemPropertyChanged)
            );

        public static readonly DependencyProperty HoverItemProperty =
            DependencyProperty.Register("HoverItem",
                typeof(StageViewModel),
                typeof(StagePopup),
                new UIPropertyMetadata(null, OnHoverItemPropertyChanged)
            );

        /// <summary>
        /// Must be set for a selection to reach the project; while it is null,
        /// OnSelectedItemPropertyChanged does nothing.
        /// </summary>
        public static readonly DependencyProperty ActiveProjectViewContextProperty =
            DependencyProperty.Register("ActiveProjectViewContext",
                typeof(StagedProjectViewContext),
                typeof(StagePopup)
            );

        public StageViewModel SelectedItem
        {
            get { return GetValue(SelectedItemProperty) as StageViewModel; }
            set
            {
                SetValue(SelectedItemProperty, value);
                NotifyPropertyChange("SelectedItem");
            }
        }

        public StageViewModel HoverItem
        {
            get { return GetValue(HoverItemProperty) as StageViewModel; }
            set
            {
                SetValue(HoverItemProperty, value);
                NotifyPropertyChange("HoverItem");
            }
        }

        public StagedProjectViewContext ActiveProjectViewContext
        {
            get { return GetValue(ActiveProjectViewContextProperty) as StagedProjectViewContext; }
            set { SetValue(ActiveProjectViewContextProperty, value); }
        }

        #endregion

        public StagePopup()
            : base()
        {
        }

        /// <summary>
        /// Propogates Property change notification
        /// </summary>
        private void NotifyPropertyChange(String property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        // Called when the SelectedItem property has changed.
        private static void OnSelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StageViewModel newStage = e.NewValue as StageViewModel;
            StagePopup popup = sender as StagePopup;

            // The stage is written only when a context is attached, the new value is a
            // StageViewModel and its stage belongs to that context's project. Clearing the
            // selection leaves CurrentStage unchanged.
            if ((popup.ActiveProjectViewContext != null)
                && (newStage != null)
                && popup.ActiveProjectViewContext.StagedProject.Stages.Contains(newStage.Stage)
            )
            {
                popup.ActiveProjectViewContext.CurrentStage = newStage.Stage;
            }
        }

        // Called when the HoverItem property has changed
        private static void OnHoverItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            StageViewModel newStage = e.NewValue as StageViewModel;
        }

        /// <summary>
        /// This is called when the Mouse leaves the StagePopup
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // StageListView.OnMouseLeave handles the other direction, keeping the popup open while
            // the pointer is over it.
            base.OnMouseLeave(e);

            // Check if our associated ListView contains our mouse.
            IsOpen = PlacementTarget.IsMouseOver;
        }

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
    #endregion StagePopup


    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type TargetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the bound target unchanged when the value is not a
            // ListViewItem that belongs to a ListView.
            object returnValue = Binding.DoNothing;
            
            ListViewItem item = value as ListViewItem;
            if (item != null)
            {
                ListView view = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
                if (view != null)
                {
                    // The container's 0-based position plus one, as text, so the first stage shows
                    // "1" as in the tick labels. A container the generator does not know gives -1,
                    // and so "0".
                    returnValue = (view.ItemContainerGenerator.IndexFromContainer(item) + 1).ToString();
                }
            }
            
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // We don't have a ConvertBack method
            throw new NotImplementedException();
        }
    }

    public class StageEqualsConverter : IMultiValueConverter
    {
        /// <summary>
        /// Tests equality between two StageViewModels.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both values are typed object, so == compares references. The result is true only
            // when both bindings give the same StageViewModel instance.
            if (values[0] is StageViewModel && values[1] is StageViewModel && values[0] == values[1])
            {
                return true;
            }

            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class StageTagColourConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts a stage and stage map to either a proper Property Tag
        /// or an empty one if the Stage is not stored in stageMap.
        /// </summary>
        public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
        {
            // Alpha 0 is fully transparent; this is returned whenever the stage has no tag.
            Color colour = Color.FromArgb(0, 0, 0, 0);

            StageViewModel stage = values[0] as StageViewModel;
            StageDictionary<PropertyData> stageMap = values[1] as StageDictionary<PropertyData>;

            if (stage != null && stageMap != null)
            {
                try
                {
                    // A stage missing from the map is reported through KeyNotFoundException and
                    // treated like a null entry.
                    PropertyData tag = stageMap[stage.Stage];
                    if (tag != null)
                    {
                        colour = tag.Colour;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // do nothing.
                }
            }

            return colour;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class StageTagColourConverterForUnsetMaterialType : IMultiValueConverter
    {
        /// <summary>
        /// Converts a stage and stage map to either a proper Property Tag
        /// or an empty one if the Stage is not stored in stageMap.
        /// </summary>
        public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
        {
            bool isUnsetMaterialType = false;

            StageViewModel stage = values[0] as StageViewModel;
            StageDictionary<PropertyData> stageMap = values[1] as StageDictionary<PropertyData>;

            if (stage != null && stageMap != null)
            {
                MaterialProperty materialProp = null;
                try
                {
                    // True only for an entry that is a MaterialProperty with isDerivedMaterial
                    // set. Other property types, null entries and missing stages give false.
                    materialProp = stageMap[stage.Stage] as MaterialProperty;
                    if ((materialProp != null) && (materialProp.isDerivedMaterial))
                    {
                        isUnsetMaterialType = true;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // do nothing.
                }
            }

            return isUnsetMaterialType;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class StageTagVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the visibility of a stage tag (hidden or visible).
        /// </summary>
        public object Convert(object[] values, Type TargetType, object parameter, CultureInfo culture)
        {
            // Hidden, unlike Collapsed, keeps the tag's layout space when no tag is shown.
            Visibility visibility = Visibility.Hidden;

            StageViewModel stage = values[0] as StageViewModel;
            StageDictionary<PropertyData> stageMap = values[1] as StageDictionary<PropertyData>;

            if (stage != null && stageMap != null)
            {
                try
                {
                    // Visible for any non-null entry, whatever its type.
                    if (stageMap[stage.Stage] != null)
                    {
                        visibility = Visibility.Visible;
                    }
                }
                catch (KeyNotFoundException)
                {
                    // do nothing.
                }
            }

            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
