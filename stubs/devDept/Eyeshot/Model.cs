// Stand-in for devDept.Eyeshot.Model (outside library not served by any registry): the 3D viewport control.
// It holds the scene and its display settings as plain state; nothing is drawn and no work unit runs on screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class Model : Environment
    {
        public Model()
        {
            DefaultMaterial = new Material("Default");
            Light1 = new LightSettings();
            Light2 = new LightSettings();
            Light3 = new LightSettings();
            Light4 = new LightSettings();
            Light5 = new LightSettings();
            Light6 = new LightSettings();
            Light7 = new LightSettings();
            Light8 = new LightSettings();
            Rendered = new DisplayModeSettingsRendered(true);
            Shaded = new DisplayModeSettingsShaded();
            ClippingPlane1 = new ClippingPlane();
            ObjectManipulator = new ObjectManipulator();
        }

        #region Display settings

        public displayType DisplayMode { get; set; } = displayType.Rendered;

        public DisplayModeSettingsFlat Flat { get; } = new DisplayModeSettingsFlat();

        public DisplayModeSettingsHiddenLines HiddenLines { get; } = new DisplayModeSettingsHiddenLines();

        public bool AskForHardwareAcceleration { get; set; }

        public waitCursorType WaitCursorMode { get; set; }

        public DisplayModeSettingsRendered Rendered { get; set; }

        public DisplayModeSettingsShaded Shaded { get; set; }

        public Material DefaultMaterial { get; set; }

        public Color DefaultColor { get; set; } = Color.Gray;

        public bool AccurateTransparency { get; set; }

        public Color SelectionColor { get; set; } = Color.Yellow;

        public selectionFilterType SelectionFilterMode { get; set; } = selectionFilterType.NotSet;

        public float SelectionLineWeightScaleFactor { get; set; } = 1f;

        public int PickBoxSize { get; set; } = 5;

        public LightSettings Light1 { get; set; }

        public LightSettings Light2 { get; set; }

        public LightSettings Light3 { get; set; }

        public LightSettings Light4 { get; set; }

        public LightSettings Light5 { get; set; }

        public LightSettings Light6 { get; set; }

        public LightSettings Light7 { get; set; }

        public LightSettings Light8 { get; set; }

        public ClippingPlane ClippingPlane1 { get; }

        public ObjectManipulator ObjectManipulator { get; }

        #endregion
    }
}
