/*
 * Shared named 16-bit line-pattern constants, usable wherever a ushort line pattern is expected.
 */
namespace LORRAVIA
{
	public static class RFCLinePattern
	{
		public const ushort PRE_DEF_50    = 0xF0F0;
		public const ushort PRE_DEF_100   = 0xFFFF;
		public const ushort PRE_DEF_75    = 0xFCFC;
		public const ushort PRE_DEF_25    = 0x303;
		public const ushort PRE_DEF_DASH_DOT = 0xFF18;
	}
}
