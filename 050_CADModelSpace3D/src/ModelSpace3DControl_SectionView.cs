/*
 * Defines the viewport class, the view model that drives it, and the outer view model that lists
 * the docked panels. `CAD3DControl` reorders entities for transparency before each draw.
 * `CAD3DViewModel` keeps the viewport it receives in `Initialize` and uses it to build section
 * views. A section view places the first clipping plane and constrains the object manipulator to
 * one axis. It then cuts every visible mesh, including meshes inside referenced blocks, and adds
 * the resulting curves as new layers and entities. The same view model also keeps blocks and their
 * references in step by name, and records the work-unit handlers it subscribes so it can detach
 * them all when work completes or is cancelled.
 */
using Tooler.Utils;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using CADModelSpace;
using devDept.Eyeshot.Entities;
using System.Collections.Generic;
using System.Windows.Media;
using System.Linq;
using System;
using devDept.Eyeshot;
using devDept.Geometry;
using static devDept.Eyeshot.Environment;

namespace CADModelSpace3D
{
    public class CAD3DControl : CADControl
    {
        public CAD3DControl()
        {
        }

        /// <summary>
        /// Draws nothing before the control is loaded. Entities are reordered by
        /// `SortEntitiesForTransparency` before the base draw, and any exception from either step
        /// is caught, so that frame ends without rethrowing.
        /// </summary>
        protected override void DrawViewport(DrawSceneParams p)
        {
            try
            {
                if (!IsLoaded)
                    return;

                p.Entities = SortEntitiesForTransparency(p.Viewport, p.Entities);
                base.DrawViewport(p);
            }
            catch (Exception)
            {
                // Not sure what the error is
            }
        }
    }


    public class CAD3DViewModel : CADViewModel
    {
        #region Constructor and Destructor

        /// <summary>
        /// Sets the captions shown for the viewport panel and the layer panel.
        /// </summary>
        public CAD3DViewModel()
        {
            Caption = "CAD3D Model";
            LayersVM.Caption = "Visibility";
        }
        
        #endregion

        #region Properties

        /// <summary>
        /// The viewport itself. It is null until `Initialize` runs, so every member that uses it
        /// depends on that call.
        /// </summary>
        protected CAD3DControl _CAD3DMV;

        /// <summary>
        /// This list and the next two record exactly the handlers subscribed through
        /// `AddWorkUnitEvents`, so `ClearWorkUnitEvents` can unsubscribe those and no others.
        /// </summary>
        protected IList<ProgressChangedEventHandler> _ProgressChangeEvents = new List<ProgressChangedEventHandler>();

        protected IList<WorkCancelledEventHandler> _WorkCancelledEvents = new List<WorkCancelledEventHandler>();

        protected IList<WorkCompletedEventHandler> _WorkCompletedEvents = new List<WorkCompletedEventHandler>();

        /// <summary>
        /// Number placed in section layer names. It starts at 1 and only advances when a section
        /// call produced curves, so each such call gets its own layer names.
        /// </summary>
        private int _SectionPlaneID = 1;

        /// <summary>
        /// Holds one reference per block name, so `RemoveBlock` can find the entity to delete;
        /// adding a block with the same name overwrites the entry.
        /// </summary>
        private IDictionary<string, BlockReference> _BlockName2BlockReference = new Dictionary<string, BlockReference>();

        /// <summary>
        /// Which plane is active; `NONE` means no section is shown.
        /// </summary>
        private AXISALIGNPLANETYPE _ActiveSectionView = AXISALIGNPLANETYPE.NONE;

        #endregion

        #region Virutal and Public Functions

        /// <summary>
        /// The base class is initialised before the viewport is stored and configured. The event
        /// subscriptions use `+=`, so calling this twice would attach each handler twice.
        /// </summary>
        public virtual void Initialize(CAD3DControl cadMV)
        {
            base.Initialize(cadMV);
            _CAD3DMV = cadMV;

            DisplayVM.BottomColor = Colors.White; // Remove the gradient background
            DisplayVM.TopColor = Colors.White;
            DisplayVM.GridAlwaysBehind = true; // Grid always behind entities
            DisplayVM.OriginSymbolVisible = false;
            DisplayVM.ToolBarPositionType = (devDept.Eyeshot.ToolBar.positionType)11;

            // Capping is turned off, so the clipping plane cuts the model without filling the cut
            // faces.
            _CAD3DMV.ClippingPlane1.Capping = false;

            // Register events
            _UpdateStatusBar += StatusVM.UpdateStatusBar;
            _OnDoneEvent += DoneEvent;
            _OnEndEvent += EndEvent;
        }

