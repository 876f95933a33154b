/*
 * Observable RowProp list in which the first added item's exact runtime type becomes the only type
 * accepted afterwards.
 */
using System;
using System.Collections.ObjectModel;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
	public class RowPropCollection : ObservableCollection<RowProp>
	{
		private Type _type;

		public void Add(RowProp item)
		{
			Type value = item.GetType();

			// Exact type match, so subclasses are rejected too.
			if (_type == null || _type == value)
			{
				_type = value;
				base.Add(item);
			}
			else
			{
				throw new ArgumentException("Mixing type!");
			}
		}
	}
}
