/*
 * Converts the cameras of a wrapped viewport layout to and from a tree of SceneSettings, so a view
 * configuration can be saved and restored. GetSceneSettings builds a root node that carries the
 * layout's type name and one child per viewport named "Camera n". Each child holds the camera's
 * writable primitive, decimal and string properties, all its enum properties as name strings, the
 * viewport pixel size in orthographic mode, and child nodes for Location, Target, Rotation and
 * Frame built by the static Get...SceneSettings helpers. ApplySettings walks the same shape back,
 * matching camera nodes to viewports by position and rebuilding structured values with the
 * Set...FromSceneSettings helpers.
 */
using System;
using System.Linq;
using System.Reflection;
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using Scenes;

namespace Eyeshot3DView
{
    /// <summary>
    /// Viewportlayout View Model for configuration to be used on scene
    /// </summary>
    public class RFCViewportLayoutVM : ISceneSettingsApplier
    {
        /// <summary>
        /// The layout whose viewports' cameras are read and written; it is set once in the
        /// constructor.
        /// </summary>
        private LORRAVIAViewportLayout wrappedViewportLayout;

        public RFCViewportLayoutVM(LORRAVIAViewportLayout rfcViewportLayout)
        {
            wrappedViewportLayout = rfcViewportLayout;
        }

        /// <summary>
        /// Uses Reflection to get public object attributes for scene configuration usage
        /// </summary>
        public SceneSettings GetSceneSettings()
        {
            SceneSettings sceneSettings = new SceneSettings();
            sceneSettings.Name = wrappedViewportLayout.Name;
            // The full type name stored here is what ApplySettings compares against before it
            // accepts a settings tree.
            sceneSettings.objectTypeName = wrappedViewportLayout.GetType().ToString();
            sceneSettings.assemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            // Numbering starts at 1, so the first viewport produces "Camera 1".
            int i = 1;
            foreach(Viewport viewport in wrappedViewportLayout.Viewports)
            {
                SceneSettings cameraSetting = new SceneSettings();
                cameraSetting.Name = "Camera " + i;
                // This is the short runtime type name. ApplySettings treats a node as a camera
                // only when this name equals the name of Camera itself.
                cameraSetting.objectTypeName = viewport.Camera.GetType().Name;
                foreach(PropertyInfo attribute in viewport.Camera.GetType().GetProperties())
                {
                    // Only writable primitive, decimal or string properties are stored as raw
                    // boxed values. Points, quaternions and sizes are stored as child nodes
                    // further down instead.
                    if ((attribute.PropertyType.IsPrimitive || attribute.PropertyType == typeof(decimal) || attribute.PropertyType == typeof(string))
                        && attribute.CanWrite)
                    {
                        cameraSetting.settings.Add(Tuple.Create(attribute.Name, attribute.GetValue(viewport.Camera)));
                    }
                    else if (attribute.PropertyType.IsEnum)
                    {
                        // The value is turned into its name, for example "Orthographic", so that
                        // ApplySettings can parse it back with Enum.Parse.
                        object enum_value = attribute.GetValue(viewport.Camera).ToString();
                        cameraSetting.settings.Add(Tuple.Create(attribute.Name, enum_value));
                    }
                    
                }
                // In orthographic mode the viewport pixel size is saved too, boxed as ints.
                // ApplySettings uses it to rescale ZoomFactor when the target viewport has a
                // different size.
                if(viewport.Camera.ProjectionMode.Equals(projectionType.Orthographic))
                {
                    cameraSetting.settings.Add(Tuple.Create("Height", (object)viewport.Size.Height));
                    cameraSetting.settings.Add(Tuple.Create("Width", (object)viewport.Size.Width));
                }
                
                cameraSetting.childSettings.Add(GetPoint3DSceneSettings("Location", viewport.Camera.Location));
                cameraSetting.childSettings.Add(GetPoint3DSceneSettings("Target", viewport.Camera.Target));
                cameraSetting.childSettings.Add(GetQuaternionSceneSettings("Rotation", viewport.Camera.Rotation));
                cameraSetting.childSettings.Add(GetSize2DSceneSettings("Frame", viewport.Camera.Frame));
                
                sceneSettings.childSettings.Add(cameraSetting);
                i++;
            }
            return sceneSettings;
        }


