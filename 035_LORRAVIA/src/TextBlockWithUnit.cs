/*
 * A TextBlock that rewrites its text with a unit. On the first Loaded it stores the text it was
 * given. On every Loaded and every refresh call it passes that stored text, TextUnitType, Unit and
 * the "%u" token to Units.GetStringWithUnit, then shows the result.
 */
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public class TextBlockWithUnit : TextBlock
    {
        /// <summary>
        /// Holds the text as it was at the first Loaded, so repeated calls rebuild from it instead of from
        /// text that already has a unit.
        /// </summary>
        private string original_text = "";
        private bool original_text_captured = false;
        public TextBlockWithUnit()
        {
            this.Loaded += TextBlockWithUnit_Loaded;
        }

        /// <summary>
        /// Unit defaults to this single shared instance, so every TextBlockWithUnit without its own
        /// Unit uses the same Units object.
        /// </summary>
        static Units placeholder = new Units();
        public static readonly DependencyProperty UnitProperty =
            DependencyProperty.Register("Unit", typeof(Units), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(placeholder));

        /// <summary>
        /// TextUnitType defaults to distance.
        /// </summary>
        public static readonly DependencyProperty TextUnitTypeProperty =
            DependencyProperty.Register("TextUnitType", typeof(Unit.UnitType), typeof(TextBlockWithUnit), new FrameworkPropertyMetadata(LORRAVIA.Unit.UnitType.distance));

        private void TextBlockWithUnit_Loaded(object sender, System.EventArgs args)
        {
            if (!original_text_captured)
            {
                original_text = Text;
                original_text_captured = true;
            }
            ObtainUnit();
        }

        public void ObtainUnit()
        {
            if (Unit != null)
            {
                // Neither property registers a change callback, so changing Unit or TextUnitType
                // updates the text only on the next Loaded or refresh call. Called before the
                // first Loaded, this works from the empty original_text.
                Text = Units.GetStringWithUnit( original_text, TextUnitType, Unit, "%u");
            }
        }

        public void refresh()
        {
            ObtainUnit();
        }

        public Units Unit { get { return this.GetValue(UnitProperty) as Units; } set { this.SetValue(UnitProperty, value); } }
        public Unit.UnitType TextUnitType { get { return (Unit.UnitType)this.GetValue(TextUnitTypeProperty); } set { this.SetValue(TextUnitTypeProperty, value); } }
    }
}
