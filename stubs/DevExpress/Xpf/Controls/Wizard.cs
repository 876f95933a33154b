// Stand-in for DevExpress.Xpf.Controls.Wizard (outside library not served by any registry):
// shows one page at a time with Back, Next, Finish and Cancel buttons (no Back on the first page,
// no Next on the last, Finish only where the page shows it). Each button raises its event first,
// while SelectedIndex still names the current page; a handler that sets Cancel keeps the wizard
// where it is. Otherwise Back/Next move one page and Finish/Cancel close the wizard's window.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Controls
{
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(Wizard),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((Wizard)d).ShowPage()));

        static Wizard()
        {
            TemplateProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><DockPanel>" +
                "<StackPanel DockPanel.Dock='Bottom' Orientation='Horizontal' HorizontalAlignment='Right' Margin='4'>" +
                "<Button x:Name='PART_Back' Content='Back' MinWidth='75' Margin='2'/>" +
                "<Button x:Name='PART_Next' Content='Next' MinWidth='75' Margin='2'/>" +
                "<Button x:Name='PART_Finish' Content='Finish' MinWidth='75' Margin='2'/>" +
                "<Button x:Name='PART_Cancel' Content='Cancel' MinWidth='75' Margin='2'/>" +
                "</StackPanel><ContentPresenter x:Name='PART_Page'/></DockPanel></ControlTemplate>")));
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public event CancelEventHandler Next;

        public event CancelEventHandler Back;

        public event CancelEventHandler Finish;

        public event CancelEventHandler Cancel;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Hook("PART_Back", () => { if (SelectedIndex > 0 && Raise(Back)) SelectedIndex--; });
            Hook("PART_Next", () => { if (SelectedIndex < Items.Count - 1 && Raise(Next)) SelectedIndex++; });
            Hook("PART_Finish", () => { if (Raise(Finish)) Window.GetWindow(this)?.Close(); });
            Hook("PART_Cancel", () => { if (Raise(Cancel)) Window.GetWindow(this)?.Close(); });
            ShowPage();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            ShowPage();
        }

        private void Hook(string name, System.Action action)
        {
            if (GetTemplateChild(name) is Button button)
                button.Click += (s, e) => action();
        }

        /// <summary>Raises the event and tells whether the step may go ahead.</summary>
        private bool Raise(CancelEventHandler handler)
        {
            var args = new CancelEventArgs();
            handler?.Invoke(this, args);
            return !args.Cancel;
        }

        private void ShowPage()
        {
            object current = SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
            if (GetTemplateChild("PART_Page") is ContentPresenter page)
                page.Content = current;
            Show("PART_Back", SelectedIndex > 0);
            Show("PART_Next", SelectedIndex < Items.Count - 1);
            Show("PART_Finish", (current as WizardPage)?.ShowFinish ?? true);
        }

        private void Show(string name, bool visible)
        {
            if (GetTemplateChild(name) is Button button)
                button.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
