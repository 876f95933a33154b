/*
 * Two choices, First (0) and Last (1), for handling duplicate entries.
 */
using System.Windows;

namespace LORRAVIA.ViewModel
{
	public enum SysdamDupEntry
	{
		First = 0, Last = 1
	}
}
