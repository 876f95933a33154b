/*
 * Drives the 3D model-space control from view-model events. It loads the active DFN set's
 * entities, tags each entity with its DFN's ID for selection, and shows or hides a bounding-box
 * block. OnVMPropertyChanged turns property names that match an ActionType description into
 * one-off commands: full redraws, section planes, zoom, and starting or cancelling background
 * work. The current section plane is read from the control before each command so that redraws can
 * restore it. The bounding-box choice is kept in a field so that each rebuild reapplies it.
 */
using CADModelSpace3D;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DFN3DModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using LORRAVIA;
using static CADModelSpace3D.ModelSpace3DControl;

namespace DFN3D
{
    /// <summary>
    /// The View Model for the 3D view
    /// </summary>
    class View3DViewModel
    {
        #region Declarations
        private ModelSpace3DControl _MS;

        private Window _parentWindow;

        /// <summary>
        /// Remembered between calls, so rebuilds in OnSelectedDFNChanged and OnVMPropertyChanged
        /// reapply the last choice.
        /// </summary>
        private bool _IsShowBoundingBox = false;

        // Section
        private Point3D _SectionPosition;
        private AXISALIGNPLANETYPE _SectionType = AXISALIGNPLANETYPE.NONE;
        #endregion Declarations

        /// <summary>
        /// The Description strings are the property names that trigger each action.
        /// StochasticDFNViewModel raises the DOBACKGROUNDWORK text with a BackgroundWorkUnit as the
        /// new value.
        /// </summary>
        public enum ActionType
        {
            [System.ComponentModel.Description("Refresh3DView")] REFRESH3DVIEW,
            [System.ComponentModel.Description("ClearView")] CLEARVIEW,
            [System.ComponentModel.Description("XYSection")] XYSECTION,
            [System.ComponentModel.Description("YZSection")] YZSECTION,
            [System.ComponentModel.Description("XZSection")] XZSECTION,
            [System.ComponentModel.Description("ZoomFit")] ZOOMFIT,
            [System.ComponentModel.Description("DoBackgroundWork")] DOBACKGROUNDWORK,
            [System.ComponentModel.Description("CancelBackgroundWork")] CANCELBACKGROUNDWORK
        }

        public View3DViewModel(ModelSpace3DControl m, Window parent)
        {
            _MS = m;
            _parentWindow = parent;
        }

        /// <summary>
        /// Each entity's EntityData is set to its DFN's ID, which OnSelectedDFNChanged later
        /// compares to decide which entities are selected.
        /// </summary>
        public void Initialize(DFNSetViewModel dvm)
        {
            _MS.HideSelectionTab();
            _MS.HideDisplayTab();
            _MS.HideFileTab();
            _MS.HideContextMenu();
            _MS.IsProgressBarVisible(false); // a visible progress bar causes redraws on resizing

            var geo = new List<Entity>();
            // A null dvm leaves the geometry empty.
            if (dvm != null)
            foreach (var dfn_vmodel in dvm.DFNItems)
            {
                // mark all entities initially NOT selected
                foreach (var entity in dfn_vmodel.Geometry)
                {
                    entity.Selected = false;
                    entity.EntityData = dfn_vmodel.ID;
                }
                geo.AddRange(dfn_vmodel.Geometry);
            }

            _MS.ClearGeometry();
            _MS.AddGeometry(geo);
            _MS.Invalidate3DControl();

            _MS.DoZoomFit(); // reset view
        }

        public void ShowBoundingBox(bool is_show, DFNSetViewModel dset)
        {
            _IsShowBoundingBox = is_show;

            // The box is drawn only when the extents increase strictly on all three axes. For
            // example, Xmin equal to Xmax removes any existing box instead.
            var bbok = dset != null && (dset.Xmin < dset.Xmax) && (dset.Ymin < dset.Ymax) && (dset.Zmin < dset.Zmax);
            if (_IsShowBoundingBox && bbok)
            {
                Block block = GetBoundingBoxEdgeBlock(dset);

                var bref = new BlockReference(block.Name); // to use the global coordinate system
                _MS.AddBlock(block, bref);
            }
            else
                _MS.RemoveBlock(DFNSetViewModel.BoundingBoxBlockName);

            _MS.Invalidate3DControl();
        }

        public void ZoomFit()
        {
            _MS.DoZoomFit();
        }

        /// <summary>
        /// A different set ID rebuilds the whole scene, drops any section view and zooms to fit.
        /// The same set with a different DFN only resets the Selected flags on the existing
        /// entities by matching EntityData against the new ID.
        /// </summary>
        public void OnSelectedDFNChanged(object sender, SelectedDFNChangedEventArgs e)
        {
            if (e == null)
                return;

            // In case someone swaps sets, post a regen
            if (e.DFNSetNew.ID != e.DFNSetOld?.ID)
            {
                var geo = new List<Entity>();
                foreach (var dfn_vmodel in e.DFNSetNew.DFNItems)
                {
                    foreach (var entity in dfn_vmodel.Geometry)
                    {
                        // Entities whose DFN ID equals the newly selected DFN's ID start out
                        // selected.
                        entity.Selected = (dfn_vmodel?.ID == e.DFNNew?.ID);
                        entity.EntityData = dfn_vmodel.ID;
                    }
                    geo.AddRange(dfn_vmodel.Geometry);
                }
                _MS.CancelSectionView();
                _MS.ClearGeometry();
                _MS.AddGeometry(geo);
                ShowBoundingBox(_IsShowBoundingBox, e.DFNSetNew);
                _MS.Invalidate3DControl();
                _MS.DoZoomFit();    // reset view
            }
            else if (e.DFNNew?.ID != e.DFNOld?.ID)
            {
                foreach (Entity entity in _MS.Geometry())
                {
                    entity.Selected = false;
                    entity.Selected = (entity.EntityData as string) == e.DFNNew?.ID;
                }
                _MS.Invalidate3DControl();
            }
        }

