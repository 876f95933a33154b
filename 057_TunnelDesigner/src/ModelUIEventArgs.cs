/*
 * Carries an application mode and the BCS sequence view model it applies to, both set at
 * construction.
 */
using System;

namespace TunnelDesigner
{
	class ModelUIEventArgs : EventArgs
	{
		public ModelUIEventArgs(TunnelBCApplication mode, BCSSequenceViewModel t)
		{
			mode_ = mode;
			active_view_model = t;
		}
		public TunnelBCApplication mode_ { get; set; }
		public BCSSequenceViewModel active_view_model { get; private set; }
	}
}
