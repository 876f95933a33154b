/*
 * Defines a material property that adds a hatch pattern and a hatch line colour to the base
 * material's data. Each setter compares before assigning, then raises two change notifications:
 * one carrying the old and new values, and one for `HatchProp`. `HatchProp` returns the object
 * itself, so a binding on it is told to refresh when either hatch setting changes.
 * `copyPropertyDataFrom` copies the base data first, then the hatch settings through their
 * setters, so copying raises the same notifications as editing.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA {
	public abstract class HatchedProperty : MaterialProperty {

		/// <summary>
		/// `NONE` is pinned to 0, so it is the enum's default value. Each later member counts up in
		/// declaration order, so inserting or reordering members changes the numbers of every
		/// member after that point.
		/// </summary>
		public enum HatchStyles { [DescriptionWithFileLabel("None", "None")] NONE = 0,
			[DescriptionWithFileLabel("Horizontal", "Horizontal")] HORIZONTAL, [DescriptionWithFileLabel("Vertical",
				"Vertical")] VERTICAL,
			[DescriptionWithFileLabel("Diagonal Up", "DiagonalDown")] DOWN_DIAGONAL, [DescriptionWithFileLabel("Diagonal Down",
				"DiagonalUp")] UP_DIAGONAL,
			[DescriptionWithFileLabel("Diagonal Cross", "DiagonalCross")] DIAGONAL_CROSS,
			[DescriptionWithFileLabel("Large Grid", "LargeGrid")] LARGE_GRID,
			[DescriptionWithFileLabel("Small Grid", "SmallGrid")] SMALL_GRID,
			[DescriptionWithFileLabel("Horizontal Brick", "HorizontalBrick")] HORIZONTAL_BRICK,
			[DescriptionWithFileLabel("Vertical Brick", "VerticalBrick")] VERTICAL_BRICK,
			[DescriptionWithFileLabel("Diagonal Up Brick", "DiagonalUpBrick")] DIAGONAL_UP_BRICK,
			[DescriptionWithFileLabel("Diagonal Down Brick", "DiagonalDownBrick")] DIAGONAL_DOWN_BRICK,
			[DescriptionWithFileLabel("Soil Texture", "SoilTexture")] SOIL_TEXTURE,
			[DescriptionWithFileLabel("Sand Texture", "SandTexture")] SAND_TEXTURE
		}


		public static readonly double DEFAULT_HATCH_SIZE = 0.5;

		/// <summary>
		/// Type of hatch pattern for the figure
		/// </summary>
		Color _hatchLineColour;
		HatchStyles _hatchStyle;

		public HatchedProperty(string name, Color colour, Color hatchLineColor, HatchStyles hatchStyle,
			string propertyType, IStagedProject project) : base(name, colour, propertyType, project) {
			_hatchStyle = hatchStyle;
			_hatchLineColour = hatchLineColor;
		}



		/// <summary>
		/// Returns this same instance; the two hatch setters raise a change for this name, so a
		/// binding here re-reads the whole object whenever the colour or the style changes.
		/// </summary>
		public HatchedProperty HatchProp { get { return this; } }


		[SearchableProperty(true, isSearchableAsFinalProperty: true)]
		[DisplayProperty("Hatch Colour", "HatchLineColour")]
		public virtual Color HatchLineColour {
			get { return _hatchLineColour; }
			set {
				// The equality check skips assignments that change nothing, so no event fires;
				// setting the current colour again raises neither notification.
				if (_hatchLineColour != value) {
					var oldV = _hatchLineColour;
					_hatchLineColour = value;
					// The old value is captured before assignment so extended listeners get both
					// values; the following `HatchProp` notification carries no values.
					RaisePropertyChanged("HatchLineColour", oldV, value);
					RaisePropertyChanged("HatchProp");
				}
			}
		}

		[DisplayProperty("Hatch Style", "HatchStyle")]
		[ComboProperty(typeof(HatchStyles))]
		public virtual HatchStyles HatchStyle {
			get { return _hatchStyle; }
			set {
				// Same guard as the colour setter: an unchanged style raises nothing.
				if (_hatchStyle != value) {
					var oldV = _hatchStyle;
					_hatchStyle = value;
					RaisePropertyChanged("HatchStyle", oldV, value);
					RaisePropertyChanged("HatchProp");
				}
			}
		}

		/// <summary>
		/// Runs the base copy first, then copies the hatch fields through their setters, so each
		/// hatch value that differs raises its own notifications.
		/// </summary>
		public override void copyPropertyDataFrom(PropertyData other) {
			base.copyPropertyDataFrom(other);
			// When `other` is not a `HatchedProperty`, the cast yields null and only the base data
			// is copied; the hatch settings keep their current values.
			var o = other as HatchedProperty;
			if (o != null) {
				HatchLineColour = o.HatchLineColour;
				HatchStyle = o.HatchStyle;
			}

		}


	}
}
