namespace LORRAVIA
{
    using System;
    using System.Linq;
    using System.Windows.Data;
    using System.Globalization;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using DevExpress.Xpf.Docking;
    using LORRAVIA.UserInterface;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Controls.Primitives;
    using System.Windows.Controls;

    /// <summary>
    /// Converter required for binding Source to ObservableCollection<T>.FirstOrDefault()
    /// </summary>
    public class PropDataListConverter : IValueConverter
    {
        /// <summary>
        /// Empty or non-matching input gives null, so the bound target shows nothing instead of
        /// failing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as ReadOnlyObservableCollection<CAD3DNode>;
            if (data != null && data.Count > 0)
            {
                return data[0];
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Retrieves an Eyeshot host from the dock layout manager
    /// </summary>
    public class EyeshotRetriever : IEyeshotHostRetriever
    {
        private DockLayoutManager _dockManager;

        public EyeshotRetriever(DockLayoutManager manager)
        {
            _dockManager = manager;
        }

        public EyeshotWinformsHost RetrieveHost(EyeshotContainerViewModel viewModel, string name)
        {
            EyeshotWinformsHost host = null;
            var item = _dockManager.GetItems(); 
            // SingleOrDefault gives null when no document panel holds this view model, and throws
            // if more than one does.
            var layoutDoc = _dockManager.GetItems().OfType<DevExpress.Xpf.Docking.DocumentPanel>().SingleOrDefault(ld => (ld.Content is IEyeshotContainer && (ld.Content as IEyeshotContainer).EyeshotContainer == viewModel));
            if (layoutDoc != null)
            {
                host = MainWindow.FindNameInVisualTree(layoutDoc, name) as EyeshotWinformsHost;
            }
            return host;
        }


    }

    /// <summary>
    /// Converter required for if a data grid has items
    /// </summary>
    public class PropDataListHasItemsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var data = value as ReadOnlyObservableCollection<CAD3DNode>;
            if (data != null && data.Count > 0)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converts a viewport layout type to an URI
    /// </summary>
    public class ViewportLayoutIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the value is not a ViewportLayoutType; layouts not listed below
            // get the custom icon.
            var type = (CADDisplaySettings.ViewportLayoutType)value;
            string str = "pack://application:,,,/ScientificComputing;component/Icons/Viewports/";
            switch (type)
            {
                case CADDisplaySettings.ViewportLayoutType.TwoByTwo:
                    return new BitmapImage(new Uri(str + "Viewport_standardview.ico"));
                case CADDisplaySettings.ViewportLayoutType.OneLeftThreeRight:
                    return new BitmapImage(new Uri(str + "Viewport_stackedview.ico"));
                case CADDisplaySettings.ViewportLayoutType.HorizontalSplit:
                    return new BitmapImage(new Uri(str + "Viewport_splitview.ico"));
            }
            return new BitmapImage(new Uri(str + "Viewport_custom.ico"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter for getting a colour from an item
    /// </summary>
    public class ColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is PropertyData ? (value as PropertyData).Colour : Colors.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Converter to get the product of two values
    /// </summary>
    public class GetColourHeight : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both inputs must be boxed doubles, or the unboxing cast throws; for example 0.5 and
            // 40 give 20.
            return (double)value[0] * (double)value[1];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Stack panel that does not clip its children,
    /// so that colour instances can be dragged and dropped in the materials view
    /// </summary>
    public class CustomStackPanel : StackPanel
    {
        /// <summary>
        /// Returning no clip lets children draw outside the panel bounds while being dragged.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            return null;
        }
    }

    /// <summary>
    /// Converter for checking if the type is derived, in which case we don't do anything
    /// </summary>
    public class IsDerivedMaterialConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is MaterialProperty && (value as MaterialProperty).isDerivedMaterial;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
