/*
 * Lets the property grid show and edit 2D points and vectors as one "(x,y)" text cell. A
 * display-property row reads and writes the coordinate through reflection and converts it to and
 * from text. A generator context marks the two coordinate types and builds those rows. Two
 * property generators and a template selector each install that context as the one their base
 * classes query.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Xml.Linq;

namespace LORRAVIA
{
	public class CAD2DDataGridCoordinateDisplayProperty : DataGridDisplayProperty
	{
		/// <summary>
		/// The getter returns null when the reflected value is not a LORRAVIA2DComparable. The
		/// setter calls CommonPostProcessValueChanged after every write.
		/// </summary>
		public LORRAVIA2DComparable CoordinateValue
		{
			get
			{
				return _property.GetValue(PropertyClass) as LORRAVIA2DComparable;
			}
			set
			{
				_property.SetValue(PropertyClass, value); 
				CommonPostProcessValueChanged(); 
			}
		}

		public bool IsCoordinateVector
		{
			get
			{
				// Compares against the exact declared type, so every non-vector property is built
				// as a point in SetString.
				return _property.PropertyType == typeof(LORRAVIA2DVector);
			}
		}
		public CAD2DDataGridCoordinateDisplayProperty(IRFCProperty lorraviaProperty, string name, System.Reflection.PropertyInfo pi, Action regenerationAction) :
			base(lorraviaProperty, name, pi, regenerationAction)
		{
		}


		public override string GetString()
		{
			var coordinate = CoordinateValue;
			// The g6 format keeps six significant digits and uses '.' as the decimal mark. For
			// example, X = 1.23456789 and Y = 2 give "(1.23457,2)", so a round trip through
			// SetString keeps only those six digits.
			return String.Format(CultureInfo.InvariantCulture, "({0:g6},{1:g6})", coordinate.X, coordinate.Y);
		}

		/// <summary>
		/// Parses "(x,y)" from the first '(' and ',' and the last ')'. The value stays unchanged if
		/// either number fails to parse or the text has no ',' after its '(' or no ')' after that ','.
		/// </summary>
		public override void SetString(string newValue)
		{
			// Worked trace: "(1.5,2)" gives indices 0, 4 and 6, so X is "1.5" and Y is "2". With
			// no '(' the index is -1, so X starts at the beginning of the text: "3,4)" gives X "3"
			// and Y "4".
			int iPOpen = newValue.IndexOf('(');
			int iPComma = newValue.IndexOf(',');
			int iPClose = newValue.LastIndexOf(')');
			if (iPComma <= iPOpen || iPClose <= iPComma)
				return;

			string Xstring = newValue.Substring(iPOpen + 1, iPComma - iPOpen - 1);
			string Ystring = newValue.Substring(iPComma + 1, iPClose - iPComma - 1);
			double res1, res2;
			// Both numbers parse with the invariant culture, so ',' can only separate them and '.'
			// is the decimal mark. The value is written once, and only when both parses succeed.
			if (Double.TryParse(Xstring, NumberStyles.Float, CultureInfo.InvariantCulture, out res1) && Double.TryParse(Ystring, NumberStyles.Float, CultureInfo.InvariantCulture, out res2))
			{
				if(IsCoordinateVector)
					CoordinateValue = new LORRAVIA2DVector(res1, res2);
				else
					CoordinateValue = new LORRAVIA2DPoint(res1, res2);
			}
		}

		public override void NotifyChange()
		{
			// Reports CoordinateValue, the property this row exposes, as changed.
			NotifyPropertyChanged("CoordinateValue");
		}
	}

	/// <summary>
	/// Treats LORRAVIA2DVector and LORRAVIA2DPoint as coordinates. Rows for them use
	/// CAD2DDataGridCoordinateDisplayProperty and the "coordinatePropertyTemplate" template.
	/// </summary>
	public class LORRAVIA2DPropertyGeneratorContext : LORRAVIAPropertyGeneratorContext
	{
		public override bool IsTypeCoordinate(Type propertyType)
		{
			return (propertyType == typeof(LORRAVIA2DVector) || propertyType == typeof(LORRAVIA2DPoint));
		}

		public override bool IsDisplayPropertyCoordinate(DataGridDisplayProperty displayProperty)
		{
			return displayProperty is CAD2DDataGridCoordinateDisplayProperty;
		}

		public override DataGridDisplayProperty GetCoordinateDisplayProperty(IRFCProperty lorraviaProperty, string name, System.Reflection.PropertyInfo pi, Action regenerationAction)
		{
			return new CAD2DDataGridCoordinateDisplayProperty(lorraviaProperty, name, pi, regenerationAction);
		}

		public override string GetCoordinateTemplateName()
		{
			return GetCoordinateTemplateNameStatic();
		}

		public static string GetCoordinateTemplateNameStatic()
		{
			return "coordinatePropertyTemplate";
		}

	}

	public class LORRAVIA2DPropertyGenerator : LORRAVIAPropertyGenerator
	{
		/// <summary>
		/// Getter-only override that is assigned only in this constructor's body. Base constructors
		/// run before that body, so any read from the base constructor sees null.
		/// </summary>
		protected override LORRAVIAPropertyGeneratorContext _generatorContext
		{ get; }

		public LORRAVIA2DPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject,
				eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.All) : base(newProperty, units, regenerationAction, propertyLauncher, activeProject, true, filter)
		{
			// Installing the 2D context makes the base generator build coordinate rows for
			// LORRAVIA2DPoint and LORRAVIA2DVector properties.
			_generatorContext = new LORRAVIA2DPropertyGeneratorContext();
		}
	}

	public class LORRAVIA2DStatsPropertyGenerator : LORRAVIAStatsPropertyGenerator
	{
		protected override LORRAVIAPropertyGeneratorContext _generatorContext
		{ get; }

		public LORRAVIA2DStatsPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject) :
																	base(newProperty, units, regenerationAction, propertyLauncher, activeProject)
		{
			// Same context as LORRAVIA2DPropertyGenerator, so stats grids treat the same two types
			// as coordinates.
			_generatorContext = new LORRAVIA2DPropertyGeneratorContext();
		}
	}

	public class Generating2DPropertyTemplateSelector : GeneratingPropertyTemplateSelector
	{
		protected override LORRAVIAPropertyGeneratorContext _context
		{ get; }

		public Generating2DPropertyTemplateSelector()
		{
			// Set in the constructor, so the selector picks the coordinate template through the
			// same context the generators use.
			_context = new LORRAVIA2DPropertyGeneratorContext();
		}
	}
}
