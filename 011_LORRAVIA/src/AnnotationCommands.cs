/*
 * Exposes the annotation actions of a 2D CAD document as lazily created ICommand properties for UI
 * binding: drawing, display settings, duplication, text editing and layer order. Each Draw command
 * passes its annotation type to one shared pair of methods. CanDrawAnnotation updates the widget's
 * checked state and decides whether the command is enabled. OnDrawAnnotation builds the matching
 * input handler, starts it and records the active operation name. The other commands read the
 * selection from the active CAD2DProjectViewContext, mostly act on the first selected node, and
 * push their changes through the project's ActionManager; paste needs copy to have stored settings
 * on the workspace first.
 */
using LORRAVIA.AppActions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace LORRAVIA
{

    /// <summary>
    /// Command set for annotations in the 2D workspace; the workspace given to the constructor goes
    /// to CommandList, but the command bodies reach the current document through the static
    /// Workspace.This.
    /// </summary>
    public class CAD2DAnnotationCommands : CommandList
    {
        /// <summary>
        /// Backing fields for the lazily built commands; each stays null until its property is
        /// first read.
        /// </summary>
        private RelayCommand _drawAnnotationDimLengthCommand;
        private RelayCommand _drawAnnotationDimXCommand;
        private RelayCommand _drawAnnotationDimYCommand;
        private RelayCommand _drawAnnotationArrowCommand;
        private RelayCommand _drawAnnotationRectangleCommand;
        private RelayCommand _drawAnnotationCircleCommand;
        private RelayCommand _drawAnnotationImageCommand;
        private RelayCommand _drawAnnotationLineCommand;
        private RelayCommand _drawAnnotationMeasureCommand;
        private RelayCommand _drawAnnotationDimAngleCommand;
        private RelayCommand _drawAnnotationDimRatioCommand;
        private RelayCommand _drawAnnotationPolylineCommand;
        private RelayCommand _drawAnnotationPolygonCommand;
        private RelayCommand _drawAnnotationAxesCommand;
        private RelayCommand _drawAnnotationTextBoxCommand;
        /// <summary>
        /// Both CanDrawAnnotation and OnDrawAnnotation fill this with the enum description, so the
        /// name stored as the active operation matches the one later compared against.
        /// </summary>
        private readonly string drawAnnotationFormat = "Draw {0}";
        /// <summary>
        /// Backing fields for the non-drawing commands, built lazily in the same way as the draw
        /// commands.
        /// </summary>
        private RelayCommand _ResetDisplaySettingsToDefaultCommand;
        private RelayCommand _ApplyDisplaySettingsToAllCommand;
        private RelayCommand _DuplicateAnnotationCommand;
        private RelayCommand _EditAnnotationTextCommand;
        private RelayCommand _CopyAnnotationSettingsCommand;
        private RelayCommand _PasteAnnotationSettingsCommand;
        private RelayCommand _LayerSendToBackCommand;
        private RelayCommand _LayerBringToFrontCommand;
        private RelayCommand _LayerSendBackCommand;
        private RelayCommand _LayerBringForwardCommand;

        /// <summary>
        /// Adds no state of its own; every command is created on demand by its property getter.
        /// </summary>
        public CAD2DAnnotationCommands(Workspace ws) : base(ws)
        {
        }
        /// <summary>
        /// Dimension-length tool; the command parameter is passed unchanged to both the execute and
        /// can-execute paths.
        /// </summary>
        public ICommand DrawAnnotationDimLengthCommand
        {
            get
            {
                // The first read creates the RelayCommand and later reads return the same
                // instance, so every bound control shares one command object.
                if (_drawAnnotationDimLengthCommand == null)
                {
                    _drawAnnotationDimLengthCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_LENGTH);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_LENGTH);
                   });
                }
                return _drawAnnotationDimLengthCommand;
            }
        }
        /// <summary>
        /// Horizontal-dimension tool, built in the same cached way as the others.
        /// </summary>
        public ICommand DrawAnnotationDimXCommand
        {
            get
            {
                if (_drawAnnotationDimXCommand == null)
                {
                    _drawAnnotationDimXCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_X);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_X);
                   });
                }
                return _drawAnnotationDimXCommand;
            }
        }
        /// <summary>
        /// Vertical-dimension tool; only the annotation type differs from the other draw commands.
        /// </summary>
        public ICommand DrawAnnotationDimYCommand
        {
            get
            {
                if (_drawAnnotationDimYCommand == null)
                {
                    _drawAnnotationDimYCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_Y);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_Y);
                   });
                }
                return _drawAnnotationDimYCommand;
            }
        }
        /// <summary>
        /// Arrow tool; OnDrawAnnotation passes the arrow type into the handler's constructor as
        /// well.
        /// </summary>
        public ICommand DrawAnnotationArrowCommand
        {
            get
            {
                if (_drawAnnotationArrowCommand == null)
                {
                    _drawAnnotationArrowCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_ARROW);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_ARROW);
                   });
                }
                return _drawAnnotationArrowCommand;
            }
        }
        /// <summary>
        /// Rectangle tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationRectangleCommand
        {
            get
            {
                if (_drawAnnotationRectangleCommand == null)
                {
                    _drawAnnotationRectangleCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_RECTANGLE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_RECTANGLE);
                   });
                }
                return _drawAnnotationRectangleCommand;
            }
        }
        /// <summary>
        /// Circle tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationCircleCommand
        {
            get
            {
                if (_drawAnnotationCircleCommand == null)
                {
                    _drawAnnotationCircleCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_CIRCLE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_CIRCLE);
                   });
                }
                return _drawAnnotationCircleCommand;
            }
        }
        /// <summary>
        /// Image tool; when run, it asks for a file before any handler starts.
        /// </summary>
        public ICommand DrawAnnotationImageCommand
        {
            get
            {
                if (_drawAnnotationImageCommand == null)
                {
                    _drawAnnotationImageCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_IMAGE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_IMAGE);
                   });
                }
                return _drawAnnotationImageCommand;
            }
        }
        /// <summary>
        /// Line tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationLineCommand
        {
            get
            {
                if (_drawAnnotationLineCommand == null)
                {
                    _drawAnnotationLineCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_LINE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_LINE);
                   });
                }
                return _drawAnnotationLineCommand;
            }
        }
        /// <summary>
        /// Measure tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationMeasureCommand
        {
            get
            {
                if (_drawAnnotationMeasureCommand == null)
                {
                    _drawAnnotationMeasureCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_MEASURE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_MEASURE);
                   });
                }
                return _drawAnnotationMeasureCommand;
            }
        }
        /// <summary>
        /// Angle-dimension tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationDimAngleCommand
        {
            get
            {
                if (_drawAnnotationDimAngleCommand == null)
                {
                    _drawAnnotationDimAngleCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_ANGLE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_ANGLE);
                   });
                }
                return _drawAnnotationDimAngleCommand;
            }
        }
        /// <summary>
        /// Ratio-dimension tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationDimRatioCommand
        {
            get
            {
                if (_drawAnnotationDimRatioCommand == null)
                {
                    _drawAnnotationDimRatioCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_RATIO);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_DIM_RATIO);
                   });
                }
                return _drawAnnotationDimRatioCommand;
            }
        }
        /// <summary>
        /// Polyline tool; it shares its handler class with the polygon tool.
        /// </summary>
        public ICommand DrawAnnotationPolylineCommand
        {
            get
            {
                if (_drawAnnotationPolylineCommand == null)
                {
                    _drawAnnotationPolylineCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_POLYLINE);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_POLYLINE);
                   });
                }
                return _drawAnnotationPolylineCommand;
            }
        }
        /// <summary>
        /// Polygon tool; it uses the polyline handler with its boolean argument set to true.
        /// </summary>
        public ICommand DrawAnnotationPolygonCommand
        {
            get
            {
                if (_drawAnnotationPolygonCommand == null)
                {
                    _drawAnnotationPolygonCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_POLYGON);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_POLYGON);
                   });
                }
                return _drawAnnotationPolygonCommand;
            }
        }
        /// <summary>
        /// Axes tool, routed through the shared draw pair.
        /// </summary>
        public ICommand DrawAnnotationAxesCommand
        {
            get
            {
                if (_drawAnnotationAxesCommand == null)
                {
                    _drawAnnotationAxesCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_AXES);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_AXES);
                   });
                }
                return _drawAnnotationAxesCommand;
            }
        }
        /// <summary>
        /// Text-box tool; when run, it opens the text edit window before any handler starts.
        /// </summary>
        public ICommand DrawAnnotationTextBoxCommand
        {
            get
            {
                if (_drawAnnotationTextBoxCommand == null)
                {
                    _drawAnnotationTextBoxCommand = new RelayCommand((p) =>
                    {
                        OnDrawAnnotation(p, eAnnotationType.ANNOTATION_TEXT_BOX);
                    },
                   (p) =>
                   {
                       return CanDrawAnnotation(p, eAnnotationType.ANNOTATION_TEXT_BOX);
                   });
                }
                return _drawAnnotationTextBoxCommand;
            }
        }

        /// <summary>
        /// Decides whether a draw command is enabled and keeps the command's widget checked while
        /// that tool is the project's active operation.
        /// </summary>
        protected bool CanDrawAnnotation(object parameter, eAnnotationType annotation_type)
        {

            // Builds the operation name, for example "Draw Arrow" if the arrow type's description
            // were "Arrow".
            string ac = String.Format(drawAnnotationFormat, EnumViewConverter.GetEnumDescription(annotation_type));
            // The null-conditional chain yields false when there is no workspace, project or
            // active operation, so the widget is then shown unchecked.
            bool action_is_active = Workspace.This?.ActiveProject?.ActiveOperation == ac;

            // The non-short-circuit | makes SetCheckedAllPossibleUIModels run even when the first
            // call returns true, and it runs after that call has filled in sender. The command is
            // enabled only if either call returns true and the active document's context is a
            // CAD2DProjectViewContext.
            return (GetCommandParameterSenderAndActiveObject<CAD2DDocumentViewModel>(true, parameter, out IUICommandWidget sender, out CAD2DDocumentViewModel docView)
                | SetCheckedAllPossibleUIModels(parameter, sender, action_is_active))
                && Workspace.This?.ActiveDocumentView?.ProjectViewContext is CAD2DProjectViewContext;
        }
        /// <summary>
        /// Starts interactive drawing of one annotation type. The hard cast means it must only run
        /// when the active document has a CAD2DProjectViewContext, which CanDrawAnnotation checks.
        /// </summary>
        protected virtual void OnDrawAnnotation(object parameter, eAnnotationType annotation_type)
        {
            CAD2DProjectViewContext ac = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            // Stays null for types with no case, so the default branch starts nothing and leaves
            // the active operation unchanged.
            UIEventHandler handler = null;
            switch (annotation_type)
            {
                case eAnnotationType.ANNOTATION_DIM_LENGTH:
                    handler = new AddAnnotationDimLengthEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_DIM_X:
                    handler = new AddAnnotationDimXEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_DIM_Y:
                    handler = new AddAnnotationDimYEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_DIM_ANGLE:
                    handler = new AddAnnotationDimAngleEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_DIM_RATIO:
                    handler = new AddAnnotationDimRatioEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_ARROW:
                    // The arrow handler is the only handler here that also receives the annotation
                    // type.
                    handler = new AddAnnotationArrowEventHandler(ac, eAnnotationType.ANNOTATION_ARROW);
                    break;

                case eAnnotationType.ANNOTATION_RECTANGLE:
                    handler = new AddAnnotationRectangleEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_CIRCLE:
                    handler = new AddAnnotationCircleEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_AXES:
                    handler = new AddAnnotationAxesEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_IMAGE:
                    // If the file dialog is cancelled, the method returns before a handler exists,
                    // so no tool starts and the active operation keeps its old value.
                    Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                    // Two filter entries: the listed image extensions, and all files.
                    openFileDialog.Filter = "Image files (*.png;*.jpeg,*.jpg; *.bmp)|*.png;*.jpeg;*.jpg;*.bmp|All files (*.*)|*.*";
                    openFileDialog.Multiselect = false;
                    if (openFileDialog.ShowDialog() != true)
                        return;
                    var file_name = openFileDialog.FileName;
                    // The chosen path is passed to the handler that places the image.
                    handler = new AddAnnotationImageEventHandler(ac, file_name);
                    break;

                case eAnnotationType.ANNOTATION_POLYLINE:
                    // Polyline and polygon share AddAnnotationPolylineEventHandler; this flag is
                    // false for the polyline and true for the polygon.
                    handler = new AddAnnotationPolylineEventHandler(ac, false);
                    break;

                case eAnnotationType.ANNOTATION_POLYGON:
                    handler = new AddAnnotationPolylineEventHandler(ac, true);
                    break;

                case eAnnotationType.ANNOTATION_LINE:
                    handler = new AddAnnotationLineEventHandler(ac);
                    break;

                case eAnnotationType.ANNOTATION_MEASURE:
                    handler = new AddAnnotationMeasureEventHandler(ac);
                    break;
                case eAnnotationType.ANNOTATION_TEXT_BOX:
                    // A new text box starts with empty text, and its auto-scale choice is seeded
                    // from the project's persisted document data, so the dialog shows the last
                    // confirmed setting.
                    string textToDisplay = "";
                    bool autoScale = ac.CAD2DProject.PersistDocData.annotationTextBoxAutoScale;
                    // The as cast gives null if the type's settings are not
                    // AnnotationTextBoxDisplaySettings, and that value goes to both the dialog and
                    // the handler unchanged.
                    AnnotationTextBoxDisplaySettings props =
                        CAD2DDisplaySettings.getAnnotationDisplaySettings(annotation_type, ac.DisplaySettings) 
                        as AnnotationTextBoxDisplaySettings;


                    // If the dialog is cancelled, the method returns with no handler and with the
                    // persisted auto-scale left untouched.
                    if (!LaunchAnnotationTextEditWindow(ref autoScale, ref textToDisplay, props))
                        return;
                    // The auto-scale choice is written back only after the dialog is confirmed, so
                    // the next text box starts with it.
                    ac.CAD2DProject.PersistDocData.annotationTextBoxAutoScale = autoScale;
                    handler = new AddAnnotationTextBoxEventHandler(ac, textToDisplay, autoScale, props);
                    break;
                default:
                    break;
            }
            // The active operation name is recorded only when a handler was actually started.
            if (handler != null)
            {
                handler.StartActions();
                //Must set active operation after StartActions. ResetToSelectionActions() will reset active operation.
                ac.Project.ActiveOperation = String.Format(drawAnnotationFormat, EnumViewConverter.GetEnumDescription(annotation_type));
            }
        }


        /// <summary>
        /// Opens TextEditWindow modally, seeded with the given text, auto-scale flag and settings.
        /// The result is read from the window's ModelessResult rather than from ShowDialog's return
        /// value. The ref arguments are overwritten only on true, so after a cancel the caller's
        /// values are unchanged.
        /// </summary>
        public bool LaunchAnnotationTextEditWindow(ref bool autoScale, ref string text, AnnotationTextBoxDisplaySettings displaySettings)
        {
            TextEditWindow myDialog = new TextEditWindow(text, autoScale, displaySettings);
            myDialog.ShowDialog();
            if (myDialog.ModelessResult)
            {
                text = myDialog.input_string;
                autoScale = myDialog.autoScale;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Command that restores type defaults on the selected annotations; it is always enabled.
        /// </summary>
        public ICommand ResetDisplaySettingsToDefaultCommand
        {
            get
            {
                if (_ResetDisplaySettingsToDefaultCommand == null)
                {
                    _ResetDisplaySettingsToDefaultCommand = new RelayCommand((p) =>
                    {
                        OnResetDisplaySettingsToDefault();
                    },
                   (p) =>
                   {
                       return CanResetDisplaySettingsToDefault();
                   });
                }
                return _ResetDisplaySettingsToDefaultCommand;
            }
        }

        /// <summary>
        /// Overwrites the display settings of every view of each selected annotation with the
        /// defaults for that node's annotation_type, then refreshes the properties pane.
        /// </summary>
        protected void OnResetDisplaySettingsToDefault()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            // Rereads the current selection on each run, so the command acts on whatever is
            // selected when it executes.
            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                // Every selected node is cast to CAD2DGeometryNode. Nodes that are not an
                // AnnotationPolylineNode are skipped.
                foreach (CAD2DGeometryNode node in selectedNodes)
                {
                    if (!(node is AnnotationPolylineNode annotationNode))
                        continue;
                    // A node can have several views, and each one gets its own copy of the
                    // defaults; views whose entDisplaySettings is null are skipped by the
                    // null-conditional call.
                    foreach (var view in pvc.ViewModelContainer.GetNodeViews(node))
                    {
                        view.entDisplaySettings?.copy_settings(
                            pvc.DisplaySettings.GetAnnotationDefaultSettings(annotationNode.annotation_type));
                    }
                }
            }
            (Workspace.This as CAD2DWorkspace)?.PropertiesPaneView?.RefreshSelectedProperties();
        }

        /// <summary>
        /// Always enabled, so execution depends on the active document having a
        /// CAD2DProjectViewContext for the hard cast above.
        /// </summary>
        protected bool CanResetDisplaySettingsToDefault() { return true; }

        /// <summary>
        /// Command that spreads one annotation's display settings to every node of the same type;
        /// it is always enabled.
        /// </summary>
        public ICommand ApplyDisplaySettingsToAllCommand
        {
            get
            {
                if (_ApplyDisplaySettingsToAllCommand == null)
                {
                    _ApplyDisplaySettingsToAllCommand = new RelayCommand((p) =>
                    {
                        OnApplyDisplaySettingsToAll();
                    },
                   (p) =>
                   {
                       return CanApplyDisplaySettingsToAll();
                   });
                }
                return _ApplyDisplaySettingsToAllCommand;
            }
        }

        /// <summary>
        /// Takes the display settings of the first view of the first selected node as the template
        /// and applies them to every database node of exactly the same runtime type, as one
        /// undoable action.
        /// </summary>
        protected void OnApplyDisplaySettingsToAll()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();
            EntityDisplaySettings settings = null;
            Type nodeType = null;
            if (selectedNodes.Any())
            {
                // Only the first selected node sets the template and the type; the rest of the
                // selection is ignored.
                CAD2DGeometryNode node = selectedNodes.First();
                nodeType = node.GetType();
                List<CAD2DNodeViewModel> views = pvc.ViewModelContainer.GetNodeViews(node);
                // If the node has no views, settings stays null and that null is what the action
                // receives.
                if (views.Any()) 
                    settings = views.First().entDisplaySettings;    
            }
            
            // Only nodes deriving from AnnotationPolylineNode are kept. If the selected node's
            // type does not derive from it, nothing is applied.
            List<AnnotationPolylineNode> nodes = pvc.CAD2DProject.Database.GetNodes(x => x.GetType() == nodeType).OfType<AnnotationPolylineNode>().ToList();
            // The action is issued only when at least one matching node exists.
            if (nodes.Count > 0) 
            {
                // The as cast passes null if the template is not an AnnotationDisplaySettings.
                ApplyDisplaySettingsToAllAction a = new ApplyDisplaySettingsToAllAction(nodes, settings as AnnotationDisplaySettings);

                // Going through ActionManager.Do gives one action for the whole batch rather than
                // a change per node.
                pvc.CAD2DProject.ActionManager.Do(a);
            }
        }

        protected bool CanApplyDisplaySettingsToAll() { return true; }

        /// <summary>
        /// Command that copies the selected annotations with a small offset.
        /// </summary>
        public ICommand DuplicateAnnotationCommand
        {
            get
            {
                if (_DuplicateAnnotationCommand == null)
                {
                    _DuplicateAnnotationCommand = new RelayCommand((p) =>
                    {
                        OnDuplicateAnnotation();
                    },
                   (p) =>
                   {
                       return CanDuplicateAnnotation();
                   });
                }
                return _DuplicateAnnotationCommand;
            }
        }

        /// <summary>
        /// For each selected node whose type derives from Polyline2DNode, builds a new node of the
        /// same runtime type around a new polyline. It shifts each new node diagonally and adds all
        /// copies to the staged project in one AddNodesAction.
        /// </summary>
        protected void OnDuplicateAnnotation()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();
            Type nodeType = null;
            if (selectedNodes.Any())
            {
                // Capacity is sized to the selection count, which is the most copies one run can
                // produce.
                List<CAD2DGeometryNode> newNodes = new List<CAD2DGeometryNode>(selectedNodes.Count);
                foreach (CAD2DGeometryNode node in selectedNodes)
                {
                    nodeType = node.GetType();
                    // IsSubclassOf returns false for Polyline2DNode itself, so only instances of
                    // derived node types are duplicated.
                    if (nodeType.IsSubclassOf(typeof(Polyline2DNode)))
                    {
                        Polyline2DNode polylineNode = node as Polyline2DNode;
                        LORRAVIA2DPolyline pline = (node is Polyline2DNode polyline2DNode ? polyline2DNode.Polyline : null) as LORRAVIA2DPolyline;
                        // If either the cast or the polyline check fails, the whole method returns
                        // and no nodes are added.
                        if (polylineNode == null || pline == null)
                            return;
                        try
                        {
                            object obj = null;
                            // The new node receives a new LORRAVIA2DPolyline built from the source
                            // polyline, not the source polyline object itself.
                            LORRAVIA2DPolyline newPolyline = new LORRAVIA2DPolyline(pline);
                            if (nodeType.IsSubclassOf(typeof(AnnotationPolylineNode)))
                            {
                                AnnotationPolylineNode annodeNode = node as AnnotationPolylineNode;
                                // Settings are fetched for the node's annotation type and then
                                // overwritten with the node's own settings, so the copy keeps the
                                // source's styling.
                                AnnotationDisplaySettings props =
                                    CAD2DDisplaySettings.getAnnotationDisplaySettings(annodeNode.annotation_type, pvc.DisplaySettings);
                                props.copy_settings(annodeNode.displaySettings);
                                // Annotation node types are built through a constructor taking
                                // (polyline, annotation type, staged project, settings); other
                                // polyline nodes use (polyline, name, staged project). If the
                                // constructor is missing or throws, the catch below skips that
                                // node.
                                obj = Activator.CreateInstance(nodeType, new object[] { newPolyline, annodeNode.annotation_type, pvc.StagedProject, props });
                            }
                            else
                                obj = Activator.CreateInstance(nodeType, new object[] { newPolyline, node.Name, pvc.StagedProject });
                            CAD2DGeometryNode pnode = obj as CAD2DGeometryNode;
                            if (pnode != null)
                            {
                                // The offset is one twentieth of the viewport's window extent in
                                // X, applied to both X and Y. For an extent of 400 the copy moves
                                // by (20, 20), so it scales with zoom.
                                double val = pvc.Viewport.Transform.get_wind_extent().X / 20;
                                (obj as Polyline2DNode)?.Polyline.Translate(new LORRAVIA2DVector(val, val));
                                newNodes.Add(pnode);
                            }
                        }
                        catch (Exception)
                        {

                        }

                    }
                }
                // AddNodesAction is created only if at least one copy was built, and it carries
                // every copy at once.
                if (newNodes.Count > 0)
                {

                    AddNodesAction a = new AddNodesAction(pvc.StagedProject as ICAD2DStagedProject,
                            newNodes.Cast<CADNode>().ToList(), pvc.CADProject.Database);

                    pvc.CAD2DProject.ActionManager.Do(a);
                }
            }
        }

        /// <summary>
        /// Enabled when any selected node is an AnnotationPolylineNode, even though execution walks
        /// the whole selection.
        /// </summary>
        protected bool CanDuplicateAnnotation()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }

        /// <summary>
        /// Command that reopens the text editor for a selected text box.
        /// </summary>
        public ICommand EditAnnotationTextCommand
        {
            get
            {
                if (_EditAnnotationTextCommand == null)
                {
                    _EditAnnotationTextCommand = new RelayCommand((p) =>
                    {
                        OnEditAnnotationText();
                    },
                   (p) =>
                   {
                       return CanEditAnnotationText();
                   });
                }
                return _EditAnnotationTextCommand;
            }
        }

        /// <summary>
        /// Edits the text and auto-scale flag of the first selected node, and only if that node is
        /// an AnnotationTextBoxNode; a later selected text box is not used.
        /// </summary>
        protected void OnEditAnnotationText()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                if (selectedNodes.First() is AnnotationTextBoxNode tboxNode)
                {

                    // The old and new values are kept separately so that EditTextBoxTextAction
                    // receives both pairs.
                    bool oldScaleValue = tboxNode.autoScale;
                    string oldInputText = tboxNode.input_text;
                    bool newScaleValue = oldScaleValue;
                    string newInputText = oldInputText;
                    // No display settings are passed here, unlike when a new text box is created;
                    // cancelling leaves the node unchanged and issues no action.
                    if (!LaunchAnnotationTextEditWindow(ref newScaleValue, ref newInputText, null))
                        return;
                    EditTextBoxTextAction a = new EditTextBoxTextAction(tboxNode, newInputText, oldInputText, newScaleValue, oldScaleValue);

                    pvc.CAD2DProject.ActionManager.Do(a);

                }
            }
        }

        /// <summary>
        /// Enabled when any selected node is a text box, though execution only looks at the first
        /// selected node.
        /// </summary>
        protected bool CanEditAnnotationText()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationTextBoxNode) == true;
        }
        /// <summary>
        /// Command that stores an annotation's display settings for a later paste.
        /// </summary>
        public ICommand CopyAnnotationSettingsCommand
        {
            get
            {
                if (_CopyAnnotationSettingsCommand == null)
                {
                    _CopyAnnotationSettingsCommand = new RelayCommand((p) =>
                    {
                        OnCopyAnnotationSettings();
                    },
                   (p) =>
                   {
                       return CanCopyAnnotationSettings();
                   });
                }
                return _CopyAnnotationSettingsCommand;
            }
        }

        /// <summary>
        /// Stores the entDisplaySettings of the first selected node's matching view on the
        /// CAD2DWorkspace, where the paste command reads them.
        /// </summary>
        protected void OnCopyAnnotationSettings()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                CAD2DGeometryNode node = selectedNodes.First();
                // Keeps only views whose CAD2DNode is the selected node; First throws if no view
                // matches.
                CAD2DNodeViewModel nodeView = pvc.ViewModelContainer.GetNodeViews(node).Where((CAD2DNodeViewModel view) => { return (node == view.CAD2DNode); }).First();
                var ws = Workspace.This as CAD2DWorkspace;
                // Assigns the view's settings object to the workspace without calling
                // copy_settings.
                ws.SavedDisplaySettings = nodeView.entDisplaySettings;
            }
        }

        /// <summary>
        /// Enabled when any selected node is an AnnotationPolylineNode.
        /// </summary>
        protected bool CanCopyAnnotationSettings()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }

        /// <summary>
        /// Command that applies the stored display settings to the selected annotation.
        /// </summary>
        public ICommand PasteAnnotationSettingsCommand
        {
            get
            {
                if (_PasteAnnotationSettingsCommand == null)
                {
                    _PasteAnnotationSettingsCommand = new RelayCommand((p) =>
                    {
                        OnPasteAnnotationSettings();
                    },
                   (p) =>
                   {
                       return CanPasteAnnotationSettings();
                   });
                }
                return _PasteAnnotationSettingsCommand;
            }
        }

        /// <summary>
        /// Copies the workspace's saved settings into each matching view of the first selected
        /// node, directly on the views rather than through an action.
        /// </summary>
        protected void OnPasteAnnotationSettings()
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                CAD2DGeometryNode node = selectedNodes.First();
                IEnumerable<CAD2DNodeViewModel> views = pvc.ViewModelContainer.GetNodeViews(node).Where((CAD2DNodeViewModel view) => { return (node == view.CAD2DNode); });
                foreach (CAD2DNodeViewModel view in views)
                {
                    view.entDisplaySettings.copy_settings(((CAD2DWorkspace)Workspace.This).SavedDisplaySettings);
                }
            }
        }

        /// <summary>
        /// Enabled only when an annotation is selected and settings have been saved by the copy
        /// command.
        /// </summary>
        protected bool CanPasteAnnotationSettings()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            bool selectionOK = pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
            // Because && short-circuits, the hard cast to CAD2DWorkspace is only evaluated after
            // the selection check has passed.
            return selectionOK && ((CAD2DWorkspace)Workspace.This).SavedDisplaySettings != null;
        }


        /// <summary>
        /// Gathers every entity shown by the first selected node's matching views and sets them all
        /// to the given layer in one LayerSetLayerAction.
        /// </summary>
        public void SetLayer(int layer)
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                CAD2DGeometryNode node = selectedNodes.First();
                IEnumerable<CAD2DNodeViewModel> views = pvc.ViewModelContainer.GetNodeViews(node).Where((CAD2DNodeViewModel view) => { return (node == view.CAD2DNode); });
                List <RFC2DEntity> ents = new List<RFC2DEntity>();
                foreach (CAD2DNodeViewModel view in views)
                {
                    ents.AddRange(view.ViewedEntities);
                }
                LayerSetLayerAction sla = new LayerSetLayerAction(pvc, ents, layer);
                pvc.CAD2DProject.ActionManager.Do(sla);
            }
        }
        /// <summary>
        /// Gathers the same entities as SetLayer, but moves them one step in the given direction
        /// through LayerMoveUpDownAction instead of setting an absolute layer.
        /// </summary>
        public void LayerMoveForwardBackward(bool moveForward)
        {
            CAD2DProjectViewContext pvc = (CAD2DProjectViewContext)Workspace.This.ActiveDocumentView.ProjectViewContext;

            var selectedNodes = pvc.Selection.GetSelectedNodes();

            if (selectedNodes.Any())
            {
                CAD2DGeometryNode node = selectedNodes.First();
                IEnumerable<CAD2DNodeViewModel> views = pvc.ViewModelContainer.GetNodeViews(node).Where((CAD2DNodeViewModel view) => { return (node == view.CAD2DNode); });
                List<RFC2DEntity> ents = new List<RFC2DEntity>();
                foreach (CAD2DNodeViewModel view in views)
                {
                    ents.AddRange(view.ViewedEntities);
                }
                LayerMoveUpDownAction sla = new LayerMoveUpDownAction(pvc, ents, moveForward);
                pvc.CAD2DProject.ActionManager.Do(sla);
            }
        }


        /// <summary>
        /// Command that sends the selected annotation to the back.
        /// </summary>
        public ICommand LayerSendToBackCommand
        {
            get
            {
                if (_LayerSendToBackCommand == null)
                {
                    _LayerSendToBackCommand = new RelayCommand((p) =>
                    {
                        OnLayerSendToBack();
                    },
                   (p) =>
                   {
                       return CanLayerSendToBack();
                   });
                }
                return _LayerSendToBackCommand;
            }
        }

        /// <summary>
        /// Send-to-back and bring-to-front use SetLayer with fixed layer values, while the one-step
        /// commands use LayerMoveForwardBackward.
        /// </summary>
        protected void OnLayerSendToBack()
        {
            SetLayer(2);
        }

        /// <summary>
        /// Same enablement rule as the other layer commands: any selected AnnotationPolylineNode.
        /// </summary>
        protected bool CanLayerSendToBack()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }



        /// <summary>
        /// Command that brings the selected annotation to the front.
        /// </summary>
        public ICommand LayerBringToFrontCommand
        {
            get
            {
                if (_LayerBringToFrontCommand == null)
                {
                    _LayerBringToFrontCommand = new RelayCommand((p) =>
                    {
                        OnLayerBringToFront();
                    },
                   (p) =>
                   {
                       return CanLayerBringToFront();
                   });
                }
                return _LayerBringToFrontCommand;
            }
        }

        /// <summary>
        /// Uses a fixed layer value passed to SetLayer.
        /// </summary>
        protected void OnLayerBringToFront()
        {
            SetLayer(1000);
        }

        /// <summary>
        /// Enabled under the same selection rule as send-to-back.
        /// </summary>
        protected bool CanLayerBringToFront()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }



        /// <summary>
        /// Command that moves the selected annotation one step backward.
        /// </summary>
        public ICommand LayerSendBackCommand
        {
            get
            {
                if (_LayerSendBackCommand == null)
                {
                    _LayerSendBackCommand = new RelayCommand((p) =>
                    {
                        OnLayerSendBack();
                    },
                   (p) =>
                   {
                       return CanLayerSendBack();
                   });
                }
                return _LayerSendBackCommand;
            }
        }

        /// <summary>
        /// false selects the backward direction in LayerMoveForwardBackward.
        /// </summary>
        protected void OnLayerSendBack()
        {
            LayerMoveForwardBackward(false);
        }

        /// <summary>
        /// Enabled under the same selection rule as the other layer commands.
        /// </summary>
        protected bool CanLayerSendBack()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }


        /// <summary>
        /// Command that moves the selected annotation one step forward.
        /// </summary>
        public ICommand LayerBringForwardCommand
        {
            get
            {
                if (_LayerBringForwardCommand == null)
                {
                    _LayerBringForwardCommand = new RelayCommand((p) =>
                    {
                        OnLayerBringForward();
                    },
                   (p) =>
                   {
                       return CanLayerBringForward();
                   });
                }
                return _LayerBringForwardCommand;
            }
        }

        /// <summary>
        /// true selects the forward direction in LayerMoveForwardBackward.
        /// </summary>
        protected void OnLayerBringForward()
        {
            LayerMoveForwardBackward(true);
        }

        /// <summary>
        /// Enabled under the same selection rule as the other layer commands.
        /// </summary>
        protected bool CanLayerBringForward()
        {
            var pvc = Workspace.This.ActiveDocumentView?.ProjectViewContext as CAD2DProjectViewContext;
            return pvc?.Selection.IsAnyNodeSelected(x => x is AnnotationPolylineNode) == true;
        }

    }
}
