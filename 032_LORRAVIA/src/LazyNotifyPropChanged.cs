/*
 * Raises PropertyChanged for a property name, which is filled in with the caller's name when
 * omitted.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace LORRAVIA
{
	public class LazyNotifyPropChanged : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
