using System;
using System.Windows.Input;

namespace LORRAVIA
{
    /// <summary>
    /// Base of the lists of commands the menus and toolbars bind to. It keeps the workspace and
    /// reads the UICommandParameter the menu items and buttons send: the sending widget, the
    /// active object (a document view) and the view mode.
    /// </summary>
    public abstract class CommandList
    {
        #region Construction

        protected CommandList(Workspace ws)
        {
            WorkspaceContext = ws;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The workspace the commands work on.
        /// </summary>
        public Workspace WorkspaceContext { get; private set; }

        #endregion

        #region Done and Cancel of interactive operations

        /// <summary>
        /// Handlers of the context menu's Done item: the running interactive operation adds its
        /// handler when it starts and removes it when it ends.
        /// </summary>
        public static EventHandler<DoneCancelMenuEventArgs> DoneMenuEventHandler;

        /// <summary>
        /// Handlers of the context menu's Cancel item, added and removed like DoneMenuEventHandler.
        /// </summary>
        public static EventHandler<DoneCancelMenuEventArgs> CancelMenuEventHandler;

        /// <summary>
        /// The command of the context menus' Done item (resource DoneContextMenuViewParam): raises
        /// DoneMenuEventHandler with the item's parameter; enabled while an operation listens.
        /// </summary>
        public static ICommand DoneMenuCommand { get; } = new RelayCommand(p => DoneMenuEventHandler?.Invoke(p, new DoneCancelMenuEventArgs(p)), p => DoneMenuEventHandler != null);

        /// <summary>
        /// The command of the Cancel item (resource CancelContextMenuViewParam), as DoneMenuCommand.
        /// </summary>
        public static ICommand CancelMenuCommand { get; } = new RelayCommand(p => CancelMenuEventHandler?.Invoke(p, new DoneCancelMenuEventArgs(p)), p => CancelMenuEventHandler != null);

        #endregion

        #region Command parameters

        /// <summary>
        /// Finds the object of type T the command works on: the parameter itself, or the active
        /// object of a UICommandParameter, or the project or project view context of that document
        /// view. With Reject false a parameter that carries no object falls back to the
        /// workspace's active document view. False (and default) when none is of type T.
        /// </summary>
        public static bool GetCommandParameterActiveObject<T>(bool Reject, object parameter, out T activeObject)
        {
            object candidate = parameter is UICommandParameter uiParameter ? uiParameter.ActiveObject : parameter;
            if (candidate == null && !Reject)
            {
                candidate = Workspace.This?.ActiveDocumentView;
            }
            return ResolveActiveObject(candidate, out activeObject);
        }

        /// <summary>
        /// As GetCommandParameterActiveObject, and gives the view mode the command was sent in
        /// (null when the parameter has none).
        /// </summary>
        public static bool GetCommandParameterViewModeAndActiveObject<T>(bool Reject, object parameter, out string viewMode, out T activeObject)
        {
            viewMode = (parameter as UICommandParameter)?.ViewMode;
            return GetCommandParameterActiveObject(Reject, parameter, out activeObject);
        }

        /// <summary>
        /// Gives the widget that sent the command; false when the parameter names none.
        /// </summary>
        public static bool GetCommandParameterSender(bool Reject, object parameter, out IUICommandWidget sender)
        {
            sender = (parameter as UICommandParameter)?.Sender;
            return sender != null;
        }

        /// <summary>
        /// Gives the sending widget (when there is one) and the active object; true when the
        /// active object was found.
        /// </summary>
        public static bool GetCommandParameterSenderAndActiveObject<T>(bool Reject, object parameter, out IUICommandWidget sender, out T activeObject)
        {
            GetCommandParameterSender(Reject, parameter, out sender);
            return GetCommandParameterActiveObject(Reject, parameter, out activeObject);
        }

        /// <summary>
        /// Gives the command model of the sending widget; false when there is none.
        /// </summary>
        public static bool GetCommandUIModel(object parameter, out UICommandModel model)
        {
            model = (parameter as UICommandParameter)?.Sender?.ButtonUICommand;
            return model != null;
        }

        /// <summary>
        /// True when the parameter carries what a command of the given kind needs.
        /// </summary>
        public static bool AssertValidCommandParameter(object parameter, UICommandParameterType type)
        {
            var uiParameter = parameter as UICommandParameter;
            switch (type)
            {
                case UICommandParameterType.WORKSPACE:
                    return parameter is Workspace || (uiParameter != null && Workspace.This != null);
                case UICommandParameterType.OperateOnActiveObject:
                    return uiParameter?.ActiveObject != null;
                case UICommandParameterType.SenderAndOptionalActiveObject:
                    return uiParameter?.Sender != null;
                case UICommandParameterType.ActiveDragDropControl:
                    return uiParameter?.ActiveObject is DocumentViewModel;
                default:
                    return AssertValidCommandParameter(parameter, UICommandParameterType.WORKSPACE)
                        || AssertValidCommandParameter(parameter, UICommandParameterType.OperateOnActiveObject)
                        || AssertValidCommandParameter(parameter, UICommandParameterType.SenderAndOptionalActiveObject);
            }
        }

        /// <summary>
        /// Shows the check state on the sending widget and on its command model, so every menu
        /// item and button of the command follows it. False when there is no state or nothing
        /// checkable to show it on.
        /// </summary>
        public static bool SetCheckedAllPossibleUIModels(object parameter, IUICommandWidget sender, bool? isChecked)
        {
            if (!isChecked.HasValue)
            {
                return false;
            }
            bool set = false;
            if (sender is CheckableMenuItemModel menuItem)
            {
                menuItem.IsChecked = isChecked.Value;
                set = true;
            }
            if (sender?.ButtonUICommand is CheckableUICommandModel commandModel)
            {
                commandModel.IsChecked = isChecked.Value;
                set = true;
            }
            return set;
        }

        private static bool ResolveActiveObject<T>(object candidate, out T activeObject)
        {
            if (candidate is T found)
            {
                activeObject = found;
                return true;
            }
            if (candidate is DocumentViewModel documentView)
            {
                if (documentView.Proj is T project)
                {
                    activeObject = project;
                    return true;
                }
                if (documentView.ProjectViewContext is T viewContext)
                {
                    activeObject = viewContext;
                    return true;
                }
            }
            activeObject = default(T);
            return false;
        }

        #endregion
    }
}