        public virtual void InitializeModelData(IList<devDept.Eyeshot.Entities.Entity> e, Stack<UndoRedoCommandItem> u, Stack<UndoRedoCommandItem> r)
        {
            EntitiesVM.AddRange(e);
            _CAD3DMV.Invalidate();
        }

        public void Invalidate3DControl()
        {
            _CAD3DMV.Invalidate();
        }

        public void DoZoomFit()
        {
            _CAD3DMV.ZoomFit();
        }

        /// <summary>
        /// Returns the viewport's live collection rather than a copy.
        /// </summary>
        public IList<Entity> GetEntities()
        {
            return _CAD3DMV.Entities;
        }

        /// <summary>
        /// `NONE` returns at once, so it does not cancel a section that is already active. The
        /// bounding box is refreshed before it is read. For example, a box from (0,0,0) to
        /// (10,20,30) gives the default point (5,10,15), and a non-null `dr` replaces it. Every
        /// successful call adds a further set of section layers; earlier sets are not removed.
        /// </summary>
        public void DoSectionView(AXISALIGNPLANETYPE pln_type, Point3D dr = null)
        {
            if (AXISALIGNPLANETYPE.NONE == pln_type)
                return;

            _CAD3DMV.UpdateBoundingBox();
            Point3D p = (_CAD3DMV.Entities.BoxMin + _CAD3DMV.Entities.BoxMax) / 2;
            if (dr != null)
            {
                p = dr;
            }

            EnableClippingPlane(pln_type, p);
            DoSectionCurves(_CAD3DMV.ClippingPlane1.Plane);
        }

        public void GetSectionView(out AXISALIGNPLANETYPE pln_type, out Point3D pt)
        {
            pln_type = _ActiveSectionView;
            // The null-conditional chain yields null if any link is missing, and the clone keeps
            // callers from moving the live plane origin.
            pt = _CAD3DMV?.ClippingPlane1?.Plane?.Origin?.Clone() as Point3D;
        }

        public void CancelSectionView()
        {
            DisableClippingPlane();
        }

        #endregion

        #region Clipping Planes 

        /// <summary>
        /// Moves the manipulator to the point's height and limits dragging to the model's Z extent
        /// plus 10% on each side. For example, Z from 0 to 50 gives padding 5 and the range [-5,
        /// 55]; a flat model gets padding 0.
        /// </summary>
        private void SetXYClippingPlane(Point3D pt)
        {
            _CAD3DMV.ClippingPlane1.ShowPlane = true; // Required to make clipping work
            _CAD3DMV.ClippingPlane1.Edit(System.Drawing.Color.Transparent);
            Translation translation = new Translation(0, 0, pt.Z);
            _CAD3DMV.ObjectManipulator.Transformation = translation;

            Double zMin = _CAD3DMV.Entities.BoxMin.Z;
            Double zMax = _CAD3DMV.Entities.BoxMax.Z;

            // Add padding
            Double padding = (zMax - zMin) * 0.1;

            _CAD3DMV.ObjectManipulator.TranslationRange = new Interval(zMin - padding, zMax + padding);
        }

        private void SetYZClippingPlane(Point3D pt)
        {
            _CAD3DMV.ClippingPlane1.ShowPlane = true; // Required to make clipping work
            _CAD3DMV.ClippingPlane1.Edit(System.Drawing.Color.Transparent);
            // Aligns the XY plane onto a plane through `pt` with normal +X. The position is then
            // reset to the origin, because the transformation alone places the manipulator.
            Align3D align = new Align3D(Plane.XY, new Plane(pt, Vector3D.AxisX));
            _CAD3DMV.ObjectManipulator.Transformation = align;
            _CAD3DMV.ObjectManipulator.Position = new Point3D(0, 0, 0);

            double xMin = _CAD3DMV.Entities.BoxMin.X;
            double xMax = _CAD3DMV.Entities.BoxMax.X;
            //Add padding
            double padding = (xMax - xMin) * 0.1;
            // Padding works as in the XY case, but over the X extent.
            _CAD3DMV.ObjectManipulator.TranslationRange = new Interval(xMin - padding, xMax + padding);
        }

