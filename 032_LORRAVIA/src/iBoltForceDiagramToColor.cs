using System.Drawing;                /* Color */

namespace LORRAVIA
{
	/// <summary>
	/// mode is an integer code, and which codes are valid is left to the implementation.
	/// </summary>
	public interface iBoltForceDiagramToColor {

		// Return the colour that should be used for the given mode.
		Color modeToColor(int mode);

		// Check whether a particular property should
		// invoke one of color handler events.
		bool isBoltForceDiagramColorProperty(string name);
	}
}
