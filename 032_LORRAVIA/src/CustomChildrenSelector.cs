/*
 * Supplies the grid's tree with child rows: files yield layers, layers yield entities, and entity
 * rows and unknown items yield none.
 */
using System.Collections.Generic;
using System.Windows;
using System.Runtime.CompilerServices;
using DevExpress.Xpf.Grid;
using System.Collections;

namespace LORRAVIA
{
	public class CustomChildrenSelector : IChildNodesSelector
	{
		public IEnumerable SelectChildren(object item)
		{
			if (item is FileSelectionObj)
				return ((FileSelectionObj)item).GetChildren();
			if (item is LayerSelectionObj)
				return ((LayerSelectionObj)item).GetChildren();
			// Kept ahead of the SelectionObj test so entity rows stay leaves.
			if (item is GeometryImportEntityViewModel)
				return null;
			if (item is SelectionObj)
				return ((SelectionObj)item).GetChildren();

			return null;

		}
	}
}