        private void SetXZClippingPlane(Point3D pt)
        {
            _CAD3DMV.ClippingPlane1.ShowPlane = true; // Required to make clipping work
            _CAD3DMV.ClippingPlane1.Edit(System.Drawing.Color.Transparent);
            // The plane normal is -Y, so movement along the manipulator axis is the negative of Y.
            Align3D align = new Align3D(Plane.XY, new Plane(pt, Vector3D.AxisY * -1.0));
            _CAD3DMV.ObjectManipulator.Transformation = align;
            _CAD3DMV.ObjectManipulator.Position = new Point3D(0, 0, 0);
            double yMin = _CAD3DMV.Entities.BoxMin.Y;
            double yMax = _CAD3DMV.Entities.BoxMax.Y;
            //Add padding
            double padding = (yMax - yMin) * 0.1;
            // Because the axis is negated, the Y limits are negated and swapped. For example, Y
            // from 0 to 20 gives padding 2 and the range [-22, 2].
            _CAD3DMV.ObjectManipulator.TranslationRange = new Interval(-1.0 * yMax - padding, -1.0 * yMin + padding);
        }

        /// <summary>
        /// The viewport is put in idle mode, the X and Y translation handles and the Z rotation
        /// handle are hidden, and the interface elements are recompiled and redrawn. All of this
        /// happens before the plane-specific setup. The active plane is recorded last, even for
        /// `NONE`.
        /// </summary>
        private void EnableClippingPlane(AXISALIGNPLANETYPE pln_type, Point3D pt)
        {
            _CAD3DMV.SetOperationMode(CADControl.OperationMode.IDLE);
            _CAD3DMV.ObjectManipulator.StyleMode = (devDept.Eyeshot.ObjectManipulator.styleType)1;
            _CAD3DMV.ObjectManipulator.TranslateX.Visible = false;
            _CAD3DMV.ObjectManipulator.TranslateY.Visible = false;
            _CAD3DMV.ObjectManipulator.RotateZ.Visible = false;
            _CAD3DMV.CompileUserInterfaceElements();
            _CAD3DMV.Invalidate();


            switch (pln_type)
            {
                case AXISALIGNPLANETYPE.XY:
                    SetXYClippingPlane(pt);
                    break;
                case AXISALIGNPLANETYPE.YZ:
                    SetYZClippingPlane(pt);
                    break;
                case AXISALIGNPLANETYPE.XZ:
                    SetXZClippingPlane(pt);
                    break;
                case AXISALIGNPLANETYPE.NONE:
                    break;
            }
            _ActiveSectionView = pln_type;
        }

        /// <summary>
        /// Undoes `EnableClippingPlane`: it cancels the plane, clears the active type, shows the
        /// hidden handles again, removes the translation limit and returns the viewport to select
        /// mode.
        /// </summary>
        private void DisableClippingPlane()
        {
            _CAD3DMV.ClippingPlane1.Cancel();
            _ActiveSectionView = AXISALIGNPLANETYPE.NONE;
            _CAD3DMV.ObjectManipulator.StyleMode = (devDept.Eyeshot.ObjectManipulator.styleType)0;
            _CAD3DMV.ObjectManipulator.TranslateX.Visible = true;
            _CAD3DMV.ObjectManipulator.TranslateY.Visible = true;
            _CAD3DMV.ObjectManipulator.RotateZ.Visible = true;
            _CAD3DMV.ObjectManipulator.TranslationRange = new Interval(double.MinValue, double.MaxValue);
            _CAD3DMV.CompileUserInterfaceElements();
            _CAD3DMV.Invalidate();
            _CAD3DMV.SetOperationMode(CADControl.OperationMode.SELECT);
        }

        #endregion

        #region Section Views

