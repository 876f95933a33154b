using System.Windows.Controls;
using System.Windows.Markup;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// The look of the DividingExpander, set in code: a control defined by a XAML page can't hold
    /// named elements of other pages of the same assembly (the markup compiler refuses them,
    /// MC3093), and the pages that use this control name the fields they put inside it.
    /// </summary>
    public partial class DividingExpander
    {
        /// <summary>
        /// An expander whose header is the Header text followed by a divider line in DividerColor;
        /// IsExpanded binds both ways and the content shows inside the expander.
        /// </summary>
        private const string TemplateXaml =
            @"<ControlTemplate TargetType=""UserControl"">
                <Expander IsExpanded=""{Binding IsExpanded, RelativeSource={RelativeSource AncestorType=UserControl}, Mode=TwoWay}"">
                    <Expander.Header>
                        <DockPanel LastChildFill=""True"">
                            <TextBlock DockPanel.Dock=""Left"" Margin=""0,0,6,0""
                                       Text=""{Binding Header, RelativeSource={RelativeSource AncestorType=UserControl}}""/>
                            <Border Height=""1"" VerticalAlignment=""Center""
                                    Background=""{Binding DividerColor, RelativeSource={RelativeSource AncestorType=UserControl}}""/>
                        </DockPanel>
                    </Expander.Header>
                    <ContentPresenter Content=""{TemplateBinding Content}""/>
                </Expander>
            </ControlTemplate>";

        private void InitializeComponent()
        {
            var context = new ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            Template = (ControlTemplate)XamlReader.Parse(TemplateXaml, context);
        }
    }
}
