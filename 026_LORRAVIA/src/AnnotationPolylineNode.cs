/*
 * Node classes that tie an annotation type and its display settings to a Polyline2D.
 * AnnotationPolylineNode holds the shared state and passes the enum description of the type to its
 * base. Most subclasses add nothing but their own class; the image node adds a file location, and
 * the text box node adds text and a scaling flag. The property table node listens to its project
 * for PropertyLibrary changes. It keeps the library entries of one exact type, with a property
 * tree for each, and DisconnectListeners must be called to drop that subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Base for every annotation node here. displaySettings can only be replaced from inside this
    /// class or its subclasses.
    /// </summary>
    public class AnnotationPolylineNode : Polyline2DNode
    {
        public eAnnotationType annotation_type { get; set; }
        public AnnotationDisplaySettings displaySettings { get; protected set; }

        /// <summary>
        /// Leaves annotation_type at its default value and displaySettings null. Being protected,
        /// it can only be reached from subclasses.
        /// </summary>
        protected AnnotationPolylineNode() { }

        /// <summary>
        /// The base Polyline2DNode receives the text from
        /// EnumViewConverter.GetEnumDescription(type), not the enum member's name, as its second
        /// argument.
        /// </summary>
        public AnnotationPolylineNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, EnumViewConverter.GetEnumDescription(type), stagedProject)
        {
            annotation_type = type;
            // The settings object is stored by reference, not copied, so changes made through it
            // are seen by anyone else holding the same instance.
            displaySettings = dispSettings;
        }
    }


    /// <summary>
    /// The dimension, arrow, line, measure, rectangle, circle and axes node classes that follow add
    /// no members. Each only forwards its arguments, so its class, together with annotation_type,
    /// is what tells the kinds apart.
    /// </summary>
    public class AnnotationDimLengthNode : AnnotationPolylineNode
    {
        protected AnnotationDimLengthNode() { }

        public AnnotationDimLengthNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationDimXNode : AnnotationPolylineNode
    {
        protected AnnotationDimXNode() { }

        public AnnotationDimXNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationDimYNode : AnnotationPolylineNode
    {
        protected AnnotationDimYNode() { }
        public AnnotationDimYNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationDimAngleNode : AnnotationPolylineNode
    {
        protected AnnotationDimAngleNode() { }
        public AnnotationDimAngleNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationDimRatioNode : AnnotationPolylineNode
    {
        protected AnnotationDimRatioNode() { }

        public AnnotationDimRatioNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationArrowNode : AnnotationPolylineNode
    {
        protected AnnotationArrowNode() { }

        public AnnotationArrowNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationLineNode : AnnotationPolylineNode
    {
        protected AnnotationLineNode() { }

        public AnnotationLineNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationMeasureNode : AnnotationPolylineNode
    {
        protected AnnotationMeasureNode() { }

        public AnnotationMeasureNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationRectangleNode : AnnotationPolylineNode
    {
        protected AnnotationRectangleNode() { }

        public AnnotationRectangleNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationCircleNode : AnnotationPolylineNode
    {
        protected AnnotationCircleNode() { }

        public AnnotationCircleNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationAxesNode : AnnotationPolylineNode
    {
        protected AnnotationAxesNode() { }

        public AnnotationAxesNode(Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
        }
    }


    public class AnnotationImageNode : AnnotationPolylineNode
    {
        private string _fileLocation;
        /// <summary>
        /// Notifies only when the path string actually differs.
        /// </summary>
        public string fileLocation { get => _fileLocation; set { if (_fileLocation != value) { _fileLocation = value; RaisePropertyChanged(nameof(fileLocation)); } } }
        public AnnotationImageNode(string filename, Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
            fileLocation = filename;
        }

        protected AnnotationImageNode() { }
    }


    public class AnnotationTextBoxNode : AnnotationPolylineNode
    {
        private bool _autoScale;
        public bool autoScale { get => _autoScale; set { if (_autoScale != value) { _autoScale = value; RaisePropertyChanged(nameof(autoScale)); } } }

        private string _input_text;
        public string input_text { get => _input_text; set { if (_input_text != value) { _input_text = value; RaisePropertyChanged(nameof(input_text)); } } }

        /// <summary>
        /// Both values go through their setters, so each raises a notification during construction
        /// only when it differs from the field default. For example, null text raises nothing for
        /// input_text.
        /// </summary>
        public AnnotationTextBoxNode(string text, bool autoScale_, Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
            input_text = text;
            autoScale = autoScale_;
        }

        protected AnnotationTextBoxNode() { }
    }


    /// <summary>
    /// Shows the project library entries whose runtime type equals a given type, and rebuilds them
    /// whenever the project's PropertyLibrary changes.
    /// </summary>
    public class AnnotationPropertyTableNode : AnnotationPolylineNode
    {
        private bool _autoScale;
        private bool _rebuiltTable;
        private List<PropertyData> _propertyList;
        /// <summary>
        /// Exact runtime type of the library entries to show. It is fixed at construction.
        /// </summary>
        private readonly Type propertyTableType;
        /// <summary>
        /// Created once and refilled in place by RecreatePropertiesList, so the list returned by
        /// PropertyTrees stays the same object across rebuilds.
        /// </summary>
        private List<RFCPropertyTree> _propertyTrees = new List<RFCPropertyTree>();

        public AnnotationPropertyTableNode(Type propertyTableType_, bool autoScale_, Polyline2D polyline, eAnnotationType type, IStagedProject stagedProject, AnnotationDisplaySettings dispSettings) : base(polyline, type, stagedProject, dispSettings)
        {
            autoScale = autoScale_;
            propertyTableType = propertyTableType_;

            // Only an IPropertyProject gives the node a library to read. When the project is not
            // one, cad2DProj stays null, no handler is attached and the property list ends up
            // null.
            cad2DProj = stagedProject as IPropertyProject;
            if (cad2DProj != null)
                (cad2DProj as CAD2DProject).PropertyChangedExtended += AnnotationPropertyTableNode_PropertyChangedExtended;

            // The first build runs here so the list and trees exist before any caller asks for
            // them.
            RecreatePropertiesList();
        }

        private void AnnotationPropertyTableNode_PropertyChangedExtended(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Rebuilds only when the changed property is PropertyLibrary. Other project changes
            // are ignored.
            if (args.PropertyName == nameof(IPropertyProject.PropertyLibrary))
                RecreatePropertiesList();
        }

        /// <summary>
        /// The project's event holds a delegate to this node, so without this call the node stays
        /// referenced and keeps rebuilding on library changes after it is discarded.
        /// </summary>
        public override void DisconnectListeners()
        {
            base.DisconnectListeners();

            if (cad2DProj != null)
                (cad2DProj as CAD2DProject).PropertyChangedExtended -= AnnotationPropertyTableNode_PropertyChangedExtended;
        }

        protected AnnotationPropertyTableNode() { }

        public bool autoScale { get => _autoScale; set { if (_autoScale != value) { _autoScale = value; RaisePropertyChanged(nameof(autoScale)); } } }
        /// <summary>
        /// Unlike the other setters, this one has no equality check. Assigning true when it is
        /// already true still raises a notification, so every rebuild is signalled.
        /// </summary>
        public bool rebuiltTable { get => _rebuiltTable; set { _rebuiltTable = value; RaisePropertyChanged(nameof(rebuiltTable)); } }

        protected IPropertyProject cad2DProj { get; set; }

        /// <summary>
        /// Casts each stored entry to IRFCProperty into a new list, so the caller gets a copy. An
        /// entry that is not an IRFCProperty throws InvalidCastException.
        /// </summary>
        public List<IRFCProperty> PropertiesToDisplay()
        {
            return _propertyList.Cast<IRFCProperty>().ToList();
        }

        /// <summary>
        /// Returns the internal list itself. RecreatePropertiesList clears and refills it, so a
        /// caller holding it sees the contents change after a library update.
        /// </summary>
        public List<RFCPropertyTree> PropertyTrees()
        {
            return _propertyTrees;
        }

        private void RecreatePropertiesList()
        {
            // The match uses GetType() == propertyTableType, so subclasses of that type are left
            // out. For example, a library of three entries, two of exactly that type, yields two
            // entries and two trees. With no property project, the list is null.
            _propertyList = cad2DProj?.PropertyLibrary.Where(x => x.GetType() == propertyTableType).ToList();

            _propertyTrees.Clear();
            // The empty-list fallback makes the loop run zero times when there is no project, so
            // the trees stay empty.
            foreach (var p in _propertyList ?? new List<PropertyData>())
            {
                RFCPropertyTree tree = (p as IRFCProperty).buildTree(cad2DProj as IStagedProject);
                tree.SetFilter(eRFCPropertyTreeFilters.TESTINGONLY);
                _propertyTrees.Add(tree);
            }

            // Set last, after the list and trees are complete, so a listener reacting to the
            // notification reads the rebuilt contents.
            rebuiltTable = true;
        }
    }
}
