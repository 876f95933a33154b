/*
 * Opens the borehole editor as a modeless window and commits its edits through the project's undo
 * manager when the window closes with a positive result. ActiveOperation is set to EditBoreholes
 * before the window opens and is cleared in the Closed handler however the window closes. If the
 * external is divided, the user must confirm first. On accept, the stored external is set again
 * before DefineBoreholesAction saves the edited list for the first stage. The water-assignment
 * window follows when more boreholes have become non-dry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;

using RFCCollections;
using DevExpress.Xpf.Grid;
using LORRAVIA.StageFactors;

using devDept.Geometry;
using Eyeshot3DView;

namespace LORRAVIA
{
    public class GeologyCommands : UICommandList{
        public GeologyCommands(Workspace ws) : base(ws)
        {

        }
        #region Borehole
        /// <summary>
        /// Launches the Borehole Manager. Setting the properties.
        /// </summary>
        /// <param name="proj">Takes in the project</param>
        /// <param name="_workspace">takes in the workspace</param>
        /// <param name="materials">takes in the materials from CADProject</param>
        /// <param name="boreholeContainer">takes in the Borehole Data.</param>
        /// <param name="boreholeProps">taskes in the borehole Properties</param>
        /// <param name="active_borehole_id"> takes in activeBorehole id. </param>
        public static void LaunchBoreholeManager(CAD3DProject proj, Workspace _workspace, List<PropertyData> materials, BoreholeContainer boreholeContainer, ICollectionView boreholeProps, string active_borehole_id = "")
        {
            GeometryNode old_external = null;
            bool reset_external = false;

            if (proj.GeomGraph.IsExternalDivided)
            {
                // Cancelling here returns before ActiveOperation is changed.
                if (!MessageBox.Show("Divided All will be reverted. Supports and Boundary Conditions will be removed. Do you want to proceed?", "Divided External", MessageBoxButton.OKCancel).Equals(MessageBoxResult.OK))
                {
                    return;
                }
                reset_external = true;
                old_external = proj.GeomGraph.External;
            }

            proj.ActiveOperation = "EditBoreholes";
            ObservableCollection<BoreholeData> boreholes_copy = null;
            {
                boreholes_copy = new ObservableCollection<BoreholeData>();
                var boreholes = proj.GeomGraph.GeometryNodeEnumerator.OfType<BoreholeNode>().ToList();
                // With no borehole nodes yet, the editor starts with one default borehole that
                // uses materials[0], so materials must not be empty.
                if (boreholes.Count == 0)
                {

                    BoreholeData bdata = new BoreholeData("Borehole 1", 0, materials[0]);
                    bdata.water_settings = proj.GeomGraph.borehole_water_settings;
                    boreholes_copy.Add(bdata);
                }
                else
                {
                    foreach (var bh in boreholes)
                    {
                        // Borehole data comes from the first stage; when any borehole has none,
                        // the manager is not opened and ActiveOperation is reset.
                        var bd = bh.AppliedProperties[proj.Stages.First()] as BoreholeData;
                        if (bd == null)
                        {
                            proj.ActiveOperation = "";
                            return;
                        }
                        // The editor works on new BoreholeData objects built from the stage data,
                        // each carrying that data's ID and the node's current name.
                        BoreholeData boreholeData = new BoreholeData(bd);
                        boreholeData.copyIDFrom(bd);
                        boreholeData.Name = bh.Name;
                        boreholes_copy.Add(boreholeData);
                    }
                }
            }

            var win = new BoreholesWindow(proj, materials, Application.Current.MainWindow, boreholes_copy, boreholeContainer, proj.GeomGraph.GlobalOffset, true);
            if (!string.IsNullOrWhiteSpace(active_borehole_id))
            {
                win.SetActivePropByID(active_borehole_id);
            }
            _workspace.AddModelessWindow(proj, win);
            // The handler runs on every close: the preview is always ended and ActiveOperation
            // always cleared, while changes are applied only when ModelessResult is true.
            win.Closed += delegate (object sender, EventArgs args)
            {
                proj.GeomGraph.TemporaryGeom.EndPreview();
                if (win.ModelessResult)
                {
                    if (reset_external)
                    {
                        // Setting the old external again happens before the borehole save and as
                        // its own undo step.
                        old_external.IsVisibleOverride = true;
                        proj.UndoRedoManager.DoAction(proj.GeomGraph.CreateSetExternalAction(proj, old_external, true));
                    }
                    bool success = true;
                    var boreholes_to_save = new ObservableCollection<BoreholeData>(boreholeProps.Cast<BoreholeData>());
                    // The non-dry counts compare boreholeProps before the save with
                    // win.BoreholesList after it; e.g. 1 before and 2 after opens the
                    // water-assignment window, while 2 and 2 does not.
                    int before_valid_water = boreholes_to_save.Where(b => b.gw_borehole_method != BoreholeData.GWBoreholeMethod.GW_BOREHOLE_DRY).Count();
                    var save_action = new DefineBoreholesAction(proj, boreholeContainer, win.BoreholesList, boreholes_to_save, proj.Stages[0], true, win.borehole_settings);
                    try
                    {
                        // An exception from DoAction counts as a failed save and is reported below
                        // with the action log.
                        success = proj.UndoRedoManager.DoAction(save_action);
                    }
                    catch (Exception e)
                    {
                        string error = e.Message;
                        success = false;
                    }

                    int now_valid_water = win.BoreholesList.Where(b => b.gw_borehole_method != BoreholeData.GWBoreholeMethod.GW_BOREHOLE_DRY).Count();
                    if (now_valid_water > before_valid_water)
                    {
                        // Only workspaces that implement IAssignWaterToMaterials show this window,
                        // and it appears even when the save failed.
                        IAssignWaterToMaterials winterface = _workspace as IAssignWaterToMaterials;
                        if (winterface != null)
                        {
                            winterface.ShowAssignWaterToMaterialWindow(_workspace as CAD3DWorkspace, proj);
                        }
                    }

                    if (!success)
                    {
                        MessageBox.Show("Error editing boreholes.\n\n" + save_action.Log);
                    }
                }
                proj.ActiveOperation = "";
                return;
            };
            win.Show();
        }
        #endregion
    }
}
