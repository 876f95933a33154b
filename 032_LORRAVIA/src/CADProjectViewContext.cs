/*
 * Connects a CAD 3D project's geometry graph to the on-screen views built for its nodes. It also
 * saves and restores the viewport layout, per-node view state, contour range and notification
 * settings as SceneSettings, renders screenshots, draws and exports property tables, and applies
 * selection and visibility rules. The constructor subscribes to graph, preview-list,
 * display-control and undo/redo events. OnGraphNodesChanged and OnTemporaryGeometryNodesChanged
 * then keep two dictionaries and one observable list in step, through addGeometryView and
 * removeGeometryView only. Subclasses supply the per-node view (getGeometryNodeView,
 * initialize_node) and choose selection behaviours in addSelectionBehaviours. Many members read
 * ViewportLayout and expect it to be assigned first. detach removes the subscriptions the
 * constructor made.
 */
using System;
using Eyeshot3DView;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.ComponentModel;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Windows.Media.Imaging;
using System.Reflection;
using libxl;
using System.IO;
using Microsoft.Win32;
using System.Windows.Input;
using System.Linq.Expressions;
using devDept.Eyeshot.Labels;
using System.Windows;
using System.Collections.ObjectModel;
using devDept.Geometry;
using EntityOperators;
using System.Runtime.CompilerServices;
using Size = System.Drawing.Size;
using System.Windows.Threading;
using LORRAVIA.StageFactors;

using System.Collections;

using System.Windows.Interop;
using LORRAVIA.View;
using Scenes;


namespace LORRAVIA
{
    public abstract class CADProjectViewContext : StagedProjectViewContext, ICADProjectViewContext, INotifyPropertyChanged, INumberFormatSource, Scenes.IScreenshotCreator
    {
        #region Scene
        /// <summary>
        /// Raised by OnGeometryNodePropertyChanged with (project, node, new property, old property)
        /// whenever a node's AppliedProperties changes. It starts with an empty delegate, so
        /// raising it never needs a null check. The constructor adds the property-assignment
        /// listener and detach removes it.
        /// </summary>
        public event Action<ICAD3DProject, GeometryNode, PropertyData, PropertyData> 
                       OnPostProcessPropertyAssignmentChange = delegate { };

        /// <summary>
        /// Public delegate slots whose signatures match the scene getter and setter methods below,
        /// so those methods can be stored in them. Nothing in this class assigns or calls them.
        /// </summary>
        public Action<SceneModel> _LORRAVIAViewportLayoutGetter;
        public Action<SceneSettings> _LORRAVIAViewportLayoutSetter;
        public Action<SceneModel> _GeometryNodeViewGetter;
        public Action<SceneSettings> _GeometryNodeViewSetter;
        /// <summary>
        /// Name given to the parent SceneSettings that GeometryNodeViewGetter builds. Its children
        /// are the per-node view settings, and DeleteUnusedGeometryNodeViewSceneSettings later
        /// prunes them.
        /// </summary>
        public static string GEOMETRY_NODE_VIEW_PARENT = "GeometryNodeViewParent";
        /// <summary>
        /// Adds one viewport-layout entry to the scene. It holds two children, the layout settings
        /// and the maximization setting, plus one display row naming the current layout.
        /// LORRAVIAViewportLayoutSetter reads the children back: the helper reads the layout child
        /// and ApplyViewportMaximizationSetting finds the maximization child by name.
        /// GetViewportMaximizationSetting dereferences ViewportLayout, so a layout must already be
        /// assigned when this runs.
        /// </summary>
        public void LORRAVIAViewportLayoutGetter(SceneModel scene)
        {
            // A null ViewportLayout is passed through to the generic getter.
            SceneSettings guiSettings = SceneHandling.genericSceneSettingsGetter(ViewportLayout);
            // Marks this entry as viewport settings, as opposed to the per-object entries added by
            // the other getters.
            guiSettings.isViewportSetting = true;
            guiSettings.childSettings.Add(DefaultDisplaySettings.GetViewportLayoutSettingsSceneHelper());
            guiSettings.childSettings.Add(GetViewportMaximizationSetting());


            // Display rows are (label, value) text pairs. Here the value is the display name of
            // the layout settings currently in use.
            guiSettings.settingsToDisplay.Add(new Tuple<string, string>("Viewport Layout",
                                              DefaultDisplaySettings.get_current_viewport_layout_settings().display_name));
            
            scene.SceneSettingsList.Add(guiSettings);
        }

        /// <summary>
        /// Restores a layout entry written by LORRAVIAViewportLayoutGetter. The display-settings
        /// helper is tried first. The maximization state is applied whether or not the helper
        /// succeeds. The generic setter onto the layout object itself is used only when the helper
        /// returns false.
        /// </summary>
        public void LORRAVIAViewportLayoutSetter(SceneSettings setting)
        {
            var success = DefaultDisplaySettings.SetViewportLayoutSettingsSceneHelper(setting);
            ApplyViewportMaximizationSetting(setting);
            if (!success)
            {
                SceneHandling.genericSceneSettingsSetter(ViewportLayout,
                                                         setting);
            }
            // Runs after either path, so the project receives the display settings however they
            // were restored.
            DefaultDisplaySettings.setPropertiesToProject(this, true);

            // Repaints only when a layout exists. Without one, the settings still reach the
            // display settings, but nothing is redrawn.
            ViewportLayout?.InvalidateViewport();
        }

        /// <summary>
        /// Saves every node view's settings under one parent entry. The first child is the
        /// CADViewContext's own settings, which the setter recognises by type. Each later child is
        /// named by its node's UID, so the setter can match it to a view after a reload.
        /// </summary>
        public void GeometryNodeViewGetter(SceneModel scene)
        {
            SceneSettings childrenList = SceneHandling.GetSceneSettingsInstance(GEOMETRY_NODE_VIEW_PARENT,
                                                                                 typeof(GeometryNodeView).ToString(),
                                                                                 Assembly.GetAssembly(typeof(GeometryNodeView)).FullName);

            childrenList.childSettings.Add(CADViewContext.Applier.GetSceneSettings());

            // The model leaves are fetched once. Each view is then checked against them by UID.
            var leaves = CADProject.GeomGraph.getModelLeaves();
            // ToList takes a snapshot of the views, so the scene can be built from a fixed set of
            // keys.
            foreach (GeometryNodeView nodeView in _viewedGeometryToGeometry.Keys.ToList())
            {
                SceneSettings child = nodeView.Applier.GetSceneSettings();
                child.Name = nodeView.IdentifierModel.UID;

                // Every view gets a settings child, but only model leaves get a Visible / Not
                // Visible row in the display list.
                if (leaves.Any(x => x.UID.Equals(nodeView.IdentifierModel.UID)))
                {
                    childrenList.settingsToDisplay.Add(new Tuple<string, string>(nodeView.IdentifierModel.Name,
                                                                                  nodeView.IsExplicitlyVisible ? "Visible" : "Not Visible"));
                }

                childrenList.childSettings.Add(child);
            }

            scene.SceneSettingsList.Add(childrenList);
        }

        /// <summary>
        /// Reverse of GeometryNodeViewGetter. The child typed as CADViewContext carries only the
        /// global default transparency. Every other child is matched by Name to a current view's
        /// node UID. Children whose UID matches no view are ignored, so settings for deleted nodes
        /// do no harm.
        /// </summary>
        public void GeometryNodeViewSetter(SceneSettings setting)
        {
            foreach (SceneSettings child in setting.childSettings)
            {
                if (SceneHandling.GetSceneSettingsType(child) == typeof(CADViewContext))
                {
                    // Only the SceneGlobalDefaultTransparency entry is read from the context
                    // child. Any other entries in it are left unused here.
                    Tuple<string, object> setting1 = child.settings.FirstOrDefault(x => x.Item1.Equals("SceneGlobalDefaultTransparency"));
                    if (setting1 != null)
                    {
                        // The value must be boxed as a double. A boxed int, for example, makes the
                        // `as double?` cast yield null, and the current transparency is kept.
                        CADViewContext.GlobalDefaultTransparency = (setting1.Item2 as double?) ?? CADViewContext.GlobalDefaultTransparency;
                    }

                    continue;
                }

                // A linear search per child over a fresh list of views. With n children and m
                // views this is n times m UID comparisons.
                var nodeView = GeometryToViewedGeometry.Values.ToList().Find(x => x.IdentifierModel.UID.Equals(child.Name));
                if (nodeView != null)
                {
                    nodeView.Applier.ApplySettings(child);
                }
            }
        }

