/*
 * A load that holds a total head and the id of the water node it is attached to. Setting either
 * property raises a change notification with the old and new values, but only when the value
 * really differs. The constant sentinel id from PondedLoadCondition marks the load as not derived,
 * and copyFrom, clone and the XML pair always move both fields together.
 */
using LORRAVIA;

namespace RS3
{
	public class PondedWaterLoad : Load
	{
		private string _attached_to_water_node_id;
		private double _totalHead;

		public PondedWaterLoad()
		{
			attached_to_water_node_id = "none";
			TotalHead = 1.0;
		}

		public PondedWaterLoad(PondedWaterLoad other)
		{
			copyFrom(other);
		}

		#region public methods
		/// <summary>
		/// Any id other than the constant sentinel counts as derived, with no check that such a
		/// water node exists.
		/// </summary>
		public bool isDerived()
		{
			return attached_to_water_node_id != PondedLoadCondition.constant_id;
		}

		public override Load clone()
		{
			// The head is written to the backing field, so no change is raised for it on the
			// clone; the id goes through the property.
			return new PondedWaterLoad()
			{
				_totalHead = this._totalHead,
				attached_to_water_node_id = this._attached_to_water_node_id
			};
		}

		#endregion public methods

		#region display

		public string attached_to_water_node_id
		{
			get
			{
				return _attached_to_water_node_id;
			}
			set
			{
				if (_attached_to_water_node_id != value)
				{
					string old = _attached_to_water_node_id;
					_attached_to_water_node_id = value;
					RaisePropertyChanged(nameof(attached_to_water_node_id), old, value);
				}
			}
		}

		public double TotalHead
		{
			get
			{
				return _totalHead;
			}
			set
			{
				if (_totalHead != value)
				{
					double old = _totalHead;
					_totalHead = value;
					RaisePropertyChanged(nameof(TotalHead), old, value);
				}
			}
		}

		#endregion display

		public override void copyFrom(Load temp)
		{
			// A null argument or a Load of another type leaves this object unchanged.
			if (temp != null && temp is PondedWaterLoad)
			{
				PondedWaterLoad temp_ = temp as PondedWaterLoad;
				_totalHead = temp_.TotalHead;
				attached_to_water_node_id = temp_.attached_to_water_node_id;
			}
		}

		public override void restoreDefaults(Units units)
		{
			// The head becomes a zero length converted through the given units, and the id becomes
			// the constant sentinel, so isDerived then returns false.
			_totalHead = units.convert_length(0.0, 2);
			attached_to_water_node_id = PondedLoadCondition.constant_id;
		}

		public override void ConvertToUnit(Units oldUnit, Units newUnit)
		{
		}

		public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xLoad, LORRAVIA.XDocumentWithMetadata xDoc)
		{
			// These two keys must match the ones fromXML reads back.
			xLoad.Item("TotalHead", _totalHead);
			xLoad.Item("attached_to_water_node_id", attached_to_water_node_id);
			return xLoad;
		}

		public override void fromXML(LORRAVIA.XObjectElement xLoad, LORRAVIA.XDocumentWithMetadata xDoc)
		{
			_totalHead = xLoad.Item("TotalHead", _totalHead);
			attached_to_water_node_id = xLoad.Item("attached_to_water_node_id", attached_to_water_node_id);
		}
	}
}
