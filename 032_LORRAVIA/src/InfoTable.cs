using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using LORRAVIA.PropertyDefinitions;
using LORRAVIA.UserInterface;
using RFCCollections;
using DisplayPropertyAttribute = LORRAVIA.DisplayPropertyAttribute;
using Path = Alphaleonis.Win32.Filesystem.Path;
using LORRAVIA.CSVControls;

namespace LORRAVIA
{
    
    /// <summary>
    /// This class generates a text based table based on the data in a project.
    /// The table is built by using GetColHeaders to specifiy the columns then calling GetCellValue to get the data
    /// for each cell. In the future it would be easier to design a class that would encapsulate the logic of 
    /// GetColHeaders/GetCellValue, because there are some issues with consistency between the two methods.
    /// </summary>
    public class PropertyDataTable<Property, Project> : InfoTable where Property : IRFCProperty where Project : ICAD3DProject, IStagedProject
    {
        /// <summary>
        /// The project that the properties are taken from
        /// </summary>
        protected Project project;

        /// <summary>
        /// The settings for the property overlay
        /// </summary>
        protected PropertyOverlaySettings settings;

        /// <summary>
        /// A specific property for which a table is desired. This allows an overlay for a single material/load to be generated
        /// </summary>
        protected IRFCProperty specificProperty;

        /// <summary>
        /// The default table margin
        /// </summary>
        protected const int DEFAULT_TABLE_MARGIN = 8;

        /// <summary>
        /// The default font size
        /// </summary>
        protected const double DEFAULT_FONT_SIZE = 8;

        /// <summary>
        /// Column headers longer than this are split over several lines
        /// </summary>
        public const int MAX_COL_HEADER_CHARS = 8;

        public PropertyDataTable(Project proj, PropertyOverlaySettings set)
            : base(0, 0)
        {
            initialize(proj, set, null);
        }

        public PropertyDataTable(Project proj)
            : base(0, 0)
        {
            initialize(proj, null, null);
        }

        public PropertyDataTable(Project proj, IRFCProperty propData)
            : base(0, 0)
        {
            initialize(proj, null, propData);
        }

        public void initialize(Project proj, PropertyOverlaySettings set, IRFCProperty propData)
        {
            project = proj;
            settings = set;
            specificProperty = propData;
            RebuildTable();
        }

        /// <summary>
        /// Note this is similar to the structure of GetCellValue(Property, LORRAVIAPropertyTree, string, IStagedProject) however
        /// the logic is redudant because the treeheader and cellvalues are not in sync with one another.
        /// </summary>
        /// <param name="property"></param>
        /// <param name="propertyTree">LORRAVIAPropertyTree that defines how to access the property information in the property object</param>
        /// <param name="header">The string that has been translated by GetStringForNode, a utility function for turning a class property into a named string</param>
        /// <returns></returns>
        public static string GetCellValue(IRFCProperty property, RFCPropertyTree propertyTree, string header, IStagedProject project)
        {
            IRFCProperty parentProperty = null;

            // parentProperty is set when the header is found inside a nested property node. The
            // value must then be read from that node's object, not from the top-level property.
            PropertyInfo propertyInfo = getPropertyInfo(propertyTree, property, header, project, ref parentProperty);
            if (propertyInfo == null)
            {
                return "";
            }

            if (parentProperty != null)
            {
                return GetCellValue(parentProperty, propertyInfo);
            }

            return GetCellValue(property, propertyInfo);
        }