        /// <summary>
        /// Strips stale per-node entries from every saved scene. Within each entry typed as
        /// GeometryNodeView (the parent written by GeometryNodeViewGetter), a child is removed when
        /// its type is a subclass of GeometryNodeView and its Name matches no current view's UID.
        /// Children of other types, such as the CADViewContext child, are kept.
        /// </summary>
        public void DeleteUnusedGeometryNodeViewSceneSettings()
        {
            // Works on the copy returned by GetSceneModelListCopy, while still editing the
            // SceneSettings objects inside each scene. A null project leaves nothing to prune.
            List<SceneModel> scenes = ((Project)CADProject)?.GetSceneModelListCopy();

            if (scenes != null)
            {
                foreach (SceneModel scene in scenes)
                {
                    foreach (SceneSettings setting in scene.SceneSettingsList)
                    {
                        if (SceneHandling.GetSceneSettingsType(setting).Equals(typeof(GeometryNodeView)))
                        {
                            // Matches are collected first and removed after the loop, because
                            // removing from childSettings while enumerating it would throw.
                            List<SceneSettings> toRemove = new List<SceneSettings>();

                            foreach (SceneSettings nodeViewSetting in setting.childSettings)
                            {
                                if (SceneHandling.GetSceneSettingsType(nodeViewSetting).IsSubclassOf(typeof(GeometryNodeView)) &&
                                   !ViewedGeometryToGeometry.Any(x => x.Key.IdentifierModel.UID.Equals(nodeViewSetting.Name)))
                                {
                                    toRemove.Add(nodeViewSetting);
                                }
                            }

                            CollectionUtil.RemoveRange(setting.childSettings, toRemove);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses reflection to add a display row for each public property of the object that has a
        /// SceneAttribute whose display flag is true and also has a DisplayPropertyAttribute. The
        /// row is (displayString, value.ToString()).
        /// </summary>
        public static void GenerateDisplayDictionary(SceneSettings sceneSettings, IHasSceneSettings displayObject)
        {
            PropertyInfo[] properties = displayObject.GetType().GetProperties();

            foreach (var prop in properties)
            {
                bool hasSceneAttr = Attribute.IsDefined(prop, typeof(SceneAttribute));
                bool display = hasSceneAttr ? ((SceneAttribute)Attribute.GetCustomAttribute(prop, typeof(SceneAttribute))).display : false;
                bool hasDisplayPropertyAttr = Attribute.IsDefined(prop, typeof(DisplayPropertyAttribute));

                // The non-short-circuit & evaluates all three flags, but display is already false
                // whenever the SceneAttribute is missing, so the result matches &&.
                if (hasSceneAttr & display & hasDisplayPropertyAttr)
                {
                    string displayName = ((DisplayPropertyAttribute)Attribute.GetCustomAttribute(prop, typeof(DisplayPropertyAttribute))).displayString;
                    sceneSettings.settingsToDisplay.Add(new Tuple<string, string>(displayName, prop.GetValue(displayObject).ToString()));
                }
            }
        }

        /// <summary>
        /// Supplied by subclasses. Null means no contour range exists, and the two contour-range
        /// methods below then do nothing beyond returning an empty entry.
        /// </summary>
        public abstract ContourRange CurrentContourRange { get; }

        public abstract void applySettingsToAllOverlayTables(OverlayTableSettings settings);

        /// <summary>
        /// Returns the contour range's settings, the ShowContourLines flag and one child holding
        /// the colour table, named after the table. With no current range it returns an empty entry
        /// that only carries the ContourRange type name, so callers always get a non-null result.
        /// </summary>
        public SceneSettings GetContourRangeSettings()
        {
            SceneSettings sceneSetting = new SceneSettings();
            sceneSetting.objectTypeName = typeof(ContourRange).ToString();

            if (CurrentContourRange != null)
            {
                // Replaces the placeholder created above, so the type name then comes from the
                // applier's own settings.
                sceneSetting = CurrentContourRange.Applier.GetSceneSettings();
                sceneSetting.settings.Add(Tuple.Create("ShowContourLines", (object)CADViewContext.ShowContourLines));

                SceneSettings colourTableSetting = SceneHandling.genericSceneSettingsGetter(CurrentContourRange.ColourTable);
                // The child is named after the table because ApplyContourRangeSettings finds the
                // table to restore by this name.
                colourTableSetting.Name = CurrentContourRange.ColourTable.Name;
                sceneSetting.childSettings.Add(colourTableSetting);
            }

            return sceneSetting;
        }

        /// <summary>
        /// Applies the range settings, restores ShowContourLines, then looks up the saved colour
        /// table by name in AutoFormatList and applies the saved settings onto that table. If no
        /// table has that name, the current table is kept. With duplicate names, the first match
        /// wins because of the break.
        /// </summary>
        public void ApplyContourRangeSettings(SceneSettings ContourSetting, ObservableCollection<ColourTable> AutoFormatList)
        {
            if (ContourSetting != null && CurrentContourRange != null)
            {
                CurrentContourRange.Applier.ApplySettings(ContourSetting);

                var showContourLineSetting = ContourSetting.settings.FirstOrDefault(x => x.Item1.Equals("ShowContourLines"));
                if (showContourLineSetting != null)
                {
                    // A missing or non-bool value keeps the current ShowContourLines.
                    CADViewContext.ShowContourLines = (showContourLineSetting.Item2 as bool?) ?? CADViewContext.ShowContourLines;
                }

                // The colour table child is found by the ColourTable type name, not by its Name,
                // because Name holds the table's own name.
                var colourTableSetting = ContourSetting.childSettings.FirstOrDefault(x => x.objectTypeName.Equals(typeof(ColourTable).ToString()));
                if (colourTableSetting != null)
                {
                    bool hasSetting = false;
                    foreach (ColourTable item in AutoFormatList)
                    {
                        if (item.Name == colourTableSetting.Name)
                        {
                            CurrentContourRange.ColourTable = item;
                            SceneHandling.genericSceneSettingsSetter(CurrentContourRange.ColourTable, colourTableSetting);
                            hasSetting = true;
                            break;
                        }
                    }
                }

                // Locations and sample colours are recomputed after every apply, even when no
                // colour table child was found, so the range reflects the newly applied settings.
                CurrentContourRange.setLocations();
                CurrentContourRange.generateSampleColours();
            }
        }

        /// <summary>
        /// Records whether a viewport is maximized and, only if so, which one. The entry is named
        /// "ViewportMaximization" so that ApplyViewportMaximizationSetting can find it. When the
        /// layout has no MaximizeViewport action, the entry has no values, and applying it leaves
        /// the layout as it is.
        /// </summary>
        public SceneSettings GetViewportMaximizationSetting()
        {
            SceneSettings sceneSetting = SceneHandling.GetSceneSettingsInstance("ViewportMaximization",
                                                                                typeof(Render.GridLayout).ToString(),
                                                                                Assembly.GetAssembly(typeof(Render.GridLayout)).FullName);

            // ViewportLayout is dereferenced here without a null check, so it must be set before
            // this is called.
            Render.MaximizeViewport action = ViewportLayout.ActionList.get<Render.MaximizeViewport>();

            if (action != null)
            {
                sceneSetting.settings.Add(Tuple.Create("viewport_is_currently_maximized", (object)action.viewport_is_currently_maximized));
                if (action.viewport_is_currently_maximized)
                {
                    sceneSetting.settings.Add(Tuple.Create("current_maximized_viewport_index", (object)action.current_maximized_viewport_index));
                }
            }
            return sceneSetting;
        }

        /// <summary>
        /// Restores the maximized state from a saved entry. A missing flag or index falls back to
        /// the layout's current value. Example: the saved flag is true with index 2 and viewport 0
        /// is currently maximized. The layout is reset to its original form and then viewport 2 is
        /// maximized. A saved flag of false resets the layout.
        /// </summary>
        public void ApplyViewportMaximizationSetting(SceneSettings sceneSettings)
        {
            // Only a child named ViewportMaximization is read. It is produced by
            // GetViewportMaximizationSetting and nested under the viewport layout setting by
            // LORRAVIAViewportLayoutGetter.
            SceneSettings sceneSetting = sceneSettings.childSettings.FirstOrDefault(x => x.Name.Equals("ViewportMaximization"));

            if(sceneSetting != null)
            {
                // Unlike GetViewportMaximizationSetting, this tolerates a missing layout by
                // finding no action.
                Render.MaximizeViewport action = ViewportLayout?.ActionList.get<Render.MaximizeViewport>();

                if (action != null)
                {
                    bool? isMaximized = sceneSetting.settings.FirstOrDefault(x => x.Item1.Equals("viewport_is_currently_maximized"))?.Item2 as bool?;
                    if (isMaximized ?? action.viewport_is_currently_maximized)
                    {
                        int index = sceneSetting.settings.FirstOrDefault(x => x.Item1.Equals("current_maximized_viewport_index"))?.Item2 as int? ?? action.current_maximized_viewport_index;
                        // maximize_viewport is always called on an unmaximized layout, so an
                        // active maximization is undone first.
                        if (action.viewport_is_currently_maximized)
                        {
                            action.reset_to_original_layout();
                        }
                        action.maximize_viewport(index);
                    }
                    else
                    {
                        action.reset_to_original_layout();
                    }
                }
            }
        }

        /// <summary>
        /// The notifications entry comes from the application-wide notification bar group, not from
        /// this context, so every project's scene saves the same group.
        /// </summary>
        public SceneSettings NotificationsSettingGetter()
        {
            return RFCApp.CurrentRFCApp.NotificationBarGroup.Applier.GetSceneSettings();
        }


        /// <summary>
        /// Finds the child whose Name is the full type name of LORRAVIANotificationGroup and
        /// applies it to the application-wide group. Without such a child, nothing changes.
        /// </summary>
        public void NotificationsSettingSetter(SceneSettings setting)
        {
            SceneSettings childSetting = setting.childSettings.FirstOrDefault(x => x.Name.Equals(typeof(LORRAVIANotificationGroup).ToString()));

            if (childSetting != null)
            {
                SceneHandling.genericSceneSettingsSetter(RFCApp.CurrentRFCApp.NotificationBarGroup, childSetting);
            }
        }

        /// <summary>
        /// Renders up to five viewports at twice their size and draws each one at twice its offset
        /// onto a white canvas twice the layout's size. The result is returned as a WPF
        /// BitmapSource. Example: an 800x600 layout gives a 1600x1200 image, and a viewport at
        /// (400, 0) is drawn at (800, 0). Returns null when there is no layout or when any viewport
        /// fails to render.
        /// </summary>
        public BitmapSource createScreenshot()
        {
            if (ViewportLayout == null)
            {
                return null;
            }

            // At most five viewports are captured. A layout with fewer leaves the remaining
            // slots empty.
            Bitmap[] viewportScreenshots = new Bitmap[5];

            int _viewportHeight = ViewportLayout.Height;
            int _viewportWidth = ViewportLayout.Width;

            // Every size and location below is multiplied by this factor, so the canvas and the
            // per-viewport bitmaps stay aligned.
            double _scale = 2;

            for (int i = 0; i < 5 && i < ViewportLayout.Viewports.Count; i++)
            {
                int _bitmapHeight = (int)(ViewportLayout.Viewports[i].Size.Height * _scale);
                int _bitmapWidth = (int)(ViewportLayout.Viewports[i].Size.Width * _scale);

                // A viewport with zero width or height after scaling, such as a collapsed one, is
                // left as a null slot and skipped when drawing.
                if ((_bitmapHeight == 0) || (_bitmapWidth == 0))
                {
                    viewportScreenshots[i] = null;
                    continue;
                }

                try
                {
                    viewportScreenshots[i] = ViewportLayout.Viewports[i].RenderToBitmap(_scale);
                    ViewportLayout.CompileUserInterfaceElements(ViewportLayout.Viewports[i]);
                }
                catch
                {
                    // Any exception from rendering is reported as a scale error in a message box,
                    // and the whole screenshot is abandoned.
                    System.Windows.MessageBox.Show("Error: Invalid scale value.");
                    return null;
                }
            }

            ViewportLayout.ExplicitViewportPrintFlag = false;

            bool accTrans = ViewportLayout.AccurateTransparency;
            if (ViewportLayout.AccurateTransparency != accTrans)
            {
                ViewportLayout.AccurateTransparency = accTrans;
            }

            // The canvas covers the whole layout, so gaps between viewports keep the white
            // background.
            System.Drawing.Bitmap finalBitmap = new Bitmap((int)(_viewportWidth * _scale), (int)(_viewportHeight * _scale));

            using (Graphics g = Graphics.FromImage(finalBitmap))
            {
                //This is to fix bitmaps not getting cleared in the exported png
                g.Clear(System.Drawing.Color.White);

                for (int i = 0; i < viewportScreenshots.Length; i++)
                {
                    // Both tests are needed: null slots were skipped or never rendered, and
                    // indexes past the viewport count have no Location to read.
                    if ((viewportScreenshots[i] != null)
                        && (i < ViewportLayout.Viewports.Count))
                    {
                        g.DrawImage(viewportScreenshots[i],
                                    (int)(ViewportLayout.Viewports[i].Location.X * _scale),
                                    (int)(ViewportLayout.Viewports[i].Location.Y * _scale));
                    }
                }
            }

            // GetHbitmap creates a GDI handle, which is released once the bitmap source is built.
            IntPtr hBitmap = finalBitmap.GetHbitmap();
            System.Windows.Media.Imaging.BitmapSource convertedMap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                                                                                           IntPtr.Zero,
                                                                                                           Int32Rect.Empty,
                                                                                                           BitmapSizeOptions.FromEmptyOptions());
            // DeleteObject releases the GDI handle. Then the final canvas and every per-viewport
            // bitmap are disposed, with null slots passed over by ?. below.
            DeleteObject(hBitmap);
            finalBitmap.Dispose();
            foreach (Bitmap screenshot in viewportScreenshots)
            {
                screenshot?.Dispose();
            }

            return convertedMap;
        }

        /// <summary>
        /// P/Invoke of the Win32 gdi32 DeleteObject, used to free the HBITMAP that
        /// Bitmap.GetHbitmap allocates.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        #endregion

        #region View

        /// <summary>
        /// Sets up the context for a project, in a fixed order. CADViewContext is created before
        /// LabelFactory is assigned, because that property writes through it. The three view
        /// collections exist before the graph events are subscribed, so the handlers always find
        /// them. Listeners are created last and hooked to the undo/redo manager, the graph's
        /// deletion events and the property-assignment event.
        /// </summary>
        public CADProjectViewContext(Project proj, ILabelFactory labelFactory)
            : base(proj as IStagedProject)
        {
            // An `as` cast: CAD3DProject is null if proj is not a CAD3DProject, and the graph
            // accesses that follow dereference it.
            CAD3DProject = proj as CAD3DProject;
            CADViewContext = new CADViewContext();
            // The setter forwards to CADViewContext.LabelFactory, which is why this line must
            // follow the creation of CADViewContext.
            LabelFactory = labelFactory;

            GuideView = new CADGuideView(this, CADProject.GeomGraph.GeometryDisplayControl.Guide);

            // These three collections hold the same node/view pairs. addGeometryView and
            // removeGeometryView are the only places that change them, and they keep them in step.
            _geometryViews = new FinalizableObservableCollection<GeometryNodeView>();
            _geometryToViewedGeometry = new Dictionary<GeometryNode, GeometryNodeView>();
            _viewedGeometryToGeometry = new Dictionary<GeometryNodeView, GeometryNode>();

            // Every subscription made here, except the grouping and PropertyChanged hooks, is
            // removed again in detach.
            CADProject.GeomGraph.Nodes.CollectionChanged += OnGraphNodesChanged;
            CADProject.GeomGraph.TemporaryGeom.CurrentPreviewList.CollectionChanged += OnTemporaryGeometryNodesChanged;
            CADProject.GeomGraph.TemporaryGeom.CurrentPreviewList.CollectionFinalized += OnTemporaryGeometryNodesFinalized;
            // Both handlers share one event. Each acts only when its own key (Begin or End
            // LongNodeListOperation) is in the event's Properties.
            CADProject.GeomGraph.PropertyChangedExtended += OnBeginLongNodeListOperation;
            CADProject.GeomGraph.PropertyChangedExtended += OnEndLongNodeListOperation;
            CADProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended += OnActivePiecesPropertyChanged;

            // A virtual call from the base constructor. A subclass override runs before the
            // subclass's own constructor body, so it must not rely on fields that body sets.
            addSelectionBehaviours();
            CAD3DProject.PropertyChanged += on_cad3dproject_property_changed;

            CAD3DProject.NodeGroupingChanged += ProcessChangesToNodeGroups;
            // The project's views raise their mouse and key events on one hub attached to the
            // project (CADViewInteractionEvents), to which the interactive commands subscribe.
            if (CADViewInteractionAttachmentSource.GetInteractionEvents(CAD3DProject) == null)
                CADViewInteractionAttachmentSource.SetInteractionEvents(CAD3DProject, new CADViewInteractionEvents());
            // Starts empty for each context. Nothing in this class reads or writes its entries.
            FunctionIDHasBeenConstructed = new Dictionary<string, bool>();

            // s_RendererType is static, so switching to texture mapping here applies to every
            // context in the process, not just this one.
            if (RFCApp.CurrentRFCApp.UseNewContouringMethod)
            {
                SetRendererType(RendererType.TextureMapping);
            }

            #region Listeners
            GeometryNodeCreatedEventListener = new GeometryNodeCreatedEventListener();
            GeometryNodeDeletedEventListener = new GeometryNodeDeletedEventListener();
            GeometryNodePropertyAssignmentChangedListener = new GeometryNodePropertyAssignmentChangedListener();
            MaterialDefinitionChangedEventListener = new MaterialDefinitionChangedEventListener();
            GeometryNodeViewPropertyChangedEventListener = new GeometryNodeViewPropertyChangedEventListener();

            // The undo/redo listener is given the project, and its OnActionExecuted is then hooked
            // to the project's UndoRedoManager.
            ActionExecutedEventListener = new ActionUndoRedoExecutedEventListener(CAD3DProject);
            CAD3DProject.UndoRedoManager.PropertyChangedExtended += ActionExecutedEventListener.OnActionExecuted;

            CADProject.GeomGraph.RaiseGeometryNodeDeleted += GeometryNodeDeletedEventListener.OnGeometryNodeDeleted;
            CADProject.GeomGraph.RaiseGeometryNodesDeleted += GeometryNodeDeletedEventListener.OnGeometryNodesDeleted;

            OnPostProcessPropertyAssignmentChange += GeometryNodePropertyAssignmentChangedListener.OnPropertyAssignmentChanged;

            GeometryNodePropertyChangedEventListener = new GeometryNodePropertyChangedEventListener();
            #endregion
        }

        /// <summary>
        /// The same object as CAD3DProject, exposed through the ICAD3DProject interface.
        /// </summary>
        public ICAD3DProject CADProject { get { return CAD3DProject; } }
        public CAD3DProject CAD3DProject { get; private set; }
        public CADViewContext CADViewContext { get ; protected set; }
        /// <summary>
        /// Stored on CADViewContext, not here, so code that uses CADViewContext directly sees the
        /// same factory.
        /// </summary>
        public ILabelFactory LabelFactory { get { return CADViewContext.LabelFactory; } protected set { CADViewContext.LabelFactory = value; } }
        /// <summary>
        /// True when the project also implements ICAD3DStagedProject.
        /// </summary>
        public bool ProjectHasStaging { get { return CAD3DProject is ICAD3DStagedProject; } }

        /// <summary>
        /// A public delegate field that ProcessChangesToNodeGroups invokes once per batch of
        /// changed nodes.
        /// </summary>
        public GroupingChangedEventHandler NodeGroupingChanged;

        /// <summary>
        /// Virtual default that enables hover highlighting. Subclasses can override it to turn
        /// highlighting off.
        /// </summary>
        public virtual bool getHighlightOnMouseOver()      
        {
            return true;
        }

        /// <summary>
        /// Lets each changed node's view react to its new group, then reports the whole batch once
        /// through NodeGroupingChanged. Nodes with no view, or whose view is not a
        /// GroupableNodeView, are skipped in the loop but still included in the event. An empty
        /// batch raises nothing. The sequence is enumerated twice, by foreach and by Any.
        /// </summary>
        public virtual void ProcessChangesToNodeGroups(IEnumerable<GeometryNode> changedNodes)
        {
            foreach (var node in changedNodes)
            {
                if (GeometryToViewedGeometry.TryGetValue(node, out GeometryNodeView display)
                    && display is GroupableNodeView groupDisplay)
                {
                    groupDisplay.ProcessGroupAssignmentChange();
                }
            }

            if (changedNodes.Any())
            {
                NodeGroupingChanged?.Invoke(changedNodes);
            }
        }
        #endregion

        #region Viewport Layout 

        /// <summary>
        /// Raised by the ViewportLayout setter with the old and new layout. It is not raised when
        /// no one has subscribed.
        /// </summary>
        public event PropertyChangedExtendedEventHandler ViewportLayoutChanged;
        /// <summary>
        /// The layout lives on CADViewContext. Assigning a layout unregisters the old one as a
        /// selection context, installs three listeners on the new layout's ActionList (each only if
        /// that type is not already there), and hooks the resize and maximize events that update
        /// HasViewportChanged. It then registers the new layout as the CAD-view selection context,
        /// raises ViewportLayoutChanged and calls the subclass hook. The value must be non-null,
        /// since value.ActionList is read right after it is stored.
        /// </summary>
        public LORRAVIAViewportLayout ViewportLayout
        {
            get { return CADViewContext.ViewportLayout; }
            set 
            {
                LORRAVIAViewportLayout oldLORRAVIALayout = CADViewContext.ViewportLayout;
                if (oldLORRAVIALayout != null)
                {
                    unregisterSelectionChangedContext(oldLORRAVIALayout);
                }

                CADViewContext.ViewportLayout = value;

                if (value.ActionList.get<View.ViewportLayoutSettingsListener>() == null)
                {
                    // The settings listener is given the CADViewContext, and the display listener
                    // and view cube handler are given DefaultDisplaySettings. Changes made through
                    // the layout's actions therefore reach the shared display settings.
                    value.ActionList.add<View.ViewportLayoutSettingsListener>(false).cad_view_context = CADViewContext;
                }
                if (value.ActionList.get<View.ViewportLayoutSettingsListener.CADDisplayListener>() == null)
                {
                    value.ActionList.add<View.ViewportLayoutSettingsListener.CADDisplayListener>(false).set_cad_display(DefaultDisplaySettings);
                }
                if (value.ActionList.get<View.ViewCubeContextMenuHandler>() == null)
                {
                    value.ActionList.add<View.ViewCubeContextMenuHandler>(true).set_display_settings(DefaultDisplaySettings);
                }

                Render.ResizeLayout resize_action = value.ActionList.get<Render.ResizeLayout>();
                if (resize_action != null)
                {
                    // Resizing and maximizing always mark the viewports as changed. Unmaximizing
                    // instead rechecks the dividers, because the restored layout may or may not
                    // differ from the original.
                    resize_action.Resized += viewport_action_ResizedMaximized;
                }

                Render.MaximizeViewport maximize_action = value.ActionList.get<Render.MaximizeViewport>();
                if (maximize_action != null)
                {
                    maximize_action.Maximized += viewport_action_ResizedMaximized;
                    maximize_action.UnMaximized += viewport_action_CheckSplitters;
                }

                // Selection events that carry this layout as their context are then recognised as
                // coming from the CAD view. addDeselectEntityAfterLastComponentDeselectedInCADView
                // relies on this.
                registerSelectionChangedContext(value, SELECTION_CHANGED_CONTEXT_CADVIEW);
                // The event is raised only when someone has subscribed.
                ViewportLayoutChanged?.Invoke(this, new PropertyChangedExtendedEventArgs("ViewportLayout", oldLORRAVIALayout, value));
                // Runs last, so an override sees the new layout with its listeners installed and
                // subscribers already told.
                PostProcessViewportLayoutLoaded();
            }
        }
        protected void viewport_action_ResizedMaximized(object sender, EventArgs e)
        {
            HasViewportChanged = true;
        }
        protected void viewport_action_CheckSplitters(object sender, EventArgs e)
        {
            CheckSplitters();
        }
        /// <summary>
        /// Sets HasViewportChanged from whether the current layout's dividers differ from their
        /// original ratios. If any link in the chain is null, the flag is left as it is.
        /// </summary>
        public void CheckSplitters()
        {
            var dividerChanged = DefaultDisplaySettings?.get_current_viewport_layout_settings()?.layout.isCurrentDividerDifferentFromOriginal();
            if (dividerChanged != null)
            {
                HasViewportChanged = (bool)dividerChanged;
            }
        }

        private bool HasViewportChanged_;

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool HasViewportChanged
        {
            get { return HasViewportChanged_; }
            set
            {
                HasViewportChanged_ = value;
                RaisePropertyChanged("HasViewportChanged");
            }
        }
        /// <summary>
        /// Undoes user changes to the layout: unmaximizes if needed, restores the original divider
        /// ratios and clears HasViewportChanged. Without a layout it does nothing.
        /// </summary>
        public void ResetViewports()
        {
            if (ViewportLayout == null)
            {
                return;
            }

            if (ViewportLayout.ActionList.get<Render.MaximizeViewport>()?.viewport_is_currently_maximized == true)
            {
                ViewportLayout.ActionList.get<Render.MaximizeViewport>().reset_to_original_layout();
            }

            ViewportLayout.Layout.restore_original_divider_ratios();

            HasViewportChanged = false;
        }
        /// <summary>
        /// Empty hook for subclasses, called at the end of the ViewportLayout setter.
        /// </summary>
        protected virtual void PostProcessViewportLayoutLoaded()
        {

        }

        /// <summary>
        /// Returns the first unique layout item whose view is Perspective, in the order
        /// get_all_unique_items gives them, or -1 when the layout has none.
        /// </summary>
        public int getFirstPerspectiveViewport()
        {
            var layout = DefaultDisplaySettings.get_current_viewport_layout_settings();
            foreach (int item in layout.layout.get_all_unique_items())
            {
                if (layout.get_view(item) == ViewportLayoutSettings.View.Perspective)
                {
                    return item;
                }
            }
            return -1;
        }
        /// <summary>
        /// Returns -1 only for the perspective search above. Here the result defaults to 0 when
        /// every item is orthographic and none is perspective. Example: items 0 to 3, where 1 and 3
        /// are non-orthographic and none is perspective, give 3. If item 2 were perspective, 2
        /// would be returned as soon as it is reached.
        /// </summary>
        protected int getResultsViewportIndex()
        {
            //Try to get a perspective viewport, fall back to the last non-orthographic one
            var layout = DefaultDisplaySettings.get_current_viewport_layout_settings();
            var items = layout.layout.get_all_unique_items();
            int fallback = 0;
            foreach (int item in items)
            {
                if (!layout.get_viewport_property(ViewportLayoutSettings.ViewportProperty.Orthographic, item))
                {
                    fallback = item;
                }
                if (layout.get_view(item) == ViewportLayoutSettings.View.Perspective)
                {
                    return item;
                }
            }
            return fallback;
        }
        #endregion

        #region ViewModes
        /// <summary>
        /// Raised by RefreshViewOptions with empty arguments, so subscribers rebuild the whole View
        /// Options menu rather than one entry.
        /// </summary>
        public event PropertyChangedExtendedEventHandler ViewOptionsChanged;

        /// <summary>
        /// Refreshes the View Options menu. Use this if the contents of a View Option need
        /// to change, e.g. the colours of the slip plane radio buttons to indicate where
        /// there is a failure.
        /// </summary>
        public virtual void RefreshViewOptions()
        {
            ViewOptionsChanged?.Invoke(this, new PropertyChangedExtendedEventArgs());
        }

        /// <summary>
        /// By default the interaction role is the view mode's own name. Subclasses can map mode
        /// names to other roles.
        /// </summary>
        protected virtual string getRoleForViewMode(string viewModeName)
        {
            return viewModeName;
        }

        /// <summary>
        /// Sets the role before the mode switch completes, so CAD interaction filters by the new
        /// mode's role from the start.
        /// </summary>
        protected override void PreviewViewModeChanged(ViewModeModel oldMode, ViewModeModel newMode)
        {
            CADProject.GeomGraph.GeometryDisplayControl.RoleForCADInteraction = getRoleForViewMode(newMode.Name);
        }

        /// <summary>
        /// Sealed so that every subclass repaints after a mode change. Nothing else happens here.
        /// </summary>
        protected sealed override void AfterViewModeChanged(ViewModeModel a, ViewModeModel __)
        {
            ViewportLayout?.InvalidateViewport();
        }
        #endregion

        #region Guide
        /// <summary>
        /// Created in the constructor from the graph's guide. detach calls its DetachListeners.
        /// </summary>
        public CADGuideView GuideView { get; private set; }
        #endregion

        #region Notifications
        /// <summary>
        /// The message bar of the view; the document view passes hyperlink clicks to it.
        /// </summary>
        public FlowbarNotifications flowbarNotifications { get; } = new FlowbarNotifications();
        #endregion

        #region ToolTips
        /// <summary>
        /// Always ModelTooltip for this context.
        /// </summary>
        public ToolTipType tool_tips_type
        {
            get
            {
                return ToolTipType.ModelTooltip;
            }
        }
        #endregion

        #region DefaultDisplaySettings
        /// <summary>
        /// Stored on CADViewContext, so the layout listeners that were given CADViewContext or
        /// these settings share one instance.
        /// </summary>
        public CADDisplaySettings DefaultDisplaySettings
        {
            get
            {
                return CADViewContext.DefaultDisplaySettings;
            }
            protected set
            {
                CADViewContext.DefaultDisplaySettings = value;
            }
        }
        #endregion

        #region Boundaries
        /// <summary>
        /// Returns the model's extents padded on every side by a tenth of the bounding-box
        /// diagonal, for lighting and rendering. Example: BoxMin (0,0,0) and BoxMax (30,40,0) have
        /// a diagonal of 50, so the pad is 5. The lengths are then 40, 50 and 10, light_bounds_min
        /// is (-5,-5,-5), and ModelCenter is the unpadded (15,20,0). With no graph or no box, a
        /// default-constructed info is returned.
        /// </summary>
        public GeometryBoundaryInfo GetGeometryBoundaries()
        {
            var graph = CAD3DProject.GeomGraph;
            GeometryBoundaryInfo info = new GeometryBoundaryInfo();

            if (graph == null || graph.BoxMax == null || graph.BoxMin == null)
            {
                return info;
            }

            // Using the diagonal gives flat models a real depth: a z extent of 0 still pads by 2
            // times the pad length.
            double expansionLength = graph.BoxMin.DistanceTo(graph.BoxMax) * 0.1;

            Point3D expandedBoundsMin = graph.BoxMin - new Point3D(expansionLength,
                                                                   expansionLength,
                                                                   expansionLength);
            Point3D expandedBoundsMax = graph.BoxMax + new Point3D(expansionLength,
                                                                   expansionLength,
                                                                   expansionLength);

            info.x_length = expandedBoundsMax.X - expandedBoundsMin.X;
            info.y_length = expandedBoundsMax.Y - expandedBoundsMin.Y;
            info.z_length = expandedBoundsMax.Z - expandedBoundsMin.Z;
            info.ModelCenter = (graph.BoxMax + graph.BoxMin) / 2.0;
            info.light_bounds_min = expandedBoundsMin;

            return info;
        }
        #endregion

        #region GeometryNodeView
        /// <summary>
        /// Node-to-view map. A node has at most one view, and every key here appears as a value in
        /// the reverse map and in _geometryViews.
        /// </summary>
        protected Dictionary<GeometryNode, GeometryNodeView> _geometryToViewedGeometry;
        protected Dictionary<GeometryNodeView, GeometryNode> _viewedGeometryToGeometry;
        /// <summary>
        /// Ordered, observable list of the same views. FinalizeCollection is called on it after
        /// batches of graph changes.
        /// </summary>
        protected FinalizableObservableCollection<GeometryNodeView> _geometryViews;
        /// <summary>
        /// Created the first time GeometryViews is read, then reused.
        /// </summary>
        protected ReadOnlyFinalizableObservableCollection<GeometryNodeView> _roGeometryViews;

        /// <summary>
        /// Subclasses build the view for a node. Returning null means the node gets no view, and
        /// every caller skips it.
        /// </summary>
        public abstract GeometryNodeView getGeometryNodeView(GeometryNode geometry);

        public IReadOnlyDictionary<GeometryNode, GeometryNodeView> GeometryToViewedGeometry
        {
            get
            {
                return _geometryToViewedGeometry;
            }
        }
        public IReadOnlyDictionary<GeometryNodeView, GeometryNode> ViewedGeometryToGeometry
        {
            get
            {
                return _viewedGeometryToGeometry;
            }
        }
        /// <summary>
        /// Always returns the same read-only wrapper around _geometryViews, so it reflects later
        /// adds and removes.
        /// </summary>
        public ReadOnlyFinalizableObservableCollection<GeometryNodeView> GeometryViews
        {
            get
            {
                if (_roGeometryViews == null)
                {
                    _roGeometryViews = new ReadOnlyFinalizableObservableCollection<GeometryNodeView>(_geometryViews);
                }
                return _roGeometryViews;
            }
        }
        #endregion

        #region Table, chart and export
        /// <summary>
        /// ID for the point-data viewport legend. pointDataViewportLegendAssociatedNodeID starts
        /// empty and is not changed in this class.
        /// </summary>
        public const string POINT_DATA_VIEWPORT_LEGEND_ID = "point_data_viewport_legend_id";
        public string pointDataViewportLegendAssociatedNodeID = "";

        /// <summary>
        /// Shows, updates or hides a property table overlay. With no layout it returns true and
        /// does nothing. The image is added to the overlay drawer once, matched by ID. When it is
        /// visible and no property of type Property exists, the image is hidden and false is
        /// returned. Otherwise the table is rebuilt from the synced settings and drawn into the
        /// image.
        /// </summary>
        protected bool updateTableOverlay<Property, Project>(OverlayImage oi, PropertyOverlaySettings settings, bool isVisible, Project proj, List<string> colHeaders = null)
            where Property : PropertyData, IRFCProperty where Project : ICAD3DProject, IStagedProject
        {
            if (ViewportLayout == null)
            {
                return true;
            }

            if (!ViewportLayout.ScreenOverlayDrawer.Images.Any(img => img.ID == oi.ID))
            {
                ViewportLayout.ScreenOverlayDrawer.Images.Add(oi);
            }

            if (isVisible)
            {
                // The row and column settings are synced before the table is built, so the table
                // uses the current property list.
                if (!updateTableSettingsOverlay<Property, Project>(proj, settings, colHeaders))
                {
                    oi.visible = false;
                    return false;
                }

                PropertyDataTable<Property, Project> propertyTable = new PropertyDataTable<Property, Project>(proj, settings);
                propertyTable.RebuildTable();

                // When a viewport is maximized and the active viewport differs from the configured
                // one, the table is moved to the active viewport so it stays on screen. Example:
                // configured index 1, with viewport 3 maximized and active, gives 3.
                oi.ViewportIndex = ((ViewportLayout.ActionList.get<Render.MaximizeViewport>()?.viewport_is_currently_maximized ?? false) &&
                                    (ViewportLayout.ActiveViewportIndex != settings.ViewportIndex)) ? ViewportLayout.ActiveViewportIndex : settings.ViewportIndex;

                oi.viewportAlignment = settings.ViewportAlignment;
                oi.contentAlignment = settings.TableAlignment;

                if (settings.IsFloatingEnabled)
                {
                    oi.OverlayPositionType = OverlayElement.PositionType.PERCENTAGE;

                    // Percentages are stored as 0 to 100 and the overlay expects fractions, so 25
                    // becomes 0.25.
                    oi.pt_percentage.X = settings.OverlayPositionPercentage.X / 100f;
                    oi.pt_percentage.Y = settings.OverlayPositionPercentage.Y / 100f;
                }
                else
                {
                    oi.OverlayPositionType = OverlayElement.PositionType.ALIGNMENT;
                }

                oi.image = propertyTable.drawGrid();
                oi.visible = true;
            }
            else
            {
                oi.visible = false;
            }
            return true;
        }

        /// <summary>
        /// Builds and fills a property table from the given settings without touching any overlay.
        /// exportTableOverlay uses it to get the grid.
        /// </summary>
        protected PropertyDataTable<Property, Project> getTableOverlay<Property, Project>(PropertyOverlaySettings settings, Project proj)
            where Property : PropertyData, IRFCProperty where Project : ICAD3DProject, IStagedProject
        {
            PropertyDataTable<Property, Project> propertyTable = new PropertyDataTable<Property, Project>(proj, settings);
            propertyTable.RebuildTable();
            return propertyTable;
        }

        /// <summary>
        /// Brings the overlay settings in line with the project's properties of type Property. Used
        /// properties are taken, or, when none are used, the first property of that type in the
        /// project list. If there is none at all, false is returned. Missing column headers are
        /// added as visible columns, missing properties are added as visible rows, and the rows are
        /// sorted by view order.
        /// </summary>
        protected bool updateTableSettingsOverlay<Property, Project>(Project proj, PropertyOverlaySettings settings, List<string> colHeaders = null)
            where Property : PropertyData, IRFCProperty where Project : ICAD3DProject, IStagedProject
        {
            IEnumerable<Property> usedProperties = proj.UsedProperties.OfType<Property>();
            IEnumerable<Property> properties = null;

            if (!usedProperties.Any())
            {
                Property item = proj.GetPropertyList().OfType<Property>().FirstOrDefault();
                if (item == null)
                {
                    return false;
                }
                properties = new[] { item };
            }
            else
            {
                properties = usedProperties;
            }

            if (colHeaders == null)
            {
                colHeaders = PropertyDataTable<Property, Project>.GetColHeaders(proj);
            }

            // Columns are only ever added here, so columns for headers that have disappeared stay
            // in the settings.
            foreach (var ch in colHeaders)
            {
                if (!settings.PropColSettings.Any(x => x.ColName == ch))
                {
                    settings.PropColSettings.Add(new PropertyOverlayTableColSettings(ch, ch, true));
                }
            }

            // Only the first row is checked. If its property data exists, the rows are assumed
            // valid and only missing property IDs are added.
            if (settings.PropRowSettings.Any() && settings.PropRowSettings.First().propDataExists())
            {
                foreach (var prop in properties)
                {
                    if (!settings.PropRowSettings.Any(x => x.ID == prop.ID))
                    {
                        settings.PropRowSettings.Add(new PropertyOverlayTableRowSettings(prop, true));
                    }
                }
            }
            else // PropDatas need to be match by isPropDataSame()
            {
                // Otherwise the rows are rebuilt. Rows whose data is gone, or whose data matches
                // no current property through isPropDataSame, are removed. The missing IDs are
                // then added.
                List<PropertyOverlayTableRowSettings> toRemove = new List<PropertyOverlayTableRowSettings>();

                foreach (var motrs in settings.PropRowSettings)
                {
                    if (!motrs.propDataExists())
                    {
                        toRemove.Add(motrs);
                        continue;
                    }
                    else
                    {
                        if (!properties.Any(x => motrs.isPropDataSame(x)))
                        {
                            toRemove.Add(motrs);
                        }
                    }
                }
                foreach (var item in toRemove)
                {
                    settings.PropRowSettings.Remove(item);
                }
                foreach (var prop in properties)
                {
                    if (!settings.PropRowSettings.Any(x => x.ID == prop.ID))
                    {
                        settings.PropRowSettings.Add(new PropertyOverlayTableRowSettings(prop, true));
                    }
                }
            }
            // Replaces the collection with a new sorted instance. OrderBy is stable, so rows with
            // equal view order keep their relative order.
            settings.PropRowSettings = new ObservableCollection<PropertyOverlayTableRowSettings>(settings.PropRowSettings.OrderBy(potrs => potrs.getPropDataViewOrder()));

            return true;
        }

        /// <summary>
        /// Asks for an .xlsx file named "&lt;project title&gt; - &lt;type&gt; Properties " and
        /// writes the table grid to it. The grid is built from the settings when none is passed. A
        /// cancelled dialog returns before anything is written.
        /// </summary>
        public void exportTableOverlay<Property, Project>(OverlayImage oi, PropertyOverlaySettings settings, Project proj, string type, List<List<InfoTableCell>> infoGrid = null)
            where Property : PropertyData, IRFCProperty where Project : ICAD3DProject, IStagedProject
        {
            SaveFileDialog sfd = new SaveFileDialog();

            oi.ToString();

            sfd.FileName = CADProject.Title + " - " + type + " Properties ";
            sfd.DefaultExt = ".xlsx";
            sfd.Filter = "(.xlsx)|*.xlsx";


            bool? result = sfd.ShowDialog();
            if (infoGrid == null)
            {
                infoGrid = getTableOverlay<Property, Project>(settings, proj).InfoGrid;
            }

            if (!(bool)result)
            {
                return;
            }

            exportTableToExcel(sfd.FileName, infoGrid);
        }

        /// <summary>
        /// Writes the grid to an .xlsx workbook with libxl, saves it and opens it with the shell.
        /// libxl rows and columns are zero-based, so starting both counters at 1 leaves the first
        /// row and column empty. Cells of the first grid row use the bold format and later rows use
        /// the left-aligned one. Any exception is only written to the console, so a failed export
        /// shows nothing to the user.
        /// </summary>
        protected void exportTableToExcel(string fileName, List<List<InfoTableCell>> infoGrid)
        {
            try
            {
                XmlBook book = new XmlBook();
                book.setKey("Example Licensee", "LIBXL_LICENSE_KEY");
                book.rgbMode = true;

                Sheet sheet = book.addSheet("Sheet1");
                libxl.Font font = book.addFont();
                font.bold = true;

                Format format = book.addFormat();
                format.font = font;

                Format format_numberforamt = book.addFormat();
                format_numberforamt.alignH = AlignH.ALIGNH_LEFT;


                Format format_colorblock = book.addFormat();
                format_colorblock.fillPattern = FillPattern.FILLPATTERN_SOLID;


                sheet.setCol(1, 8, 20); //(col1, col2, Width)
                sheet.setRow(1, 20); //(Row1, Height)

                string writeString = "";
                int rowCount = 1;
                foreach (List<InfoTableCell> row in infoGrid)
                {
                    int colCount = 1;
                    foreach (InfoTableCell cell in row)
                    {
                        if (cell.CellType == InfoTableCell.ITCellType.IGCT_COLOUR_BOX)
                        {
                            // Colour cells are written as the colour's ToString text with a solid
                            // fill format.
                            writeString = cell.BoxColor.ToString();
                            sheet.writeStr(rowCount, colCount, writeString, format_colorblock); //(Row, Col, writeString
                        }
                        else if (cell.CellType == InfoTableCell.ITCellType.IGCT_STRING)
                        {
                            writeString = cell.Str;
                            // Newlines become spaces, so each multi-line table label fits on one
                            // spreadsheet line.
                            writeString = writeString.Replace('\n', ' ');
                        }

                        if (rowCount == 1)
                        {
                            sheet.writeStr(rowCount, colCount, writeString, format);
                        }
                        else
                        {
                            sheet.writeStr(rowCount, colCount, writeString, format_numberforamt);
                        }
                        colCount++;
                    }
                    rowCount++;
                }
                book.save(fileName);

                // Opens the saved file with the shell's default program for .xlsx.
                System.Diagnostics.Process.Start(fileName);
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Linear search by node UID. Returns null when no viewed node has that UID.
        /// </summary>
        public GeometryNodeView GetViewForGeometryFromUID(string uid)
        {
            foreach (var item in GeometryToViewedGeometry)
            {
                if (item.Key.UID == uid)
                {
                    return item.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Forwards post-processing to the layout. With no layout it does nothing.
        /// </summary>
        protected override void RaisePostProcessEntitiesAndLabels()
        {
            if (ViewportLayout != null)
            {
                ViewportLayout.PostProcessEntitiesAndLabels();
            }
        }
        
        /// <summary>
        /// Returns the bounding box of the geology and excavation views to frame the camera on.
        /// When selected_only is set and anything is selected, only the selected views count.
        /// Otherwise any view that is selected or has a visible entity counts. Views with no
        /// geometry, and the External node when include_external is false, are skipped. If nothing
        /// is collected, the box is (0,0,0) to (10,10,10).
        /// </summary>
        public BoundingBox BoundingBoxOfView(bool selected_only = true, bool include_external = true)
        {
            EntityList selected_entities = new EntityList();
            GeometryNode ext_node = CADProject.GeomGraph.External;

            // Selection is checked once up front. With nothing selected, selected_only falls back
            // to the selected-or-visible rule below.
            bool are_any_pieces_selected = CADProject.GeomGraph.GeometryDisplayControl.SelectedNodes != null &&
                                           CADProject.GeomGraph.GeometryDisplayControl.SelectedNodes.Count > 0;


            foreach (GeometryNodeView nodeview in GeometryViews)
            {
                if (!nodeview.getAreAnyViewedGeometries())
                {
                    continue;
                }
                if (!(CAD3DGraph.IsGeologyRole(nodeview.GeometryNode?.Role) ||
                      CAD3DGraph.IsExcavationRole(nodeview.GeometryNode?.Role)))
                {
                    continue;
                }
                // Compared by reference, so only the graph's External node itself is skipped.
                if (!include_external && 
                    nodeview.GeometryNode == ext_node)
                {
                    continue;
                }

                if (selected_only && are_any_pieces_selected)
                {
                    if (nodeview.IsSelected)
                    {
                        selected_entities.AddRange(nodeview.ViewedGeometryList.Select(c => c?.Entity));
                    }
                }
                else if (nodeview.IsSelected || nodeview.getAreAnyEntitiesVisible())
                {
                    selected_entities.AddRange(nodeview.ViewedGeometryList.Select(c => c?.Entity));
                }
            }

            // Default box kept when no entities are found. BoundingBoxOfEntities overwrites min
            // and max only when it is given entities.
            Point3D max = new Point3D(10, 10, 10), min = Point3D.Origin;

            if (selected_entities.Count > 0)
            {
                Custom.BoundingBoxOfEntities(selected_entities, ref min, ref max);
            }

            return new BoundingBox() { Max = max, Min = min };
        }
        
        /// <summary>
        /// Standard .NET fixed-point format with three decimals: 1.23456 is shown as "1.235".
        /// Subclasses can override it.
        /// </summary>
        public virtual string getChartNumberFormat()
        {
            return "F3";
        }
        #endregion

        #region Sub-Entity Interaction
        /// <summary>
        /// The coordinate label is shown whenever a selection level other than NONE is active.
        /// </summary>
        public bool ShowCoordinateLabel { get { return !SelectionModeIsNone; } }
        public const string FORMAT_STRING_COORDINATES = "d_coordinates";
        public const string FORMAT_STRING_QUERY_VALUES = "d_queryValue";
        /// <summary>
        /// Instance access to the same constant, for places that can only bind to properties.
        /// </summary>
        public string GET_FORMAT_STRING_COORDINATES { get { return FORMAT_STRING_COORDINATES; } }
        #endregion

        #region Misc
        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it notifies listeners and
        /// refreshes the view entities, so the newly selected section cut is drawn.
        /// </summary>
        public string CurrentSelectedSectionCutUID
        {
            get { return _currentSelectedSectionCutUID; }
            set
            {
                if(_currentSelectedSectionCutUID != value)
                {
                    _currentSelectedSectionCutUID = value;
                    RaisePropertyChanged("CurrentSelectedSectionCutUID");
                    CADViewContext.RefreshViewEntities();
                }
            }
        }
        private string _currentSelectedSectionCutUID = "";
        /// <summary>
        /// Public flag for whoever builds the section-cut drop-down. It starts true and this class
        /// never changes it.
        /// </summary>
        public bool RecreateSelectedSectionCutDropDown = true;

        public Dictionary<string, bool> FunctionIDHasBeenConstructed;
        #endregion

        #region Adding / removing geometry nodes/ creating and tracking views from them
        /// <summary>
        /// Records a node/view pair in all three collections and starts listening to the node's
        /// property changes. A node already mapped is ignored. Each view object must be new,
        /// because adding a view that is already in the reverse map makes Dictionary.Add throw.
        /// </summary>
        protected virtual void addGeometryView(GeometryNode gn, GeometryNodeView gnv)
        {
            if (!_geometryToViewedGeometry.ContainsKey(gn))
            {
                _geometryToViewedGeometry.Add(gn, gnv);
                _viewedGeometryToGeometry.Add(gnv, gn);
                _geometryViews.Add(gnv);
                gn.PropertyChangedExtended += OnGeometryNodePropertyChanged;
            }
        }
        /// <summary>
        /// Membership in _geometryViews decides everything. A view not in the list is ignored.
        /// Otherwise the pair is removed from both maps, the view is detached and the node's
        /// property subscription is dropped.
        /// </summary>
        protected virtual void removeGeometryView(GeometryNodeView gnv)
        {
            if (_geometryViews.Remove(gnv))
            {
                GeometryNode gn = ViewedGeometryToGeometry[gnv];
                _geometryToViewedGeometry.Remove(gn);
                _viewedGeometryToGeometry.Remove(gnv);
                gnv.detach();
                gn.PropertyChangedExtended -= OnGeometryNodePropertyChanged;
            }
        }
        /// <summary>
        /// Builds views for every node in the graph. Nodes with a DiscardedOperationNode child are
        /// skipped. Nodes whose view factory returns null are also skipped. Non-support nodes start
        /// at the global default transparency. When initialize_node returns false, visibility is
        /// set by whether the node is an exposed leaf.
        /// </summary>
        public virtual void InitializeFromGraphNodes()
        {
            // Exposed leaves are the graph's leaves from getLeaves(false) plus its volume leaves.
            // A HashSet makes each membership test below constant time.
            var exposedLeaves = new HashSet<GeometryNode>(CADProject.GeomGraph.getLeaves(false).Cast<GeometryNode>());
            exposedLeaves.UnionWith(CADProject.GeomGraph.getVolumeLeaves());

            foreach (GeometryNode gn in CADProject.GeomGraph.GeometryNodeEnumerator)
            {
                if(gn.Children.Any(c => c is DiscardedOperationNode))
                {
                    continue;
                }

                GeometryNodeView newView = getGeometryNodeView(gn);
                if (newView == null)
                {
                    continue;
                }

                if (!CAD3DGraph.IsSupportRole(gn.Role))
                {
                    newView.Transparency = CADViewContext.GlobalDefaultTransparency;
                }

                // A true result means the subclass has already set the view up, so its visibility
                // is left as the subclass set it.
                if (!initialize_node(gn, newView))
                {
                    if (exposedLeaves.Contains(gn))
                    {
                        newView.IsExplicitlyVisible = true;
                    }
                    else
                    {
                        newView.IsExplicitlyVisible = false;
                    }
                }
                
                addGeometryView(gn, newView);
            }
        }

        /// <summary>
        /// sub-classes must override, create a new graphics/render representation for the input node with appropriate colours, transparency, or highlights
        /// </summary>
        /// <param name="gn"></param>
        public virtual bool initialize_node(GeometryNode gn, GeometryNodeView newView) { return false; }
        /// <summary>
        /// Removes the subscriptions the constructor made on the graph, preview list, display
        /// control, deletion events, property-assignment event and undo/redo manager, and detaches
        /// the guide. Call it before dropping the context so the graph stops calling into it.
        /// </summary>
        public virtual void detach()
        {
            CADProject.GeomGraph.PropertyChangedExtended -= OnBeginLongNodeListOperation;
            CADProject.GeomGraph.PropertyChangedExtended -= OnEndLongNodeListOperation;
            CADProject.GeomGraph.Nodes.CollectionChanged -= OnGraphNodesChanged;
            CADProject.GeomGraph.TemporaryGeom.CurrentPreviewList.CollectionChanged -= OnTemporaryGeometryNodesChanged;
            CADProject.GeomGraph.TemporaryGeom.CurrentPreviewList.CollectionFinalized -= OnTemporaryGeometryNodesFinalized;
            CADProject.GeomGraph.GeometryDisplayControl.PropertyChangedExtended -= OnActivePiecesPropertyChanged;
            GuideView?.DetachListeners();

            CADProject.GeomGraph.RaiseGeometryNodeDeleted -= GeometryNodeDeletedEventListener.OnGeometryNodeDeleted;
            CADProject.GeomGraph.RaiseGeometryNodesDeleted -= GeometryNodeDeletedEventListener.OnGeometryNodesDeleted;

            OnPostProcessPropertyAssignmentChange -= GeometryNodePropertyAssignmentChangedListener.OnPropertyAssignmentChanged;

            CAD3DProject.UndoRedoManager.PropertyChangedExtended -= ActionExecutedEventListener.OnActionExecuted;
        }

        /// <summary>
        /// At the start of a long node-list operation, per-change handling is switched off, so a
        /// batch of edits does not rebuild views once per node.
        /// </summary>
        public void OnBeginLongNodeListOperation(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("BeginLongNodeListOperation"))
            {
                CADProject.GeomGraph.Nodes.CollectionChanged -= OnGraphNodesChanged;
            }
        }
        /// <summary>
        /// At the end, the handler is subscribed again and called once with a Reset. A Reset diffs
        /// the whole graph against the existing views, so every change made during the operation is
        /// picked up in one pass.
        /// </summary>
        public void OnEndLongNodeListOperation(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("EndLongNodeListOperation"))
            {
                CADProject.GeomGraph.Nodes.CollectionChanged += OnGraphNodesChanged;
                OnGraphNodesChanged(CADProject.GeomGraph.Nodes, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Runs when the preview list is finalized. The view list is finalized, entities are
        /// post-processed with fresh boundaries, and every view is updated.
        /// OnTemporaryGeometryNodesChanged does none of this, so preview changes show up only after
        /// finalization.
        /// </summary>
        protected virtual void OnTemporaryGeometryNodesFinalized(object sender)
        {
            _geometryViews.FinalizeCollection();

            CADViewContext.PostProcessEntitesAndUpdateRender(GetGeometryBoundaries());

            ForceUpdateGeometryNodeViews();
        }

        /// <summary>
        /// Keeps views in step with the temporary preview list. It follows the same steps as
        /// OnGraphNodesChanged but is limited to preview nodes. On Reset, any preview node without
        /// a view is added. Any viewed node with a preview role that is no longer in the list is
        /// removed.
        /// </summary>
        protected virtual void OnTemporaryGeometryNodesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            TemporaryGeometry tmpgeom = CADProject.GeomGraph.TemporaryGeom;

            if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)//Don't do anything if just an re-ordering
            {
                List<GeometryNode> newItems = null;
                List<GeometryNode> oldItems = null;
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    #region Handle resets
                    newItems = new List<GeometryNode>();
                    foreach (GeometryNode psn in tmpgeom.CurrentPreviewList)
                    {
                        if (!GeometryToViewedGeometry.ContainsKey(psn))
                        {
                            newItems.Add(psn);
                        }
                    }

                    HashSet<GeometryNode> previewnodes = new HashSet<GeometryNode>(tmpgeom.CurrentPreviewList.Cast<GeometryNode>());
                    oldItems = new List<GeometryNode>();
                    foreach (GeometryNode gn in GeometryToViewedGeometry.Keys)
                    {
                        if (CAD3DGraph.IsPreviewRole(gn.Role) && !previewnodes.Contains(gn))
                        {
                            oldItems.Add(gn);
                        }
                    }
                    #endregion
                }
                else
                {
                    if (args.NewItems != null)
                    {
                        newItems = args.NewItems.OfType<GeometryNode>().ToList(); 
                    }
                    if (args.OldItems != null)
                    {
                        oldItems = args.OldItems.OfType<GeometryNode>().ToList();
                    }
                }

                if ((oldItems != null && oldItems.Any()) ||
                    (newItems != null && newItems.Any()))
                {
                    #region Remove nodes which got removed, Add nodes which got added
                    if (oldItems != null)
                    {
                        foreach (GeometryNode gn in oldItems)
                        {
                            if (GeometryToViewedGeometry.ContainsKey(gn))
                            {
                                GeometryNodeView oldView = GeometryToViewedGeometry[gn];
                                removeGeometryView(oldView);
                            }
                        }
                    }
                    if (newItems != null)
                    {
                        foreach (GeometryNode gn in newItems)
                        {
                            if (gn.Children.Any(c => c is DiscardedOperationNode))
                            {
                                continue;
                            }
                            if (!GeometryToViewedGeometry.ContainsKey(gn))
                            {
                                GeometryNodeView newView = getGeometryNodeView(gn);
                                if (newView == null)
                                {
                                    continue;
                                }
                                addGeometryView(gn, newView);
                            }
                        }
                    }
                    #endregion

                    // Each discard operation in the preview removes the view of the node it
                    // targets, so that node is hidden while the discard is previewed.
                    foreach (DiscardedOperationNode don in tmpgeom.CurrentPreviewList.OfType<DiscardedOperationNode>())
                    {
                        if (GeometryToViewedGeometry.ContainsKey(don.ToDiscard))
                        {
                            GeometryNodeView oldView = GeometryToViewedGeometry[don.ToDiscard];
                            removeGeometryView(oldView);
                        }
                    }

                    if(oldItems != null)
                    {
                        // When a discarded geometry node leaves the preview, the node its parent
                        // operation targeted gets a new view again. The parent is cast to
                        // DiscardedOperationNode, which throws if it is another type.
                        foreach (DiscardedGeometryNode dgn in oldItems.OfType<DiscardedGeometryNode>())
                        {
                            GeometryNode toDiscard = ((DiscardedOperationNode)dgn.ParentOperation).ToDiscard;
                            if (!GeometryToViewedGeometry.ContainsKey(toDiscard))
                            {
                                GeometryNodeView newView = getGeometryNodeView(toDiscard);
                                if (newView == null)
                                {
                                    continue;
                                }
                                addGeometryView(toDiscard, newView);
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Actions queued during graph updates and posted to the dispatcher by
        /// runAsyncActionsFromQueue. enqueueAsyncAction returns true only when a non-null action is
        /// accepted by the queue.
        /// </summary>
        protected EntityOperators.UniqueQueue<Action> _asyncActionQueue = new EntityOperators.UniqueQueue<Action>();
        protected bool enqueueAsyncAction(Action a)
        {
            if (a != null)
            {
                return _asyncActionQueue?.Enqueue(a) == true;
            }
            return false;
        }
        /// <summary>
        /// Drains the queue in order and posts each action through Dispatcher.BeginInvoke at the
        /// given priority, Background by default. The actions therefore run after the current
        /// handler returns. The queue's Visited set is cleared once the queue is empty.
        /// </summary>
        protected void runAsyncActionsFromQueue(DispatcherPriority priority = DispatcherPriority.Background)
        {
            if(_asyncActionQueue == null)
            {
                return;
            }
            while(_asyncActionQueue.Count > 0)
            {
                Action toInvoke = _asyncActionQueue.Dequeue();
                if(toInvoke != null)
                {
                    Dispatcher.BeginInvoke(toInvoke, priority);
                }
            }
            _asyncActionQueue.Visited.Clear();
        }

        /// <summary>
        /// Main handler that keeps views in step with the graph's node list. Moves are ignored. A
        /// Reset diffs the whole graph against the existing views, and other actions use the
        /// event's item lists. Removed nodes lose their views and new nodes gain them. The creation
        /// notice is queued, discard operations are applied across the graph, and the queued work
        /// is posted. Post-processing and a forced update of every view run for every action,
        /// including Move.
        /// </summary>
        protected virtual void OnGraphNodesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            var graph = CADProject.GeomGraph;

            if (args.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)//Don't do anything if just an re-ordering
            {
                List<GeometryNode> newItems = null;
                List<GeometryNode> oldItems = null;
                if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
                {
                    #region Handle resets
                    newItems = new List<GeometryNode>();
                    foreach (GeometryNode gn in graph.GeometryNodeEnumerator)
                    {
                        if (!GeometryToViewedGeometry.ContainsKey(gn))
                        {
                            newItems.Add(gn);
                        }
                    }
                    // A set of the graph's nodes, so that each existing view's node is checked in
                    // constant time.
                    HashSet<GeometryNode> nodes = new HashSet<GeometryNode>(graph.GeometryNodeEnumerator);
                    oldItems = new List<GeometryNode>();
                    foreach (GeometryNode gn in GeometryToViewedGeometry.Keys)
                    {
                        if (!nodes.Contains(gn))
                        {
                            oldItems.Add(gn);
                        }
                    }
                    #endregion
                }
                else
                {
                    if (args.NewItems != null)
                    {
                        newItems = args.NewItems.OfType<GeometryNode>().ToList(); 
                    }
                    if (args.OldItems != null)
                    {
                        oldItems = args.OldItems.OfType<GeometryNode>().ToList();
                    }
                }

                if ((oldItems != null && oldItems.Any()) ||
                    (newItems != null && newItems.Any()))
                {
                    #region Remove nodes which got removed, Add nodes which got added
                    if (oldItems != null)
                    {
                        foreach (GeometryNode gn in oldItems)
                        {
                            if (GeometryToViewedGeometry.ContainsKey(gn))
                            {
                                GeometryNodeView oldView = GeometryToViewedGeometry[gn];
                                removeGeometryView(oldView);
                            }
                        }
                    }
                    if (newItems != null)
                    {
                        foreach (GeometryNode gn in newItems)
                        {
                            // A node with a DiscardedOperationNode child is being discarded, so it
                            // gets no view.
                            if (gn.Children.Any(c => c is DiscardedOperationNode))
                            {
                                continue;
                            }
                            if (!GeometryToViewedGeometry.ContainsKey(gn))
                            {
                                GeometryNodeView newView = getGeometryNodeView(gn);
                                if (newView == null)
                                {
                                    continue;
                                }
                                addGeometryView(gn, newView);
                            }
                        }

                        // The lambda captures the whole newItems list, including nodes that were
                        // skipped or already had views, and runs later on the dispatcher.
                        enqueueAsyncAction(() => GeometryNodeCreatedEventListener.OnGeometryNodesCreated(graph, newItems));
                    }
                    #endregion

                    // Every discard operation in the graph, not only the new ones, removes the
                    // view of its target on each change.
                    foreach (DiscardedOperationNode don in graph.Nodes.OfType<DiscardedOperationNode>())
                    {
                        if (GeometryToViewedGeometry.ContainsKey(don.ToDiscard))
                        {
                            GeometryNodeView oldView = GeometryToViewedGeometry[don.ToDiscard];
                            removeGeometryView(oldView);
                        }
                    }

                    if (oldItems != null)
                    {
                        foreach (DiscardedGeometryNode dgn in oldItems.OfType<DiscardedGeometryNode>())
                        {
                            GeometryNode toDiscard = ((DiscardedOperationNode)dgn.ParentOperation).ToDiscard;
                            if (!GeometryToViewedGeometry.ContainsKey(toDiscard))
                            {
                                GeometryNodeView newView = getGeometryNodeView(toDiscard);
                                if (newView == null)
                                {
                                    continue;
                                }
                                addGeometryView(toDiscard, newView);
                            }
                        }
                    }

                    runAsyncActionsFromQueue();

                    // Runs after the adds and removes, so subscribers to the view list see the
                    // whole batch finished at once.
                    _geometryViews.FinalizeCollection();
                }
            }
            CADViewContext.PostProcessEntitesAndUpdateRender(GetGeometryBoundaries());
            
            ForceUpdateGeometryNodeViews();
        }

        /// <summary>
        /// Asks every view in GeometryViews to refresh itself.
        /// </summary>
        public void ForceUpdateGeometryNodeViews()
        {
            foreach (var item in GeometryViews)
            {
                item.force_update();
            }
        }

        /// <summary>
        /// Only changes to AppliedProperties are forwarded. The `as` casts pass null for any sender
        /// or value that is not of the expected type.
        /// </summary>
        protected virtual void OnGeometryNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "AppliedProperties")
            {
                OnPostProcessPropertyAssignmentChange?.Invoke(CADProject, sender as GeometryNode, args.NewValue as PropertyData, args.OldValue as PropertyData);
            }
        }

        public event VisibilityStateChangedEventHandler VisibilityStateChangedEvent;
        /// <summary>
        /// Raises VisibilityStateChangedEvent with this context as the sender, for callers that
        /// detect visibility changes.
        /// </summary>
        public void reportVisibilityEvent(VisibilityStateChangedEventArgs args)
        {
            VisibilityStateChangedEvent?.Invoke(this, args);
        }
        #endregion


        #region Entity Selection
        /// <summary>
        /// Builds a new list on each read from every view's visible and selectable entities. It is
        /// null only if the reverse map is null. Views that return null or nothing add nothing.
        /// </summary>
        public List<Entity> SelectableAndVisibleEntities
        {
            get
            {
                List<Entity> visible_entities = null;
                if (ViewedGeometryToGeometry != null)
                {
                    visible_entities = new List<Entity>();

                    foreach (var view in ViewedGeometryToGeometry.Keys)
                    {
                        IEnumerable<Entity> view_entities = view.GetVisibleAndSelectableEntites();

                        if (view_entities != null && view_entities.Any())
                        {
                            visible_entities.AddRange(view_entities);
                        }
                    }
                }
                return visible_entities;
            }
        }
        /// <summary>
        /// Refreshes every view after a theme change. The two maps hold the same pairs, so each
        /// view is reached by both loops.
        /// </summary>
        public virtual void ChangeTheme()
        {
            foreach (var item in _viewedGeometryToGeometry)
            {
                item.Key.force_update();
            }

            foreach (var item in _geometryToViewedGeometry)
            {
                item.Value.force_update();
            }
        }
        /// <summary>
        /// Finds what lies under the mouse point and moves the guide point to it. With nothing hit,
        /// the guide extension is hidden and null is returned. A sub-selectable entity fills buf
        /// with the sub-pieces at the allowed levels and is returned. That requires its node to be
        /// non-dormant and to have a view; otherwise null is returned. Any other entity is returned
        /// only when the ENTITY level is enabled, and null otherwise. buf stays empty except in the
        /// sub-selection case.
        /// </summary>
        public ISelectableEntityModel UpdateCurrent(LORRAVIAViewportLayout v, System.Drawing.Point pt, ActivePieces ap, out List<IViewIndependentEntityWrapper> buf)
        {
            #region Metavariable Setup
            buf = new List<IViewIndependentEntityWrapper>();

            // Only entities that are visible, selectable and belong to the roles allowed for CAD
            // interaction can be hit.
            ISelectableEntityModel entity = SubentityFinder.GetCleanEntityPiece(SelectableAndVisibleEntities,
                                                                                pt, v, ap.RolesForCADInteraction);
            if (entity == null)
            {
                ap.Guide.HideExtension();
                return null; 
            }
            #endregion

            if (entity.Entity is ISubSelectable)
            {
                #region Subselection
                GeometryNode hit_gn = entity.ViewIndependentNode;
                if (hit_gn == null || hit_gn.IsDormant)
                {
                    return null;
                }
                if (!GeometryToViewedGeometry.TryGetValue(hit_gn, out GeometryNodeView hit_view) || hit_view == null)
                {
                    return null;
                }

                if (entity.Entity is LinearPath lp)
                {
                    #region LinearPath

                    // A path with fewer than two vertices has no segment to split into pieces.
                    if (lp.Vertices == null || lp.Vertices.Length < 2)
                    {
                        return null;
                    }

                    buf = SubEntityUtility.GeneratePiecesFromLinearPath(hit_gn, lp);

                    Point3D guidepoint = Search.FindClosestPointOnLinearPathUnderMouse(v,
                                                                                       pt,
                                                                                       lp);
                    // The guide point moves only when a valid closest point was found. Otherwise
                    // it stays where it was.
                    if (guidepoint.IsInvalid() != true)
                    {
                        ap.Guide.GuidePoint = guidepoint;
                    }
                    #endregion
                }
                else if (entity.Entity is IFace)
                {
                    #region Face

                    if (hit_gn.Sub?.PTtoMTmap != null)
                    {
                        // Stays -1 when no triangle is found through the maps, and that value is
                        // passed on to the face lookup.
                        int triangleNumber = -1;

                        if (Search.FindClosestTriangleByScreenToWorldDistance(v, 
                                                                              entity.Entity, 
                                                                              pt, 
                                                                              out var additional))
                        {
                            if (entity.Entity is Solid)
                            {
                                hit_gn.Sub.PTtoMTmap.GetForward(new ValueTuple<int, int>(additional.Item1, additional.Item2), 
                                                                ref triangleNumber);
                            }
                            else if (entity.Entity is Mesh)
                            {
                                //This is a bad hack to get around the fact that, right now, we're passing {separationOrientation,
                                // convexGroup}, NOT {PartNumber, triangleNumber} into the Pieces2Tri structure...as above.
                                triangleNumber = additional.Item2;
                            }

                            // Each sub-level is generated when its own flag or ANY is set.
                            // Example: a filter of FACE | EDGE yields face and edge pieces but no
                            // vertices.
                            EntityLevel current_level = ap.EntityLevelSelectionFilter;
                            int faceNumber1 = -1;
                            hit_gn.Sub.MTtoFace.GetForward(triangleNumber, ref faceNumber1);

                            buf = SubEntityUtility.GeneratePiecesFromMesh(hit_gn.Sub,
                                                                          faceNumber1,
                                                                          current_level.HasFlag(EntityLevel.FACE) 
                                                                            || current_level.HasFlag(EntityLevel.ANY),
                                                                          current_level.HasFlag(EntityLevel.EDGE) 
                                                                            || current_level.HasFlag(EntityLevel.ANY),
                                                                          current_level.HasFlag(EntityLevel.VERTEX) 
                                                                            || current_level.HasFlag(EntityLevel.ANY));
                            // The third item from the triangle search is the hit point, which
                            // becomes the guide point.
                            ap.Guide.GuidePoint = additional.Item3;
                        }
                    }
                        
                    #endregion
                }
                else if (entity.Entity is devDept.Eyeshot.Entities.Point)
                {
                    #region Point

                    Point3D guidePoint = Search.FindClosestPointOnPointUnderMouse(v,
                                                                                  pt,
                                                                                  entity.Entity as devDept.Eyeshot.Entities.Point);

                    // A point entity yields a single vertex piece with index 0.
                    buf = new List<IViewIndependentEntityWrapper>() { new EntityPiece(hit_gn, EntityLevel.VERTEX, 0)};

                    ap.Guide.GuidePoint = guidePoint;
                    #endregion
                }
                #endregion

                // The entity is returned even when no pieces were generated, for example when the
                // node had no face maps.
                return entity;
            }
            else if (ap.EntityLevelSelectionFilter.HasFlag(EntityLevel.ENTITY))
            {
                if (entity.Entity is LinearPath lp)
                {
                    Point3D guidepoint = Search.FindClosestPointOnLinearPathUnderMouse(v,
                                                                                       pt,
                                                                                       lp);
                    if (guidepoint.IsInvalid() != true)
                    {
                        ap.Guide.GuidePoint = guidepoint;
                    }
                }
                else if (entity.Entity is IFace)
                {
                    Point3D guidepoint = Search.FindClosestPointOnFaceUnderMouse(v,
                                                                                 pt,
                                                                                 entity.Entity);

                    if (guidepoint.IsInvalid() != true)
                    {
                        ap.Guide.GuidePoint = guidepoint;
                    }
                }
                else if (entity.Entity is devDept.Eyeshot.Entities.Point p)
                {
                    ap.Guide.GuidePoint = Search.FindClosestPointOnPointUnderMouse(v,
                                                                                   pt,
                                                                                   p);
                }
            }
            else
            {
                // Non-sub-selectable entities cannot be picked when the ENTITY level is off, so
                // the hover reports nothing.
                entity = null;
            }

            return entity;
        }
        /// <summary>
        /// When the selection filter becomes NONE, the cursor label's main text is hidden. The `if
        /// (ap != null)` applies only to that inner test. Every property change of the display
        /// control then triggers post-processing of entities and labels.
        /// </summary>
        private void OnActivePiecesPropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            ActivePieces ap = sender as ActivePieces;

            if(ap != null)
            if((args.PropertyName == "EntityLevelSelectionFilter") &&
               (ap.EntityLevelSelectionFilter == EntityLevel.NONE))
            {
                ViewportLayout.CursorLabel.ShowMainText = false;
            }

            CADViewContext.ViewportLayout?.PostProcessEntitiesAndLabels();
        }


        
        private void on_cad3dproject_property_changed(object sender, PropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Selectable

        /// <summary>
        /// Selection is allowed only when the current operation permits it and the camera is not
        /// being moved. ViewportLayout is dereferenced, so it must be set.
        /// </summary>
        public  bool AllowSelect
        {
            get
            {
                bool notInCameraMoveMode = !ViewportLayout.IsInCameraMoveMode;

                return does_operation_allow_select && notInCameraMoveMode;
            }
        }

        /// <summary>
        /// Reports false, not true, when the project, graph or display control is missing.
        /// </summary>
        public bool SelectionModeIsNone
        {
            get
            {
                if (CADProject?.GeomGraph?.GeometryDisplayControl != null)
                {
                    return CADProject?.GeomGraph?.GeometryDisplayControl.EntityLevelSelectionFilter == EntityLevel.NONE;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when the project's active operation is "Idle" or "CollapseSmallVolumes". Any
        /// other operation blocks selection through AllowSelect.
        /// </summary>
        protected virtual bool does_operation_allow_select
        {
            get
            {
                bool currently_in_interactive_seg_draw_op = false;

                string current_state = CAD3DProject.ActiveOperation;

                if (current_state == "Idle" ||
                   current_state == "CollapseSmallVolumes")
                {
                    currently_in_interactive_seg_draw_op = true;
                }

                return currently_in_interactive_seg_draw_op;
            }
        }

        /// <summary>
        /// Empty hook, run from the constructor. Subclasses call the add* methods below to choose
        /// how node selection and component selection affect each other.
        /// </summary>
        protected virtual void addSelectionBehaviours()
        {

        }

        /// <summary>
        /// Selecting the first component of a node selects the node's selection model. The count
        /// equals 1 only for the component that was just selected first.
        /// </summary>
        protected void addSelectEntityAfterFirstComponentSelectedInAnyView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent += 
                (object sender, SelectionStateChangedEventArgs args) =>
            {
                if(args.SelectableModel is GeometryComponentViewModel gcvm)
                {
                    if (gcvm.IsSelected && gcvm.GeometryViewModel.NumComponentsSelected == 1 &&
                       gcvm.GeometryViewModel.SelectionModel != null)
                    {
                        gcvm.GeometryViewModel.SelectionModel.IsSelected = true;
                    }
                }
            };
        }
        /// <summary>
        /// Deselecting the last selected component of a node deselects the node's selection model,
        /// whatever the source of the change.
        /// </summary>
        protected void addDeselectEntityAfterLastComponentDeselectedInAnyView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent +=
                (object sender, SelectionStateChangedEventArgs args) =>
                {
                    if(args.SelectableModel is GeometryComponentViewModel gcvm)
                    {
                        if (!gcvm.IsSelected && gcvm.GeometryViewModel.NumComponentsSelected == 0 &&
                           gcvm.GeometryViewModel.SelectionModel != null)
                        {
                            gcvm.GeometryViewModel.SelectionModel.IsSelected = false;
                        }
                    }
                };
        }
        /// <summary>
        /// Same rule as above, but only for changes whose context was registered as the CAD view,
        /// which is the current ViewportLayout.
        /// </summary>
        protected void addDeselectEntityAfterLastComponentDeselectedInCADView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent +=
                (object sender, SelectionStateChangedEventArgs args) =>
                {
                    if(args.SelectableModel is GeometryComponentViewModel gcvm)
                    {
                        if (!gcvm.IsSelected && gcvm.GeometryViewModel.NumComponentsSelected == 0 &&
                           gcvm.GeometryViewModel.SelectionModel != null)
                        {
                            if(getIsSelectionChangedContext(args.SelectionChangedContext,
                                                            SELECTION_CHANGED_CONTEXT_CADVIEW))
                            {
                                gcvm.GeometryViewModel.SelectionModel.IsSelected = false;
                            }
                        }
                    }
                };
        }

        /// <summary>
        /// Selecting a node whose view selects components as a unit selects every non-null
        /// component. Combined with the first-component rule above, clicking one component can
        /// select them all.
        /// </summary>
        protected void addSelectAllComponentsAfterEntitySelectedAsUnitInAnyView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent += 
                (object sender, SelectionStateChangedEventArgs args) =>
                {
                    if(args.SelectableModel is GeometryNode gn)
                    {
                        if(gn.IsSelected && GeometryToViewedGeometry.TryGetValue(gn, out GeometryNodeView gnv)
                           && gnv.SelectComponentsAsUnit && gnv.ViewedGeometryList != null)
                        {
                            foreach(GeometryComponentViewModel gcvm in gnv.ViewedGeometryList)
                            {
                                if(gcvm != null)
                                {
                                    gcvm.IsSelected = true;
                                }
                            }
                        }
                    }
                };
        }
        /// <summary>
        /// For views that do not select as a unit, selecting the node selects all its components
        /// only when the change came from the context registered as the list view.
        /// </summary>
        protected void addSelectAllComponentsAfterEntitySelectedInListView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent +=
                (object sender, SelectionStateChangedEventArgs args) =>
                {
                    if(args.SelectableModel is GeometryNode gn)
                    {
                        if(gn.IsSelected && GeometryToViewedGeometry.TryGetValue(gn, out GeometryNodeView gnv)
                           && !gnv.SelectComponentsAsUnit && gnv.ViewedGeometryList != null)
                        {
                            if(getIsSelectionChangedContext(args.SelectionChangedContext,
                                                            SELECTION_CHANGED_CONTEXT_LISTVIEW))
                            {
                                foreach(GeometryComponentViewModel gcvm in gnv.ViewedGeometryList)
                                {
                                    if(gcvm != null)
                                    {
                                        gcvm.IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                };
        }
        /// <summary>
        /// Deselecting a node deselects every non-null component of its view, whatever the source
        /// of the change.
        /// </summary>
        protected void addDeselectAllComponentsAfterEntityDeselectedInAnyView()
        {
            CADProject.GeomGraph.GeometryDisplayControl.SelectionStateChangedEvent +=
                (object sender, SelectionStateChangedEventArgs args) =>
                {
                    if(args.SelectableModel is GeometryNode gn)
                    {
                        if(!gn.IsSelected && GeometryToViewedGeometry.TryGetValue(gn, out GeometryNodeView gnv) 
                           && gnv.ViewedGeometryList != null)
                        {
                            foreach(GeometryComponentViewModel gcvm in gnv.ViewedGeometryList)
                            {
                                if(gcvm != null)
                                {
                                    gcvm.IsSelected = false;
                                }
                            }
                        }
                    }
                };
        }
        #endregion

        #region Selection Changed contexts
        public const string SELECTION_CHANGED_CONTEXT_CADVIEW = "SELECTION_CHANGED_CONTEXT_CADVIEW";
        public const string SELECTION_CHANGED_CONTEXT_LISTVIEW = "SELECTION_CHANGED_CONTEXT_LISTVIEW";
        public const string SELECTION_CHANGED_CONTEXT_ADVANCEDSELECTIONVIEW = "SELECTION_CHANGED_CONTEXT_ADVANCEDSELECTIONVIEW";
        /// <summary>
        /// Maps a context object, such as a viewport layout, to one of the names above. Each object
        /// has one name.
        /// </summary>
        protected Dictionary<object, string> _selectionChangedContexts = new Dictionary<object, string>();
        /// <summary>
        /// Returns false and keeps the existing name when the object is already registered.
        /// </summary>
        public bool registerSelectionChangedContext(object context, string name)
        {
            bool registered = false;
            if (!_selectionChangedContexts.ContainsKey(context))
            {
                _selectionChangedContexts.Add(context, name);
                registered = true;
            }
            return registered;
        }

        public bool unregisterSelectionChangedContext(object context)
        {
            return _selectionChangedContexts.Remove(context);
        }

        /// <summary>
        /// True only when the object is registered under exactly this name. Unregistered objects
        /// return false.
        /// </summary>
        public bool getIsSelectionChangedContext(object context, string name)
        {
            if (_selectionChangedContexts.TryGetValue(context, out string value) && value == name)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Visibility Overrides
        /// <summary>
        /// Role predicate for set_explicit_visibility_by_role. Subclasses typically pass one of the
        /// CAD3DGraph Is...Role tests.
        /// </summary>
        protected delegate bool role_check(string role);

        /// <summary>
        /// Sets the explicit visibility flag on each non-null view, then post-processes once for
        /// the whole batch. A null sequence does nothing.
        /// </summary>
        protected virtual void set_explicit_visibility_override(IEnumerable<GeometryNodeView> gnvs, bool value)
        {
            if (gnvs == null) { return; }

            foreach (GeometryNodeView gnv in gnvs.Where(gnv => gnv != null))
            {
                gnv.IsExplicitlyVisible = value;
            }

            ViewportLayout?.PostProcessEntitiesAndLabels();
        }
        /// <summary>
        /// Returns a lazy filter over GeometryViews, so the predicate runs once per view when
        /// set_explicit_visibility_override enumerates it. Views without a node are skipped.
        /// </summary>
        IEnumerable<GeometryNodeView> get_gnvs(Func<GeometryNode, bool> del)
        {
            if (GeometryViews == null || del == null) { return null; }


            return GeometryViews.Where(gnv => gnv?.GeometryNode != null &&
                                              del(gnv.GeometryNode));
        }

        /// <summary>
        /// Hiding (value false) applies to every view whose role matches. Showing applies only to
        /// matching nodes that also pass is_affected, so a parent that another view stands for is
        /// not shown.
        /// </summary>
        protected virtual void set_explicit_visibility_by_role(bool value, role_check role_check)
        {
            Func<GeometryNode, bool> del = new Func<GeometryNode, bool>(gn => role_check(gn.Role) && (!value || is_affected(gn)));

            IEnumerable<GeometryNodeView> gnvs = get_gnvs(del);

            set_explicit_visibility_override(gnvs, value);
        }
        /// <summary>
        /// Changes only views whose node passes is_affected and is_shown and has material m in at
        /// least one stage.
        /// </summary>
        protected virtual void set_explicit_visibility_by_material(bool value, PropertyData m)
        {
            Func<GeometryNode, bool> del = new Func<GeometryNode, bool>(gn => is_affected(gn) && is_shown(gn) && has_material(gn, m));

            IEnumerable<GeometryNodeView> gnvs = get_gnvs(del);

            set_explicit_visibility_override(gnvs, value);
        }
        /// <summary>
        /// Changes every view whose node passes is_affected and is_shown, which by default means
        /// all leaf-like nodes.
        /// </summary>
        protected virtual void set_explicit_visibility_to_leaf_geometry(bool value)
        {
            Func<GeometryNode, bool> del = new Func<GeometryNode, bool>(gn => is_affected(gn) && is_shown(gn));

            IEnumerable<GeometryNodeView> gnvs = get_gnvs(del);

            set_explicit_visibility_override(gnvs, value);
        }

        /// <summary>
        /// Changes every view whose node passes is_affected and is_shown and holds the excavated
        /// material in the current stage.
        /// </summary>
        public virtual void SetExplicitVisibilityForNoMaterial(bool value)
        {
            Func<GeometryNode, bool> del = new Func<GeometryNode, bool>(gn => is_affected(gn) && is_shown(gn) && is_no_material(gn));

            IEnumerable<GeometryNodeView> gnvs = get_gnvs(del);

            set_explicit_visibility_override(gnvs, value);
        }

        /// <summary>
        /// Changes every view whose node is an external piece, without the is_affected test.
        /// </summary>
        public virtual void SetExplicitVisibilityForExternalNodes(bool value)
        {
            Func<GeometryNode, bool> del = new Func<GeometryNode, bool>(gn => gn != null && CAD3DGraph.GetIsExternalPiece(gn)); 

            IEnumerable<GeometryNodeView> gnvs = get_gnvs(del);
            set_explicit_visibility_override(gnvs, value);
        }

        /// <summary>
        /// Changes the views of the graph's external volume leaves. Nodes that are
        /// DiscardedGeometryNode are excluded, and nodes without a view are skipped.
        /// </summary>
        public virtual void SetExplicitVisibilityForExternalLeafNodes(bool value)
        {
            if (GeometryToViewedGeometry == null)
            {
                return;
            }

            Func<GeometryNode, bool> validgn_del =  new Func<GeometryNode, bool>(gn => gn != null && !(gn is DiscardedGeometryNode));

            // External leaves without a view are skipped.
            set_explicit_visibility_override(CADProject?.GeomGraph?.getExternalVolumeLeaves()?
                                                        .Where(gn => validgn_del(gn) && GeometryToViewedGeometry.ContainsKey(gn))
                                                        .Select(gn => GeometryToViewedGeometry[gn]),
                                             value);
        }
            

        /// <summary>
        /// True when the node has no next child geometry, or when no child has a geometry role and
        /// no child's view implements IParentNodeViewBeHidden. Example: a node whose only child has
        /// a geometry role is not affected, because the child is drawn in its place. Null nodes are
        /// never affected, and null children are ignored.
        /// </summary>
        protected virtual bool is_affected(GeometryNode gn)
        {
            if (gn == null) { return false; }
            IEnumerable<GeometryNode> children = gn.GetNextChildGeometry(false)?.Cast<GeometryNode>();
            if (children == null || !children.Any()) { return true; }
            foreach(GeometryNode child in children)
            {
                if (child == null) { continue; }
                else if (CAD3DGraph.IsGeometryRole(child.Role)) { return false; }
                else if (GeometryToViewedGeometry != null && GeometryToViewedGeometry.TryGetValue(child, out GeometryNodeView v) && v != null && v is IParentNodeViewBeHidden)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Default: every non-null node counts as shown. Subclasses can narrow this.
        /// </summary>
        protected virtual bool is_shown(GeometryNode gn)
        {
            return (gn != null);
        }

        /// <summary>
        /// True when m, compared by reference, is the property assigned to the node in any non-null
        /// stage. Missing assignments, stages or m give false.
        /// </summary>
        protected virtual bool has_material(GeometryNode gn, PropertyData m)
        {
            if(gn?.AppliedProperties == null || m == null || StagedProject?.Stages == null)
            {
                return false;
            }
            foreach (Stage s in StagedProject.Stages.Where(s => s != null))
            {
                if (gn.AppliedProperties.TryGetValue(s, out PropertyData p) && p == m) { return true;}
            }
            return false;
        }

        /// <summary>
        /// True when the node's property in the current stage is the excavated-material object. If
        /// the node's assignments do not cover the current stage, the result is false.
        /// </summary>
        protected virtual bool is_no_material(GeometryNode gn)
        {
            if(gn?.AppliedProperties == null || StagedProject?.Stages == null)
            {
                return false;
            }
            if (!gn.AppliedProperties.ProjectContainsStage(CurrentStage))
            {
                return false;
            }
            return gn.AppliedProperties[CurrentStage] == StagedProject.ExcavatedMaterialOb();
        }
        #endregion

        #region Renderer
        /// <summary>
        /// Shared by all contexts in the process. It defaults to GraphicsDataEntity, and any
        /// constructor switches it to TextureMapping when the application uses the new contouring
        /// method.
        /// </summary>
        protected static RendererType s_RendererType = RendererType.GraphicsDataEntity;
        public static RendererType GetRendererType()
        {
            return s_RendererType;
        }
        public static void SetRendererType(RendererType type)
        {
            s_RendererType = type;
        }

        #region Listeners
        /// <summary>
        /// All listeners are created in the constructor. Only some of them are hooked to events
        /// there.
        /// </summary>
        public GeometryNodeCreatedEventListener GeometryNodeCreatedEventListener { get; protected set; }
        public GeometryNodeDeletedEventListener GeometryNodeDeletedEventListener { get; protected set; }

        public GeometryNodePropertyAssignmentChangedListener GeometryNodePropertyAssignmentChangedListener { get; protected set; }

        public MaterialDefinitionChangedEventListener MaterialDefinitionChangedEventListener { get; protected set; }
        public GeometryNodePropertyChangedEventListener GeometryNodePropertyChangedEventListener { get; protected set; }

        public ActionUndoRedoExecutedEventListener ActionExecutedEventListener { get; protected set; }
        #endregion

        #region Listener Actions

        #region End Listeners Actions
        protected void OnModelGraphChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Passes the shading flag to each view in GeometryViews so it re-renders shaded or not.
        /// </summary>
        public void UpdateViewsRenderMode(bool showShaded)
        {
            bool shading = showShaded;
            foreach (GeometryNodeView geometryView in GeometryViews)
            {
                geometryView.UpdateRenderMode(shading);

            }
        }
        #endregion

        #endregion
        /// <summary>
        /// Created in the constructor alongside the other listeners.
        /// </summary>
        public GeometryNodeViewPropertyChangedEventListener GeometryNodeViewPropertyChangedEventListener { get; protected set; }
        #endregion
    }
}
