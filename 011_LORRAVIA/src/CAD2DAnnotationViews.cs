/*
 * Supplies the view classes that draw annotation nodes in the 2D CAD view. Each view's constructor
 * calls ConstructEntity, which adds one entity built from the node's polyline, the node, the view
 * context and the display settings, and then calls ViewedEntities.ForceNotification. The text box
 * and property table views also subscribe to the node's PropertyChanged event and raise
 * ViewedGeometryChanged for the property names they handle. The property table view builds a grid
 * of strings from the node's property trees by reflection. Row 0 holds the column headings and
 * each later row holds the values of one property.
 */
using SimpleDXF;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.ComponentModel;


namespace LORRAVIA
{
    #region Annotation Polylines    
    public class AnnotationDimAngleNodeView : CAD2DAnnotationNodeView {

        public AnnotationDimAngleNodeView(AnnotationDimAngleNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        /// <summary>
        /// Runs from this class's constructor body after the base constructor has finished, so
        /// members set up by the base class can be read here. The entity receives the node's own
        /// Polyline and does not copy it.
        /// </summary>
        protected override void ConstructEntity() {
            ViewedEntities.Add(new AnnotationDimAngleEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }      
    }

    /// <summary>
    /// Follows the same construction pattern as the angle view, differing only in the entity type
    /// it adds.
    /// </summary>
    public class AnnotationDimRatioNodeView : CAD2DAnnotationNodeView {
        public AnnotationDimRatioNodeView(AnnotationDimRatioNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationDimRatioEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationArrowNodeView : CAD2DAnnotationNodeView {
        public AnnotationArrowNodeView(AnnotationArrowNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationArrowEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationLineNodeView : CAD2DAnnotationNodeView {
        public AnnotationLineNodeView(AnnotationLineNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationLineEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationMeasureNodeView : CAD2DAnnotationNodeView {
        public AnnotationMeasureNodeView(AnnotationMeasureNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationMeasureEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationCircleNodeView : CAD2DAnnotationNodeView {

        public AnnotationCircleNodeView(AnnotationCircleNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationCircleEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationRectangleNodeView : CAD2DAnnotationNodeView {
        public AnnotationRectangleNodeView(AnnotationRectangleNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationRectangleEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }

    public class AnnotationAxesNodeView : CAD2DAnnotationNodeView {
        public AnnotationAxesNodeView(AnnotationAxesNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationAxesEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }
    #endregion

    #region Annotation Images
    public class AnnotationImageNodeView : CAD2DAnnotationNodeView {

        public AnnotationImageNodeView(AnnotationImageNode node, CAD2DViewContext context) : base(node, context) { ConstructEntity(); }

        protected override void ConstructEntity()
        {
            ViewedEntities.Add(new AnnotationImageEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
    }
    #endregion

    #region Annotation TextBoxes
    public class AnnotationTextBoxNodeView : CAD2DAnnotationNodeView {
        /// <summary>
        /// The handler is attached before ConstructEntity runs, so changes raised while the entity
        /// is being built also reach OnNodePropertyChanged.
        /// </summary>
        public AnnotationTextBoxNodeView(AnnotationTextBoxNode node, CAD2DViewContext context) : base(node, context) {
            node.PropertyChanged += OnNodePropertyChanged;
            ConstructEntity();
        }

        #region Entity creation
        protected override void ConstructEntity() {
            ViewedEntities.Add(new AnnotationTextBoxEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings));
            ViewedEntities.ForceNotification();
        }
        #endregion

        /// <summary>
        /// Only autoScale and input_text changes raise ViewedGeometryChanged, and every other
        /// property name is ignored. The existing entity is kept and is not rebuilt here.
        /// </summary>
        protected void OnNodePropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName == nameof(AnnotationTextBoxNode.autoScale) || args.PropertyName ==nameof(AnnotationTextBoxNode.input_text)) {
                ViewedGeometryChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// WPF's FindResource throws ResourceReferenceKeyNotFoundException when the key is missing,
        /// and the as-cast yields null when the resource is not a UICommandModel. Either way the
        /// edit command is left out. When the edit command is present, it comes before the base
        /// class's commands.
        /// </summary>
        public override IEnumerable<UICommandModel> GetExtraCommandsForPropertiesPane() {
            List<UICommandModel> extracommands = new List<UICommandModel>();
            try {
                UICommandModel EditLabelCommand = Application.Current.FindResource("EditAnnotationTextUICommand") as UICommandModel;
                if (EditLabelCommand != null) {
                    extracommands.Add(EditLabelCommand);
                }
            }
            catch (ResourceReferenceKeyNotFoundException) {
                //Do nothing if command not defined
            }
            extracommands.AddRange(base.GetExtraCommandsForPropertiesPane());
            return extracommands;
        }
    }
    #endregion

    #region Annotation Tables
    public class AnnotationPropertyTableNodeView : CAD2DAnnotationNodeView {
        /// <summary>
        /// Holds the table as rows of cell strings, where row 0 is the headings and row r (r ≥ 1)
        /// is the r-th displayed property. It stays null until RebuildTable gets non-null lists
        /// from the node.
        /// </summary>
        private List<List<string>> _infoGrid;

        public AnnotationPropertyTableNodeView(AnnotationPropertyTableNode node, CAD2DViewContext context) : base(node, context) {
            node.PropertyChanged += OnNodePropertyChanged;
            ConstructEntity();
        }

        protected override void ConstructEntity() {
            AnnotationPropertyTableEntity tableEntity = new AnnotationPropertyTableEntity(AnnotationPolyNode.Polyline, AnnotationPolyNode, CAD2DViewContext, entDisplaySettings);
            // The grid is built here only on first use, and later rebuilds come through
            // OnNodePropertyChanged. If RebuildTable returns early, _infoGrid is still null when
            // it is passed to SetGridData.
            if (_infoGrid == null) {
                RebuildTable();
            }
            tableEntity.SetGridData(_infoGrid);
            ViewedEntities.Add(tableEntity);

            ViewedEntities.ForceNotification();
        }

        protected void OnNodePropertyChanged(object sender, PropertyChangedEventArgs args) {

            // Rebuilds the grid and passes it to the entity at index 0, which is the one
            // ConstructEntity added. The ?. skips the update if that slot does not hold a table
            // entity.
            if (args.PropertyName == nameof(AnnotationPropertyTableNode.rebuiltTable)) {
                RebuildTable();
                (ViewedEntities[0] as AnnotationPropertyTableEntity)?.SetGridData(_infoGrid);

                ViewedGeometryChanged?.Invoke(this);
            }
        }


        /// <summary>
        /// Merges headings in the order first seen and drops repeats. For example, colHeaders
        /// ["A","B"] and subtree headings ["B","C"] give ["A","B","C"].
        /// </summary>
        static void AddColumnHeadingsFromSubtree(RFCPropertyTree propertyTree, IRFCProperty property, List<string> colHeaders, IStagedProject proj) {
            foreach (string s in GetColumnHeadings(propertyTree, property, proj)) {
                if (!colHeaders.Contains(s)) {
                    colHeaders.Add(s);
                }
            }
        }
        /// <summary>
        /// Walks the tree from its current position: first into the subtree, then across siblings,
        /// and the recursive calls advance the same tree state. A branch property node adds its
        /// value type's DisplayProperty string and then recurses into that value. A branch ID node
        /// recurses with the same property. A leaf ID node names a property of the outer object,
        /// and its heading comes from GetStringForNode. The result may contain duplicates, which
        /// the caller removes. proj is dereferenced only at leaf ID nodes whose property exists.
        /// </summary>
        static List<string> GetColumnHeadings(RFCPropertyTree propertyTree, IRFCProperty property, IStagedProject proj) {
            List<string> colHeads = new List<string>();
            System.Type propertytype = property.GetType();

            for (RFCTreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode()) {
                if (propertyTree.IsCurrentNodeBranch()) {
                    RFCPropertyNode p = node as RFCPropertyNode;
                    if (p != null) {
                        DisplayPropertyAttribute dpa = p.nodeValue.GetType().GetCustomAttribute<DisplayPropertyAttribute>();
                        if (dpa != null) {
                            colHeads.Add(dpa.displayString);
                        }
                        colHeads.AddRange(GetColumnHeadings(propertyTree, p.nodeValue, proj));
                    }
                    else if (node is RFCIDNode) {
                        colHeads.AddRange(GetColumnHeadings(propertyTree, property, proj));
                    }
                }
                else {
                    RFCIDNode a = node as RFCIDNode;
                    if (a != null) {
                        var pi = propertytype.GetProperty(a.nodeValue);
                        if (pi != null) {
                            colHeads.Add(GetStringForNode(pi, proj.GetUnits()));
                        }
                    }
                }
            }
            return colHeads;
        }
        /// <summary>
        /// Uses the DisplayProperty attribute's text and unit suffix when the attribute is present.
        /// Otherwise it uses the CLR property name.
        /// </summary>
        static string GetStringForNode(System.Reflection.PropertyInfo pi, Units units) {
            DisplayPropertyAttribute dp = pi.GetCustomAttribute<DisplayPropertyAttribute>();
            if (dp != null) {
                return GenerateHeaderString(dp, units);
            }
            else {
                if (pi.Name == "Colour")
                    return pi.Name;
                else
                    return pi.Name;
            }
        }
        /// <summary>
        /// The suffix is added only for unit-bearing types. In that case, the text
        /// Units.GetStringWithUnit builds from the pattern " (%u)" for the attribute's unit type
        /// and the given units is appended to displayString.
        /// </summary>
        static string GenerateHeaderString(DisplayPropertyAttribute dAttribute, Units units) {
            string str = dAttribute.displayString;
            if (dAttribute.unitType != Unit.UnitType.UNITLESS) {
                string unitName = Units.GetStringWithUnit(" (%u)", dAttribute.unitType, units);
                str += unitName;
            }

            return str;
        }

        /// <summary>
        /// A negative column, which is IndexOf's result for an unmatched heading, writes nothing.
        /// For a Color-typed property, the value is read from the object's "Colour" property rather
        /// than from pi, and is formatted with WPF Color.ToString. Any other property is formatted
        /// by LORRAVIAPropertyGenerator.
        /// </summary>
        void AddLabel(int row_index, int col_index, IRFCProperty property, System.Reflection.PropertyInfo pi) {
            if (col_index < 0) {
                return;
            }

            if (pi.PropertyType == typeof(System.Windows.Media.Color)) {
                var pmfaCol = property.GetType().GetProperty("Colour");
                if (pmfaCol != null) {
                    setLabel(((Color)pmfaCol.GetValue(property)).ToString(), row_index, col_index);
                }
                return;
            }

            setLabel(LORRAVIAPropertyGenerator.GetValueStringForNode(pi, property), row_index, col_index);
            return;
        }
        /// <summary>
        /// Writes outside the grid, including any write made while the grid has fewer rows or
        /// columns than expected, are ignored rather than thrown.
        /// </summary>
        void setLabel(string str, int row, int col) {
            if (row < 0 || row >= _infoGrid.Count) {
                return;
            }
            if (col < 0 || col >= _infoGrid[row].Count) {
                return;
            }
            _infoGrid[row][col] = str;
        }

        /// <summary>
        /// Repeats the traversal of GetColumnHeadings so that each value is found at the point
        /// where its heading was produced, and is placed in the column whose text matches. Leaf
        /// headings are rebuilt here with CAD2DViewContext.Units, so the match succeeds only when
        /// the string equals the one built from the project units.
        /// </summary>
        void AddDataToGrid(RFCPropertyTree propertyTree, IRFCProperty property, int row_index, List<string> columnHeaders) {
            for (RFCTreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode()) {
                if (propertyTree.IsCurrentNodeBranch()) {
                    RFCPropertyNode p = node as RFCPropertyNode;
                    if (p != null) {
                        DisplayPropertyAttribute dpa = p.nodeValue.GetType().GetCustomAttribute<DisplayPropertyAttribute>();
                        if (dpa != null) {
                            int col_index = columnHeaders.IndexOf(dpa.displayString);
                            if (col_index >= 0) {
                                var pi = p.nodeValue.GetType().GetProperty(dpa.displayString);
                                if (pi != null) {
                                    AddLabel(row_index, col_index, property, pi);
                                }
                            }
                        }
                        AddDataToGrid(propertyTree, p.nodeValue, row_index, columnHeaders);
                    }
                    else if (node is RFCIDNode) {
                        AddDataToGrid(propertyTree, property, row_index, columnHeaders);
                    }
                }
                else {
                    RFCIDNode id = node as RFCIDNode;
                    if (id != null) {
                        var pi = property.GetType().GetProperty(id.nodeValue);
                        if (pi != null) {
                            string s = GetStringForNode(pi, CAD2DViewContext.Units);
                            {
                                int col_index = columnHeaders.IndexOf(s);
                                AddLabel(row_index, col_index, property, pi);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// propertiesToDisplay and propertyTrees are paired by index, so the tree list needs at
        /// least as many entries as the property list. For example, with 2 properties and headings
        /// ["Name","Colour"], the grid has 3 rows and 2 columns: row 0 holds the headings, rows 1
        /// and 2 hold the values, and any cell with no value stays "".
        /// </summary>
        void RebuildTable() {
            List<IRFCProperty> propertiesToDisplay = (Node as AnnotationPropertyTableNode)?.PropertiesToDisplay();
            List<RFCPropertyTree> propertyTrees = (Node as AnnotationPropertyTableNode)?.PropertyTrees();
            if (propertyTrees == null || propertiesToDisplay == null) {
                return;
            }
            List<string> columnHeadings = new List<string>();
            int i = 0;
            foreach (IRFCProperty property in propertiesToDisplay) {
                AddColumnHeadingsFromSubtree(propertyTrees[i], property, columnHeadings, StageContext?.StagedProject);
                i++;
            }

            int rows = propertyTrees.Count + 1; //heading plus property rows
            int cols = columnHeadings.Count;

            _infoGrid = new List<List<string>>(rows);
            for (int r = 0; r < rows; r++) {
                _infoGrid.Add(new List<string>(cols));
                for (int c = 0; c < cols; c++) {
                    _infoGrid[r].Add("");
                }
            }

            int row_index = 1;
            int j = 0;
            foreach (IRFCProperty property in propertiesToDisplay) {
                // Resets the tree's position before the data walk, because the heading pass above
                // moved through the same tree.
                propertyTrees[j].SetRootNodeAsCurrent();
                AddDataToGrid(propertyTrees[j], property, row_index, columnHeadings);
                row_index++;
                j++;
            }

            // The headings are written last into row 0, after the value rows have been filled.
            int col_index = 0;
            foreach (string s in columnHeadings) {
                setLabel(s, 0, col_index);
                col_index++;
            }
        }
    }
    #endregion
}
