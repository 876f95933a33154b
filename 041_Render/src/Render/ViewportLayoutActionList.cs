/*
 * Creates the actions for one viewport layout and orders them by priority. add builds each action
 * by reflection with this list as its only constructor argument and attaches it at once.
 * disable_lower_priority<T> and enable_lower_priority<T> switch every action placed before the
 * first T in the list, which is how a drag or selection in progress shuts out other actions.
 */
using GeneralLib;
using System;
using System.Collections.Generic;

namespace Render
{
	public class ViewportLayoutActionList
	{
		public ViewportLayoutActionList(BaseViewportLayout viewport_layout)
		{
			_viewport_layout = viewport_layout;
			_actions = new System.Collections.Generic.List<ViewportLayoutAction>();
			_type_to_action = new System.Collections.Generic.Dictionary<Type, ViewportLayoutAction>();
		}
		
		public T add<T>(bool at_beginning = false) where T : ViewportLayoutAction
		{
			// T needs a public constructor taking a ViewportLayoutActionList.
			T result = Activator.CreateInstance(typeof(T), new object[] { this }) as T;
			
			// Inserting at the front puts the action before all others, so it is one of those
			// switched by the priority methods.
			if (at_beginning && _actions.Count > 0)
				_actions.Insert(0, result);
			else
				_actions.Add(result);

			// One entry per type; adding a second action of the same type replaces the lookup
			// entry, while both stay in the list.
			_type_to_action[typeof(T)] = result;
			result.attach(_viewport_layout);
			return result;
		}

		public T get<T>() where T : ViewportLayoutAction
		{
			// The as cast yields null when the stored value is not a T.
			return (Lut.Get(_type_to_action, typeof(T), null) as T);
		}

		public void disable_lower_priority<T> () where T : ViewportLayoutAction
		{
			// Indexing the dictionary throws KeyNotFoundException if no action of type T was
			// added; a disabled T changes nothing.
			if (!_type_to_action[typeof(T)].enabled)
				return;
			
			// Walks the list from the front and stops at the first T, so only actions placed
			// before it are switched.
			foreach(var action in _actions)
			{
				if (action is T)
					return;
				else
					action.disable();
			}
		}
		
		public void enable_lower_priority<T> () where T : ViewportLayoutAction
		{
			if (!_type_to_action[typeof(T)].enabled)
				return;
			
			foreach(var action in _actions)
			{
				if (action is T)
					return;
				else
					action.enable();
			}
		}


		private BaseViewportLayout _viewport_layout;
		private System.Collections.Generic.List<ViewportLayoutAction> _actions;
		private System.Collections.Generic.Dictionary<Type, ViewportLayoutAction> _type_to_action;

	}
}
