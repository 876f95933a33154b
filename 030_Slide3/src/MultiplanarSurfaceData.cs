/*
 * Describes a multiplanar surface property: a name and colour held by the base class, plus a
 * material ID, an offset and an active flag. Copies are made through the copy constructor or
 * copyProperties. Persistence writes these three values under fixed keys after the base XML. A
 * palette of three default colours is cycled for new surfaces.
 */
using LORRAVIA;
using System.Windows.Media;
namespace Slide3
{
    public class MultiplanarSurfaceData : PropertyData
    {
        public const string MULTIPLANAR_SURFACE_STRING = "Multiplanar Surface";

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 102, 0, 0),
            Color.FromArgb(255, 153, 0, 0),
            Color.FromArgb(255, 204, 0, 0)
        };

        public MultiplanarSurfaceData(string name, Color colour, string mat_id, double offset, bool is_active): base(name, colour, MULTIPLANAR_SURFACE_STRING)
        {
            FileLabel = MULTIPLANAR_SURFACE_STRING;
            MaterialID = mat_id;
            Offset = offset;
            _isActive = is_active;
        }
        public MultiplanarSurfaceData(MultiplanarSurfaceData w) : base(w.Name, w.Colour, w.PropertyType)
        {
            FileLabel = MULTIPLANAR_SURFACE_STRING;
            this.MaterialID = w.MaterialID;
            this.Offset = w.Offset;
            this._isActive = w.IsActive;
        }
        /// <summary>
        /// Each constructor sets Offset and _isActive, so the field initializers below are always
        /// replaced. This one gives an empty material, offset 1, active true and opaque black.
        /// </summary>
        public MultiplanarSurfaceData() : base("", System.Windows.Media.Color.FromArgb(255, 0, 0, 0), MULTIPLANAR_SURFACE_STRING)
        {
            FileLabel = MULTIPLANAR_SURFACE_STRING;
            MaterialID = "";
            Offset = 1;
            _isActive = true;        
        }

        public override void copyProperties(LORRAVIA.PropertyData other)
        {
            // A property of any other type is ignored. Only the three surface values are copied,
            // not the base name or colour.
            if (other is not MultiplanarSurfaceData)
                return;
            MultiplanarSurfaceData o = other as MultiplanarSurfaceData;
            MaterialID = o.MaterialID;
            Offset = o.Offset;
            _isActive = o._isActive;
        }

        public override object Clone()
        {
            return new MultiplanarSurfaceData(this);
        }

        public override void fromXML(LORRAVIA.XObjectElement xData, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            // The base values are read first, then MaterialID, Offset and IsActive, each falling
            // back to the value the object already holds.
            base.fromXML(xData, xDoc);
            MaterialID = xData.Item("MaterialID", MaterialID);
            Offset = xData.Item("Offset", Offset);
            _isActive = xData.Item("IsActive", _isActive);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The keys MaterialID, Offset and IsActive have to match the ones fromXML reads for a
            // round trip.
            base.toXML(xData, xDoc);
            xData.Item("MaterialID", this.MaterialID);
            xData.Item("Offset", this.Offset);
            xData.Item("IsActive", this._isActive);
            return xData;
        }

        public string MaterialID { get; set; }
        private double _offset = 0;
        public double Offset
        {
            get { return _offset; }
            // Raises the notification on every assignment, even when the value is unchanged.
            set { _offset = value; this.RaisePropertyChanged("Offset"); }
        }
        public static System.Windows.Media.Color getDefaultColor()
        {
            return _DEFAULT_COLOURS[0];
        }
        public static System.Windows.Media.Color getDefaultColor(int indx)
        {
            // The index wraps around the three colours: index 4 gives 4 % 3 = 1, the second
            // colour. The index must be non-negative, because a negative remainder falls outside
            // the array.
            return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
        }
        private bool _isActive = false;
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; this.RaisePropertyChanged("IsActive"); }
        }

        public override string GetContextIndependentIconPath()
        {
            return "/ScientificComputing;component/Icons/mag_glass.ico";
        }
    }
}
