/*
 * Base machinery for an interactive operation that gathers user actions until it can complete. Key
 * presses arrive through the main window's KeyDown, and for MouseEventHandler also through
 * viewport left-button and move events. StartActions registers the handler with the view context
 * and attaches these, and Cleanup reverses both. Accepted actions go on an events stack and undone
 * ones on a redo stack, while U, R and Escape are intercepted before ProcessEvent. A sub-handler
 * can take over input while this one detaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
	public abstract class UIEventHandler
	{
		/// <summary>
		/// Recurses only while each sub-handler is active, so an inactive sub-handler ends the walk
		/// and this handler is returned.
		/// </summary>
		public UIEventHandler GetCurrentEvent()
		{
			if (_subEvent != null && _subEvent.IsActive) return _subEvent.GetCurrentEvent();
			return this;
		}

		/// <summary>
		/// Detaching first stops this handler reacting to keys and mouse while the sub-handler
		/// runs; any previous sub-handler is replaced without being reattached.
		/// </summary>
		public bool AddSubEvent(UIEventHandler subEvent)
		{
			DetachHandlers();
			_subEvent = subEvent;
			return true;
		}

		/// <summary>
		/// Matches by ID. A match at the direct child clears it and reattaches this handler's
		/// inputs; otherwise the search recurses down the chain and yields false at its end.
		/// </summary>
		public bool RemoveSubEvent(UIEventHandler subEvent)
		{
			if (_subEvent != null && _subEvent.ID == subEvent.ID)
			{
				_subEvent = null;
				AttachHandlers();
				return true;
			}
			//else, check recursively if any other subevents has the event
			return (_subEvent != null) ? (_subEvent.RemoveSubEvent(subEvent)) : false;
		}
		public bool IsActive { get { return _isActive; } }


		protected string lastErrorMsg = String.Empty;
		/// <summary>
		/// The top of events is the most recent accepted action, and redo_stack holds actions moved
		/// off it by Undo, with the most recently undone on top.
		/// </summary>
		protected readonly Stack<UIEventAction> events = new Stack<UIEventAction>();
		protected readonly Stack<UIEventAction> redo_stack = new Stack<UIEventAction>();
		private readonly string _ID = Guid.NewGuid().ToString();
		private bool _isActive = true;
		private UIEventHandler _subEvent;

		 protected UIEventHandler(CAD2DViewContext vc)
		{
			viewContext = vc;
		}
		
		protected CAD2DViewContext viewContext { get; set; }
		protected CAD2DProject project { get; set; }
		protected ICAD2DStagedProject cadStagedProject { get { return project as ICAD2DStagedProject; } }
		protected IStagedProject  stagedProject { get { return project as IStagedProject; } }
		
		public bool isSilent { get; set; }
		
		protected void ShowErrorMessages(List<RuleErrorMessage> messages)
		{
			if (!isSilent) viewContext.ShowErrorMessages(messages, false, false, true);
		}

		protected void ClearViewportMessages()
		{
			if (!isSilent) viewContext?.ClearErrorMessages();
		}

		public abstract string OperationString { get; }
		public abstract bool EventAllowsSelection { get; }
		public abstract bool ProcessEvent(UIEventAction action);
		protected abstract bool IsComplete();
		public abstract bool CanComplete();

		public string ID
		{
			get { return _ID; }
		}

		private void updateAfterStackChange()
		{
			viewContext?.updateAfterEventAction();
		}

		/// <summary>
		/// The base accepts only non-special key actions, so mouse actions and U, R or Escape are
		/// never stacked here.
		/// </summary>
		protected virtual bool CanAddEvent(UIEventAction action)
		{
			KeyClickAction kc = action as KeyClickAction;
			return (kc != null && !IsKeySpecial(kc));
		}

		public void AddEvent(UIEventAction ea)
		{
			if (CanAddEvent(ea))
			{
				redo_stack.Clear();
				events.Push(ea);
				PostProcessEventAdded();
				// When the new action completes the operation, CompleteEvent runs instead of the
				// viewport refresh.
				if (IsComplete())
				{
					CompleteEvent();
				}
				else
				{
					updateAfterStackChange();
				}
			}
		}

		protected virtual void PostProcessEventAdded() { }
		protected abstract bool IsValidAction(UIEventAction action);

		public UIEventAction CurrentEvent()
		{
			if (events.Count <= 0)
				return null;
			// Stack enumeration starts at the top, so First returns the most recently pushed
			// action.
			return events.First();
		}

		/// <summary>
		/// Moves one action from redo_stack back onto events and refreshes the viewport; it returns
		/// null without refreshing when nothing is left to redo.
		/// </summary>
		protected UIEventAction GetNextEventAndPush()
		{
			if (redo_stack.Count <= 0)
				return null;
			UIEventAction ea = redo_stack?.Pop();
			if (ea != null)
				events.Push(ea);
            updateAfterStackChange();
            return ea;
		}

		protected UIEventAction GetPreviousEventAndPop()
		{
			if (events.Count <= 0)
				return null;
			UIEventAction ea = events.Pop();
			if (ea != null)
				redo_stack.Push(ea);
            updateAfterStackChange();
            return ea;
		}

		public bool IsAnyUndo()
		{
			return events.Count > 0;
		}

		public bool IsAnyRedo()
		{
			return redo_stack.Count > 0;
		}

		/// <summary>
		/// Actions that can revert themselves do so. Anything else goes to UndoAction, including
		/// null when there is nothing to undo, which then returns false. Viewport messages are
		/// cleared in every case.
		/// </summary>
		public bool Undo()
		{
			bool rc = false;
			UIEventAction ea = GetPreviousEventAndPop();
			UndoableEventAction ua = ea as UndoableEventAction;
			if (ua != null)
			{
				rc = ua.Undo();
			}
			else {
				rc = UndoAction(ea);
			}
		   
			ClearViewportMessages(); 
			return rc;
		}

		protected virtual bool UndoAction(UIEventAction action)
		{
			return action != null;
		}

		public bool Redo()
		{
			bool rc = false;
			UIEventAction ea = GetNextEventAndPush();
			UndoableEventAction ua = ea as UndoableEventAction;
			if (ua != null)
			{
				rc = ua.Redo();
			}
			else {
				rc = RedoAction(ea);
			}
			ClearViewportMessages(); 
			return rc;
		}

		/// <summary>
		/// Replays the action through ProcessEvent and ignores its result; with an empty redo stack
		/// it is called with null and returns false.
		/// </summary>
		protected virtual bool RedoAction(UIEventAction action)
		{
			ProcessEvent(action);
			return action != null;
		}

		/// <summary>
		/// Returns true for every special key, whatever Undo or Redo report, so the caller stops
		/// there; false sends the action on to ProcessEvent. Escape cancels and cleans up at once,
		/// while U and R then replay the last mouse position so any preview redraws.
		/// </summary>
		private bool PreProcessEvent(UIEventAction action)
		{
			bool rc = true;
			KeyClickAction kca = action as KeyClickAction;
			if (kca != null && IsKeySpecial(kca))
			{
				rc = true;
				switch (kca.keys.key)
				{
					case Key.Escape:
						CancelOperation();
						Cleanup();
						return true;
					case Key.U:
						Undo();
						break;
					case Key.R:
						Redo();
						break;
				}
				MouseEventHandler meh = this as MouseEventHandler;
				if (meh != null) meh.HandleMouseMove(meh.GetLastMovePoint());
				return rc;
			}
			return false;
		}

		/// <summary>
		/// The handler is marked inactive before the completion actions run. If they fail and
		/// endOnFailure is false, it is reactivated and stays open, yet true is still returned;
		/// otherwise Cleanup ends it. Only a false CanComplete returns false.
		/// </summary>
		public bool CompleteEvent()
		{
			if (CanComplete())
			{
				_isActive = false;
				if (!PerformEventCompletionActions() && !endOnFailure)
				{
					_isActive = true;
					return true;
				}
				else
				{
					Cleanup();
					return true;
				}
			}
			return false;
		}
		public bool endOnFailure { get; protected set; }
		protected abstract bool PerformEventCompletionActions();
		protected virtual void AttachHandlers()
		{
			Application.Current.MainWindow.KeyDown += OnKeyDown;
		}
		protected virtual void DetachHandlers()
		{
			Application.Current.MainWindow.KeyDown -= OnKeyDown;
		}
		
		#region Commands

		/// <summary>
		/// These commands are shared by all handlers. U, R and Escape match the keys IsKeySpecial
		/// intercepts, while Return is not special and reaches ProcessEvent.
		/// </summary>
		protected static readonly KeyEventCommand CMD_UNDO = new KeyEventCommand(Key.U,      "undo",   "Undo the previous action",         "Undo");
		protected static readonly KeyEventCommand CMD_REDO = new KeyEventCommand(Key.R,      "redo",   "Redo the previously undone action", "Redo");
		protected static readonly KeyEventCommand CMD_CANCEL = new KeyEventCommand(Key.Escape, "cancel", "Cancel the operation",             "Cancel");
		protected static readonly KeyEventCommand CMD_DONE = new KeyEventCommand(Key.Return,  "done",   "Complete the operation",           "Done");

		protected virtual bool IsKeySpecial(KeyClickAction kca)
		{
			switch (kca.keys.key)
			{
				case Key.R:
				case Key.U:
				case Key.Escape:
					return true;

				case Key.None: //get other kind of commands - using a string instead of a key eg
					return IsKeyCommandSpecial(kca);

				default:
					return false;
			}
		}

		protected virtual bool IsKeyCommandSpecial(KeyClickAction kca)
		{
			Key k;
			// When the text parses to a key that is not special, such as "return", false is still
			// returned. By then the action has been rewritten to that key with empty text, so
			// later processing sees a plain key press.
			if (kca.key_command?.Length > 0 && Enum.TryParse<Key>(kca.key_command.ToUpper(), true, out k))
			{
				// A typed command such as "escape" becomes Key.Escape. It is upper-cased before
				// parsing, and the parse ignores case. Clearing the text stops
				// the check from looping forever.
				kca.keys.key = k;
				kca.key_command = string.Empty;
				return IsKeySpecial(kca); //important from here to hit the above
			}
			return false;
		}
		// NOTE: Not ALL commands are handled by the key command system! there are non-key commands i.e. icons, context menu. 
		protected virtual string GetPromptComponent() { return null; }
		protected virtual string GetPromptPrefixComponent() { return null; }
		protected virtual string GetPromptSuffixComponent() { return null; }
		protected virtual string GetContextMenuComponent() { return null; }
		protected virtual Cursor GetCursorComponent() { return null; }
		protected virtual string GetUndoRedoTextComponent() { return null; }
		protected virtual string GetHelpIDComponent() { return null; }
		protected virtual List<KeyEventCommand> GetCommandListComponent() { return null; }
		public virtual bool CommandControlOn { get { return false; } }

		#endregion
		#region EventHandling
		/// <summary>
		/// Escape is checked before the focus test, so it cancels even while the commands control
		/// has keyboard focus; other keys are left to that control then. Keys are wrapped without a
		/// modifier.
		/// </summary>
		protected void OnKeyDown(object sender, KeyEventArgs args)
		{
			if (args.Key == Key.Escape)
			{
				// Always handle ESCAPE
				CancelOperation();
				Cleanup();
				return;  // 'Handled' property on Keyboard isn't working, so handle here
			}
			if (viewContext.DoesCommandsControlHaveKeyboardFocus)
				return;
			KeyClickAction kca = new KeyClickAction(args.Key);
			ProcessAndAddEvent(kca);
		}
		/// <summary>
		/// Special keys stop after pre-processing. An accepted key is then stacked, which may
		/// complete the operation, and the last mouse position is replayed. A rejected key returns
		/// whether it is special, re-checked after any rewrite of typed text.
		/// </summary>
		public bool ProcessAndAddEvent(KeyClickAction kca)
		{
			if (PreProcessEvent(kca))
				return true;
			if (ProcessEvent(kca))
			{
				AddEvent(kca);
				MouseEventHandler meh = this as MouseEventHandler;
				if (meh != null) meh.HandleMouseMove(meh.GetLastMovePoint());
				return true;
			}
			return IsKeySpecial(kca);
		}
		public bool ProcessAndAddEvent(KeyClickAction kca, ref string errorMsg)
		{
			bool rc = ProcessAndAddEvent(kca);
			errorMsg = lastErrorMsg;
			return rc;
		}
		public virtual void CancelOperation() { }
		/// <summary>
		/// Clears accepted actions but not redo_stack, unregisters from the view context and
		/// detaches input; StartActions does the reverse.
		/// </summary>
		public virtual void Cleanup()
		{
			events.Clear();
			if (viewContext != null) viewContext.removeCurrentEvent(this);
			DetachHandlers();
		}
		public virtual void StartActions()
		{
			if (viewContext != null) viewContext.setCurrentEvent(this);
			AttachHandlers();
		}

        public object GetUIComponent(eUIComponent component)
		{
			switch (component)
			{
				case eUIComponent.PROMPT:
					return GetPromptComponent();
				case eUIComponent.PROMPT_PREFIX:
					return GetPromptPrefixComponent();
				case eUIComponent.PROMPT_SUFFIX:
					return GetPromptSuffixComponent();
				case eUIComponent.CONTEXT_MENU:
					return GetContextMenuComponent();
				case eUIComponent.CURSOR:
					return GetCursorComponent();
				case eUIComponent.UNDO_REDO_TEXT:
					return GetUndoRedoTextComponent();
				case eUIComponent.HELP_ID:
					return GetHelpIDComponent();
				case eUIComponent.COMMAND_LIST:
					return GetCommandListComponent();
				default:
					return null;
			}
		}
		#endregion

	}

	/// <summary>
	/// Adds viewport mouse input. Of the mouse actions, only left-button releases are stacked,
	/// alongside non-special keys.
	/// </summary>
	public abstract class MouseEventHandler : UIEventHandler
	{
		public MouseEventHandler(CAD2DViewContext context) : base(context) { }

		public MouseEventHandler(CAD2DProject proj, CAD2DViewContext context) : base(context)
		{
			project = proj;
		}

		protected override bool CanAddEvent(UIEventAction action)
		{
			MouseClickAction mca = action as MouseClickAction;
			if (mca != null && mca.mb == MouseButton.Left && mca.mb_state == MouseButtonState.Released)
				return true;
			KeyClickAction kca = action as KeyClickAction;
			return (kca != null && !IsKeySpecial(kca));
		}

		/// <summary>
		/// A press is passed to ProcessEvent, but CanAddEvent rejects pressed states, so it is
		/// never stacked; only the matching release is.
		/// </summary>
		public void OnLeftMouseDown(Point pt)
		{
			MouseClickAction msa = new MouseClickAction(MouseButton.Left, MouseButtonState.Pressed, pt);
			if (ProcessEvent(msa))
				AddEvent(msa);
		}
		public void OnLeftMouseUp(Point pt)
		{
			MouseClickAction msa = new MouseClickAction(MouseButton.Left, MouseButtonState.Released, pt);
			if (ProcessEvent(msa))
				AddEvent(msa);
		}
		public void OnMouseMove(Point pt)
		{
			// Stored so key handling can replay HandleMouseMove at the last cursor position.
			_last_move_pt = pt;

			HandleMouseMove(pt);
		}
		public Point GetLastMovePoint()
		{
			return _last_move_pt;
		}
		public virtual void HandleMouseMove(Point pt) { }

		protected override void AttachHandlers()
		{
			base.AttachHandlers();
			this.viewContext.Viewport.LORRAVIAMouseLeftButtonDown += new CADHostMouseEventHandler(this.OnLeftMouseDown);
			this.viewContext.Viewport.LORRAVIAMouseLeftButtonUp += new CADHostMouseEventHandler(this.OnLeftMouseUp);
			this.viewContext.Viewport.LORRAVIAMouseMove += new CADHostMouseEventHandler(this.OnMouseMove);
		}
		protected override void DetachHandlers()
		{
			base.DetachHandlers();
			// Removal with a fresh delegate works because delegates compare equal by target and
			// method.
			this.viewContext.Viewport.LORRAVIAMouseLeftButtonDown -= new CADHostMouseEventHandler(this.OnLeftMouseDown);
			this.viewContext.Viewport.LORRAVIAMouseLeftButtonUp -= new CADHostMouseEventHandler(this.OnLeftMouseUp);
			this.viewContext.Viewport.LORRAVIAMouseMove -= new CADHostMouseEventHandler(this.OnMouseMove);
		}
		public override void Cleanup()
		{
			base.Cleanup();
		}

		public override bool CommandControlOn { get { return true; } }

		/// <summary>
		/// The first command whose key combination matches is invoked and its handler's return
		/// value is ignored. A match counts as processed even when no handler is set.
		/// </summary>
		protected bool IsProcessedByCommands(KeyClickAction kca)
		{
			bool rc = false;
			foreach (KeyEventCommand kec in GetCommandListComponent())
			{
				if (kec.ShouldHandle(kca))
				{
					kec.InvokeHandler(this, kca);
					rc = true;
					break;
				}
			}
			return rc;
		}

		protected override string GetPromptSuffixComponent()
		{
			StringBuilder sb = new StringBuilder(); 
			List<KeyEventCommand> kecs = GetCommandListComponent(); 
			for(int i = 0; i < kecs.Count; i++)
			{
                sb.Append(kecs[i].ForPrompt(i != kecs.UpperBound()));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Undo, redo and done appear only when available, in that order, and cancel is always
		/// appended last, so the list is never empty.
		/// </summary>
		protected override List<KeyEventCommand> GetCommandListComponent()
		{
			List<KeyEventCommand> kecs = new List<KeyEventCommand>();
			if (IsAnyUndo()) kecs.Add(CMD_UNDO);
			if (IsAnyRedo()) kecs.Add(CMD_REDO);
			if (CanComplete()) kecs.Add(CMD_DONE);
			kecs.Add(CMD_CANCEL);
			return kecs;
		}	

		private Point _last_move_pt;
	}

}