        /// <summary>
        /// Each mesh on a visible layer is cut by the plane, and other top-level entity types are
        /// skipped. A mesh on visible layer Walls with counter 1 yields curves named "Section 1:
        /// Walls", carrying the mesh colour.
        /// </summary>
        private void DoSectionCurves(devDept.Geometry.Plane pln)
        {
            
            // section_result
            // 1st element: list of sections
            // 2nd element: string of layer name
            // 3rd element: color
            List<Tuple<ICurve[], string, System.Drawing.Color>> section_result = new List<Tuple<ICurve[], string, System.Drawing.Color>>();
            foreach (Entity e in _CAD3DMV.Entities)
            {
                
                var layer = _CAD3DMV.Layers[e.LayerName];
                if (!layer.Visible)
                    continue;
                
                var section_l_name = "Section " + _SectionPlaneID.ToString() + ": " + layer.Name;
                if (e is Mesh mesh)
                {
                    ICurve[] sections = mesh.Section(pln);
                    if (sections.Any())
                    {
                        section_result.Add(Tuple.Create(sections, section_l_name, mesh.Color));
                    }
                }
            }

            // Blocks
            foreach (var br in _CAD3DMV.Entities.OfType<BlockReference>())
            {
                // References whose block name is not registered in the viewport are skipped.
                if (!_CAD3DMV.Blocks.Contains(br.BlockName))
                    continue;
                foreach (var e in _CAD3DMV.Blocks[br.BlockName].Entities)
                {
                    var layer = _CAD3DMV.Layers[e.LayerName];
                    if (!layer.Visible)
                        continue;
                    
                    var section_l_name = "Section " + _SectionPlaneID.ToString() + ": " + layer.Name;
                    if (e is Mesh local_mesh)
                    {
                        // The block's mesh is cloned before being moved into the reference's
                        // position, so the shared block definition is left unchanged.
                        Mesh mesh = (Mesh)local_mesh.Clone();
                        mesh.TransformBy(br.Transformation);
                        ICurve[] sections = mesh.Section(pln);
                        if (sections.Any())
                        {
                            section_result.Add(Tuple.Create(sections, section_l_name, mesh.Color));
                        }
                    }
                }
            }


            // Put the results in the CAD Viewmodel
            if (section_result.Any())
            {
                // Each result gets its own layer, created with the converted mesh colour, and its
                // curves are added as entities on that layer.
                foreach (var item in section_result)
                {
                    IEnumerable<Entity> entity_coll = item.Item1.Cast<Entity>();
                    
                    LayersVM.TryAddLayer(item.Item2, LORRAVIA.ColourManagement.ConvertColour(item.Item3), 5.0f);
                    EntitiesVM.AddRange(entity_coll, item.Item2, item.Item3);
                }
                _SectionPlaneID++;
            }
        }
        
        #endregion

        #region Add & Delete BlockReferences
        
        /// <summary>
        /// A block whose name already exists replaces the old definition; otherwise it is added.
        /// The name map is updated for each block, and all references are then added as entities in
        /// one call.
        /// </summary>
        public void AddBlocks(IReadOnlyDictionary<devDept.Eyeshot.Block, BlockReference> blks)
        {
            foreach (var b_kvp in blks)
            {
                var block = b_kvp.Key;
                var bf = b_kvp.Value;

                // Add to dictionary 
                if (!_CAD3DMV.Blocks.Contains(block.Name))
                {
                    _CAD3DMV.Blocks.Add(block);
                }
                else
                {
                    _CAD3DMV.Blocks.ReplaceItem(block);
                }

                _BlockName2BlockReference[block.Name] = bf;
            }
            EntitiesVM.AddRange(blks.Values);
        }

        public void AddBlock(devDept.Eyeshot.Block b, BlockReference bref)
        {
            // Add to dictionary 
            if (!_CAD3DMV.Blocks.Contains(b.Name))
            {
                _CAD3DMV.Blocks.Add(b);
            }
            else
            {
                _CAD3DMV.Blocks.ReplaceItem(b);
            }

            _BlockName2BlockReference[b.Name] = bref;
            EntitiesVM.Add(bref);
        }

        /// <summary>
        /// Does nothing if the viewport has no block by that name, even when a stored reference
        /// remains. Otherwise the reference entity is removed before the block definition itself.
        /// </summary>
        public void RemoveBlock(string block_name)
        {
            if (!_CAD3DMV.Blocks.Contains(block_name))
                return;

            if (_BlockName2BlockReference.TryGetValue(block_name, out BlockReference bref))
            {
                EntitiesVM.Remove(bref);
                _BlockName2BlockReference.Remove(block_name);
            }
            _CAD3DMV.Blocks.Remove(block_name);
        }
        #endregion

        #region Show Progress



        /// <summary>
        /// Show or hide the progress bar below the CAD3DControl
        /// </summary>
        public void IsProgressBarVisible(bool is_visible)
        {
            _CAD3DMV.ProgressBar.Visible = is_visible;
        }

