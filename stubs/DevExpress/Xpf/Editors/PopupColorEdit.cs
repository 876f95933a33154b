// Stand-in for DevExpress.Xpf.Editors.PopupColorEdit (outside library not served by any registry):
// a colour editor shown as a colour swatch, the colour's text (written as ColorDisplayFormat says)
// and a drop-down of the colours of its Palettes; Color and the edit value follow each other and
// ColorChanged is raised on each change.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.StandIn;

namespace DevExpress.Xpf.Editors
{
    public class PopupColorEdit : PopupBaseEdit
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(PopupColorEdit),
            new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((PopupColorEdit)d).OnColorChanged((Color)e.NewValue)));

        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ColorChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupColorEdit));

        private bool _syncingColor;
        private ColorDisplayFormat _colorDisplayFormat;

        static PopupColorEdit()
        {
            // The drop-down in this stub is only a wrapping panel of swatch buttons, one for each
            // distinct colour of all the palettes together; DevExpress PopupColorEdit shows each
            // palette as its own group and adds buttons such as More Colors.
            TemplateProperty.OverrideMetadata(typeof(PopupColorEdit), new FrameworkPropertyMetadata(StandInTemplates.Parse(
                "<ControlTemplate><DockPanel>" +
                "<Rectangle DockPanel.Dock='Left' Width='16' Margin='2' Stroke='Gray'><Rectangle.Fill>" +
                "<SolidColorBrush Color='{Binding Color, RelativeSource={RelativeSource TemplatedParent}}'/></Rectangle.Fill></Rectangle>" +
                "<ToggleButton x:Name='PART_Open' DockPanel.Dock='Right' Content='&#x25BE;' Width='18'/>" +
                "<Popup StaysOpen='False' PlacementTarget='{Binding ElementName=PART_Open}' " +
                "IsOpen='{Binding IsChecked, ElementName=PART_Open}'>" +
                "<Border Background='White' BorderBrush='Gray' BorderThickness='1' Padding='2'>" +
                "<ItemsControl x:Name='PART_Swatches'><ItemsControl.ItemsPanel><ItemsPanelTemplate>" +
                "<WrapPanel MaxWidth='200'/></ItemsPanelTemplate></ItemsControl.ItemsPanel>" +
                "<ItemsControl.ItemTemplate><DataTemplate><Button Tag='{Binding}' Width='18' Height='18' Margin='1'>" +
                "<Button.Background><SolidColorBrush Color='{Binding}'/></Button.Background></Button>" +
                "</DataTemplate></ItemsControl.ItemTemplate></ItemsControl></Border></Popup>" +
                "<TextBox x:Name='PART_Editor' " +
                "Text='{Binding Text, RelativeSource={RelativeSource TemplatedParent}, UpdateSourceTrigger=LostFocus}'/>" +
                "</DockPanel></ControlTemplate>")));
        }

        public PopupColorEdit()
        {
            Palettes = new ObservableCollection<ColorPalette>();
            Palettes.CollectionChanged += (s, e) => ShowPalettes();
            EditValue = Color;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnSwatchClick));
        }

        /// <summary>The palettes whose colours the drop-down offers.</summary>
        public ObservableCollection<ColorPalette> Palettes { get; }

        public ColorDisplayFormat ColorDisplayFormat
        {
            get { return _colorDisplayFormat; }
            set
            {
                _colorDisplayFormat = value;
                Text = FormatEditValue(EditValue);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ShowPalettes();
        }

        private void ShowPalettes()
        {
            if (GetTemplateChild("PART_Swatches") is ItemsControl swatches)
                swatches.ItemsSource = Palettes.SelectMany(p => p.Colors).Distinct().ToList();
        }

        private void OnSwatchClick(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as FrameworkElement)?.Tag is Color color)
            {
                Color = color;
                if (GetTemplateChild("PART_Open") is ToggleButton open)
                    open.IsChecked = false;
            }
        }

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public event RoutedEventHandler ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        /// <summary>Reads "#AARRGGBB", a colour name, "R, G, B" or "A, R, G, B".</summary>
        protected override bool TryParseText(string text, out object value)
        {
            value = null;
            var parts = (text ?? string.Empty).Split(',');
            if (parts.Length == 3 || parts.Length == 4)
            {
                var bytes = new byte[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!byte.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out bytes[i]))
                        return false;
                }
                value = parts.Length == 3 ? Color.FromRgb(bytes[0], bytes[1], bytes[2]) : Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
                return true;
            }
            try
            {
                value = (Color)ColorConverter.ConvertFromString(text);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        protected override string FormatEditValue(object value)
        {
            if (!(value is Color color))
                return base.FormatEditValue(value);
            switch (ColorDisplayFormat)
            {
                case ColorDisplayFormat.RGB: return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", color.R, color.G, color.B);
                case ColorDisplayFormat.ARGB: return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}", color.A, color.R, color.G, color.B);
                default: return color.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void OnColorChanged(Color color)
        {
            if (!_syncingColor)
            {
                _syncingColor = true;
                try { EditValue = color; }
                finally { _syncingColor = false; }
            }
            RaiseEvent(new RoutedEventArgs(ColorChangedEvent, this));
        }

        protected override void OnEditValueChanged(object oldValue, object newValue)
        {
            if (!_syncingColor && newValue is Color color)
            {
                _syncingColor = true;
                try { Color = color; }
                finally { _syncingColor = false; }
            }
            base.OnEditValueChanged(oldValue, newValue);
        }
    }
}
