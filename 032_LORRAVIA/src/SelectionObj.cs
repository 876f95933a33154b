/*
 * Base node of the selection tree, holding role, picked, selected and visible state that spreads
 * down to children and back up to the parent. Setting a value pushes it to each child from
 * GetChildren, and the parent then recomputes its own state, giving a Mixed role or an
 * undetermined (null) picked state when children differ. The recursiveCheck flag stops the
 * push-down and report-up calls from re-entering a node that is already being updated. Nodes
 * hidden by the filter ignore these setters, and subclasses decide the children, which may
 * themselves be filtered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Alphaleonis.Win32.Filesystem;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Animation;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class SelectionObj : LazyNotifyPropChanged
	{
		public int ID;
		protected IFilterPickedSource _filterPickedSource;

		public List<string> RolesSource
		{
			get
			{
				return _rolesSource;
			}
			set
			{
				if (_rolesSource != value)
				{
					_rolesSource = value;
					NotifyPropertyChanged("RolesSource");
				}
			}
        }
		private List<string> _rolesSource;

		/// <summary>
		/// Writes the role directly, skipping propagation, the parent update and notification;
		/// RememberCurrentRole and RecallOldRole also write the field directly, using a saved
		/// value.
		/// </summary>
		public void SetRoleWithoutNotifying(string newRole)
		{
			_role = newRole;
		}

		public virtual string role
		{
			get
			{
				return _role;
			}
			set
			{
				// Null values and filtered nodes are ignored; recursiveCheck stops re-entry when
				// the parent update below comes back to this node.
				if (!isHiddenByFilter && value != null)
				{
					if (recursiveCheck) return;

					recursiveCheck = true;
					var children = GetChildren();

					// Mixed is never pushed down, since it only summarises children that differ.
					if (children != null && value != MIXED_ROLE)
					{
						foreach (var child in children)
							child.role = value;
					}

					_role = value;
					// The parent then rederives its role; for example, children set to Geology and
					// Water make the parent Mixed.
					if (parentItem != null)
						parentItem.DetermineParentRole();
					NotifyPropertyChanged("role");

					recursiveCheck = false;
				}
			}
		}

		string _oldRole;
		public void RememberCurrentRole()
		{
			_oldRole = _role;
		}

		public void RecallOldRole()
		{
			_role = _oldRole;
		}

		string _role = "Geology";

		public static string MIXED_ROLE = "Mixed";

		public virtual List<SelectionObj> GetChildren()
		{
			return null;
		}

		/// <summary>
		/// Collects ancestors nearest first, up to the root.
		/// </summary>
		public void AddAllParents(ref List<SelectionObj> objs)
		{
			if (parentItem != null)
			{
				objs.Add(parentItem);
				parentItem.AddAllParents(ref objs);
			}
		}

		/// <summary>
		/// Appends all children of a node before descending into each of them, following
		/// GetChildren and so any subclass filtering.
		/// </summary>
		public void AddAllChildren(ref List<SelectionObj> objs)
		{
			var children = GetChildren();
			if (children == null)
				return;
			objs.AddRange(children);

			foreach (var child in children)
				child.AddAllChildren(ref objs);

		}

		public SelectionObj(IFilterPickedSource filterPickedSource)
		{
			isHiddenByFilter = false;
			_filterPickedSource = filterPickedSource;
		}


		public SelectionObj parentItem = null;

		bool recursiveCheck = false;

		bool? _isPicked = false;
		public bool? isPicked
		{
			get
			{
				// A leaf reports its stored value, or false while filtered out. A parent reads its
				// children's stored flags: any null gives null, none picked gives false and all
				// picked gives true, so two of three picked gives null. An empty child list gives
				// false.
				var children = GetChildren();
				if (children == null)
				{
					if (isHiddenByFilter)
						return false;
					return _isPicked;
				}

				int count = 0;
				foreach (var child in children)
				{
					if (child._isPicked == null)
						return null;
					else
						count += ((bool)(child._isPicked) ? 1 : 0);
				}

				if (count == 0)
					return false;
				if (count == children.Count)
					return true;
				return null;

			}
			set
			{
				// Unchanged values, re-entry and filtered nodes are ignored.
				if (_isPicked == value || recursiveCheck || isHiddenByFilter)
					return;

				recursiveCheck = true;
				_isPicked = value;
				var children = GetChildren();
				if (children != null)
				{
					// Null is not pushed down; a leaf set to null becomes true instead.
					if (value != null)
					{
						foreach (var child in children)
						{
							if (!child.recursiveCheck)
								child.isPicked = value;
						}
					}
				}
				else if (_isPicked == null)
				{
					_isPicked = true;
				}

				// The change then rolls up: the parent becomes true when all children are picked,
				// false when none are, and null otherwise.
				if (parentItem != null)
				{
					if (!parentItem.recursiveCheck)
						parentItem.isPicked = parentItem.DeterminePickedCheckState();
				}
				recursiveCheck = false;
				NotifyPropertyChanged("isPicked");
			}
		}

		private bool? DeterminePickedCheckState()
		{
			var children = GetChildren();
			if (children != null)
			{
				// Uses the children's computed states; an empty list counts as all picked.
				if (children.All(x => x.isPicked == true))
					return true;
				else if (children.Count(x => x.isPicked == false) == children.Count)
					return false;
			}
			return null;
		}

		private void DetermineParentRole()
		{
			var children = GetChildren();
			if (children != null && children.Count > 0)
			{
				var firstRole = children[0].role;
				bool same = true;
				foreach (var child in children)
				{
					if (firstRole != child.role)
					{
						same = false;
						break;
					}
				}

				if (same)
				{
					role = firstRole;
				}
				else
				{
					role = MIXED_ROLE;
				}
			}
		}
		protected bool _isSelected = false;

		public virtual bool ShowColor { get { return true; } }

		public virtual Color color { get { return Colors.White; } }

		public virtual string DisplayName { get; set; }

		public virtual bool isSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				if (isHiddenByFilter)
					return;

				var children = GetChildren();
				if (children != null)
				{
					foreach (var child in children)
						child.isSelected = value;
				}

				_isSelected = value;
				NotifyPropertyChanged("isSelected");
			}
		}

		protected bool _isVisible = true;

		public virtual bool isVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				if (isHiddenByFilter)
					return;

				if (value == _isVisible)
					return;

				var children = GetChildren();
				if (children != null)
				{
					foreach (var child in children)
						child.isVisible = value;
				}

				_isVisible = value;
				NotifyPropertyChanged("isVisible");
			}
		}

		private bool _isHiddenByFilter = false;
		public bool isHiddenByFilter
		{
			get
			{
				return _isHiddenByFilter;
			}
			set
			{
				_isHiddenByFilter = value;
				// Unhiding a node also unhides each ancestor in turn; hiding does not spread.
				if (!value && parentItem != null)
				{
					parentItem.isHiddenByFilter = false;
				}
			}
		}

		public void SetAllNotPickedVisibility(bool visible)
		{
			// Only nodes whose own stored flag is false change visibility, but the walk still
			// visits every descendant.
			if (_isPicked == false)
				this.isVisible = visible;
			var children = GetChildren();
			if (children != null)
				foreach (var child in children)
				{
					child.SetAllNotPickedVisibility(visible);
				}
			NotifyPropertyChanged("isVisible");
		}
	}
}
