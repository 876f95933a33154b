/*
 * Base lifecycle for an input behaviour on a viewport layout. attach stores the layout, runs
 * _on_attached and enables the action; enable and disable flip the flag and call the subclass
 * hooks that subscribe or unsubscribe handlers. Both are no-ops when already in that state or
 * before attach.
 */
namespace Render
{
	public abstract class ViewportLayoutAction
	{
		protected ViewportLayoutActionList action_list;
		protected BaseViewportLayout viewport_layout;
		public bool enabled { get; private set; }
		
		public ViewportLayoutAction(ViewportLayoutActionList action_list)
		{
			this.action_list = action_list;
		}

		public void attach(BaseViewportLayout viewport_layout)
		{
			if (viewport_layout is null)
				return;
			
			this.viewport_layout = viewport_layout;
			_on_attached();
			// A fresh action is enabled as soon as it is attached.
			enable();
		}

		public void enable()
		{
			if (enabled)
				return;
			if (viewport_layout is null)
				return;
			
			// The flag is set before the hook, so handlers the hook subscribes already see the
			// action as enabled.
			enabled = true;
			_on_enabled();
		}

		public void disable()
		{
			if (!enabled)
				return;
			if (viewport_layout is null)
				return;
			
			enabled = false;
			_on_disabled();
		}

		protected virtual void _on_attached()  {}
		protected virtual void _on_disabled()  {}
		protected virtual void _on_enabled() {}
	}
}
