/*
 * Holds the state of one extrude dialog session and the handlers that link the dialog and the
 * selected curve list to the geometry graph. OnSelectionChanged keeps each node's selection flag
 * and change subscription in step with the list. OnPreviewRequested extrudes every selected curve
 * into temporary preview meshes. OnWindowClosing ends the preview, detaches the handlers and, on a
 * confirmed result, applies the extrusion as one undoable action. The public fields are the shared
 * state that the handlers dereference, so they must be assigned before any handler runs.
 */
using System;
using static System.Math;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Collections.Specialized;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Eyeshot;
using devDept.Geometry;

using MathNet.Numerics.LinearAlgebra;
using RFCCollections;
using wf = System.Windows.Forms;

using cm = CM2Util.Misc;



namespace LORRAVIA
{
    public abstract partial class GeometryCommands : UICommandList
    {
        private sealed class ExtrusionSession
        {
            /// <summary>
            /// Attached to each node as it enters selGeomList; nodes added while this is still null
            /// get no subscription, so set it before the list is filled.
            /// </summary>
            public PropertyChangedExtendedEventHandler extrusionCurveChangedHandler;

            public ExtrudeWindow extrudeWin;

            public ObservableIndexedItemCollection<ObservableIndexedGeometryNode> selGeomList;

            public CAD3DGraph geom_graph;

            /// <summary>
            /// dirVector, offset and depth are written only on a confirmed close, from the window's
            /// values at that moment.
            /// </summary>
            public Vector3D dirVector;

            public double offset;

            public double depth;

            public Project proj;

            public ExtrusionSession()
            {
            }

            /// <summary>
            /// Nodes leaving the list are deselected and detached, and nodes entering are selected
            /// and attached, so IsSelected and the subscription follow list membership.
            /// </summary>
            internal void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                if (args.OldItems != null)
                {
                    foreach (ObservableIndexedGeometryNode removed in args.OldItems)
                    {
                        removed.Node.IsSelected = false;
                        removed.PropertyChangedExtended -= this.extrusionCurveChangedHandler;
                    }
                }
                if (args.NewItems != null)
                {
                    foreach (ObservableIndexedGeometryNode added in args.NewItems)
                    {
                        added.Node.IsSelected = true;
                        added.PropertyChangedExtended += this.extrusionCurveChangedHandler;
                    }
                }
            }

            /// <summary>
            /// Reads direction, offset and depth, then builds previews only if the window's data
            /// validates; otherwise the existing preview is left as it is.
            /// </summary>
            internal void OnPreviewRequested(object sender, System.EventArgs args)
            {
                ExtrudeWindow window = (sender as ExtrudeWindow);
                Vector3D previewDirection = window.Direction;
                double previewOffset = window.Offset;
                double previewDepth = window.Depth;
                if (!this.extrudeWin.ValidateData())
                {
                    return;
                }
                List<System.Tuple<Entity, string, PropertyData, LabelModel>> previews = new List<System.Tuple<Entity, string, PropertyData, LabelModel>>(this.selGeomList.Count);
                int index;
                Mesh extruded = default(Mesh);
                EntityOperators.Map.KeyedHashset<int, int> faceMap = default(EntityOperators.Map.KeyedHashset<int, int>);
                for (index = 0; index < this.selGeomList.Count; index++)
                {
                    // Each node's CleanEntity is turned into a profile, with IsCloseVolume passed
                    // on, and extruded with the preview values.
                    if (ExtrusionNode.Extruded(Geometer.ProfileEntity(((System.Collections.ObjectModel.Collection<ObservableIndexedGeometryNode>)this.selGeomList)[index].Node.CleanEntity, this.extrudeWin.IsCloseVolume), previewDirection, previewOffset, previewDepth, out extruded, out faceMap, false))
                    {
                        // Preview names use the list position, so a failed extrusion leaves a gap:
                        // "Extrude 0 Preview" and "Extrude 2 Preview" when the middle curve fails.
                        System.Tuple<Entity, string, PropertyData, LabelModel> preview = new System.Tuple<Entity, string, PropertyData, LabelModel>(extruded, "Extrude " + index.ToString() + " Preview", this.geom_graph.GetCurrentDefaultProperty(), null);
                        previews.Add(preview);
                    }
                }
                this.geom_graph.TemporaryGeom.SetPreview(previews, false, true, null, false, null, false, false, 0.15, false, 2.0);
            }

            internal void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs args)
            {
                this.geom_graph.TemporaryGeom.EndPreview();
                // Detaching happens before the result check, so cancel and confirm both leave no
                // node subscribed.
                foreach (ObservableIndexedGeometryNode node in this.selGeomList)
                {
                    node.PropertyChangedExtended -= this.extrusionCurveChangedHandler;
                }
                ExtrudeWindow window = (sender as ExtrudeWindow);
                if (window.ModelessResult)
                {
                    this.dirVector = this.extrudeWin.Direction;
                    this.offset = this.extrudeWin.Offset;
                    this.depth = this.extrudeWin.Depth;
                    // ToList hands the action its own list, so later changes to selGeomList do not
                    // alter it.
                    UndoableAction action = new ExtrudeGeomAction(this.geom_graph, this.selGeomList.ToList(), this.dirVector, this.offset, this.depth, window.IsCloseVolume);
                    if (this.proj.UndoRedoManager.DoAction(action))
                    {
                        // Only a successful extrusion clears the nodes' selection; on cancel or
                        // failure they stay selected.
                        foreach (ObservableIndexedGeometryNode node in this.selGeomList)
                        {
                            node.Node.IsSelected = false;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error extruding " + this.selGeomList.Count.ToString() + " curves\n\n" + action.Log);
                    }
                }
                // Cleared on every close path, whether confirmed or not.
                this.proj.ActiveOperation = "";
            }
        }
    }
}