        /// <summary>
        /// Start a new work unit
        /// </summary>
        public void StartWork(WorkUnit w)
        {
            // The view model's own cleanup handlers go into the same lists as the caller's. When
            // work completes or is cancelled, every recorded handler is detached, so caller
            // handlers must be added again for each work unit.
            AddWorkUnitEvents(null, _CAD3DMV_WorkCancelled, _CAD3DMV_WorkCompleted);
            _CAD3DMV.StartWork(w);
        }

        /// <summary>
        /// Cancel the work unit
        /// </summary>
        public void CancelWork()
        {
            _CAD3DMV.CancelWork();
        }

        /// <summary>
        /// Null arguments are skipped. Each non-null handler is both subscribed and recorded, so
        /// adding the same handler twice records and subscribes it twice.
        /// </summary>
        public void AddWorkUnitEvents(ProgressChangedEventHandler onChangedEvent, WorkCancelledEventHandler onCancelledEvent, WorkCompletedEventHandler onCompleteEvent)
        {
            if (onChangedEvent != null)
            {
                _CAD3DMV.ProgressChanged += onChangedEvent;
                _ProgressChangeEvents.Add(onChangedEvent);
            }

            if (onCancelledEvent != null)
            {
                _CAD3DMV.WorkCancelled += onCancelledEvent;
                _WorkCancelledEvents.Add(onCancelledEvent);
            }

            if (onCompleteEvent != null)
            {
                _CAD3DMV.WorkCompleted += onCompleteEvent;
                _WorkCompletedEvents.Add(onCompleteEvent);
            }
        }


        private void _CAD3DMV_WorkCompleted(object sender, devDept.Eyeshot.WorkCompletedEventArgs e)
        {
            ClearWorkUnitEvents();
        }

        private void _CAD3DMV_WorkCancelled(object sender, System.EventArgs e)
        {
            ClearWorkUnitEvents();
        }

        /// <summary>
        /// Unsubscribing while the completion event is being raised is allowed, because the
        /// delegate invocation list already being run is not altered. Each list is emptied after
        /// its handlers are removed.
        /// </summary>
        private void ClearWorkUnitEvents()
        {
            foreach (ProgressChangedEventHandler onChangedEvent in _ProgressChangeEvents)
            {
                _CAD3DMV.ProgressChanged -= onChangedEvent;
            }
            _ProgressChangeEvents.Clear();

            foreach (WorkCancelledEventHandler onCancelledEvent in _WorkCancelledEvents)
            {
                _CAD3DMV.WorkCancelled -= onCancelledEvent;
            }
            _WorkCancelledEvents.Clear();

            foreach (WorkCompletedEventHandler onCompleteEvent in _WorkCompletedEvents)
            {
                _CAD3DMV.WorkCompleted -= onCompleteEvent;
            }
            _WorkCompletedEvents.Clear();
        }
        #endregion

        #region Events

        /// <summary>
        /// Clears the entity view model's listeners and returns the status bar to idle; `EndEvent`
        /// below does the same.
        /// </summary>
        private void DoneEvent(object sender, object e)
        {
            EntitiesVM.ClearCollectionChangedListeners();
            EntitiesVM.ClearEditEntityListeners();
            InvokeUpdateStatusBar(this, StatusBarData.Idle);
        }

        private void EndEvent(object sender, object e)
        {
            EntitiesVM.ClearCollectionChangedListeners();
            EntitiesVM.ClearEditEntityListeners();
            InvokeUpdateStatusBar(this, StatusBarData.Idle);
        }
        
        #endregion
    }

    /// <summary>
    /// Encapsulate the logic and data portion of the 3D ModelSpace part
    /// </summary>
    public class ModelSpace3DViewModel : LORRAVIA.PropertyChangedRaiser
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModelSpace3DViewModel()
        {
            // The viewport view model comes first, followed by its selection, layer, display and
            // file panels. The control's hide methods remove panels from this collection.
            DockViews = new System.Collections.ObjectModel.ObservableCollection<object>();
            CAD3DVM = new CAD3DViewModel();
            DockViews.Add(CAD3DVM);
            DockViews.Add(CAD3DVM.SelectionVM);
            DockViews.Add(CAD3DVM.LayersVM);
            DockViews.Add(CAD3DVM.DisplayVM);
            DockViews.Add(CAD3DVM.FileIOVM);
        }
        /// <summary>
        /// List of panel views
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> DockViews
        {
            get;
            private set;
        }

        /// <summary>
        /// CAD 3D viewmodel for the whole 3D workspace
        /// </summary>
        public CAD3DViewModel CAD3DVM
        {
            get; private set;
        }
    }
}
