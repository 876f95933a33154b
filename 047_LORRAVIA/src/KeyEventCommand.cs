using System;
using System.Windows.Input;

namespace LORRAVIA
{
	/*
	* The Key Commands are for processing widget keyboard shortcuts that we specifically map in the LORRAVIA UI
	* rather than just handling keypresses linearly in a particular context's mouseEventHandler class
	*
	* we can easily switch on KeyCodes in handlers, but the problem is that the
	* program is designed to handle all keypresses the same way in the MouseEventHandler,
	* which expects that a command will always accompany a mouse movement.
	* 
	* our key to command requires the key to accompany resolution to a command (which in cad specifically
	* happens to require some kind of mouse action, but not because of key command, that's orthogonal to key command
	* 
	* This was just easier to do than to refactor from scratch - upon a key command, if we could abandon the behavior
	* of requiring mouse input to complete it, the behavior of the application wouldnt change - but MAYBE it would be worth it to
	* consider future use cases word wide outside of requiring a specific order (i.e. type a keyboard command THEN click,
	* or vice versa and process the operation in a different way that behaves better. The current way doesn't allow for all that
	*/

	public class KeyEventCommand
	{
		/// <summary>
		/// Forwards with Key.None as the modifier, so KeyString shows just the key and no "+" part.
		/// </summary>
		public KeyEventCommand(Key k, string t, string desc = "", string themedIconKey = "", EventActionHandler eah = null) : this(k, Key.None, t, desc, themedIconKey, eah) {}
		public KeyEventCommand(Key k, Key mod, string t, string desc = "", string themedIconKey = "", EventActionHandler eah = null)
		{
			keys = new KeyCombination(k, mod);
			text = t;
			description = desc;
			// A null handler is not subscribed, and InvokeHandler then reports false instead of
			// throwing.
			if (eah != null) _handler += eah;
			_themedIconKey = themedIconKey;
		}

		public KeyCombination keys { get; private set; }
		public string text { get; private set; }
		public string description { get; set; }

		public string ContextMenuCommand { get { return KeyString(true, true); } }
		public string CommandIcon { get { return Workspace.iconControl.GetIconFromDictionary(_themedIconKey); } }

		/// <summary>
		/// A Return key with no modifier gives "[return]", and with a LeftCtrl modifier it gives
		/// "[leftctrl+return]". The key and modifier are enum names, not the typed characters.
		/// </summary>
		public string KeyString(bool brackets = true, bool force_lowercase = true)
		{
			string key = force_lowercase ? keys.key.ToString().ToLower() : keys.key.ToString();
			if (keys.modifier != Key.None)
			{
				string mod = (force_lowercase ? keys.modifier.ToString().ToLower() : keys.modifier.ToString());
				key = string.Format("{0}+{1}", mod, key);
			}
			return brackets ? string.Format("[{0}]", key) : key;
		}

		public string ForHelp()
		{
			return string.Format("{0}={1}\t{2}", KeyString(true, true), text, description);
		}
		/// <summary>
		/// GetPromptSuffixComponent passes false only for the last command, so the joined prompt
		/// ends without a trailing ", ".
		/// </summary>
		public string ForPrompt(bool add_comma = true)
		{
			return string.Format("{0}={1}{2}", KeyString(true, true), text, add_comma ? ", " : "");
		}

		/// <summary>
		/// The match uses KeyCombination equality, so the modifier has to match as well as the key.
		/// </summary>
		public bool ShouldHandle(KeyClickAction k)
		{
			return k.keys == this.keys;
		}
		/// <summary>
		/// The return value is the handler's own result. Callers such as IsProcessedByCommands
		/// count a match as handled even when this returns false.
		/// </summary>
		public bool InvokeHandler(UIEventHandler eh, UIEventAction ea)
		{
			return _handler != null ? _handler(eh, ea) : false;
		}

		private readonly string _themedIconKey;
		private readonly EventActionHandler _handler;
	}
}
