/*
 * Event data for a visibility change: the affected view model and an untyped context object, both
 * fixed at construction.
 */
using System;

namespace LORRAVIA { 

	
	public class VisibilityStateChangedEventArgs : EventArgs
	{
		public VisibilityStateChangedEventArgs(LORRAVIAViewModel itemViewModel, Object visibilityChangedContext)
		{
			ItemViewModel = itemViewModel;
			VisibilityChangedContext = visibilityChangedContext;
		}

		public LORRAVIAViewModel ItemViewModel { get; }
		public Object VisibilityChangedContext { get; }
	}
}
