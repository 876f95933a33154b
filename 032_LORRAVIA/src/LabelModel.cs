/*
 * Two label models that each pass an id and a position to the LabelModel base and hold one Eyeshot
 * label: a text label with offset, or a leader with text.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Converters;

namespace LORRAVIA
{
	public class BCTextLabelModel : LabelModel
	{
		public BCTextLabelModel()
		{

		}

		public BCTextLabelModel ( string id , Point3D p , TextLabelWithOffset label ) : base ( id , p )
		{
			TextLabel = label;
			// Clears the inherited need_color_update flag at construction, while the parameterless
			// constructors leave the base value unchanged.
			need_color_update = false;
		}

		public TextLabelWithOffset TextLabel
		{
			get;
			set;
		}
	}

	public class BCTextLabelWithLeaderModel : LabelModel
	{
		public BCTextLabelWithLeaderModel()
		{
		}

		public BCTextLabelWithLeaderModel ( string id , Point3D p , LeaderAndText label ) : base ( id , p )
		{
			TextLabel = label;
			need_color_update = false;
		}

		public LeaderAndText TextLabel
		{
			get;
			set;
		}
	}
}
