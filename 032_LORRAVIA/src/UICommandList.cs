using System;
using System.Collections.Generic;
using System.Linq;
namespace LORRAVIA
{
    using EntityOperators.Map;
    //--------------------------------------------------------------------------------
    // UICommandList organizes all the UICommands related to viewing in the MainApplication.
    // Each UI Command must inherit from UICommand, which stores all UI commands to show in
    // the main menu. 
    
 
    public abstract class UICommandList : CommandList
    {
        protected UICommandList(Workspace ws) : base(ws)
        {
        }

        /// <summary>
        /// Abstract UICommand for carrying out menu commands in any state.
        /// </summary>
        public abstract class GenericUIC : UICommand
        {
            protected GenericUIC(Workspace context, string name = "") : base(context)
            {
                CommandName = name;
            }
            /// <summary>
            /// Basic check of the environment to see if any viewing commands can be executed at all.
            /// </summary>
            /// <param name="parameter"></param>
            /// <returns></returns>
            public override bool CanExecute(object parameter)
            {
                // Every command needs a document view, undo manager, selection and graph; if any
                // is missing the command is disabled rather than failing later.
                return CADView != null && UndoRedo != null && IVIEWs != null && GeomGraph != null;
            }
            /// <summary>
            /// Assigns a name of incoming (optional) or default string to the project's ActiveOperation contents (and returns the project).
            /// </summary>
            /// <param name="proj">Issued Project (Lock).</param>
            /// <param name="name">((Optional) Name of operation. If it's not present, fall back to generated names or command name.</param>
            /// <returns></returns>
            public Project SetProjectToBusy(Project proj, string name = "")
            {
                if (proj != null)
                {
                    // The fallback order is explicit name, then command name, then a generated
                    // name, so a busy project never shows an empty or "Idle" operation.
                    proj.ActiveOperation = !string.IsNullOrEmpty(name) ? name : !string.IsNullOrEmpty(CommandName) ? CommandName : "Not Idle " + Guid.NewGuid().ToString();
                }
                return proj;
            }
            /// <summary>
            /// Reassigns the project's ActiveOperation to "Idle" (and returns the project).
            /// </summary>
            /// <param name="proj">Lock to previous activity state.</param>
            /// <returns></returns>
            public Project SetProjectToIdle(Project proj)
            {
                if (proj != null)
                {
                    // The literal "Idle" is what the ShowOnIdle commands compare against in
                    // CanExecute, so both strings must stay the same.
                    proj.ActiveOperation = "Idle";
                }
                return proj;
            }
            /// <summary>
            /// Retrieves and returns the current <see cref="IViewIndependentEntityWrapper"/>'s dhasing UID as Key with a new <see cref="KeyedHashset"/> to organize them.
            /// </summary>
            public KeyedHashset<string, IViewIndependentEntityWrapper> UID2PCs
            {
                get
                {
                    if (IVIEWs == null)
                    {
                        return null;
                    }
                    KeyedHashset<string, IViewIndependentEntityWrapper> uid2pcs = new KeyedHashset<string, IViewIndependentEntityWrapper>();
                    foreach (IViewIndependentEntityWrapper pc in IVIEWs)
                    {
                        // The null check covers only the wrapper; a wrapper whose
                        // ViewIndependentNode is null would throw here.
                        string uid = pc?.ViewIndependentNode.UID;
                        if(!string.IsNullOrEmpty(uid))
                            uid2pcs.Add(uid, pc);
                    }
                    return uid2pcs;
                }
            }
            /// <summary>
            /// Gets the <see cref="GeometryNode"/>s from the current <see cref="IViewIndependentEntityWrapper"/>s dhased by their GeometryNode's hashed UID as key in a new dictionary (without duplicated keys).
            /// </summary>
            public Dictionary<string, GeometryNode> UID2GN
            {
                get
                {
                    if (IVIEWs == null)
                    {
                        return null;
                    }
                    Dictionary<string, GeometryNode> uid2GNs = new Dictionary<string, GeometryNode>();
                    foreach (IViewIndependentEntityWrapper pc in IVIEWs)
                    {
                        string uid = pc?.ViewIndependentNode.UID;
                        if (string.IsNullOrEmpty(uid))
                            continue;
                        GeometryNode gn = pc?.ViewIndependentNode;
                        // When two selected wrappers share a UID, the first one wins, so the
                        // dictionary holds one node per UID.
                        if(gn != null && !uid2GNs.ContainsKey(uid))
                            uid2GNs.Add(uid, gn);
                    }
                    return uid2GNs;
                }
            }
            /// <summary>
            /// Returns the current project in interface form of type <see cref="ICAD3DProject"/> (without doing any particular lock/unlock operation).
            /// </summary>
            public ICAD3DProject ICADProj
            {
                get
                {
                    return Proj as ICAD3DProject;
                }
            }
            /// <summary>
            /// Gets the <see cref="UndoRedoManager"/> of this project.
            /// </summary>
            public UndoRedoManager UndoRedo
            {
                get
                {
                    return Proj?.UndoRedoManager;
                }
            }
            /// <summary>
            /// Gets this project's <see cref="CAD3DGraph"/>.
            /// </summary>
            public CAD3DGraph GeomGraph
            {
                get
                {
                    return ICADProj?.GeomGraph;
                }
            }
            /// <summary>
            /// Gets all <see cref="IViewIndependentEntityWrapper"/> collection as graphical view elements in this project.
            /// </summary>
            public IReadOnlyCollection<IViewIndependentEntityWrapper> IVIEWs
            {
                get
                {
                    return GeomGraph?.GeometryDisplayControl?.SelectedGeometry;
                }
            }
            /// <summary>
            /// Gets current Project as its <see cref="Workspace.ActiveProject"/>.
            /// </summary>
            public Project Proj
            {
                get
                {
                    return WorkspaceContext?.ActiveProject;
                }
            }
            /// <summary>
            /// Gets current view of the project as its <see cref="Workspace.ActiveDocumentView"/>.
            /// </summary>
            public CADDocumentViewModel CADView
            {
                get
                {
                    return WorkspaceContext?.ActiveDocumentView as CADDocumentViewModel;
                }
            }

