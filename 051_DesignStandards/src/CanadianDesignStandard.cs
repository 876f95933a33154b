using LORRAVIA;

namespace DesignStandards
{
	/// <summary>
	/// Canadian partial factors. Load factors and the consequence factor live here; the material,
	/// reinforcement and seismic factors are held by the base class. The compute file writes the
	/// consequence factor in the slot Eurocode uses for its resistance consequence factor.
	/// </summary>
	public class CanadianDesignStandard : DesignStandard
	{
		public double PermanentUnfavourable { get; set; } = 1.0;
		public double PermanentFavourable { get; set; } = 1.0;
		public double LiveUnfavourable { get; set; } = 1.0;
		public double LiveFavourable { get; set; } = 1.0;
		public double ConsequenceFactor { get; set; } = 1.0;

		/// <summary>
		/// Only the user-defined Canadian type can be edited.
		/// </summary>
		public override bool editable
		{
			get { return DesignType == DesignStandardType.SLIDE_DESIGN_STANDARD_USER_DEFINED_CANADIAN; }
		}

		public CanadianDesignStandard()
			: base()
		{
			DesignType = DesignStandardType.SLIDE_DESIGN_STANDARD_CANADIAN_2019;
		}

		/// <summary>
		/// Base values are read first; a missing item keeps the current value.
		/// </summary>
		public override void fromXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.fromXML(xDesignStandardData, xDoc);

			PermanentUnfavourable = xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			PermanentFavourable = xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			LiveUnfavourable = xDesignStandardData.Item("LiveUnfavourable", LiveUnfavourable);
			LiveFavourable = xDesignStandardData.Item("LiveFavourable", LiveFavourable);
			ConsequenceFactor = xDesignStandardData.Item("ConsequenceFactor", ConsequenceFactor);
		}

		public override XObjectElement toXML(XObjectElement xDesignStandardData, XDocumentWithMetadata xDoc)
		{
			base.toXML(xDesignStandardData, xDoc);

			xDesignStandardData.Item("PermanentUnfavourable", PermanentUnfavourable);
			xDesignStandardData.Item("PermanentFavourable", PermanentFavourable);
			xDesignStandardData.Item("LiveUnfavourable", LiveUnfavourable);
			xDesignStandardData.Item("LiveFavourable", LiveFavourable);
			xDesignStandardData.Item("ConsequenceFactor", ConsequenceFactor);

			return xDesignStandardData;
		}
	}
}
