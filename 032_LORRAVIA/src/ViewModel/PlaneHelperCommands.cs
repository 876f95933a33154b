/*
 * Static helpers for a plane-creation tool in a 3D viewport. InitialParameters seeds the plane
 * from a bounding box's size and midpoint. SavePartProperties must run before
 * LoadCustomPartProperties or RestorePartProperties, because those two reapply the seven
 * manipulator-part snapshots it stores in static fields. The handlers OnDrag, OnUp, PlaneDone and
 * PlaneCancel each look up the active project's modeless geometry window and act only when it is a
 * PlaneWindow. They push the drag tool's planar parameters into that window, or confirm or close
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MathNet.Numerics;
using LORRAVIA.GenericView;
using LORRAVIA.GenericViewModel;
using Dallatix;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using System.Security.Policy;
using EntityOperators;
using System.Windows.Media.Converters;
using IGLUtil;
using System.Windows;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using static LORRAVIA.ViewModel.SelectionGroupsEditWindowViewModel;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Eyeshot.Translators;
using devDept.Serialization;

namespace LORRAVIA.ViewModel
{
    public class PlaneHelperCommands
    {
        /// <summary>
        /// Snapshots of the manipulator's seven parts, shared by every call in the class; they stay
        /// null until SavePartProperties runs with a non-null manipulator.
        /// </summary>
        private static ObjectManipulatorPartProperties _omPartTranslateBackup;
        private static ObjectManipulatorPartProperties _omPartTranslateXBackup;
        private static ObjectManipulatorPartProperties _omPartTranslateYBackup;
        private static ObjectManipulatorPartProperties _omPartTranslateZBackup;
        private static ObjectManipulatorPartProperties _omPartRotateXBackup;
        private static ObjectManipulatorPartProperties _omPartRotateYBackup;
        private static ObjectManipulatorPartProperties _omPartRotateZBackup;

        /// <summary>
        /// Checked for null in OnUp before its key-based origin is synced, so handlers work whether
        /// or not it has been assigned.
        /// </summary>
        public static KeyShortcutPlaneManipulator PlaneManipulator;

        public PlaneHelperCommands()
        {
            
        }

        /// <summary>
        /// The size comes from PlaneWindow.derive_length over the box corners, and the centre is
        /// the corner midpoint: Min (0,0,0) and Max (2,4,6) give centroid (1,2,3).
        /// </summary>
        public static PrimitivePlaneParameters InitialParameters(Render.BaseViewportLayout vl, CAD3DGraph geom_graph, BoundingBox bb)
        {
            double? bb_size = PlaneWindow.derive_length(bb.Min, bb.Max);
            Point3D centroidPt = (bb.Max + bb.Min) / 2;
            return new PrimitivePlaneParameters(bb_size, centroidPt);
        }

        /// <summary>
        /// A null manipulator leaves the earlier snapshots in place rather than clearing them.
        /// </summary>
        public static void SavePartProperties(devDept.Eyeshot.ObjectManipulator objectManipulator)
        {
            if (objectManipulator != null)
            {
                _omPartTranslateBackup = objectManipulator.Ball.CreateProperty();
                _omPartTranslateXBackup = objectManipulator.TranslateX.CreateProperty();
                _omPartTranslateYBackup = objectManipulator.TranslateY.CreateProperty();
                _omPartTranslateZBackup = objectManipulator.TranslateZ.CreateProperty();
                _omPartRotateXBackup = objectManipulator.RotateX.CreateProperty();
                _omPartRotateYBackup = objectManipulator.RotateY.CreateProperty();
                _omPartRotateZBackup = objectManipulator.RotateZ.CreateProperty();
            }
        }

        /// <summary>
        /// Reapplies the snapshots but passes false for TranslateX, TranslateY and RotateZ, where
        /// RestorePartProperties passes true for all seven parts.
        /// </summary>
        public static void LoadCustomPartProperties(Render.BaseViewportLayout vl, devDept.Eyeshot.ObjectManipulator objectManipulator)
        {
            if (objectManipulator != null)
            {
                objectManipulator.Ball.SetProperty(_omPartTranslateBackup, true);
                objectManipulator.TranslateX.SetProperty(_omPartTranslateXBackup, false);
                objectManipulator.TranslateY.SetProperty(_omPartTranslateYBackup, false);
                objectManipulator.TranslateZ.SetProperty(_omPartTranslateZBackup, true);
                objectManipulator.RotateX.SetProperty(_omPartRotateXBackup, true);
                objectManipulator.RotateY.SetProperty(_omPartRotateYBackup, true);
                objectManipulator.RotateZ.SetProperty(_omPartRotateZBackup, false);
                // Runs once, after all parts are set, and only when a manipulator was given.
                vl.CompileUserInterfaceElements();
            }
        }

        public static void RestorePartProperties(Render.BaseViewportLayout vl, devDept.Eyeshot.ObjectManipulator objectManipulator)
        {
            if (objectManipulator != null)
            {
                objectManipulator.Ball.SetProperty(_omPartTranslateBackup, true);
                objectManipulator.TranslateX.SetProperty(_omPartTranslateXBackup, true);
                objectManipulator.TranslateY.SetProperty(_omPartTranslateYBackup, true);
                objectManipulator.TranslateZ.SetProperty(_omPartTranslateZBackup, true);
                objectManipulator.RotateX.SetProperty(_omPartRotateXBackup, true);
                objectManipulator.RotateY.SetProperty(_omPartRotateYBackup, true);
                objectManipulator.RotateZ.SetProperty(_omPartRotateZBackup, true);
                vl.CompileUserInterfaceElements();
            }
        }

        /// <summary>
        /// During a drag, the window's parameters are refreshed and the drag tool's preview entity
        /// is shown as the single temporary preview.
        /// </summary>
        public static void OnDrag(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                // The lookup asks for ModelessGeometryWindow, so the "as" cast yields null, and
                // the handler does nothing, when that window is some other kind.
                PlaneWindow window = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, (typeof(ModelessGeometryWindow))) as PlaneWindow;

                if (window != null)
                {
                    CADDocumentViewModel camerav = Workspace.This.ActiveDocumentView as CADDocumentViewModel;
                    PlaneDraggingControl dragtool = camerav.PlaneDraggingCtrl;
                    Entity plane = dragtool.Preview;
                    window.UpdateParams(dragtool.PlanarParameters());
                    // Capacity 1 because exactly one tuple, the plane labelled "Plane Preview"
                    // with no property data or label, is added.
                    List<Tuple<Entity, string, PropertyData, LabelModel>> preview = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
                    preview.Add(Tuple.Create(plane, "Plane Preview", (PropertyData)null, (LabelModel)null));
                    camerav.CADProj.GeomGraph.TemporaryGeom.SetPreview(preview , false, true, window.CreateUIObjectList());
                }
            }
        }

        /// <summary>
        /// On release, the window gets the final parameters and the key-based manipulator's origin
        /// is synced to the window's control origin.
        /// </summary>
        public static void OnUp(object sender, devDept.Eyeshot.ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PlaneWindow window = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, (typeof(ModelessGeometryWindow))) as PlaneWindow;

                if (window != null)
                {
                    CADDocumentViewModel camerav = (Workspace.This.ActiveDocumentView as CADDocumentViewModel);
                    PlaneDraggingControl dragtool = camerav.PlaneDraggingCtrl;
                    window.UpdateParams(dragtool.PlanarParameters());
                    if (PlaneManipulator != null && PlaneManipulator.KeyBasedManipulator != null)
                    {
                        // ControlOrigin is read after UpdateParams has received the new
                        // parameters.
                        PlaneManipulator.KeyBasedManipulator.realTimeOrigin = window.ControlOrigin;
                    }
                }
            }
        }
        /// <summary>
        /// Passes null event args to the window's okay handler, so it takes the same path as the
        /// window's own okay button.
        /// </summary>
        public static void PlaneDone(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PlaneWindow window = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, (typeof(ModelessGeometryWindow))) as PlaneWindow;
                if (window != null)
                {
                    window.okayButtonHandler(sender, null);
                }
            }
        }
        /// <summary>
        /// Closes the window without going through its okay handler.
        /// </summary>
        public static void PlaneCancel(object sender, DoneCancelMenuEventArgs e)
        {
            if (Workspace.This.AnyModelessWindowsOpen())
            {
                PlaneWindow window = Workspace.This.GetModelessWindowOfTypeForProject(Workspace.This.ActiveProject, (typeof(ModelessGeometryWindow))) as PlaneWindow;
                if (window != null)
                {
                    window.Close();
                }
            }
        }
    }
}