        /// <summary>
        /// Applies settings based on user input to the viewportlayout object
        /// </summary>
        /// <param name="sceneSettings">Scene Settings based of scene configuration parameters input by the user</param>
        public void ApplySettings(SceneSettings sceneSettings)
        {
            // A settings tree saved from any other object type is ignored without making changes.
            if(!sceneSettings.objectTypeName.Equals(typeof(LORRAVIAViewportLayout).ToString()))
            {
                return;
            }

            try
            {
                // i indexes the next viewport and advances only on camera nodes, so the nth camera
                // node is applied to the nth viewport.
                int i = 0;
                foreach (SceneSettings childSetting in sceneSettings.childSettings)
                {
                    if (childSetting.objectTypeName.Equals(typeof(Camera).Name))
                    {
                        Viewport vp = wrappedViewportLayout.Viewports[i];
                        PropertyInfo[] attributes = vp.Camera.GetType().GetProperties();
                        foreach (Tuple<string, object> setting in childSetting.settings)
                        {
                            // Enums were saved as strings and are parsed back to their enum here.
                            // Read-only enums were saved too, and are skipped.
                            PropertyInfo enumAttribute = attributes.FirstOrDefault(x => x.Name.Equals(setting.Item1));
                            if (enumAttribute != null && enumAttribute.PropertyType.IsEnum)
                            {
                                if (enumAttribute.CanWrite)
                                {
                                    enumAttribute.SetValue(vp.Camera, Enum.Parse(enumAttribute.PropertyType, setting.Item2.ToString()));
                                }
                            }
                            else if(setting.Item1.Equals("Height") || setting.Item1.Equals("Width"))
                            {
                                // Height and Width are read only by the ZoomFactor branch below,
                                // so they are never assigned to the camera directly.
                                continue;
                            }
                            else if(setting.Item1.Equals("ZoomFactor") && vp.Camera.ProjectionMode == projectionType.Orthographic)
                            {
                                // The unboxing casts need ZoomFactor stored as a double and
                                // Width/Height stored as ints, which is how GetSceneSettings
                                // writes them. Any other boxed type throws, and the catch ends the
                                // apply.
                                double zoom = (double)setting.Item2;
                                // If either saved size is missing, the saved zoom is not applied
                                // at all.
                                if (childSetting.settings.Any(x => x.Item1.Equals("Height")) && childSetting.settings.Any(x => x.Item1.Equals("Width")))
                                {
                                    double UVsred_viewport_width = (int)childSetting.settings.First(x => x.Item1.Equals("Width")).Item2;
                                    double UVsred_viewport_height = (int)childSetting.settings.First(x => x.Item1.Equals("Height")).Item2;
                                    // Example: saved zoom 2 at 800x600, current viewport 400x400.
                                    // width_ratio is 0.5, so zoom becomes 1. The saved height
                                    // scales to 300, so height_ratio is 400/300 and the final
                                    // ZoomFactor is about 1.33. For a current size of 400x300, the
                                    // final value is 1.
                                    double width_ratio = (double)(vp.Size.Width) / (double)(UVsred_viewport_width);
                                    vp.Camera.ZoomFactor = zoom * width_ratio;
                                    zoom = zoom * width_ratio;
                                    //For viewports that match aspect ratio, the zoom factors should be the same. If it's not then thay may be off by a tad
                                    UVsred_viewport_height = (int)(UVsred_viewport_height * width_ratio);
                                    double height_ratio = (double)(vp.Size.Height) / (double)(UVsred_viewport_height);
                                    vp.Camera.ZoomFactor = (zoom * height_ratio);
                                }

                            }
                            else
                            {
                                // Every other name has to match a camera property. First throws
                                // when none matches, and SetValue throws when the boxed type does
                                // not fit; both cases end the apply through the catch.
                                attributes.First(x => x.Name.Equals(setting.Item1))
                                 .SetValue(vp.Camera, setting.Item2);
                            }
                        }
                        // Only Rotation, Target and Frame nodes are matched here. A Location node
                        // is applied only inside the Rotation branch.
                        foreach(SceneSettings childSetting2 in childSetting.childSettings)
                        {
                            if(childSetting2.Name.Equals("Rotation"))
                            {
                                // Location is assigned right after Rotation. This means a saved
                                // Location has no effect unless a Rotation node is also present.
                                vp.Camera.Rotation = SetQuaternionFromSceneSettings(childSetting2);

                                if (childSetting.childSettings.Any(x => x.Name.Equals("Location")))
                                {
                                    vp.Camera.Location = SetPoint3DFromSceneSettings(
                                        childSetting.childSettings.First(x => x.Name.Equals("Location")));
                                }
                            }
                            else if(childSetting2.Name.Equals("Target"))
                            {
                                vp.Camera.Target = SetPoint3DFromSceneSettings(childSetting2);
                            }
                            else if(childSetting2.Name.Equals("Frame"))
                            {
                                vp.Camera.Frame = SetSize2DFromSceneSettings(childSetting2);
                            }
                        }
                        i++;
                    }
                }
                return;
            }
            catch(Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Flattens a point into X, Y and Z entries, the names and boxed values that
        /// SetPoint3DFromSceneSettings reads back with double casts.
        /// </summary>
        public static SceneSettings GetPoint3DSceneSettings(string name, Point3D point3D)
        {
            return new SceneSettings()
            {
                Name = name,
                objectTypeName = typeof(Point3D).Name,
                settings = {
                    Tuple.Create("X", (object)point3D.X),
                    Tuple.Create("Y", (object)point3D.Y),
                    Tuple.Create("Z", (object)point3D.Z) }
            };
        }

        /// <summary>
        /// Stores all four quaternion components under X, Y, Z and W, mirroring
        /// SetQuaternionFromSceneSettings.
        /// </summary>
        public static SceneSettings GetQuaternionSceneSettings(string name, Quaternion quaternion)
        {
            return new SceneSettings()
            {
                Name = name,
                objectTypeName = typeof(Quaternion).Name,
                settings = {
                    Tuple.Create("X", (object)quaternion.X),
                    Tuple.Create("Y", (object)quaternion.Y),
                    Tuple.Create("Z", (object)quaternion.Z),
                    Tuple.Create("W", (object)quaternion.W) }
            };
        }

        /// <summary>
        /// Stores the two Size2D components under the names X and Y, which
        /// SetSize2DFromSceneSettings reads back.
        /// </summary>
        public static SceneSettings GetSize2DSceneSettings(string name, Size2D size2D)
        {
            return new SceneSettings()
            {
                Name = name,
                objectTypeName = typeof(Size2D).Name,
                settings = {
                    Tuple.Create("X", (object)size2D.X),
                    Tuple.Create("Y", (object)size2D.Y) }
            };
        }

        /// <summary>
        /// Each coordinate is looked up by name. A missing entry makes First throw, and a value
        /// that is not a boxed double makes the cast throw.
        /// </summary>
        public static Point3D SetPoint3DFromSceneSettings(SceneSettings Point3DSetting)
        {
            double x = (double)Point3DSetting.settings.First(s => s.Item1.Equals("X")).Item2;
            double y = (double)Point3DSetting.settings.First(s => s.Item1.Equals("Y")).Item2;
            double z = (double)Point3DSetting.settings.First(s => s.Item1.Equals("Z")).Item2;
            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Needs all four entries present as boxed doubles, otherwise it throws the same way as the
        /// Point3D reader.
        /// </summary>
        public static Quaternion SetQuaternionFromSceneSettings(SceneSettings QuaternionSetting)
        {
            double x = (double)QuaternionSetting.settings.First(s => s.Item1.Equals("X")).Item2;
            double y = (double)QuaternionSetting.settings.First(s => s.Item1.Equals("Y")).Item2;
            double z = (double)QuaternionSetting.settings.First(s => s.Item1.Equals("Z")).Item2;
            double w = (double)QuaternionSetting.settings.First(s => s.Item1.Equals("W")).Item2;

            return new Quaternion(x, y, z, w);
        }

        /// <summary>
        /// Reads the X and Y entries written by GetSize2DSceneSettings; a missing or non-double
        /// entry throws.
        /// </summary>
        public static Size2D SetSize2DFromSceneSettings(SceneSettings Point2DSetting)
        {
            double x = (double)Point2DSetting.settings.First(s => s.Item1.Equals("X")).Item2;
            double y = (double)Point2DSetting.settings.First(s => s.Item1.Equals("Y")).Item2;

            return new Size2D(x, y);
        }
    }
}
