/*
 * Minimal label-view contract that exposes only a string identifier.
 */
using System;

namespace LORRAVIA
{
	public interface ILabelView
	{
		String ID {get;}
	}
}
