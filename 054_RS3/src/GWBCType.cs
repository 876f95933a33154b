/*
 * Labels for groundwater boundary condition types. Each member carries its display text in a
 * Description attribute, and its explicit integer value gives its stored number.
 */
using System.ComponentModel;

namespace RS3
{
	public enum GWBCType
	{
		[Description("None")]
		None = 0,

		[Description("Total Head (H)")]
		TotalHead = 1,

		[Description("Zero Pressure (P=0)")]
		ZeroPressure = 2,

		[Description("Nodal Flow Rate (Q)")]
		NodalFlowRate = 3,

		[Description("Normal Infiltration (q)")]
		NormalInfiltration = 4,

		[Description("Vertical Infiltration (q)")]
		VerticalInfiltration = 5,

		[Description("Unknown (P=0 or Q=0) ___")]
		Unknown = 6,

		[Description("Pressure Head (PH)")]
		PressureHead = 7,

		[Description("Pore Pressure (u)")]
		PorePressure = 8,

		[Description("Transient Condition")]
		Transient = 9,

		[Description("Unknown (P=0 or Q=0)")]
		UnknownElementFormulation = 10,

		/// <summary>
		/// One past the last real member (0 to 10), so it equals the number of types; it has no
		/// Description.
		/// </summary>
		GWBCTypeSize = 11,
	}
}
