using devDept.Geometry;
using System.Windows.Media;

namespace LORRAVIA
{
   public interface IStudyRegionNode
   {
		/// <summary>
		/// The geometric parameters defining the primitive (circle, square,ellipse,rectangle)
		/// </summary>
		PrimitiveParameters Params { get; set; }
		/// <summary>
		/// Line style, weight and colour used to draw the region outline.
		/// </summary>
		StipplePattern Pattern { get; set; }
		float LineWeight { get; set; }
		Color Colour { get; set; }

		/// <summary>
		/// Creates a fresh node, so callers can replace a node whole.
		/// </summary>
		IStudyRegionNode GetNewNode();
		// Separate method so that those properties are behind an interface (but that the setting of a whole new node is powerful and simple)
	}
}