        public void OnVMPropertyChanged(object sender, PropertyChangedExtendedEventArgs e)
        {
            // Check special cases that need a one-time intervention
            Enum action = LORRAVIA.EnumViewConverter.GetEnumValue(typeof(ActionType), e.PropertyName);
            // Names with no matching ActionType leave the scene untouched.
            if (!(action is ActionType))
                return;

            // Captures the active section plane and position before any rebuild. REFRESH3DVIEW and
            // CLEARVIEW clear the geometry and then reapply this section through DoSectionView.
            _MS.GetActiveSectionParameters(out _SectionType, out _SectionPosition);
            switch ((ActionType)action)
            {
                case ActionType.REFRESH3DVIEW:
                    // Only the tool view model supplies the active set, so other senders are
                    // ignored.
                    if (!(sender is DFN3DToolViewModel))
                        return;

                    DFNSetViewModel dset = (sender as DFN3DToolViewModel).ActiveSet;

                    var geo = new List<Entity>();
                    if (dset != null)
                    foreach (var v in dset.DFNItems)
                    {
                        foreach (var entity in v.Geometry)
                        {
                            entity.Selected = false;
                            entity.EntityData = v.ID;
                        }
                        geo.AddRange(v.Geometry);
                    }

                    _MS.ClearGeometry();
                    _MS.AddGeometry(geo);
                    ShowBoundingBox(_IsShowBoundingBox, dset);
                    _MS.DoSectionView(_SectionType, _SectionPosition); // if needed
                    _MS.Invalidate3DControl();

                    break;
                case ActionType.XYSECTION:
                    // The new value must be a bool; anything else makes the event do nothing.
                    var xy_section_isactive = e.NewValue as bool?;
                    if (xy_section_isactive == null)
                        return;

                    ChangeSectionView(AXISALIGNPLANETYPE.XY, xy_section_isactive.Value);
                    _MS.Invalidate3DControl();
                    break;
                case ActionType.YZSECTION:
                    var yz_section_isactive = e.NewValue as bool?;
                    if (yz_section_isactive == null)
                        return;

                    ChangeSectionView(AXISALIGNPLANETYPE.YZ, yz_section_isactive.Value);
                    _MS.Invalidate3DControl();
                    break;
                case ActionType.XZSECTION:
                    var xz_section_isactive = e.NewValue as bool?;
                    if (xz_section_isactive == null)
                        return;

                    ChangeSectionView(AXISALIGNPLANETYPE.XZ, xz_section_isactive.Value);
                    _MS.Invalidate3DControl();
                    break;

                // Unlike REFRESH3DVIEW, this leaves the control empty apart from the bounding box,
                // when that is enabled.
                case ActionType.CLEARVIEW:
                    if (!(sender is DFN3DToolViewModel))
                        return;

                    DFNSetViewModel dsvm = (sender as DFN3DToolViewModel).ActiveSet;
                    _MS.ClearGeometry();
                    ShowBoundingBox(_IsShowBoundingBox, dsvm);
                    _MS.DoSectionView(_SectionType, _SectionPosition); // if needed
                    _MS.Invalidate3DControl();
                    break;

                case ActionType.ZOOMFIT:
                    _MS.DoZoomFit(); // reset view
                    break;

                case ActionType.DOBACKGROUNDWORK:
                    // Opens a progress window named after the unit's task before the control
                    // starts running it.
                    if (e.NewValue is BackgroundWorkUnit bwk)
                    {
                        ShowProgressWindow(bwk.TaskName);
                        _MS.StartWork(bwk);
                    }
                    break;

                case ActionType.CANCELBACKGROUNDWORK:
                    _MS.CancelWork();
                    break;
            }
        }

        /// <summary>
        /// Switching to a different plane cancels the old one first. For example, with XY active,
        /// activating YZ cancels XY and then starts YZ with no fixed position. Deactivating resets
        /// the type to NONE.
        /// </summary>
        private void ChangeSectionView(AXISALIGNPLANETYPE pln_type, bool isActive)
        {
            if (_SectionType != pln_type)
                _MS.CancelSectionView();

            if (isActive)
            {
                _SectionType = pln_type;
                _MS.DoSectionView(pln_type, null);
            }
            else
            {
                _SectionType = AXISALIGNPLANETYPE.NONE;
                _MS.CancelSectionView();
            }
        }

        private void ShowProgressWindow(string task_name)
        {
            ProgressNotificationDialog p = new ProgressNotificationDialog(_parentWindow, _MS, task_name);
            // A new dialog is created for each background work unit.
            p.Show();
        }

        /// <summary>
        /// The block carries the shared BoundingBoxBlockName, which is the name ShowBoundingBox
        /// removes when it hides the box.
        /// </summary>
        private Block GetBoundingBoxEdgeBlock(DFNSetViewModel dset)
        {
            if (dset == null)
                return null;

            var block = new Block(DFNSetViewModel.BoundingBoxBlockName);
            var edges = dset.GetBoundingBoxEdges();
            block.Entities.AddRange(edges);
            return block;
        }
    }
}
