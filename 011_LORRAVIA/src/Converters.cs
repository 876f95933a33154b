/*
 * Converters that decide toolbar and toolbar-button visibility for multi-bindings, plus one that
 * picks a toolbar button style for a single binding. Each visibility converter takes a name in
 * values[0] and a ViewModeModel in values[1]. Names in the workspace's always-show lists win; next
 * comes the view mode's map, where a missing name counts as visible. Only the toolbar converters
 * also fall back to a DocumentViewModel in values[2], and the dx variants give the same answers as
 * bool instead of Visibility. Every ConvertBack throws, so these bindings can only be one-way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;


namespace LORRAVIA
{
    #region Toolbar visibility converter classes
    //ToolbarVisibilityConverter
    public class ToolbarVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Example: a name not on the always-show list and missing from the view mode's map gives
        /// Visible. With no view mode and values[2] a document view whose defaults map the name to
        /// false, the result is Collapsed. With neither a view mode nor a document view, it is also
        /// Collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visible = Visibility.Collapsed;

            // Values are read by index, so the binding must supply at least two of them;
            // Workspace.This must also be a CAD2DWorkspace, or the cast below yields null.
            string toolbarName = values[0] as string;
            ViewModeModel viewMode = values[1] as ViewModeModel;

            //Override the view visibility first on workspace
            if ((Workspace.This as CAD2DWorkspace).AlwaysShowToolbars.Contains(toolbarName))
            {
                visible = Visibility.Visible;
            }
            else if (viewMode != null)
            {
                if(viewMode.Visibility.ToolbarVisibility.ContainsKey(toolbarName))
                {
                    visible = (viewMode.Visibility.ToolbarVisibility[toolbarName] ? Visibility.Visible : Visibility.Collapsed);
                }
                else
                {
                    visible = Visibility.Visible;
                }
            }else if(toolbarName != null && values.Length > 2 && values[2] is DocumentViewModel)
            {
                // The third value is optional and is checked by length and type. A name missing
                // from the document view's defaults leaves the toolbar collapsed, unlike a name
                // missing from the view mode's map.
                DocumentViewModel DocView = values[2] as DocumentViewModel;
                if (DocView.DefaultToolbarVisibility.ContainsKey(toolbarName))
                {
                    visible = (DocView.DefaultToolbarVisibility[toolbarName] ? Visibility.Visible : Visibility.Collapsed);
                }
            }

            return visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("ToolbarVisibilityConverter.ConvertBack() should not be called");
        }
    }

    //ToolbarButtonVisibilityConverter
    public class ToolbarButtonVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same precedence as ToolbarVisibilityConverter but without the document-view fallback, so
        /// with no view mode every button not on the always-show list is collapsed.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visible = Visibility.Collapsed;

            string toolbarButtonName = values[0] as string;
            ViewModeModel viewMode = values[1] as ViewModeModel;

            //Override the view visibility first on workspace
            if ((Workspace.This as CAD2DWorkspace).AlwaysShowToolbarButtons.Contains(toolbarButtonName))
            {
                visible = Visibility.Visible;
            }
            else if (viewMode != null)
            {
                if(viewMode.Visibility.ToolbarButtonVisibility.ContainsKey(toolbarButtonName))
                {
                    visible = (viewMode.Visibility.ToolbarButtonVisibility[toolbarButtonName] ? Visibility.Visible : Visibility.Collapsed);
                }
                else
                {
                    visible = Visibility.Visible;
                }
            }

            return visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("ToolbarButtonVisibilityConverter.ConvertBack() should not be called");
        }
    }

    //dxToolbarVisibilityConverter
    public class dxToolbarVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same decisions as ToolbarVisibilityConverter, including the document-view fallback,
        /// returned as a bool.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;

            string toolbarName = values[0] as string;
            ViewModeModel viewMode = values[1] as ViewModeModel;

            //Override the view visibility first on workspace
            if ((Workspace.This as CAD2DWorkspace).AlwaysShowToolbars.Contains(toolbarName))
            {
                visible = true;
            }
            else if (viewMode != null)
            {
                if (viewMode.Visibility.ToolbarVisibility.ContainsKey(toolbarName))
                {
                    visible = (viewMode.Visibility.ToolbarVisibility[toolbarName] ? true : false);
                }
                else
                {
                    visible = true;
                }
            }
            else if (toolbarName != null && values.Length > 2 && values[2] is DocumentViewModel)
            {
                DocumentViewModel DocView = values[2] as DocumentViewModel;
                if (DocView.DefaultToolbarVisibility.ContainsKey(toolbarName))
                {
                    visible = (DocView.DefaultToolbarVisibility[toolbarName] ? true : false);
                }
            }

            return visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("dxToolbarVisibilityConverter.ConvertBack() should not be called");
        }
    }

    //dxToolbarButtonVisibilityConverter
    public class dxToolbarButtonVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Mirrors ToolbarButtonVisibilityConverter but returns a bool; with no view mode and the
        /// name not on the always-show list, the result is false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = false;

            string toolbarButtonName = values[0] as string;
            ViewModeModel viewMode = values[1] as ViewModeModel;

            //Override the view visibility first on workspace
            if ((Workspace.This as CAD2DWorkspace).AlwaysShowToolbarButtons.Contains(toolbarButtonName))
            {
                visible = true;
            }
            else if (viewMode != null)
            {
                if (viewMode.Visibility.ToolbarButtonVisibility.ContainsKey(toolbarButtonName))
                {
                    visible = (viewMode.Visibility.ToolbarButtonVisibility[toolbarButtonName] ? true : false);
                }
                else
                {
                    visible = true;
                }
            }

            return visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new Exception("dxToolbarButtonVisibilityConverter.ConvertBack() should not be called");
        }
    }

    #endregion

    #region ToolbarButtonStyleConverter
    public class ToolbarButtonStyleConverter : IValueConverter
    {

        /// <summary>
        /// The ConverterParameter must be a ToolbarButtonStyleSelector: the bound value goes to
        /// SelectStyle with a null container, and the chosen style is returned. With any other
        /// parameter the `as` cast gives null and the call throws NullReferenceException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (parameter as ToolbarButtonStyleSelector).SelectStyle(value, null);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception("ToolbarButtonStyleConverter.ConvertBack() should not be called");
        }
    }
    #endregion
}
