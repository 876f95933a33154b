/*
 * Each named source has its own bit, from 1 up to 512, so sources can be combined with bitwise OR;
 * None is zero.
 */
namespace Milarex.Mdf.Licence
{
	public enum LicenceLocation
	{
		None = 0,
		LicenceFile = 1 << 0,
		OptionsFile = 1 << 1,
		UserInput = 1 << 2,
		SystemOptionsFile = 1 << 3,
		BorrowFile = 1 << 4,
		SystemDirectory = 1 << 5,
		UserDirectory = 1 << 6,
		UserTokenFile = 1 << 7,
		UserSessionFile = 1 << 8,
		CloudBorrowFile = 1 << 9,
	};
}
