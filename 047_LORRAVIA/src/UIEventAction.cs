/*
 * Defines the actions that event handlers stack and replay. Each action gets a fresh GUID string
 * at construction. Key actions carry a key pair or typed command text, mouse actions carry a
 * button, a state and optionally a point, and undoable actions revert and reapply themselves.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
	public abstract class UIEventAction
	{
		private readonly string eID;

		protected UIEventAction()
		{
			eID = Guid.NewGuid().ToString();
		}

		public string GetID()
		{
			return eID;
		}
	}

	public class KeyClickAction : UIEventAction
	{
		public KeyClickAction() : this(Key.None, Key.None){}
		public KeyClickAction(Key k) : this(k, Key.None){}
		public KeyClickAction(Key k, Key modifier)
		{
			keys = new KeyCombination(k, modifier);
		}

		public KeyClickAction(string command) : this(Key.None, Key.None)
		{
			key_command = command;
		}

		public string key_str { get { return keys.key.ToString(); } }
		public KeyCombination keys { get; private set; }
		/// <summary>
		/// Valid when a real key is set or the command text is non-blank; the string constructor
		/// leaves both keys None, so only its text can make it valid.
		/// </summary>
		public bool IsValid(){ return (keys.key != Key.None) || !String.IsNullOrWhiteSpace(key_command); }
		public string key_command { get; set; }
	}

	public class MouseClickAction : UIEventAction
	{
		public MouseClickAction(MouseButton mouseButton, MouseButtonState mouseState)
		{
			// Without a point, pt_set stays false and mouse_pt keeps its default value.
			pt_set = false;

			mb = mouseButton;
			mb_state = mouseState;
		}

		public MouseClickAction(MouseButton mouseButton, MouseButtonState mouseState, Point pt)
		{
			pt_set = true;
			mouse_pt = pt;

			mb = mouseButton;
			mb_state = mouseState;
		}

		public Point mouse_pt { get; set; }
		public bool pt_set
		{
			get;
			set;
		}

		public MouseButtonState mb_state { get; }
		public MouseButton mb { get; }
	}

	public abstract class UndoableEventAction : UIEventAction
	{
		protected UndoableEventAction(){}
		public abstract bool Undo();
		public abstract bool Redo();
	}

	public class SelectionAction : UndoableEventAction
	{
		private CAD2DViewContext _context;
		private SelectedPieces _selection;

		public SelectedPieces Selection { get { return _selection; } }

		public SelectionAction(SelectedPieces selection, CAD2DViewContext context)
		{
			_selection = selection;
			_context = context;
		}

		/// <summary>
		/// Undo removes, and Redo re-adds, the same stored selection on the context's current
		/// selection, and both report true whatever the outcome.
		/// </summary>
		public override bool Undo()
		{
			_context.Selection.RemoveSelections(_selection);
			return true;
		}

	    public override bool Redo()
	    {
			_context.Selection.AddSelections(_selection);
			return true;
		}
    }
} // end of namespace LORRAVIA
