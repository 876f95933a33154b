using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Builds the property grid of a property object: one row for each property marked with
    /// DisplayProperty on each object of its property tree. Coordinate properties get the row of
    /// the program's context (2D or 3D), which also gives their template.
    /// </summary>
    public abstract class LORRAVIAPropertyGenerator
    {
        #region Fields

        protected IRFCProperty _property;
        protected Units _units;
        protected Action _regenerationAction;
        protected LORRAVIAPropertySubDialogLauncher _propertyLauncher;
        protected IStagedProject _activeProject;
        protected bool _enableStats;
        protected eRFCPropertyTreeFilters _filter;

        #endregion

        #region Construction

        protected LORRAVIAPropertyGenerator(IRFCProperty newProperty, Units units, Action regenerationAction, LORRAVIAPropertySubDialogLauncher propertyLauncher, IStagedProject activeProject, bool enableStats, eRFCPropertyTreeFilters filter)
        {
            _property = newProperty;
            _units = units;
            _regenerationAction = regenerationAction;
            _propertyLauncher = propertyLauncher;
            _activeProject = activeProject;
            _enableStats = enableStats;
            _filter = filter;
        }

        /// <summary>
        /// The context of the program's kind (2D or 3D).
        /// </summary>
        protected abstract LORRAVIAPropertyGeneratorContext _generatorContext { get; }

        #endregion

        #region Grid

        /// <summary>
        /// The rows of every object of the tree, in tree order; an object met twice gets its rows
        /// once.
        /// </summary>
        public ObservableCollection<DataGridDisplayProperty> GenerateDataGrid(RFCPropertyTree tree)
        {
            var rows = new ObservableCollection<DataGridDisplayProperty>();
            addRows(tree?.GetRootNode(), rows, new HashSet<IRFCProperty>());
            return rows;
        }

        /// <summary>
        /// Fills the grid with the rows of the generator's property: as its items when it is an
        /// items control, otherwise as its data context.
        /// </summary>
        public void GenerateDataGrid(FrameworkElement grid)
        {
            if (grid == null || _property == null)
            {
                return;
            }
            var rows = GenerateDataGrid(_property.buildTree(_activeProject));
            if (grid is ItemsControl itemsControl)
            {
                itemsControl.ItemsSource = rows;
            }
            else
            {
                grid.DataContext = rows;
            }
        }

        private void addRows(RFCTreeNode node, ObservableCollection<DataGridDisplayProperty> rows, HashSet<IRFCProperty> done)
        {
            if (node == null)
            {
                return;
            }
            if (node is RFCPropertyNode propertyNode && propertyNode.nodeValue != null && done.Add(propertyNode.nodeValue))
            {
                IRFCProperty owner = propertyNode.nodeValue;
                foreach (var (pi, attribute) in getDisplayProperties(owner))
                {
                    if (_generatorContext != null && _generatorContext.IsTypeCoordinate(pi.PropertyType))
                    {
                        rows.Add(_generatorContext.GetCoordinateDisplayProperty(owner, attribute.displayString, pi, _regenerationAction));
                    }
                    else
                    {
                        rows.Add(new DataGridDisplayProperty(owner, attribute.displayString, pi, _regenerationAction));
                    }
                }
            }
            foreach (var child in node.children)
            {
                addRows(child, rows, done);
            }
        }

        private static IEnumerable<(PropertyInfo, DisplayPropertyAttribute)> getDisplayProperties(object owner)
        {
            foreach (PropertyInfo pi in owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (pi.CanRead && pi.GetIndexParameters().Length == 0 && pi.GetCustomAttribute<DisplayPropertyAttribute>(true) is DisplayPropertyAttribute attribute)
                {
                    yield return (pi, attribute);
                }
            }
        }

        #endregion

        #region Values and data tips

        /// <summary>
        /// The value of the property on the object as shown in grids and tips: empty for none,
        /// enumerations by their description, numbers with up to 6 significant digits.
        /// </summary>
        public static string GetValueStringForNode(PropertyInfo pi, object property)
        {
            if (pi == null || property == null)
            {
                return "";
            }
            object value = pi.GetValue(property);
            switch (value)
            {
                case null:
                    return "";
                case Enum enumValue:
                    FieldInfo field = enumValue.GetType().GetField(enumValue.ToString());
                    return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? enumValue.ToString();
                case double number:
                    return number.ToString("g6", CultureInfo.CurrentCulture);
                case float number:
                    return number.ToString("g6", CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// A tip listing the displayed properties of each object of the property's tree as
        /// "name: value" lines, under the given name when showName is set. Null without a property.
        /// </summary>
        public static FrameworkElement GetDataTipFromProperty(IRFCProperty property, IStagedProject proj, string name, LORRAVIAPropertyGeneratorContext context, bool showName)
        {
            if (property == null)
            {
                return null;
            }
            var panel = new StackPanel();
            if (showName && !string.IsNullOrEmpty(name))
            {
                panel.Children.Add(new TextBlock { Text = name, FontWeight = FontWeights.Bold });
            }

            var done = new HashSet<IRFCProperty>();
            var pending = new Stack<RFCTreeNode>();
            var root = property.buildTree(proj)?.GetRootNode();
            if (root != null)
            {
                pending.Push(root);
            }
            while (pending.Count > 0)
            {
                RFCTreeNode node = pending.Pop();
                if (node is RFCPropertyNode propertyNode && propertyNode.nodeValue != null && done.Add(propertyNode.nodeValue))
                {
                    IRFCProperty owner = propertyNode.nodeValue;
                    foreach (var (pi, attribute) in getDisplayProperties(owner))
                    {
                        string value = context != null && context.IsTypeCoordinate(pi.PropertyType)
                            ? context.GetCoordinateDisplayProperty(owner, attribute.displayString, pi, null).GetString()
                            : GetValueStringForNode(pi, owner);
                        panel.Children.Add(new TextBlock { Text = attribute.displayString + ": " + value });
                    }
                }
                for (int i = node.children.Count - 1; i >= 0; i--)
                {
                    pending.Push(node.children[i]);
                }
            }
            return panel;
        }

        #endregion
    }
}
