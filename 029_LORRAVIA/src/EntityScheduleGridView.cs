/*
 * Turns mouse clicks on a DevExpress grid table view into selection events, in place of the grid's
 * own click selection. The argument classes at the top carry a click kind plus either one clicked
 * item or a range with its two end items. OnPreviewMouseDown hit-tests each press, picks a handler
 * by column tag and the Shift/Ctrl state, and raises the matching event. Each handler then moves
 * anchor fields, which later Shift and Shift+Ctrl clicks use as the other end of a range. Stage
 * columns are rebuilt from the view model's stage list when the bound view model, that list, its
 * active context or its stage-visibility flag changes, while the first two grid columns stay in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;

namespace LORRAVIA
{
    #region Entity Schedule Click Event Args

    /// <summary>
    /// Base argument for every click event here. The plain data-area and row-gap clicks raise it
    /// directly with kind None.
    /// </summary>
    public class EntityScheduleGridViewDataGridClickArgs
    {
        /// <summary>
        /// Kind is chosen by the handlers below: SetSingle for a plain click, SetRange for Shift,
        /// ModifySingle for Ctrl, ModifyRange for Shift+Ctrl, and None for clicks that hit no cell.
        /// </summary>
        public EntityScheduleGridViewClickKind Kind { get; }

        public EntityScheduleGridViewDataGridClickArgs(EntityScheduleGridViewClickKind kind)
        {
            Kind = kind;
        }
    }

    /// <summary>
    /// Common base for clicks that select whole entities. These come from the entity column, or
    /// from stage cells when AllowEntityStageSelection is false.
    /// </summary>
    public abstract class EntityClickArgs : EntityScheduleGridViewDataGridClickArgs
    {
        public EntityClickArgs(EntityScheduleGridViewClickKind kind) : base(kind)
        {
        }
    }

    public class EntitySingleClickArgs : EntityClickArgs
    {
        public EntityViewModel Entity { get; }

        public EntitySingleClickArgs(EntityScheduleGridViewClickKind kind, EntityViewModel entity) : base(kind)
        {
            Entity = entity;
        }
    }

    /// <summary>
    /// Range of entity rows from a Shift or Shift+Ctrl click. Entities is built with a deferred
    /// Select and no ToList, so rows are read from the grid only when a listener enumerates it. It
    /// lists rows in ascending row-handle order, whichever end was clicked last.
    /// </summary>
    public class EntityRangeClickArgs : EntityClickArgs
    {
        public IEnumerable<EntityViewModel> Entities { get; }

        /// <summary>
        /// The anchor end of the range. It can lie above or below RangeEndClickedEntity.
        /// </summary>
        public EntityViewModel RangeStartClickedEntity { get; }

        public EntityViewModel RangeEndClickedEntity { get; }

        public EntityRangeClickArgs(EntityScheduleGridViewClickKind kind,
            IEnumerable<EntityViewModel> entities,
            EntityViewModel rangeStartClickedEntity,
            EntityViewModel rangeEndClickedEntity) : base(kind)
        {
            Entities = entities;
            RangeStartClickedEntity = rangeStartClickedEntity;
            RangeEndClickedEntity = rangeEndClickedEntity;
        }
    }

    /// <summary>
    /// Common base for clicks that select individual stage cells.
    /// </summary>
    public abstract class EntityStageClickArgs : EntityScheduleGridViewDataGridClickArgs
    {
        public EntityStageClickArgs(EntityScheduleGridViewClickKind kind) : base(kind)
        {
        }
    }

    public class EntityStageSingleClickArgs : EntityStageClickArgs
    {
        public EntityStageViewModel EntityStage { get; }

        public EntityStageSingleClickArgs(EntityScheduleGridViewClickKind kind,
            EntityStageViewModel entityStage) : base(kind)
        {
            EntityStage = entityStage;
        }
    }

    /// <summary>
    /// Rectangular block of stage cells. EntityStages is also deferred, and it yields cells row by
    /// row, then left to right within each row.
    /// </summary>
    public class EntityStageRangeClickArgs : EntityStageClickArgs
    {
        public IEnumerable<EntityStageViewModel> EntityStages { get; }

        public EntityStageViewModel RangeStartClickedEntityStage { get; }

        public EntityStageViewModel RangeEndClickedEntityStage { get; }

        public EntityStageRangeClickArgs(EntityScheduleGridViewClickKind kind,
            IEnumerable<EntityStageViewModel> entityStages,
            EntityStageViewModel rangeStartClickedEntityStage,
            EntityStageViewModel rangeEndClickedEntityStage) : base(kind)
        {
            EntityStages = entityStages;
            RangeStartClickedEntityStage = rangeStartClickedEntityStage;
            RangeEndClickedEntityStage = rangeEndClickedEntityStage;
        }
    }

    #endregion

    /// <summary>
    /// Expects to be the view of a GridControl whose first NUM_NON_STAGE_COLS columns are fixed.
    /// One column per stage follows them, in stage order.
    /// </summary>
    internal class EntityScheduleGridView : TableView
    {
        #region Prpoerties

        /// <summary>
        /// Click routing compares column.Tag against these strings. RegenerateView sets
        /// STAGE_COLUMN_TAG on every stage column it creates.
        /// </summary>
        public static readonly string ENTITY_COLUMN_TAG = "EntityColumn";
        public static readonly string ACTIONS_COLUMN_TAG = "ActionsColumn";
        public static readonly string STAGE_COLUMN_TAG = "StageColumn";
        /// <summary>
        /// Resource key resolved with FindResource for every stage column. WPF's FindResource
        /// throws when the key is not found.
        /// </summary>
        public static readonly string STAGE_COLUMN_STYLE = STAGE_COLUMN_TAG + "Style";
        /// <summary>
        /// Count of leading columns that ClearStageColumns keeps, and also the offset between a
        /// stage number and its column index (stage 0 is column 2).
        /// </summary>
        public static readonly int NUM_NON_STAGE_COLS = 0x2;

        public EntityScheduleControlViewModel ViewModel
        {
            get => GetValue(ViewModelProperty) as EntityScheduleControlViewModel;
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel),
            typeof(EntityScheduleControlViewModel), typeof(EntityScheduleGridView), new FrameworkPropertyMetadata(OnViewModelPropertyChanged));

        /// <summary>
        /// Moves the PropertyChangedExtended and Stages CollectionChanged subscriptions from the
        /// old view model to the new one, so only the bound model triggers rebuilds. Columns are
        /// regenerated only when the new value is a view model. Setting the property to null leaves
        /// the current stage columns in place.
        /// </summary>
        private static void OnViewModelPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue == e.NewValue) return;

            if (e.Property == ViewModelProperty)
            {
                var view = d as EntityScheduleGridView;
                if (d == null)
                {
                    return;
                }

                if (e.OldValue is EntityScheduleControlViewModel oldValue)
                {
                    oldValue.PropertyChangedExtended -= view.OnViewModelPropertiesChanged;
                    if (oldValue.Stages is INotifyCollectionChanged oldStages)
                        oldStages.CollectionChanged -= view.OnViewModelStagesCollectionChanged;
                }
                if (e.NewValue is EntityScheduleControlViewModel newValue)
                {
                    newValue.PropertyChangedExtended += view.OnViewModelPropertiesChanged;
                    if (newValue.Stages is INotifyCollectionChanged newStages)
                        newStages.CollectionChanged += view.OnViewModelStagesCollectionChanged;
                    view.RegenerateView();
                }
            }
        }

        /// <summary>
        /// A replaced Stages list gets the same unsubscribe/subscribe swap. A rebuild happens only
        /// if the new list raises change notifications. A new context rebuilds only when the value
        /// really changed. IsShowStageColumns rebuilds on every notification, which either adds the
        /// columns or leaves only the fixed ones.
        /// </summary>
        private void OnViewModelPropertiesChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            if (e.PropertyName == nameof(ViewModel.Stages))
            {
                if (e.OldValue == e.NewValue) return;

                if (e.OldValue is INotifyCollectionChanged oldValue)
                {
                    oldValue.CollectionChanged -= OnViewModelStagesCollectionChanged;
                }
                if (e.NewValue is INotifyCollectionChanged newValue)
                {
                    newValue.CollectionChanged += OnViewModelStagesCollectionChanged;
                    RegenerateView();
                }
            }
            else if (e.PropertyName == nameof(ViewModel.ActiveProjectViewContext))
            {
                if (e.OldValue == e.NewValue) return;

                RegenerateView();
            }
            else if (e.PropertyName == nameof(ViewModel.IsShowStageColumns))
            {
                RegenerateView();
            }
        }

        /// <summary>
        /// Any add, remove, move or reset rebuilds every stage column, not just the one affected.
        /// </summary>
        private void OnViewModelStagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RegenerateView();
        }

        /// <summary>
        /// True by default. When true, a left click in a stage cell selects stage cells; when
        /// false, it is handled as a click on that row's entity.
        /// </summary>
        public bool AllowEntityStageSelection
        {
            get => (bool)GetValue(AllowEntityStageSelectionProperty);
            set => SetValue(AllowEntityStageSelectionProperty, value);
        }

        public static readonly DependencyProperty AllowEntityStageSelectionProperty = DependencyProperty.Register(nameof(AllowEntityStageSelection),
            typeof(bool), typeof(EntityScheduleGridView), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Null when the view is not hosted by a GridControl. The click and column helpers
        /// dereference it without a check.
        /// </summary>
        private GridControl ParentGrid => DataControl as GridControl;

        #endregion

        /// <summary>
        /// Subscribed once for the view's lifetime, so the actions column never shows a column
        /// menu.
        /// </summary>
        public EntityScheduleGridView()
        {
            ShowGridMenu += OnShowGridMenu;
        }

        #region Override Methods

        /// <summary>
        /// A click on a stage column header makes that stage current instead of running the grid's
        /// default header action. The mapping from VisibleIndex to stage relies on the visible
        /// column order matching the order in which RegenerateView added the columns.
        /// </summary>
        protected override void OnColumnHeaderClick(ColumnBase column, bool isShift, bool isCtrl)
        {
            if ((string)column.Tag == STAGE_COLUMN_TAG)
            {
                // Example: VisibleIndex 5 gives stage index 3, which returns Stages[3] only if 3
                // lies within StageMin..StageMax. Otherwise nothing changes.
                var stage = GetStageByColumnNumber(column.VisibleIndex);
                if (stage != null)
                {
                    ViewModel.CurrentStage = stage;
                }
            }
            else
            {
                base.OnColumnHeaderClick(column, isShift, isCtrl);
            }
        }

        /// <summary>
        /// Left presses on cells, on empty data area and on row gaps are marked Handled, so the
        /// grid's own focus and selection never see them. Other buttons, and all other hit areas,
        /// fall through to the base view.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            TableViewHitInfo hinfo = CalcHitInfo(e.OriginalSource as DependencyObject);
            if (hinfo.InRowCell)
            {
                // Modifier keys are not passed in here. The entity and stage handlers read them
                // from Keyboard at the time of the click.
                if ((string)hinfo.Column.Tag == ENTITY_COLUMN_TAG)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        HandleClickEntity(hinfo);
                        e.Handled = true;
                    }
                    else
                    {
                        base.OnPreviewMouseDown(e);
                    }
                }
                else if ((string)hinfo.Column.Tag == ACTIONS_COLUMN_TAG)
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        base.OnPreviewMouseDown(e);
                    }
                    else
                    {
                        base.OnPreviewMouseDown(e);
                    }
                }
                else if ((string)hinfo.Column.Tag == STAGE_COLUMN_TAG)
                {
                    // With stage selection off, a stage cell acts as a click on its row's entity,
                    // and no stage anchor is touched.
                    if (e.LeftButton == MouseButtonState.Pressed)
                    {
                        if (AllowEntityStageSelection)
                        {
                            HandleClickStage(hinfo);
                            e.Handled = true;
                        }
                        else
                        {
                            HandleClickEntity(hinfo);
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        base.OnPreviewMouseDown(e);
                    }
                }
            }
            else if (hinfo.HitTest == TableViewHitTest.DataAreaOutsideRows)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // A DataAreaOutsideRows hit is not on any row, so it is handled as a click on
                    // empty space.
                    HandleClickDataArea(hinfo);
                    e.Handled = true;
                }
                else
                {
                    base.OnPreviewMouseDown(e);
                }
            }
            else if (hinfo.HitTest == TableViewHitTest.RowOutsideCells)
            {
                // A hit inside a row but outside every cell clears the anchors the same way a
                // click on empty data area does.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    HandleClickRow(hinfo);
                    e.Handled = true;
                }
                else
                {
                    base.OnPreviewMouseDown(e);
                }
            }
            else if (hinfo.HitTest == TableViewHitTest.DataArea)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    HandleClickDataArea(hinfo);
                    e.Handled = true;
                }
                else
                {
                    base.OnPreviewMouseDown(e);
                }
            }
            else
            {
                // Headers, scrollbars and other areas keep the grid's default behaviour.
                base.OnPreviewMouseDown(e);
            }
        }

        #endregion

        #region Entity Click Handler

        public event EntitySingleClickHandler EntitySingleClick;

        public event EntityRangeClickHandler EntityRangeClick;

        /// <summary>
        /// Anchor for Shift+Ctrl ranges. It moves to the clicked entity on every entity click,
        /// Shift clicks included.
        /// </summary>
        private EntityViewModel LastBeginSelectionEntity { get; set; }

        /// <summary>
        /// Anchor for plain Shift ranges. Shift clicks do not move it, so repeated Shift clicks all
        /// extend from the same start.
        /// </summary>
        private EntityViewModel LastBeginSingleRangeSelectionEntity { get; set; }

        /// <summary>
        /// Shift+Ctrl is tested before Shift alone so the combination wins. A Shift or Shift+Ctrl
        /// click with no anchor set (first click, or after an empty-area click) falls back to a
        /// plain single click.
        /// </summary>
        private void HandleClickEntity(TableViewHitInfo hinfo)
        {
            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (LastBeginSelectionEntity == null)
                {
                    HandleSingleClickEntity(hinfo);
                }
                else
                {
                    HandleShiftCtrlClickEntity(hinfo);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (LastBeginSelectionEntity == null)
                {
                    HandleSingleClickEntity(hinfo);
                }
                else
                {
                    HandleShiftClickEntity(hinfo);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                HandleCtrlClickEntity(hinfo);
            }
            else
            {
                HandleSingleClickEntity(hinfo);
            }
        }

        /// <summary>
        /// FindRow returns a negative handle when the anchor is no longer a row in the grid, and
        /// the click then becomes a single click. Example: anchor at handle 7 and click at handle 3
        /// give lower 3 and howMany 5, so rows 3 to 7.
        /// </summary>
        private void HandleShiftCtrlClickEntity(TableViewHitInfo hinfo)
        {
            var keyRowHandle = (ParentGrid.FindRow(LastBeginSelectionEntity));
            if (keyRowHandle < 0)
            {
                HandleSingleClickEntity(hinfo);
                return;
            }

            var rowHandle = hinfo.RowHandle;
            var clickedEntity = (EntityViewModel)ParentGrid.GetRow(hinfo.RowHandle);

            var lower = Math.Min(keyRowHandle, rowHandle);
            var howMany = Math.Abs(keyRowHandle - rowHandle) + 1;
            var clickedRange = Enumerable.Range(lower, howMany).Select(i => (EntityViewModel)ParentGrid.GetRow(i));

            EntityRangeClick?.Invoke(this, new EntityRangeClickArgs(EntityScheduleGridViewClickKind.ModifyRange,
                clickedRange, LastBeginSelectionEntity, clickedEntity));

            // Both anchors move to the clicked row, so the next Shift or Shift+Ctrl click measures
            // from here.
            LastBeginSelectionEntity = clickedEntity;
            LastBeginSingleRangeSelectionEntity = clickedEntity;
        }

        /// <summary>
        /// Builds a SetRange from the plain-Shift anchor to the clicked row. Example: anchor at
        /// handle 2 and click at handle 5 give rows 2 to 5. A later Shift click on 0 then gives
        /// rows 0 to 2, because the plain-Shift anchor is not moved.
        /// </summary>
        private void HandleShiftClickEntity(TableViewHitInfo hinfo)
        {
            var keyRowHandle = (ParentGrid.FindRow(LastBeginSingleRangeSelectionEntity));
            if (keyRowHandle < 0)
            {
                HandleSingleClickEntity(hinfo);
                return;
            }

            var rowHandle = hinfo.RowHandle;
            var clickedEntity = (EntityViewModel)ParentGrid.GetRow(hinfo.RowHandle);

            var lower = Math.Min(keyRowHandle, rowHandle);
            var howMany = Math.Abs(keyRowHandle - rowHandle) + 1;
            var clickedRange = Enumerable.Range(lower, howMany).Select(i => (EntityViewModel)ParentGrid.GetRow(i));

            EntityRangeClick?.Invoke(this, new EntityRangeClickArgs(EntityScheduleGridViewClickKind.SetRange,
                clickedRange, LastBeginSingleRangeSelectionEntity, clickedEntity));

            // Only the Shift+Ctrl anchor follows a Shift click.
            LastBeginSelectionEntity = clickedEntity;
        }

        /// <summary>
        /// Ctrl toggles one entity through ModifySingle and restarts both ranges from it.
        /// </summary>
        private void HandleCtrlClickEntity(TableViewHitInfo hinfo)
        {
            var rowHandle = hinfo.RowHandle;
            var clickedEntity = (EntityViewModel)ParentGrid.GetRow(rowHandle);

            EntitySingleClick?.Invoke(this, new EntitySingleClickArgs(EntityScheduleGridViewClickKind.ModifySingle, clickedEntity));

            LastBeginSelectionEntity = clickedEntity;
            LastBeginSingleRangeSelectionEntity = clickedEntity;
        }

        /// <summary>
        /// A plain click replaces the selection with one entity and makes it the start of any later
        /// range.
        /// </summary>
        private void HandleSingleClickEntity(TableViewHitInfo hinfo)
        {
            var rowHandle = hinfo.RowHandle;
            var clickedEntity = (EntityViewModel)ParentGrid.GetRow(rowHandle);

            EntitySingleClick?.Invoke(this, new EntitySingleClickArgs(EntityScheduleGridViewClickKind.SetSingle, clickedEntity));

            LastBeginSelectionEntity = clickedEntity;
            LastBeginSingleRangeSelectionEntity = clickedEntity;
        }

        #endregion

        #region EntityStage Click Handler

        public event EntityStageSingleClickHandler EntityStageSingleClick;

        public event EntityStageRangeClickHandler EntityStageRangeClick;

        /// <summary>
        /// Stage anchors with the same roles as the entity pair. The stage handlers also set the
        /// entity anchors to the clicked cell's Entity, because range rows are located through the
        /// entity anchors.
        /// </summary>
        private EntityStageViewModel LastBeginSelectionEntityStage { get; set; }

        private EntityStageViewModel LastBeginSingleRangeSelectionEntityStage { get; set; }

        /// <summary>
        /// Mirrors HandleClickEntity, but the fallback to a single click depends on the stage
        /// anchor being null.
        /// </summary>
        private void HandleClickStage(TableViewHitInfo hinfo)
        {
            if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (LastBeginSelectionEntityStage == null)
                {
                    HandleSingleClickStage(hinfo);
                }
                else
                {
                    HandleShiftCtrlClickStage(hinfo);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (LastBeginSelectionEntityStage == null)
                {
                    HandleSingleClickStage(hinfo);
                }
                else
                {
                    HandleShiftClickStage(hinfo);
                }
            }
            else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                HandleCtrlClickStage(hinfo);
            }
            else
            {
                HandleSingleClickStage(hinfo);
            }
        }

        /// <summary>
        /// Selects the rectangle between the Shift+Ctrl anchor cell and the clicked cell. Rows come
        /// from the entity anchor's handle, and columns from each cell's stage number plus the
        /// fixed-column offset. Example: anchor at row 2 stage 1 (column 3) and a click at row 4
        /// stage 3 (column 5) give rows 2 to 4 and columns 3 to 5, so nine cells.
        /// </summary>
        private void HandleShiftCtrlClickStage(TableViewHitInfo hinfo)
        {
            var keyRowHandle = (ParentGrid.FindRow(LastBeginSelectionEntity));
            if (keyRowHandle < 0)
            {
                HandleSingleClickStage(hinfo);
                return;
            }
            var keyColIndex = GetColumnIndexByStageNumber(LastBeginSelectionEntityStage.StageNumber);

            var rowHandle = hinfo.RowHandle;
            var clickedEntityStage = (EntityStageViewModel)ParentGrid.GetCellValue(rowHandle, hinfo.Column);
            var clickedColIndex = GetColumnIndexByStageNumber(clickedEntityStage.StageNumber);

            var lowerRow = Math.Min(keyRowHandle, rowHandle);
            var howManyRows = Math.Abs(keyRowHandle - rowHandle) + 1;
            var lowerCol = Math.Min(keyColIndex, clickedColIndex);
            var howManyCols = Math.Abs(keyColIndex - clickedColIndex) + 1;

            // The column slice is taken from a list snapshot of Columns once, while the cells are
            // still read lazily when EntityStages is enumerated.
            var columns = ParentGrid.Columns.ToList().GetRange(lowerCol, howManyCols);
            var clickedRange = Enumerable.Range(lowerRow, howManyRows)
                .SelectMany(i => columns
                    .Select(j => (EntityStageViewModel)ParentGrid.GetCellValue(i, j)));

            EntityStageRangeClick?.Invoke(this, new EntityStageRangeClickArgs(EntityScheduleGridViewClickKind.ModifyRange,
                clickedRange, LastBeginSelectionEntityStage, clickedEntityStage));

            // All four anchors move to the clicked cell, matching a Shift+Ctrl entity click.
            LastBeginSelectionEntity = clickedEntityStage.Entity;
            LastBeginSingleRangeSelectionEntity = clickedEntityStage.Entity;
            LastBeginSelectionEntityStage = clickedEntityStage;
            LastBeginSingleRangeSelectionEntityStage = clickedEntityStage;
        }

        /// <summary>
        /// Same rectangle logic, but measured from the plain-Shift anchors, which keep their place
        /// across repeated Shift clicks.
        /// </summary>
        private void HandleShiftClickStage(TableViewHitInfo hinfo)
        {
            var keyRowHandle = (ParentGrid.FindRow(LastBeginSingleRangeSelectionEntity));
            if (keyRowHandle < 0)
            {
                HandleSingleClickStage(hinfo);
                return;
            }
            var keyColIndex = GetColumnIndexByStageNumber(LastBeginSingleRangeSelectionEntityStage.StageNumber);

            var rowHandle = hinfo.RowHandle;
            var clickedEntityStage = (EntityStageViewModel)ParentGrid.GetCellValue(rowHandle, hinfo.Column);
            var clickedColIndex = GetColumnIndexByStageNumber(clickedEntityStage.StageNumber);

            var lowerRow = Math.Min(keyRowHandle, rowHandle);
            var howManyRows = Math.Abs(keyRowHandle - rowHandle) + 1;
            var lowerCol = Math.Min(keyColIndex, clickedColIndex);
            var howManyCols = Math.Abs(keyColIndex - clickedColIndex) + 1;

            var columns = ParentGrid.Columns.ToList().GetRange(lowerCol, howManyCols);
            var clickedRange = Enumerable.Range(lowerRow, howManyRows)
                .SelectMany(i => columns
                    .Select(j => (EntityStageViewModel)ParentGrid.GetCellValue(i, j)));

            EntityStageRangeClick?.Invoke(this, new EntityStageRangeClickArgs(EntityScheduleGridViewClickKind.SetRange,
                clickedRange, LastBeginSingleRangeSelectionEntityStage, clickedEntityStage));

            // Only the Shift+Ctrl anchors follow a Shift click.
            LastBeginSelectionEntity = clickedEntityStage.Entity;
            LastBeginSelectionEntityStage = clickedEntityStage;
        }

        /// <summary>
        /// Ctrl toggles a single stage cell and resets all four anchors to it.
        /// </summary>
        private void HandleCtrlClickStage(TableViewHitInfo hinfo)
        {
            var rowHandle = hinfo.RowHandle;
            var column = hinfo.Column;
            var clickedEntityStage = (EntityStageViewModel)ParentGrid.GetCellValue(rowHandle, column);

            EntityStageSingleClick?.Invoke(this, new EntityStageSingleClickArgs(EntityScheduleGridViewClickKind.ModifySingle, clickedEntityStage));

            LastBeginSelectionEntity = clickedEntityStage.Entity;
            LastBeginSingleRangeSelectionEntity = clickedEntityStage.Entity;
            LastBeginSelectionEntityStage = clickedEntityStage;
            LastBeginSingleRangeSelectionEntityStage = clickedEntityStage;
        }

        /// <summary>
        /// A plain click selects one stage cell and makes it, and its entity, the start of later
        /// ranges.
        /// </summary>
        private void HandleSingleClickStage(TableViewHitInfo hinfo)
        {
            var rowHandle = hinfo.RowHandle;
            var column = hinfo.Column;
            var clickedEntityStage = (EntityStageViewModel)ParentGrid.GetCellValue(rowHandle, column);

            EntityStageSingleClick?.Invoke(this, new EntityStageSingleClickArgs(EntityScheduleGridViewClickKind.SetSingle, clickedEntityStage));

            LastBeginSelectionEntity = clickedEntityStage.Entity;
            LastBeginSingleRangeSelectionEntity = clickedEntityStage.Entity;
            LastBeginSelectionEntityStage = clickedEntityStage;
            LastBeginSingleRangeSelectionEntityStage = clickedEntityStage;
        }

        #endregion

        #region Datagrid Click Handler

        /// <summary>
        /// Raised for both DataAreaOutsideRows and DataArea hits, since both go through
        /// HandleClickDataArea.
        /// </summary>
        public event DataGridClickHandler DataAreaOutsideRowsClick;

        public event DataGridClickHandler RowOutsideCellsClick;

        /// <summary>
        /// Clearing all four anchors makes the next Shift or Shift+Ctrl click behave as a plain
        /// single click.
        /// </summary>
        private void HandleClickDataArea(TableViewHitInfo hinfo)
        {
            DataAreaOutsideRowsClick?.Invoke(this, new EntityScheduleGridViewDataGridClickArgs(EntityScheduleGridViewClickKind.None));

            LastBeginSelectionEntity = null;
            LastBeginSingleRangeSelectionEntity = null;
            LastBeginSelectionEntityStage = null;
            LastBeginSingleRangeSelectionEntityStage = null;
        }

        /// <summary>
        /// Raises RowOutsideCellsClick and clears the anchors in the same way.
        /// </summary>
        private void HandleClickRow(TableViewHitInfo hinfo)
        {
            RowOutsideCellsClick?.Invoke(this, new EntityScheduleGridViewDataGridClickArgs(EntityScheduleGridViewClickKind.None));

            LastBeginSelectionEntity = null;
            LastBeginSingleRangeSelectionEntity = null;
            LastBeginSelectionEntityStage = null;
            LastBeginSingleRangeSelectionEntityStage = null;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Moves with no button held still reach the base view, so hover behaviour stays intact.
        /// </summary>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Cancel default drag selection behavior of the grid
            if (e.LeftButton == MouseButtonState.Pressed ||
                e.RightButton == MouseButtonState.Pressed ||
                e.MiddleButton == MouseButtonState.Pressed)
                return;

            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Keyboard input goes straight to the grid. This view raises its click events only from
        /// mouse presses.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Only the column menu of the actions column is suppressed. Other columns and other menu
        /// types show normally.
        /// </summary>
        private void OnShowGridMenu(object sender, GridMenuEventArgs e)
        {
            if (e.MenuType == GridMenuType.Column && e.MenuInfo.Column.Tag as string == ACTIONS_COLUMN_TAG)
            {
                e.Handled = true;
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Clearing comes first, so a null view model, a null stage list or hidden stage columns
        /// all leave only the fixed columns. Each stage index i gets a column bound through
        /// EntityViewModel's per-stage binding name, with a header view model that knows i.
        /// </summary>
        private void RegenerateView()
        {
            ClearStageColumns();

            if (ViewModel == null || ViewModel.Stages == null) return;

            if (!ViewModel.IsShowStageColumns) return;

            for (int i = 0; i < ViewModel.Stages.Count; i++)
            {
                GridColumn column = new GridColumn
                {
                    Binding = new Binding(EntityViewModel.GetEntityStageBindingName(i)),
                    Header = new EntityScheduleColumnHeaderViewModel(ViewModel, i),
                    Tag = STAGE_COLUMN_TAG,
                    Style = FindResource(STAGE_COLUMN_STYLE) as Style,
                };

                ParentGrid.Columns.Add(column);
            }
        }

        /// <summary>
        /// Keeps the first NUM_NON_STAGE_COLS columns in their order and drops the rest by clearing
        /// and re-adding. If fewer columns exist, Take keeps just those.
        /// </summary>
        private void ClearStageColumns()
        {
            var persistentCols = ParentGrid.Columns.Take(NUM_NON_STAGE_COLS).ToList();
            ParentGrid.Columns.Clear();
            foreach (var gc in persistentCols)
            {
                ParentGrid.Columns.Add(gc);
            }
        }

        /// <summary>
        /// Walks i from 0 to VisibleRowCount - 1 and collects each i whose row object is in the
        /// list, so results come out ascending. Each matched object is removed from the working
        /// list, so one list entry matches at most one row. Entries that never match are left out.
        /// </summary>
        private IEnumerable<int> FindRowHandlesByRowData(IEnumerable<Object> rowData)
        {
            var remainingRowData = new LinkedList<Object>(rowData);
            var result = new List<int>();
            // ReSharper disable once PossibleNullReferenceException
            for (int i = 0; i < ParentGrid.VisibleRowCount; i++)
            {
                var rowDatum = ParentGrid.GetRow(i);
                if (remainingRowData.Remove(rowDatum))
                {
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Example: stage 0 maps to column 2, and stage 3 to column 5.
        /// </summary>
        private int GetColumnIndexByStageNumber(int stageNum)
        {
            return stageNum + NUM_NON_STAGE_COLS;
        }

        /// <summary>
        /// Returns null when the stage number is above StageMax, or when the index runs past the
        /// existing columns.
        /// </summary>
        private GridColumn GetColumnByStageNumber(int stageNum)
        {
            if (stageNum > ViewModel.StageMax) return null;
            int index = stageNum + NUM_NON_STAGE_COLS;
            if (index >= ParentGrid.Columns.Count) return null;
            var column = ParentGrid.Columns[index];
            return column;
        }

        /// <summary>
        /// Inverse of the column mapping. Example: column 4 gives stage index 2, and any index
        /// outside StageMin..StageMax gives null.
        /// </summary>
        private Stage GetStageByColumnNumber(int colNum)
        {
            int index = colNum - NUM_NON_STAGE_COLS;
            if (index < ViewModel.StageMin || index > ViewModel.StageMax) return null;
            return ViewModel.Stages[index];
        }

        #endregion
    }
}
