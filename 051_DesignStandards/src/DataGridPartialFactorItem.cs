/*
 * Describes one row of a partial factor grid: either a header row made from a title alone, or a
 * factor row with a value, an icon path and whether the factor multiplies or divides. Two
 * read-only properties derive display data from that state: the path of the operation icon, and an
 * image decoded from IconPath.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Linq;
using System.Windows.Media;

namespace DesignStandards
{
    public class DataGridPartialFactorItem : PropertyChangedRaiser
    {
        public const string NULL_ICON = "/ScientificComputing;component/Icons/null.ico";
        public string Title { get; set; }
        public double Value { get; set; }
        public string IconPath { get; set; }
        public bool IsMultiply { get; set; }
        public string MultiplyDivideIconPath
        {
            get
            {
                // Header rows show the null icon whatever IsMultiply holds.
                if (IsHeader)
                {
                    return NULL_ICON;
                }
                if (IsMultiply == false) { return "/ScientificComputing;component/Icons/divide.ico"; }
                return "/ScientificComputing;component/Icons/multiply.ico";
            }
        }
        public bool IsHeader { get; set; }

        public ImageSource IconSource
        {
            get
            {
                // The icon is decoded again on every read of this property.
                var listImageBitmap = IconControl.getBitmapDecoder(IconPath);
                var listFrame = listImageBitmap.Frames.FirstOrDefault(f => f.Width == 24 || f.Width == 32);
                if (listFrame == null)
                {
                    // When there is no 24 or 32 wide frame, the narrowest frame is used; for
                    // example, frames of 16 and 48 give the 16 one.
                    listFrame = listImageBitmap.Frames.OrderBy(f => f.Width).First();
                }

                return listFrame;
            }
        }

        public DataGridPartialFactorItem(string title, double value, string iconPath, bool isMultiply)
        {
            Title = title;
            Value = value;
            IconPath = iconPath;
            IsHeader = false;
            IsMultiply = isMultiply;
        }

        public DataGridPartialFactorItem(string title)
        {
            Title = title;
            Value = 0.0;
            IconPath = NULL_ICON;
            IsHeader = true;
            IsMultiply = true;
        }
    }
}
