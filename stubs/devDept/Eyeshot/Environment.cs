// Stand-in for devDept.Eyeshot.Environment (outside library not served by any registry): the base of the
// viewport controls, a WinForms control that holds the scene (entities, layers, blocks, materials, line types,
// labels, viewports) as plain state. It has no graphics device: it draws nothing, a screen point is taken onto
// a plane through the active camera but every other screen query finds nothing, and work units run
// synchronously when started. The WPF edition's mouse and key hooks and size properties are kept as members so
// callers written against either edition compile; its WinForms mouse and key events are handed to those hooks,
// and a right click they leave unhandled opens the context menu of the WPF element that hosts the control.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Input = System.Windows.Input;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public abstract class Environment : UserControl, System.ComponentModel.ISupportInitialize
    {
        #region Nested types

        /// <summary>The arguments of a selection change: the items added to and removed from the selection.</summary>
        public class SelectionChangedEventArgs : EventArgs
        {
            public SelectionChangedEventArgs(Environment environment)
                : this(new int[0], new int[0], environment)
            {
            }

            /// <summary>A change given by the indices of the entities selected and deselected.</summary>
            public SelectionChangedEventArgs(int[] addedItems, int[] removedItems, Environment environment)
            {
                AddedItems = new List<SelectedItem>();
                RemovedItems = new List<SelectedItem>();
                foreach (int index in addedItems)
                    AddedItems.Add(new SelectedItem(environment.Entities[index]));
                foreach (int index in removedItems)
                    RemovedItems.Add(new SelectedItem(environment.Entities[index]));
            }

            public IList<SelectedItem> AddedItems { get; }

            public IList<SelectedItem> RemovedItems { get; }
        }

        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        /// <summary>The arguments of a scene draw: the viewport drawn and the entities drawn in it.</summary>
        public class DrawSceneParams
        {
            public Viewport Viewport { get; set; }

            public IList<Entity> Entities { get; set; }
        }

        #endregion

        /// <summary>The render context; it is never created, as there is no graphics device.</summary>
        public RenderContextBase renderContext;

        protected Environment()
        {
            TempEntities = new EntityList();
            Layers = new LayerKeyedCollection();
            Blocks = new BlockKeyedCollection();
            Materials = new MaterialKeyedCollection();
            LineTypes = new LineTypeKeyedCollection();
            TextStyles = new TextStyleKeyedCollection();
            Labels = new LabelList();
            Viewports = new List<Viewport>();
            Rotate = new RotateSettings();
            Zoom = new ZoomSettings();
            Pan = new PanSettings();
            Turbo = new TurboSettings();
            ProgressBar = new ProgressBar();
            RootBlock = new Block("RootBlock");
            RootBlock.Entities.Blocks = Blocks;
            Layers.Add(new Layer("Default"));
        }

        #region Licensing and version

        /// <summary>Takes the licence key the project passes; it validates nothing and grants nothing.</summary>
        public void Unlock(string serialNumber)
        {
        }

        /// <summary>Reports this assembly's name, version and company; the build date is not recorded.</summary>
        public static void GetAssembly(out string name, out string version, out string companyName, out Version assemblyVersion, out string buildDate)
        {
            Assembly assembly = typeof(Environment).Assembly;
            AssemblyName assemblyName = assembly.GetName();
            name = assemblyName.Name;
            assemblyVersion = assemblyName.Version;
            version = assemblyVersion.ToString();
            companyName = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)))?.Company ?? string.Empty;
            buildDate = string.Empty;
        }

        #endregion

        #region Scene

        /// <summary>The scene's entities: those of the root block.</summary>
        public EntityList Entities => RootBlock.Entities;

        /// <summary>Entities shown for a moment (previews), outside the scene's entity list.</summary>
        public EntityList TempEntities { get; }

        public LayerKeyedCollection Layers { get; }

        public BlockKeyedCollection Blocks { get; }

        public MaterialKeyedCollection Materials { get; }

        public LineTypeKeyedCollection LineTypes { get; }

        public TextStyleKeyedCollection TextStyles { get; }

        public LabelList Labels { get; }

        public linearUnitsType Units { get; set; }

        /// <summary>The block holding the scene's top level.</summary>
        public Block RootBlock { get; }

        /// <summary>The block being edited: the root block unless a block reference is entered.</summary>
        public Block CurrentBlock => CurrentBlockReference != null && Blocks.Contains(CurrentBlockReference.BlockName) ? Blocks[CurrentBlockReference.BlockName] : RootBlock;

        /// <summary>The block reference entered for editing; none is ever entered here.</summary>
        public BlockReference CurrentBlockReference { get; protected set; }

        /// <summary>Removes every entity, temporary entity and label from the scene.</summary>
        public void Clear()
        {
            Entities.Clear();
            TempEntities.Clear();
            Labels.Clear();
        }

        /// <summary>Updates the scene's bounding box from its entities.</summary>
        public void UpdateBoundingBox()
        {
            Entities.UpdateBoundingBox();
        }

        #endregion

        #region Viewports and view settings

        public List<Viewport> Viewports { get; }

        public int ActiveViewportIndex { get; set; }

        public Viewport ActiveViewport => Viewports[ActiveViewportIndex];

        public Camera Camera => ActiveViewport.Camera;

        public ViewCubeIcon ViewCubeIcon => ActiveViewport.ViewCubeIcon;

        public CoordinateSystemIcon CoordinateSystemIcon => ActiveViewport.CoordinateSystemIcon;

        public int ViewportsGap { get; set; }

        public RotateSettings Rotate { get; set; }

        public ZoomSettings Zoom { get; set; }

        public PanSettings Pan { get; set; }

        public TurboSettings Turbo { get; }

        public Mouse3DSettings Mouse3D { get; set; }

        public actionType ActionMode { get; set; }

        public bool ShowFps { get; set; }

        /// <summary>Whether the view is being moved by the mouse; it never is here.</summary>
        protected bool Moving => false;

        /// <summary>Sizes the viewports to the control; with no screen the viewports keep their sizes.</summary>
        public virtual void UpdateViewportsSizeAndLocation()
        {
        }

        /// <summary>Adds the default viewport when none has been added.</summary>
        public void InitializeViewports()
        {
            if (Viewports.Count == 0)
                Viewports.Add(new Viewport());
        }

        public void BeginInit()
        {
        }

        /// <summary>Ends the initialisation (from code or XAML): a control given no viewport gets the default one.</summary>
        public void EndInit()
        {
            InitializeViewports();
        }

        #endregion

        #region View (nothing is drawn)

        public virtual void ZoomFit()
        {
        }

        public void ZoomFit(int margin)
        {
        }

        /// <summary>Turns the active viewport's camera to the view.</summary>
        public void SetView(viewType view)
        {
            ActiveViewport.SetView(view);
        }

        public void SetView(viewType view, bool zoomFit, bool animate)
        {
            SetView(view);
        }

        public void ZoomOut(int amount)
        {
        }

        public void AdjustNearAndFarPlanes()
        {
        }

        public void CompileUserInterfaceElements()
        {
        }

        public void CompileUserInterfaceElements(Viewport viewport)
        {
        }

        public void PaintBackBuffer()
        {
        }

        public void SwapBuffers()
        {
        }

        public void DrawText(int x, int y, string text, Font font, Color color, ContentAlignment textAlign)
        {
        }

        public void DrawText(int x, int y, string text, Font font, Color textColor, Color fillColor, ContentAlignment textAlign, RotateFlipType rotateFlip)
        {
        }

        public void DrawImage(int x, int y, Bitmap image)
        {
        }

        protected virtual void DrawOverlay(DrawSceneParams data)
        {
        }

        protected virtual void DrawViewport(DrawSceneParams data)
        {
        }

        protected virtual void DrawVertexIndices(DrawSceneParams data)
        {
        }

        public bool ShowVertexIndices { get; set; }

        /// <summary>Orders the entities for drawing transparency; nothing is drawn, so the order is kept.</summary>
        protected IList<Entity> SortEntitiesForTransparency(Viewport viewport, IList<Entity> entities)
        {
            return entities;
        }

        #endregion

        #region Animation (no timer runs)

        public int AnimationFrameNumber { get; set; }

        public void StartAnimation(int interval = 0)
        {
        }

        public void StopAnimation()
        {
        }

        /// <summary>Advances the animation by one frame.</summary>
        protected virtual void OnAnimationTimerTick(object stateInfo)
        {
            AnimationFrameNumber++;
        }

        #endregion

        #region Screen queries (nothing is drawn: only a plane is found)

        /// <summary>Intersects the ray through the screen point (pixels from the control's top left) with a plane. The active
        /// camera looks at its target through the control's centre, its view there Frame.Y high (orthographic, rays along the
        /// view direction) or 2 Distance tan(FieldOfView / 2) high (perspective, rays from the camera). No point when the ray
        /// runs along the plane.</summary>
        public bool ScreenToPlane(System.Drawing.Point mousePosition, Plane plane, out Point3D point)
        {
            Camera camera = ActiveViewport.Camera;
            bool orthographic = camera.ProjectionMode == projectionType.Orthographic;
            double pixel = (orthographic ? camera.Frame.Y : 2 * camera.Distance * Math.Tan(camera.FieldOfView * Math.PI / 360)) / Math.Max(1, ClientSize.Height);
            Point3D onView = camera.Target + camera.Right * ((mousePosition.X - ClientSize.Width / 2.0) * pixel) + camera.Up * ((ClientSize.Height / 2.0 - mousePosition.Y) * pixel);
            Point3D from = orthographic ? onView : camera.Location;
            Vector3D direction = orthographic ? -camera.ViewNormal : new Vector3D(from, onView);
            double along = Vector3D.Dot(direction, plane.AxisZ);
            point = along == 0 ? null : from + direction * (Vector3D.Dot(new Vector3D(from, plane.Origin), plane.AxisZ) / along);
            return point != null;
        }

        /// <summary>Intersects the screen ray with the plane of the given equation, as the overload above.</summary>
        public bool ScreenToPlane(System.Drawing.Point mousePosition, PlaneEquation plane, out Point3D point)
        {
            return ScreenToPlane(mousePosition, new Plane(plane), out point);
        }

        /// <summary>Maps a world point to the screen; there is no screen projection, so every point maps to the screen origin.</summary>
        public Point3D WorldToScreen(Point3D point)
        {
            return new Point3D(0, 0, 0);
        }

        /// <summary>Maps the world point (x, y, z) to the screen, as the overload above.</summary>
        public Point3D WorldToScreen(double x, double y, double z)
        {
            return WorldToScreen(new Point3D(x, y, z));
        }

        /// <summary>Maps a screen point to the world; with no depth buffer no point is found.</summary>
        public Point3D ScreenToWorld(System.Drawing.Point mousePosition)
        {
            return null;
        }

        public int GetEntityUnderMouseCursor(System.Drawing.Point mousePosition, bool firstOnly = false)
        {
            return -1;
        }

        /// <summary>The indices of every entity under the mouse cursor; with no screen projection there are none.</summary>
        public int[] GetAllEntitiesUnderMouseCursor(System.Drawing.Point mousePosition, bool selectableOnly = false)
        {
            return new int[0];
        }

        public int GetLabelUnderMouseCursor(System.Drawing.Point mousePosition)
        {
            return -1;
        }

        public int[] GetAllCrossingEntities(Rectangle selectionBox, bool firstOnly = false)
        {
            return new int[0];
        }

        public int[] GetAllEnclosedEntities(Rectangle selectionBox)
        {
            return new int[0];
        }

        public int[] GetCrossingEntities(Rectangle selectionBox, IList<Entity> entities, bool firstOnly, bool selectableOnly, Transformation accumulatedParentTransform)
        {
            return new int[0];
        }

        public IList<HitTriangle> FindClosestTriangle(IFace entity, System.Drawing.Point mousePosition)
        {
            return new List<HitTriangle>();
        }

        public bool FindClosestTriangle(IFace entity, System.Drawing.Point mousePosition, out Point3D point, out int triangleIndex)
        {
            point = null;
            triangleIndex = -1;
            return false;
        }

        /// <summary>The entity vertex nearest the mouse within the given distance in pixels; with no screen projection none is found.</summary>
        public int FindClosestVertex(System.Drawing.Point mousePosition, double maxDistance, out Point3D vertex)
        {
            vertex = null;
            return -1;
        }

        protected virtual int[] GetVisibleEntitiesFromBackBuffer(Viewport viewport, byte[] rgbValues, int stride, int bpp, Rectangle selectionBox, bool firstOnly)
        {
            return new int[0];
        }

        public virtual void ProcessSelectionVisibleOnly(Rectangle selectionBox, bool firstOnly, bool invert, SelectionChangedEventArgs eventArgs, bool selectableOnly = true, bool temporarySelection = false)
        {
        }

        /// <summary>Finds the curve point nearest the mouse; there is no screen, so none is found and the point and index are left as they are.</summary>
        public void FindClosestCurve(ICurve curve, System.Drawing.Point mousePosition, out double distance, ref Point3D point, ref int index)
        {
            distance = double.MaxValue;
        }

        /// <summary>The index of the viewport whose rectangle holds the point, or -1.</summary>
        public int GetViewportUnderMouse(System.Drawing.Point mousePosition)
        {
            for (int i = 0; i < Viewports.Count; i++)
            {
                if (new Rectangle(Viewports[i].Location, Viewports[i].Size).Contains(mousePosition))
                    return i;
            }
            return -1;
        }

        /// <summary>Sets the colour that encodes an index when drawing for selection; nothing is drawn here.</summary>
        public void SetColorDrawForSelection(int index)
        {
        }

        public void UpdateVisibleSelection()
        {
        }

        public bool SuspendSetColorForSelection { get; set; }

        public event SelectionChangedEventHandler SelectionChanged;

        #endregion

        #region Work units

        public event ProgressChangedEventHandler ProgressChanged;

        public event WorkCompletedEventHandler WorkCompleted;

        public event WorkCancelledEventHandler WorkCancelled;

        public ProgressBar ProgressBar { get; }

        private WorkUnit _currentWork;

        /// <summary>Runs the work unit to its end on the calling thread, then raises WorkCompleted (WorkCancelled when it was cancelled).</summary>
        public void StartWork(WorkUnit workUnit)
        {
            _currentWork = workUnit;
            try
            {
                workUnit.DoWork();
            }
            finally
            {
                _currentWork = null;
            }
            if (workUnit.Cancelled)
                WorkCancelled?.Invoke(this, EventArgs.Empty);
            else
                WorkCompleted?.Invoke(this, new WorkCompletedEventArgs(workUnit));
        }

        /// <summary>Asks the running work unit to stop.</summary>
        public void CancelWork()
        {
            _currentWork?.Cancel();
        }

        #endregion

        #region Printing and export (there is no picture to print)

        public void Print(bool plotViewportFrame = true)
        {
        }

        public void PrintPreview(Size size, bool plotViewportFrame = true)
        {
        }

        public void PageSetup()
        {
        }

        public void CopyToClipboardVector(bool plotViewportFrame = true)
        {
        }

        public void WriteToFileVector(bool plotViewportFrame, string filename)
        {
        }

        #endregion

        #region WPF-edition members

        public bool IsLoaded => IsHandleCreated;

        public double ActualWidth => Width;

        public double ActualHeight => Height;

        /// <summary>The mouse position of a WPF mouse event, relative to this control.</summary>
        public System.Windows.Point GetMousePosition(System.Windows.Input.MouseEventArgs e)
        {
            System.Drawing.Point p = PointToClient(Control.MousePosition);
            return new System.Windows.Point(p.X, p.Y);
        }

        protected virtual void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        protected virtual void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
        }

        protected virtual void OnMouseWheel(System.Windows.Input.MouseWheelEventArgs e)
        {
        }

        protected virtual void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>Raises the WinForms event, then the WPF hook with the button pressed.</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            OnMouseDown(new Input.MouseButtonEventArgs(Input.Mouse.PrimaryDevice, System.Environment.TickCount, WpfButton(e.Button)));
        }

        /// <summary>Raises the WinForms event, then the WPF hook with the button released (as WPF's mouse-up event, so the hook
        /// may mark it handled); a right button left unhandled opens the host's context menu, as on a WPF element.</summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            var args = new Input.MouseButtonEventArgs(Input.Mouse.PrimaryDevice, System.Environment.TickCount, WpfButton(e.Button)) { RoutedEvent = Input.Mouse.MouseUpEvent };
            OnMouseUp(args);
            if (e.Button == System.Windows.Forms.MouseButtons.Right && !args.Handled)
                OpenHostContextMenu();
        }

        /// <summary>Finds the WindowsFormsHost that holds this control in WPF's windows and opens the nearest context menu from
        /// it up the element tree, at the mouse over the element it is set on; none where no element up the tree has one.</summary>
        private void OpenHostContextMenu()
        {
            foreach (System.Windows.PresentationSource source in System.Windows.PresentationSource.CurrentSources)
            {
                var elements = new Stack<System.Windows.DependencyObject>();
                if (source.RootVisual != null)
                    elements.Push(source.RootVisual);
                while (elements.Count > 0)
                {
                    System.Windows.DependencyObject element = elements.Pop();
                    Control child = (element as System.Windows.Forms.Integration.WindowsFormsHost)?.Child;
                    if (child == this || child != null && child.Contains(this))
                    {
                        for (System.Windows.DependencyObject owner = element; owner != null; owner = System.Windows.Media.VisualTreeHelper.GetParent(owner))
                        {
                            System.Windows.Controls.ContextMenu menu = System.Windows.Controls.ContextMenuService.GetContextMenu(owner);
                            if (menu != null)
                            {
                                menu.PlacementTarget = owner as System.Windows.UIElement;
                                menu.IsOpen = true;
                                return;
                            }
                        }
                        return;
                    }
                    for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++)
                        elements.Push(System.Windows.Media.VisualTreeHelper.GetChild(element, i));
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            OnMouseMove(new Input.MouseEventArgs(Input.Mouse.PrimaryDevice, System.Environment.TickCount));
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            OnMouseWheel(new Input.MouseWheelEventArgs(Input.Mouse.PrimaryDevice, System.Environment.TickCount, e.Delta));
        }

        /// <summary>Raises the WinForms event, then the WPF hook with the key, reported by the window WPF takes keyboard input from
        /// (none while WPF has no window with keyboard input, since its key events need one).</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var source = Input.Keyboard.PrimaryDevice.ActiveSource;
            if (source != null)
                OnKeyDown(new Input.KeyEventArgs(Input.Keyboard.PrimaryDevice, source, System.Environment.TickCount, Input.KeyInterop.KeyFromVirtualKey((int)e.KeyCode)));
        }

        /// <summary>The WPF mouse button of the WinForms one: the button of the same name.</summary>
        private static Input.MouseButton WpfButton(System.Windows.Forms.MouseButtons button) =>
            (Input.MouseButton)Enum.Parse(typeof(Input.MouseButton), button.ToString());

        #endregion
    }
}
