/*
 * Extends LabelModel, pairing its ID and point with the TextOnly label given to the constructor.
 */
using devDept.Eyeshot.Labels;
using devDept.Geometry;

namespace LORRAVIA
{
	public class LoadLabelModel : LabelModel
	{
		public LoadLabelModel() : base() { }

		public LoadLabelModel(string id, Point3D p, TextOnly label) : base(id,p) { Label = label; }

		public TextOnly Label { get; set; }
	}
}
