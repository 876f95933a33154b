/*
 * Display settings for drawn entities, bound through property change notifications. The abstract
 * base holds the default-colour flag and the node type the settings belong to, and supplies an
 * empty XML conversion and a property tree with only a root. PolyDisplaySettings adds line colour,
 * thickness and a vertex label flag, copies them in copy_settings and Clone, and lists thickness
 * and colour in its property tree.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class EntityDisplaySettings : PropertyChangedRaiser, IXMLConvertible, IRFCProperty, ICloneable, ICopyableSettings
    {
        public abstract object Clone();

        /// <summary>
        /// Settings start with isDefaultColors true; nodeType is set only here, since its setter is
        /// private.
        /// </summary>
        protected EntityDisplaySettings(Type nodeType_ = null)
        {
            isDefaultColors = true;
            nodeType = nodeType_;
        }

        public bool isDefaultColors { get; set; }
        public Type nodeType { get; private set; }


        /// <summary>
        /// Copies only the shared flag; the subclass override calls this first and then copies its
        /// own settings.
        /// </summary>
        public virtual void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            isDefaultColors = other.isDefaultColors;
        }

        public virtual void restore_defaults()
        {
            isDefaultColors = true;
        }

        /// <summary>
        /// The base conversions do nothing: fromXML reads nothing and toXML returns the element
        /// unchanged.
        /// </summary>
        public virtual void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
        }

        public virtual XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            return xElement;
        }

        /// <summary>
        /// The base tree holds only the root for this object; the subclass adds its property nodes
        /// to it.
        /// </summary>
        public virtual RFCPropertyTree buildTree(IStagedProject a)
        {
            var treeRoot = new RFCPropertyTree(this);
            return treeRoot;
        }
    }

    public class PolyDisplaySettings : EntityDisplaySettings
    {
        /// <summary>
        /// Defaults are black lines of thickness 1 with vertex labels off.
        /// </summary>
        public PolyDisplaySettings(Type nodeType) : base(nodeType)
        {
            lineColor = Colors.Black;
            lineThickness = 1;
        }

        public override object Clone()
        {
            // The copy keeps nodeType and then takes every setting, including isDefaultColors,
            // through copy_settings.
            var newPolyDisp = new PolyDisplaySettings(nodeType);
            newPolyDisp.copy_settings(this);
            return newPolyDisp;
        }

        public override void copy_settings(object otherObj)
        {
            var other = otherObj as EntityDisplaySettings;
            base.copy_settings(other);
            // Line settings are copied only from another PolyDisplaySettings; any other settings
            // type passes on just the base flag.
            var otherPoly = other as PolyDisplaySettings;
            if (otherPoly != null)
            {
                lineColor = otherPoly.lineColor;
                lineThickness = otherPoly.lineThickness;
                showVertexLabels = otherPoly.showVertexLabels;
            }
        }

        #region Line Colour
        protected Color _lineColor;

        /// <summary>
        /// The colour to display the line.
        /// </summary>
        [DisplayProperty("Line Colour", "lineColor")]
        public Color lineColor
        {
            get { return _lineColor; }
            set {
                // PropertyChanged is raised only on a real change, so assigning the same colour
                // sends no notification.
                if (value != _lineColor) {
                    _lineColor = value;
                    RaisePropertyChanged("lineColor");
                }
            }
        }
        #endregion

        #region Line Thickness
        protected double _lineThickness;

        /// <summary>
        /// The thickness to display the line.
        /// </summary>
        [DisplayProperty("Line Thickness", "[0,inf)")]
        [SpinnerProperty()]
        public double lineThickness
        {
            get { return _lineThickness; }
            set {
                // The range is only declared on the attribute; the setter stores any value that
                // differs from the current one.
                if (_lineThickness != value) {
                    _lineThickness = value;
                    RaisePropertyChanged("lineThickness");
                }
            }
        }
        #endregion

        #region Show Vertex Labels
        protected bool _showVertexLabels;

        [DisplayProperty("Show Vertex Labels", "showVertexLabels")]
        public bool showVertexLabels
        {
            get { return _showVertexLabels; }
            set {
                if (_showVertexLabels != value) {
                    _showVertexLabels = value;
                    RaisePropertyChanged("showVertexLabels");
                }
            }
        }
        #endregion

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var treeRoot = base.buildTree(proj);
            // The tree lists thickness and then colour.
            treeRoot?.AddNodeToRoot("lineThickness");
            treeRoot?.AddNodeToRoot("lineColor");
            return treeRoot;
        }
    }
}
