/*
 * Declares an internal MessageBox class whose constructor does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace LORRAVIA
{
	internal class MessageBox
	{
		public MessageBox()
		{
		}
	}
}
