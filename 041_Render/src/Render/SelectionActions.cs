/*
 * Mouse selection of pieces in the viewport layout. SelectionAction holds the ActivePieces target
 * and a shared gate: mouse arguments only, object manipulator off, pointer off the view cube and
 * toolbar, and every added condition true. PointClickSelect handles the left button, selecting the
 * hit piece on click and the hit entity on double click, or clearing the selection when nothing is
 * hit. While it changes the selection, lower-priority actions are disabled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORRAVIA;

namespace Render
{
	public abstract class SelectionAction : ViewportLayoutAction
	{
		/// <summary>
		/// Extra caller-supplied checks; all must return true for a selection to proceed.
		/// </summary>
		private List<Func<bool>> _extra_conditions = new System.Collections.Generic.List<Func<bool>>();
		
		private ActivePieces _active_pieces;

		protected SelectionAction(ViewportLayoutActionList action_list) : base(action_list) {}

		/// <summary>
		/// Setting the pieces on an enabled action calls _on_enabled again to subscribe handlers
		/// that were skipped without pieces, removing any already subscribed first; clearing them
		/// on an enabled action removes the handlers.
		/// </summary>
		public void active_pieces_set (ActivePieces active_pieces)
		{
			_active_pieces = active_pieces;
			if (_active_pieces is null)
			{
				if (enabled)
					_on_disabled();
				return;
			}
			if (!enabled)
				return;
			_on_disabled();
			_on_enabled();
		}
		
		public ActivePieces active_pieces {get {return _active_pieces;}}

		public void add_extra_conditions(Func<bool> condition)
		{
			_extra_conditions.Add(condition);
		}
		
		protected bool _common_selection_conditions(EventArgs eventArgs)
		{
			if (!(eventArgs is MouseEventArgs))
				return false;
			var mouseArgs = (MouseEventArgs)eventArgs;
			if(viewport_layout.CustomObjectManipulator.Enabled)
				return false;
			
			if(viewport_layout.IsMouseOverViewCubeIcon(mouseArgs.Location))
				return false;
			
			if(viewport_layout.IsMouseOverToolBar(mouseArgs.Location))
				return false;
			
			// Checked in order and stopping at the first false.
			foreach (var condition in _extra_conditions)
				if(!condition.Invoke())
					return false;
			
			
			return true;
		}
	}
	
	public sealed class PointClickSelect : SelectionAction
    {
        public PointClickSelect(ViewportLayoutActionList action_list) : base(action_list) { }

        /// <summary>
        /// Without pieces nothing is subscribed; active_pieces_set subscribes later once pieces are
        /// given.
        /// </summary>
        protected override void _on_enabled()
        {
	        if(active_pieces is null)
		        return;
	        
	        viewport_layout.Click += _select_hit_piece;
	        viewport_layout.DoubleClick += _select_hit_entity;
        }
        
        protected override void _on_disabled()
        {
	        viewport_layout.Click -= _select_hit_piece;
	        viewport_layout.DoubleClick -= _select_hit_entity;
        }
        
        /// <summary>
        /// Double click passes true to modifyGeometrySelectionWithHit, single click false.
        /// </summary>
        private void _select_hit_entity(object sender, EventArgs e)
		{
			if (!enabled)
				return;
			if (!_common_selection_conditions(e))
				return;
			
			if(!((MouseEventArgs)e).Button.HasFlag(MouseButtons.Left))
				return;
			
			if (active_pieces.HitPiece == null)
			{
				active_pieces.ClearSelection(sender);
				return;
			}

            // Lower-priority actions are off while the selection changes and are turned back on
            // right after.
            action_list.disable_lower_priority<PointClickSelect>();
			active_pieces.modifyGeometrySelectionWithHit(viewport_layout.Selection.get_selection_behaviour(), sender, true);
            action_list.enable_lower_priority<PointClickSelect>();
		}
        
		private void _select_hit_piece(object sender, EventArgs e)
		{
			if (!enabled)
				return;
			if (!_common_selection_conditions(e))
				return;
			
			if(!((MouseEventArgs)e).Button.HasFlag(MouseButtons.Left))
				return;
			
			if (active_pieces.HitPiece == null)
			{
				active_pieces.ClearSelection(sender);
				return;
			}

            action_list.disable_lower_priority<PointClickSelect>();
			active_pieces.modifyGeometrySelectionWithHit(viewport_layout.Selection.get_selection_behaviour(), sender, false);
            action_list.enable_lower_priority<PointClickSelect>();
		}
    }
}