        // A version of GetCellValue when only the property info is known
        public static string GetCellValue(IRFCProperty property, PropertyInfo pi)
        {
            Type type = pi.PropertyType;
            // Colour-typed properties skip straight to the member search below, which tries each
            // IRFCProperty held on this object in turn. The first non-null result wins.
            if (type != typeof (System.Windows.Media.Color))
            {
                if (type == typeof(PropertyData))
                {
                    return (pi.GetValue(property) as PropertyData)?.Name;
                }

                if (type == typeof(string))
                {
                    return pi.GetValue(property) as string;
                }

                if (type.IsEnum)
                {
                    return EnumViewConverter.GetEnumDescription((Enum) pi.GetValue(property));
                }

                if (type == typeof(bool))
                {
                    ComboPropertyAttribute comboAttribute = pi.GetCustomAttribute<ComboPropertyAttribute>();
                    var boolConverter = new BoolStringConverter();
                    if (comboAttribute == null)
                    {
                        return boolConverter.Convert(pi.GetValue(property), typeof(string), null, null) as string;
                    }

                    // The combo enum's second value is placed before its first in the converter
                    // parameter, so its description is used for one state of the bool and the
                    // first value's description for the other.
                    Array enumValues = comboAttribute.comboEnum.GetEnumValues();
                    string parameter = EnumViewConverter.GetEnumDescription((Enum) enumValues.GetValue(1)) + "|" +
                                       EnumViewConverter.GetEnumDescription((Enum) enumValues.GetValue(0));
                    return boolConverter.Convert(pi.GetValue(property), typeof(string), parameter, null) as string;
                }

                // A null LinearDirection falls through to the member search below instead of
                // returning here.
                if (type == typeof(LinearDirection))
                {
                    if (pi.GetValue(property) is LinearDirection direction)
                    {
                        return EnumViewConverter.GetEnumDescription(direction.DirectionType);
                    }
                }
                else if (type == typeof(StatsDistribution))
                {
                    return (pi.GetValue(property) as StatsDistribution)?.get_tooltip_string(true);
                }
                else if (pi.PropertyType == typeof(DynamicProperty<double>))
                {
                    // The value is read through reflection on the "data" member of
                    // DynamicProperty<double>. A provider of any other kind also falls through to
                    // the member search.
                    object data = pi.PropertyType.GetProperty("data").GetValue(pi.GetValue(property));
                    if (data is IStringProvidingDataProvider stringProvider)
                    {
                        return stringProvider.InfoString;
                    }

                    if (data is StandardProvider<double> standardProvider)
                    {
                        return standardProvider.Value.ToString();
                    }
                }
                else
                {
                    // Any failure while reading or formatting the value, including a null value,
                    // gives an empty cell.
                    try
                    {
                        return pi.GetValue(property).ToString();
                    }
                    catch (Exception)
                    {
                        return "";
                    }
                }
            }

            var members = property.GetType().GetMembers();
            if (members != null)
            {
                foreach (var memberInfo in members)
                {
                    IRFCProperty subProperty = null;
                    switch (memberInfo.MemberType)
                    {
                        case MemberTypes.Field:
                            // Members that are not IRFCProperty fail the cast and are treated as
                            // having no sub-property.
                            try
                            {
                                subProperty = (IRFCProperty) ((FieldInfo) memberInfo).GetValue(property);
                            }
                            catch (Exception e)
                            {
                                subProperty = null;
                            }

                            break;
                        case MemberTypes.Property:
                            try
                            {
                                subProperty = (IRFCProperty) ((PropertyInfo) memberInfo).GetValue(property);
                            }
                            catch (Exception e)
                            {
                                subProperty = null;
                            }

                            break;
                    }

                    if (subProperty != null)
                    {
                        // Recurses with the same PropertyInfo. On a sub-property of another type,
                        // GetValue throws and the catch above turns that into "".
                        string valueString = GetCellValue(subProperty, pi);
                        if (valueString != null)
                        {
                            return valueString;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the column headers of all properties used in the project
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public static List<string> GetColHeaders(Project project)
        {
            var headers = new List<string>();
            var usedProps = project.UsedProperties.OfType<Property>();
            if (!usedProps.Any())
            {
                // If no properties of this type are defined at all, this passes a null property,
                // and GetColHeaders then returns no headers for it.
                usedProps = new[] { project.GetPropertyList().OfType<Property>().FirstOrDefault() };
            }

            foreach (Property prop in usedProps)
            {
                headers.AddRange(GetColHeaders(project, prop));
            }

            return headers;
        }

        private void AddLabel(int row_index, int col_index, IRFCProperty property, PropertyInfo pi,
            InfoTableCellDrawParam draw_param)
        {
            if (col_index < 0)
            {
                return;
            }

            if (pi.PropertyType == typeof(Color))
            {
                // Colour cells always read a property named "Colour" on the object, not the
                // property that pi describes.
                var colourPi = property.GetType().GetProperty("Colour");
                if (colourPi != null)
                {
                    var colour = new SolidColorBrush((Color)colourPi.GetValue(property));
                    setColourBox(colour, row_index, col_index, draw_param);
                }
            }
            else
            {
                setLabel(GetCellValue(property, pi), row_index, col_index, draw_param);
            }
        }

        /// <summary>
        /// This method walks a typed tree, defined by the LORRAVIAPropertyTree, and attempts to find data to put at specific cells
        /// of the table, based on matching the string name of the header, called by GetStringforNode to the name of the header from
        /// GetCellValue()
        /// </summary>
        /// <param name="propertyTree"></param>
        /// <param name="property"></param>
        /// <param name="row_index"></param>
        /// <param name="draw_param"></param>
        /// <param name="columnHeaders"></param>
        protected void AddDataToGrid(RFCPropertyTree propertyTree, IRFCProperty property, int row_index, InfoTableCellDrawParam draw_param, List<string> columnHeaders)
        {
            RFCTreeNode node;
            for (node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    RFCPropertyNode pn = node as RFCPropertyNode;
                    if (pn != null)
                    {
                        DisplayPropertyAttribute attr = pn.nodeValue.GetType().GetCustomAttribute<DisplayPropertyAttribute>();
                        if (attr != null)
                        {
                            // Attribute columns are looked up by the bare displayString, but leaf
                            // columns use the unit-decorated string from GetStringForNode. The two
                            // lookups only meet when no unit is attached.
                            int setColIndex = columnHeaders.IndexOf(attr.displayString);
                            if (setColIndex >= 0)
                            {
                                PropertyInfo pi = pn.nodeValue.GetType().GetProperty(attr.displayString);
                                AddLabel(row_index, setColIndex, pn.nodeValue, pi, draw_param);
                            }
                        }

                        AddDataToGrid(propertyTree, pn.nodeValue, row_index, draw_param, columnHeaders);
                    }
                    else if (node is RFCIDNode)
                    {
                        // An ID branch node recurses on the same property, so its children are
                        // matched against that property's own members.
                        AddDataToGrid(propertyTree, property, row_index, draw_param, columnHeaders);
                    }
                }
                else
                {
                    RFCIDNode idn = node as RFCIDNode;
                    if (idn != null)
                    {
                        PropertyInfo pi = property.GetType().GetProperty(idn.nodeValue);
                        if (pi != null)
                        {
                            string nodeString = GetStringForNode(pi, project.GetUnits());
                            int setColIndex = columnHeaders.IndexOf(nodeString);
                            // IndexOf returns -1 for columns filtered out by the settings, and
                            // AddLabel ignores negative indexes.
                            AddLabel(row_index, setColIndex, property, pi, draw_param);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method calls a function to walk a tree of property definitions to figure out which columns need to be displayed
        /// based on the properties in the project. The columns are generated from the DisplayPropertyAttributes.
        /// </summary>
        /// <param name="propertyTree"></param>
        /// <param name="property"></param>
        /// <param name="colHeaders"></param>
        /// <param name="proj"></param>
        protected static void AddColumnHeadingsFromSubtree(RFCPropertyTree propertyTree, IRFCProperty property, List<string> colHeaders, IStagedProject proj)
        {
            // Headers repeated across properties are kept once, at their first position, so all
            // rows share one column per header.
            foreach (string header in GetColumnHeadings(propertyTree, property, proj))
            {
                if (!colHeaders.Contains(header))
                {
                    colHeaders.Add(header);
                }
            }
        }

        /// <summary>
        /// The function that walks the property trees to build the column headers. It matches the RFCIDNodes, which are 
        /// wrappers around the property objects, to the property definitions. DisplayProperties are defined directly
        /// on the property definitions as attributes. Since there are ways to break the sychronicity of these two functions:
        /// DynamicProperty.display attribute, DynamicProperty is a display property but we need the table to be built
        /// over its contents
        /// </summary>
        /// <param name="propertyTree"></param>
        /// <param name="property"></param>
        /// <param name="proj"></param>
        /// <returns></returns>
        private static List<string> GetColumnHeadings(RFCPropertyTree propertyTree, IRFCProperty property, IStagedProject proj)
        {
            var headers = new List<string>();
            Type propertyType = property.GetType();

            RFCTreeNode node;
            for (node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    RFCPropertyNode pn = node as RFCPropertyNode;
                    if (pn != null)
                    {
                        DisplayPropertyAttribute attr = pn.nodeValue.GetType().GetCustomAttribute<DisplayPropertyAttribute>();
                        if (attr != null)
                        {
                            headers.Add(attr.displayString);
                        }

                        headers.AddRange(GetColumnHeadings(propertyTree, pn.nodeValue, proj));
                    }
                    else if (node is RFCIDNode)
                    {
                        headers.AddRange(GetColumnHeadings(propertyTree, property, proj));
                    }
                }
                else
                {
                    RFCIDNode idn = node as RFCIDNode;
                    if (idn != null)
                    {
                        PropertyInfo pi = propertyType.GetProperty(idn.nodeValue);
                        if (pi != null)
                        {
                            headers.Add(GetStringForNode(pi, proj.GetUnits()));
                        }
                    }
                }
            }

            List<string> returnList = headers;
            return returnList;
        }

        /// <summary>
        /// This method generates the tabular format of a header string using a set of indentations defined by the displayProperty
        /// on the values of a class instance
        /// </summary>
        /// <param name="pi">The property to generate the text for</param>
        /// <param name="units">The units used for the unit string of the header</param>
        /// <returns></returns>
        public static string GetStringForNode(PropertyInfo pi, Units units)
        {
            DisplayPropertyAttribute dpa = pi.GetCustomAttribute<DisplayPropertyAttribute>();
            if (dpa != null)
            {
                return GenerateHeaderString(dpa, units, false);
            }

            return pi.Name;
        }

        /// <summary>
        /// Format the header name with proper unit string
        /// </summary>
        /// <param name="dAttribute"></param>
        /// <param name="units"></param>
        /// <param name="indentString"></param>
        /// <returns></returns>
        private static string GenerateHeaderString(DisplayPropertyAttribute dAttribute, Units units, bool indentString)
        {
            // The indentation is three spaces; every caller shown passes false, so no header is
            // indented.
            string headerString = (indentString) ? "   " : "";
            headerString += dAttribute.displayString;
            if (dAttribute.unitType != Unit.UnitType.UNITLESS)
            {
                string unitString = Units.GetStringWithUnit(" (%u)", dAttribute.unitType, units, "%u", Units.LabelLength.SHORT);
                headerString += unitString;
            }

            return headerString;
        }

        /// <summary>
        /// Splits at the first space, then recurses on both halves, so no line of a header longer
        /// than MAX_COL_HEADER_CHARS keeps a space. For example, "Unit Weight (kN/m3)" becomes
        /// "Unit\nWeight\n(kN/m3)". A word with no space is left whole even when it is longer than
        /// the limit.
        /// </summary>
        private static string FormatColumnHeadersRecursive(string colHeader)
        {
            int firstIndex = colHeader.IndexOf(' ');
            if (colHeader.Length <= MAX_COL_HEADER_CHARS || firstIndex < 0) return colHeader;

            string line1 = colHeader.Substring(0, firstIndex);
            string line2 = colHeader.Substring(firstIndex + 1);
            return FormatColumnHeadersRecursive(line1) + "\n" + FormatColumnHeadersRecursive(line2);
        }

        public static void FormatColumnHeaders(List<string> colHeaders)
        {
            for (int i = 0; i < colHeaders.Count; ++i)
            {
                string colHeader = FormatColumnHeadersRecursive(colHeaders[i]);
                colHeaders[i] = colHeader;
            }
        }

        public static List<string> GetColHeaders(IStagedProject project, IRFCProperty property, eRFCPropertyTreeFilters filter = eRFCPropertyTreeFilters.NONE)
        {
            var returnHeaders = new List<string>();
            // A null project or property gives an empty header list.
            if (project == null || property == null)
            {
                return returnHeaders;
            }

            RFCPropertyTree propertyTree = BuildLORRAVIAPropertyTree(project, property);
            propertyTree.SetFilter(filter);
            AddColumnHeadingsFromSubtree(propertyTree, property, returnHeaders, project);
            return returnHeaders;
        }

        private static RFCPropertyTree BuildLORRAVIAPropertyTree(IStagedProject project, IRFCProperty property)
        {
            RFCPropertyTree propertyTree;
            if (property is IRFCPropertyBuildTableSpecifically tableSpecific)
            {
                propertyTree = tableSpecific.buildTable(project);
            }
            else
            {
                propertyTree = property.buildTree(project);
            }

            return propertyTree;
        }

        /// <summary>
        /// This function walks the property tree to find the correct string matching the property header indicated.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="property"></param>
        /// <param name="header"></param>
        /// <returns></returns>
        private static PropertyInfo getPropertyInfo(RFCPropertyTree propertyTree, IRFCProperty property, string header, IStagedProject project, ref IRFCProperty parentProperty)
        {
            RFCTreeNode node;
            for (node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {
                    RFCPropertyNode pn = node as RFCPropertyNode;
                    if (pn != null)
                    {
                        DisplayPropertyAttribute attr = pn.nodeValue.GetType().GetCustomAttribute<DisplayPropertyAttribute>();

                        // Iterate over all of the properties on this node, if the displayString attribute works, then search children.
                        PropertyInfo pi;
                        if (attr != null)
                        {
                            pi = pn.nodeValue.GetType().GetProperty(attr.displayString);
                            // A display-attributed node matches only when its unit-formatted
                            // header equals the requested one exactly. Any change to
                            // GenerateHeaderString must be mirrored in the stored header strings.
                            if (pi != null && header == GetStringForNode(pi, project.GetUnits()))
                            {
                                parentProperty = pn.nodeValue;
                                return pi;
                            }
                        }

                        pi = getPropertyInfo(propertyTree, pn.nodeValue, header, project, ref parentProperty);
                        if (pi != null)
                        {
                            // Keeps the innermost node found during the recursion and does not
                            // overwrite it with outer ancestors.
                            parentProperty = (parentProperty == null) ? pn.nodeValue : parentProperty;
                            return pi;
                        }
                    }
                    else if (node is RFCIDNode)
                    {
                        PropertyInfo pi = getPropertyInfo(propertyTree, property, header, project, ref parentProperty);
                        if (pi != null)
                        {
                            return pi;
                        }
                    }
                }
                else
                {
                    RFCIDNode idn = node as RFCIDNode;
                    if (idn != null)
                    {
                        PropertyInfo pi = property.GetType().GetProperty(idn.nodeValue);
                        if (pi != null && GetStringForNode(pi, project.GetUnits()) == header)
                        {
                            return pi;
                        }
                    }
                }
            }

            // This is unusual: think this indicates an error because the PropertyInfo indicating the cell value was not found in the property tree
            return null;
        }

        public void RebuildTable()
        {
            var propertyTrees = new List<RFCPropertyTree>();//all property trees
            List<Property> usedProps = new List<Property>();//all used properties

            // If only a specific property (e.g. one particular material or load value as opposed to all material and load properties)
            if (specificProperty == null)
            {
                var filteredProps = project.UsedProperties.OfType<Property>();
                if (!filteredProps.Any())
                {
                    // When the project uses no property of this type, the first defined one stands
                    // in so the table still has one row. If none is defined, the array holds one
                    // null element.
                    filteredProps = new[] { project.GetPropertyList().OfType<Property>().FirstOrDefault() };
                }

                if (settings != null)
                {
                    foreach (Property prop in filteredProps)
                    {
                        bool enabled = false;
                        // A property with no matching row setting counts as disabled, so new
                        // properties stay hidden until the settings list them.
                        if (settings.PropRowSettings.Any(x => x.isPropDataSame(prop as PropertyData)))
                        {
                            enabled = settings.PropRowSettings.First(x => x.isPropDataSame(prop as PropertyData))
                                .Enabled;
                        }

                        if (enabled)
                        {
                            usedProps.Add(prop);
                        }
                    }
                }
                else
                {
                    usedProps = filteredProps.Where(p => p != null).ToList(); // Without overlay settings the table looks at the properties in general
                }
            }
            else
            {
                // A specific property bypasses the row settings, so the single-property overlay
                // shows that property even if its row is disabled in the overlay settings.
                usedProps.Add((Property) specificProperty);
            }

            // Generate the properties needed for each property tree given the used properties
            foreach (Property prop in usedProps)
            {
                var tree = BuildLORRAVIAPropertyTree(project, prop);
                // The filter is set before headers are collected, so the headers and the data walk
                // both see the same filtered nodes.
                tree.SetFilter(eRFCPropertyTreeFilters.PROPERTY_TABLE);
                propertyTrees.Add(tree);
            }

            // The drawparam of the titles and background color
            var drawParamTitles = new InfoTableCellDrawParam(ThemeControl.CurrentModeColorDictionary["ProgramAnnotationTableHeaderColor"],
                ThemeControl.CurrentModeColorDictionary["ProgramTextColor"],
                PropertyDataTable<Property, Project>.DEFAULT_TABLE_MARGIN, PropertyDataTable<Property, Project>.DEFAULT_FONT_SIZE,
                new FontFamily("Calibri"), FontWeights.Bold);

            var drawParamBody = new InfoTableCellDrawParam(ThemeControl.CurrentModeColorDictionary["ProgramTextBoxColor"],
                ThemeControl.CurrentModeColorDictionary["ProgramTextColor"],
                PropertyDataTable<Property, Project>.DEFAULT_TABLE_MARGIN, PropertyDataTable<Property, Project>.DEFAULT_FONT_SIZE,
                new FontFamily("Calibri"),
                FontWeights.Normal);

            // if The property overlay setting is set
            if (settings != null)
            {
                drawParamTitles = new InfoTableCellDrawParam(new SolidColorBrush(settings.HeaderColor),
                    new SolidColorBrush(settings.TableColor),
                    PropertyDataTable<Property, Project>.DEFAULT_TABLE_MARGIN, settings.FontSize, new FontFamily(settings.FontName),
                    FontWeights.Bold, settings.FontColor);

                drawParamBody = new InfoTableCellDrawParam(new SolidColorBrush(settings.BodyColor), new SolidColorBrush(settings.TableColor),
                    PropertyDataTable<Property, Project>.DEFAULT_TABLE_MARGIN, settings.FontSize, new FontFamily(settings.FontName), settings.Typeface.Weight, settings.FontColor, settings.Typeface.Style,
                    settings.Typeface.Stretch);
            }

            // The header string for each column
            var colHeaders = new List<string>();
            int i = 0;
            foreach (var prop in usedProps)
            {
                // propertyTrees and usedProps are filled in the same order, so index i pairs each
                // property with its own tree.
                AddColumnHeadingsFromSubtree(propertyTrees[i], prop, colHeaders, project);
                i++;
            }

            // initial colomun headers and setting data
            var filteredColHeaders = new List<string>();
            if (settings != null)
            {
                // Note: filtered column is dependent on list of columns that are filtered but the cell is not yet built
                // So calling getpropertydata is inaccurate and the filtered column is used instead
                foreach (string colHeader in colHeaders)
                {
                    // Columns with no matching column setting are dropped, the same as a disabled
                    // column. With settings present, the table can therefore end up with zero
                    // columns.
                    if (settings.PropColSettings.Any(x => x.ColName == colHeader)
                        && settings.PropColSettings.First(x => x.ColName == colHeader).Enabled)
                    {
                        filteredColHeaders.Add(colHeader);
                    }
                }
            }
            else
            {
                // The unfiltered list is shared here instead of copied, so FormatColumnHeaders
                // below also rewrites the entries of colHeaders.
                filteredColHeaders = colHeaders;
            }

            _num_rows = propertyTrees.Count + 1;
            _num_cols = filteredColHeaders.Count;
            _infoGrid = new List<List<InfoTableCell>>(_num_rows);

            // Save the grid size and number of rows
            for (int rowIndex = 0; rowIndex < _num_rows; ++rowIndex)
            {
                _infoGrid.Add(new List<InfoTableCell>(_num_cols));
                for (int colIndex = 0; colIndex < _num_cols; ++colIndex)
                {
                    _infoGrid[rowIndex].Add(new InfoTableCell());
                    // Every cell is filled with an empty body label first, so cells that no tree
                    // node maps to still get the body background.
                    this.setLabel("", rowIndex, colIndex, drawParamBody);
                }
            }

            // Actually adding data to the table
            int row_index = 1;
            i = 0;
            foreach (var prop in usedProps)
            {
                // The walk must start from the root because building the headers above moved each
                // tree's current node to its end.
                propertyTrees[i].SetRootNodeAsCurrent();
                AddDataToGrid(propertyTrees[i], prop, row_index, drawParamBody, filteredColHeaders);
                row_index++;
                i++;
            }

            int col_index = 0;
            // The headers are split into lines only after AddDataToGrid has run. Data lookup
            // matches on the unsplit strings, so moving this call earlier would leave every body
            // cell blank.
            FormatColumnHeaders(filteredColHeaders);
            foreach (string s in filteredColHeaders)
            {
                setLabel(s, 0, col_index, drawParamTitles);
                col_index++;
            }
        }
    }

    /// <summary>
    /// This class is required to print a Pore Water Pressure object to a .pwp file format
    /// </summary>
    public class PWPPointSetDataGridViewModel : GenericPlainPointsDataGridUserControlViewModel<InterpolationPoint>
    {
        private LORRAVIAInterpolation.Plane2DType plane_type;
        private Units _units;
        private PWPPointSetType function_type;
        private bool is3D;

        public PWPPointSetDataGridViewModel(Units units, Dictionary<string, Tuple<string, int, bool>> columns,
            DelayedObservableCollection<InterpolationPoint> data_points, string title, bool have_sets) :
            base(data_points, columns, title, have_sets,
                "Text files (*.txt, *.csv)|*.txt;*.csv|PWP Files (*.PWP, PWP3)|*.PWP;*.PWP3", false)
        {
            _units = units;
        }

        public override void LoadPointsFromFile(string file_name)
        {
            var columns = new List<string>();
            if (!is3D)
            {
                columns.Add(plane_type == LORRAVIAInterpolation.Plane2DType.XZ
                    ? "X (" + _units.length(Units.LabelLength.SHORT) + ")"
                    : "Y (" + _units.length(Units.LabelLength.SHORT) + ")");
            }
            else
            {
                columns.Add("X (" + _units.length(Units.LabelLength.SHORT) + ")");
                columns.Add("Y (" + _units.length(Units.LabelLength.SHORT) + ")");
            }

            // The name holds true for every case except a 3D file whose extension is ".pwp" in
            // any letter case. Only those files are read without a Z column.
            bool isPWP = !string.Equals(Path.GetExtension(file_name), ".pwp", StringComparison.OrdinalIgnoreCase) || !is3D;
            if (isPWP)
            {
                columns.Add("Z (" + _units.length(Units.LabelLength.SHORT) + ")");
            }

            // Any other point set type adds no value column, yet the loop still reads a value from
            // the file.
            switch (function_type)
            {
                case PWPPointSetType.PorePressure:
                    columns.Add("Pore Pressure (" + _units.pressure(Units.LabelLength.SHORT) + ")");
                    break;
                case PWPPointSetType.PressureHead:
                    columns.Add("Pore Head (" + _units.length(Units.LabelLength.SHORT) + ")");
                    break;
                case PWPPointSetType.TotalHead:
                    columns.Add("Total Head (" + _units.length(Units.LabelLength.SHORT) + ")");
                    break;
            }

            // The 1 is passed to the importer constructor together with the file and the expected
            // column titles.
            var window = new CSVControls.CSVImporterConstructor(file_name, 1, columns.ToArray());
            window.ValidationRules.Add(CSVImporterConstructor.DoubleOnlyRule);
            RFCApp.CurrentRFCApp.DialogLauncher.ShowDialog(window);
            // Cancelling the import dialog leaves the existing points untouched.
            if (!window.DialogResult)
            {
                return;
            }

            //Load a list of doubles from file[]
            var csvReader = new ReadCSVDataAsDoubleArray(file_name);
            csvReader.SetDelimiters(window.Delimiters);
            // Columns are passed in the order built above, which fixes the point[] index layout
            // used in the loop below.
            csvReader.AssignColumnByOrder(columns.Select(title => window.GetColumnIndex(title)).ToArray());
            csvReader.NumberOfLinesToSkip = window.RowsToSkip;

            using (var wait = new WaitCursor())
            {
                var points = new List<double[]>();
                csvReader.GetDataFromFile(points);
                var ppPoints = points;

                var newPPPointSet = base.points;
                // The existing points are cleared only after the file has been read, so a failed
                // read keeps them. Once the loop starts, they are replaced with the new points.
                newPPPointSet.Clear();
                foreach (var point in ppPoints)
                {
                    InterpolationPoint newPPPoint = new InterpolationPoint();
                    if (!is3D)
                    {
                        // For 2d definitions, the x or y coordinate are read from point[0] and point[1] is the z coord
                        newPPPoint.X = plane_type == LORRAVIAInterpolation.Plane2DType.XZ ? point[0] : newPPPoint.X;
                        newPPPoint.Y = plane_type == LORRAVIAInterpolation.Plane2DType.YZ ? point[0] : newPPPoint.Y;
                        if (isPWP)
                        {
                            newPPPoint.Z = point[1];
                        }

                        // In 2D the value always sits at index 2, because isPWP is always true
                        // when is3D is false.
                        newPPPoint.CommonValue = point[2];
                    }
                    else
                    {
                        newPPPoint.X = point[0];
                        newPPPoint.Y = point[1];
                        if (isPWP)
                        {
                            newPPPoint.Z = point[2];
                        }

                        newPPPoint.CommonValue = isPWP ? point[3] : point[2];
                    }

                    newPPPointSet.Add(newPPPoint);
                }
            }
        }

        /// <summary>
        /// Must be called before LoadPointsFromFile, because the column layout and the way each
        /// point is parsed both depend on these values.
        /// </summary>
        public void UpdateFunctionParameters(bool is_3d, PWPPointSetType type, LORRAVIAInterpolation.Plane2DType plane)
        {
            is3D = is_3d;
            function_type = type;
            plane_type = plane;
        }
    }
}
