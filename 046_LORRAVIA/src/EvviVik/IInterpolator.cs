/*
 * Interpolator contract: InitializeInterpolation takes point and value lists and returns a bool,
 * and InterpolateAtPoint evaluates one location.
 */
using System.Collections.Generic;

namespace EvviVik
{
	public interface IInterpolator<TValue, TLocation>
	{
		bool InitializeInterpolation(List<TLocation> points, List<TValue> values);
		TValue InterpolateAtPoint(TLocation point);
	}
}