            public string CommandName { get; protected set; }
        }

        /// <summary>
        /// Needs a given number of selected items; a negative count means "at least one".
        /// </summary>
        public abstract class WithSelectionUIC : GenericUIC
        {

            protected WithSelectionUIC(Workspace context, string name = "", int n_selections = -1) : base(context, name)
            {
                NSelections = n_selections;
            }

            public override bool CanExecute(object parameter)
            {
                // With NSelections of 2 the command is enabled only when exactly two items are
                // selected; with -1, any non-empty selection enables it.
                return base.CanExecute(parameter) && ((NSelections < 0 && IVIEWs.Count > 0) || NSelections == IVIEWs.Count);
            }

            public int NSelections { get; protected set; }
        }

        public abstract class ShowOnIdleUIC : GenericUIC
        {

            /// <summary>
            /// The selection count is not passed on; this command checks only the base conditions
            /// and the idle state.
            /// </summary>
            protected ShowOnIdleUIC(Workspace context, string name = "", int n_selections = -1) : base(context, name)
            {
            }

            public override bool CanExecute(object parameter)
            {
                bool can_execute = false;           
                // When no project can be resolved from the parameter the command stays disabled
                // instead of testing a null project.
                if (GetCommandParameterActiveObject<CAD3DProject>(true, parameter, out CAD3DProject proj))
                {
                    can_execute = base.CanExecute(parameter) && proj.ActiveOperation == "Idle";
                }

                return can_execute;
            }
        }

        public abstract class ShowOnIdleWithSelectionUIC : WithSelectionUIC
        {

            /// <summary>
            /// n_selections is passed on to NSelections; the default of -1 means any non-empty
            /// selection is enough.
            /// </summary>
            protected ShowOnIdleWithSelectionUIC(Workspace context, string name = "", int n_selections = -1) : base(context, name, n_selections)
            {
            }

            public override bool CanExecute(object parameter)
            {
                bool can_execute = false;
                if(GetCommandParameterActiveObject<CAD3DProject>(true, parameter, out CAD3DProject proj))
                {
                    can_execute = base.CanExecute(parameter) && proj.ActiveOperation == "Idle";
                }

                return can_execute;
            }
        }

    }


}
