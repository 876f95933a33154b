namespace LORRAVIA
{
	/// <summary>
	/// A point whose coordinates raise a change notice when they change, so a grid bound to it
	/// shows edits at once. Each coordinate also has a flag saying whether it may be edited.
	/// </summary>
	public class NotifyingPoint : PropertyChangedRaiser
	{
		#region Fields

		private double _x;
		private double _y;
		private double _z;

		private bool _isXEnabled = true;
		private bool _isYEnabled = true;
		private bool _isZEnabled = true;

		#endregion

		#region Properties

		public double X
		{
			get { return _x; }
			set { _set_field_and_notify_if_changed(ref _x, value); }
		}

		public double Y
		{
			get { return _y; }
			set { _set_field_and_notify_if_changed(ref _y, value); }
		}

		public double Z
		{
			get { return _z; }
			set { _set_field_and_notify_if_changed(ref _z, value); }
		}

		public bool IsXEnabled
		{
			get { return _isXEnabled; }
			set { _set_field_and_notify_if_changed(ref _isXEnabled, value); }
		}

		public bool IsYEnabled
		{
			get { return _isYEnabled; }
			set { _set_field_and_notify_if_changed(ref _isYEnabled, value); }
		}

		public bool IsZEnabled
		{
			get { return _isZEnabled; }
			set { _set_field_and_notify_if_changed(ref _isZEnabled, value); }
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Sets all three coordinates; each one that changes raises its own notice.
		/// </summary>
		protected void Set(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		#endregion
	}
}
