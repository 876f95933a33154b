/*
 * Base property data for water surfaces. It holds a role subtype and a borehole flag, saves and
 * loads both as XML, supplies a cycling default colour palette and picks an icon from the role.
 */
using LORRAVIA;
using System.Windows.Media;

using devDept.Geometry;

namespace LORRAVIA
{
    public class WaterSurfaceData : PropertyData
    {
        public bool is_borehole_setting = false;
        public const string WATER_SURFACE_STRING = "Water Surface";

        /// <summary>
        /// Compared against CAD3DGraph role constants to choose the icon.
        /// </summary>
        public string role_sub_type { get; set; }

        public WaterSurfaceData(string name, Color colour, string role_sub_type = "Water Table")
            : base(name, colour, WATER_SURFACE_STRING)
        {
            this.FileLabel = WATER_SURFACE_STRING;
            this.role_sub_type = role_sub_type;
        }

        /// <summary>
        /// Takes name, colour, property type and role subtype from w; Clone relies on this
        /// constructor.
        /// </summary>
        public WaterSurfaceData(WaterSurfaceData w) : base(w.Name, w.Colour, w.PropertyType)
        {
            this.FileLabel = WATER_SURFACE_STRING;

            this.role_sub_type = w.role_sub_type;
        }

        /// <summary>
        /// Parameterless form: empty name, opaque black, and the CAD3DGraph water-table role
        /// constant.
        /// </summary>
        public WaterSurfaceData()
            : base("", Color.FromArgb(255, 0, 0, 0), WATER_SURFACE_STRING)
        {
            this.FileLabel = WATER_SURFACE_STRING;
            role_sub_type = CAD3DGraph.WATERTABLE_ROLE;
        }

        public override void copyProperties(PropertyData other)
        {
            // Other property types are ignored.
            if (!(other is WaterSurfaceData)) return;
            WaterSurfaceData input = other as WaterSurfaceData;
            is_borehole_setting = input.is_borehole_setting;
            role_sub_type = input.role_sub_type;
        }

        public override object Clone()
        {
            return new WaterSurfaceData(this);
        }

        public override void fromXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xWaterData, xDoc);


            // Missing items keep the current values as their defaults.
            is_borehole_setting = xWaterData.Item("is_borehole_setting", is_borehole_setting);
            role_sub_type = xWaterData.Item("role_sub_type", role_sub_type);
        }


        public override XObjectElement toXML(XObjectElement xWaterData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xWaterData, xDoc);

            xWaterData.Item("is_borehole_setting", is_borehole_setting);
            xWaterData.Item("role_sub_type", role_sub_type);

            return xWaterData;
        }

        /// <summary>
        /// Palette used by both getDefaultColor overloads.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[] { 
            Color.FromArgb(255, 50, 215, 213),
            Color.FromArgb(255, 54, 50, 215),  
            Color.FromArgb(255, 0, 114, 255), 
            Color.FromArgb(255, 19, 36, 126), 
        };

        public static Color getDefaultColor()
        {
            return _DEFAULT_COLOURS[0];
        }

        public static Color getDefaultColor(int indx)
        {
            // The index wraps by the palette length of four; for example, 5 gives the second
            // colour.
            return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
        }

        public override string GetContextIndependentIconPath()
        {
            // PIEZOSURFACE_ROLE and DRAWDOWNSURFACE_ROLE share one icon. Any other role, including
            // null, gets the null icon.
            if (role_sub_type == CAD3DGraph.WATERTABLE_ROLE)
                return "/ScientificComputing;component/Icons/Groundwater/water_surface.ico";
            else if (role_sub_type == CAD3DGraph.PIEZOSURFACE_ROLE)
                return "/ScientificComputing;component/Icons/Groundwater/add_water_surface.ico";
            else if (role_sub_type == CAD3DGraph.DRAWDOWNSURFACE_ROLE)
                return "/ScientificComputing;component/Icons/Groundwater/add_water_surface.ico";
            else
                return "/ScientificComputing;component/Icons/null.ico";
        }

    }
}
