// Stand-in for devDept.Eyeshot.BackgroundSettings (outside library not served by any registry): a viewport background as plain state.
using System.Drawing;

namespace devDept.Eyeshot
{

    public class BackgroundSettings
    {
        public BackgroundSettings()
        {
            StyleMode = backgroundStyleType.Solid;
            TopColor = Color.White;
            IntermediateColor = Color.White;
            BottomColor = Color.White;
            IntermediateColorPosition = 0.5;
        }

        public BackgroundSettings(backgroundStyleType styleMode, Color topColor, Color intermediateColor, Color bottomColor, double intermediateColorPosition, Image image)
        {
            StyleMode = styleMode;
            TopColor = topColor;
            IntermediateColor = intermediateColor;
            BottomColor = bottomColor;
            IntermediateColorPosition = intermediateColorPosition;
            Image = image;
        }

        public BackgroundSettings(backgroundStyleType styleMode, Color topColor, Color intermediateColor, Color bottomColor, double intermediateColorPosition, Image image, colorThemeType colorTheme, double colorThemeAmount)
            : this(styleMode, topColor, intermediateColor, bottomColor, intermediateColorPosition, image)
        {
            ColorTheme = colorTheme;
            ColorThemeAmount = colorThemeAmount;
        }

        public backgroundStyleType StyleMode { get; set; }

        public Color TopColor { get; set; }

        public Color IntermediateColor { get; set; }

        public Color BottomColor { get; set; }

        public double IntermediateColorPosition { get; set; }

        public Image Image { get; set; }

        public colorThemeType ColorTheme { get; set; }

        public double ColorThemeAmount { get; set; }
    }
}
