// Stand-in for devDept.Eyeshot.DisplayModeSettingsRendered (outside library not served by any registry): the rendered display mode's settings as plain state.
using System.Drawing;
using devDept.Graphics;

namespace devDept.Eyeshot
{

    public class DisplayModeSettingsRendered
    {
        public DisplayModeSettingsRendered(bool showEdges)
        {
            ShowEdges = showEdges;
            EdgeColorMethod = edgeColorMethodType.SingleColor;
            EdgeColor = Color.Black;
            EdgeThickness = 1f;
            SilhouetteThickness = 2f;
        }

        public DisplayModeSettingsRendered(bool showEdges, edgeColorMethodType edgeColorMethod, Color edgeColor, float edgeThickness, float silhouetteThickness,
            silhouettesDrawingType silhouettesDrawingMode = silhouettesDrawingType.LastFrame, bool planarReflections = false, shadowType shadowMode = shadowType.None,
            Bitmap environmentMap = null, bool showInternalWires = false, bool showEnvironmentMap = false, float planarReflectionsIntensity = 0f,
            realisticShadowQualityType realisticShadowQuality = realisticShadowQualityType.Default)
        {
            ShowEdges = showEdges;
            EdgeColorMethod = edgeColorMethod;
            EdgeColor = edgeColor;
            EdgeThickness = edgeThickness;
            SilhouetteThickness = silhouetteThickness;
            SilhouettesDrawingMode = silhouettesDrawingMode;
            PlanarReflections = planarReflections;
            ShadowMode = shadowMode;
            EnvironmentMap = environmentMap;
            ShowInternalWires = showInternalWires;
            ShowEnvironmentMap = showEnvironmentMap;
            PlanarReflectionsIntensity = planarReflectionsIntensity;
            RealisticShadowQuality = realisticShadowQuality;
        }

        public bool ShowEdges { get; set; }

        public edgeColorMethodType EdgeColorMethod { get; set; }

        public Color EdgeColor { get; set; }

        public float EdgeThickness { get; set; }

        public float SilhouetteThickness { get; set; }

        public silhouettesDrawingType SilhouettesDrawingMode { get; set; }

        public bool PlanarReflections { get; set; }

        public shadowType ShadowMode { get; set; }

        public Bitmap EnvironmentMap { get; set; }

        public bool ShowInternalWires { get; set; }

        public bool ShowEnvironmentMap { get; set; }

        public float PlanarReflectionsIntensity { get; set; }

        public realisticShadowQualityType RealisticShadowQuality { get; set; }
    }
}
