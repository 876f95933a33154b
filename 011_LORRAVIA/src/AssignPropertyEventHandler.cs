/*
 * Lets the user drag rectangles in the viewport and passes each one to subscribed listeners.
 * StartActions adds a SelectionWindowEntity with an empty rectangle to the viewport. Left-button
 * releases arrive through OnLeftButtonUp and go into ProcessEvent. While the button is held,
 * HandleMouseMove stretches the window from the current click action's point to the cursor. On
 * release, the rectangle goes to the assignment_handler delegate and the window is reset to empty.
 * A key matching CMD_DONE completes the operation, and Cleanup removes the window entity and
 * closes any dialog attached through event_window.
 */
using System.Windows;
using System.Windows.Input;
using LORRAVIA.AppActions;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class AssignPropertyEventHandler : MouseEventHandler, IEventHandlerWithWindow
    {
        /// <summary>
        /// Signature of listeners that receive the rectangle produced by each left-button release.
        /// </summary>
        public delegate void PropertyAssignmentHandler(LORRAVIA2DRect rect);

        /// <summary>
        /// Multicast delegate filled by SetAssignmentListener; nothing in this class removes
        /// listeners.
        /// </summary>
        protected PropertyAssignmentHandler assignment_handler;
        /// <summary>
        /// Created in StartActions; ProcessEvent dereferences it without a null check, so
        /// StartActions must run before a left release is processed.
        /// </summary>
        private SelectionWindowEntity _selectionWindow;
        public override string OperationString
        {
            get { return "AssigningProperties"; }
        }

        /// <summary>
        /// The dialog is stored as event_window so that Cleanup can close it when the operation
        /// ends.
        /// </summary>
        public AssignPropertyEventHandler(CAD2DProjectViewContext context, Window dialog) : base(context.CAD2DProject, context.viewContext)
        {
            // set the window for this event
            SetEventWindow(dialog);
        }

        #region Properties

        public override bool EventAllowsSelection
        {
            get { return false; }
        }

        //indicates whether the event has or can have a modal dialog associated with it 
        public Window event_window { get; set; }

        public void SetEventWindow(Window win)
        {
            event_window = win;
        }

        public void SetWindowNull()
        {
            event_window = null;
        }

        public override bool CommandControlOn => false;

        #endregion

        /// <summary>
        /// Resets the press flag so a drag from an earlier run doesn't draw, and adds a fresh,
        /// empty selection window to the viewport on each start.
        /// </summary>
        public override void StartActions()
        {
            base.StartActions();
            leftButtonPressed = false;

            _selectionWindow = new SelectionWindowEntity(LORRAVIA2DRect.Empty);
            viewContext.Viewport.AddEntity(_selectionWindow);
        }

        protected override void AttachHandlers()
        {
            base.AttachHandlers();
            // Releases are delivered through OnLeftButtonUp; DetachHandlers removes the same
            // handler so a detached handler stops receiving releases.
            viewContext.Viewport.LORRAVIAMouseLeftButtonUp += OnLeftButtonUp;
        }

        protected override void DetachHandlers()
        {
            base.DetachHandlers();
            viewContext.Viewport.LORRAVIAMouseLeftButtonUp -= OnLeftButtonUp;
        }

        bool leftButtonPressed;

        /// <summary>
        /// Wraps the release as a Released MouseClickAction; it is recorded with AddEvent only when
        /// ProcessEvent accepts it, which is always the case for a left release.
        /// </summary>
        public void OnLeftButtonUp(Point pt)
        {
            var complete_event = new MouseClickAction(MouseButton.Left, MouseButtonState.Released, pt);
            if (ProcessEvent(complete_event))
            {
                AddEvent(complete_event);
            }
        }

        /// <summary>
        /// A null listener is ignored; adding the same listener twice makes it run twice per
        /// release.
        /// </summary>
        public void SetAssignmentListener(PropertyAssignmentHandler listener = null)
        {
            if (listener != null)
            {
                assignment_handler += listener;
            }
        }

        public void handlePropertyAssignment(LORRAVIA2DRect rect)
        {
            // With no listeners subscribed, the null-conditional call does nothing.
            assignment_handler?.Invoke(rect);
        }

        /// <summary>
        /// Example: a press recorded at (10,20) and the cursor at (50,40) give a window with
        /// corners (10,20) and (50,40); without a pressed button the window is not touched.
        /// </summary>
        public override void HandleMouseMove(Point pt)
        {
            var action = CurrentEvent();
            if (action != null)
            {
                if (action is MouseClickAction MCAction)
                {
                    if (leftButtonPressed)
                    {
                        var rect = new LORRAVIA2DRect(new LORRAVIA2DPoint(MCAction.mouse_pt), new LORRAVIA2DPoint(pt));
                        _selectionWindow?.UpdateRect(rect);
                    }
                }
            }
        }

        /// <summary>
        /// Undoing a left press clears the preview window and returns true, so the base undo is not
        /// consulted for that action.
        /// </summary>
        protected override bool UndoAction(UIEventAction action)
        {
            if (action is MouseClickAction MCAction)
            {
                if (MCAction.mb == MouseButton.Left && MCAction.mb_state == MouseButtonState.Pressed)
                {
                    _selectionWindow?.UpdateRect(LORRAVIA2DRect.Empty);
                    return true;
                }
            }
            return base.UndoAction(action);
        }

        public override bool CanComplete()
        {
            return true;
        }

        /// <summary>
        /// Only a key action that CMD_DONE handles finishes the operation; mouse releases never
        /// complete it.
        /// </summary>
        protected override bool IsComplete()
        {
            var event_action = CurrentEvent();
            if (event_action != null)
            {
                if (event_action is KeyClickAction KCAction)
                {
                    if (CMD_DONE.ShouldHandle(KCAction))
                    {
                        return CanComplete();
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any left-button action is valid whatever its state; other buttons are rejected, and keys
        /// are valid when KeyClickAction.IsValid agrees.
        /// </summary>
        protected override bool IsValidAction(UIEventAction action)
        {
            // is this a valid or invalid action
            if (action is MouseClickAction)
            {
                MouseClickAction click_action = action as MouseClickAction;
                if (click_action.mb == MouseButton.Left)
                {
                    return true;
                }
            }
            else if (action is KeyClickAction)
            {
                KeyClickAction KCAction = action as KeyClickAction;
                if (KCAction.IsValid())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A press only sets the flag that HandleMouseMove checks; the release does the assignment.
        /// </summary>
        public override bool ProcessEvent(UIEventAction action)
        {
            if (action is MouseClickAction)
            {
                MouseClickAction click_action = action as MouseClickAction;
                if (click_action.mb == MouseButton.Left && click_action.mb_state == MouseButtonState.Pressed)
                {
                    leftButtonPressed = true;
                    return true;
                }
                else if (click_action.mb == MouseButton.Left && click_action.mb_state == MouseButtonState.Released)
                {
                    leftButtonPressed = false;

                    // get rect
                    var rect = _selectionWindow.GetRect();
                    // A click without a drag leaves the window empty, so a rectangle with both
                    // corners at the click point is built instead.
                    if (rect.IsEmpty)
                    {
                        rect = new LORRAVIA2DRect(new LORRAVIA2DPoint(click_action.mouse_pt), new LORRAVIA2DPoint(click_action.mouse_pt));
                    }

                    // If the point-sized rectangle still reports IsEmpty, no listener is called
                    // for that click.
                    if (!rect.IsEmpty)
                    {
                        handlePropertyAssignment(rect);
                    }

                    // clear dialog
                    rect = LORRAVIA2DRect.Empty;
                    // Clearing after every release lets the next drag start from a blank window.
                    _selectionWindow.UpdateRect(rect);
                    return true;
                }
            }
            else if (action is KeyClickAction)
            {
                KeyClickAction KCAction = action as KeyClickAction;
                // Keys count as processed only when one of the registered commands claims them.
                return IsProcessedByCommands(KCAction);
            }
            return false;
        }

        protected override Cursor GetCursorComponent()
        {
            return ThemeControl.GetCustomCursor("AssignMaterial");
        }

        protected override string GetPromptComponent()
        {
            return string.Format("Select region(s) to set property");
        }

        protected override string GetContextMenuComponent()
        {
            return ContextMenuHelper.append_menus(new string[]
            {
                "DoneContextMenuViewParam",
                "SeperatorContextMenu",
                "UndoRedoContextMenu"
            });
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Removes the entity added in StartActions.
            viewContext.Viewport.RemoveEntity(_selectionWindow);

            // close any existing dialog
            if (event_window != null)
            {
                event_window.Close();
            }
        }

        /// <summary>
        /// Completion changes no geometry here; it only hides the window and requests a redraw, and
        /// returns true.
        /// </summary>
        protected override bool PerformEventCompletionActions()
        {
            // lets just clear the selection window and the UI will reflect the applicable region(s)
            LORRAVIA2DRect rect = LORRAVIA2DRect.Empty;
            _selectionWindow?.UpdateRect(rect);
            viewContext?.Viewport.Invalidate(false);

            return true;
        }
    }
}
