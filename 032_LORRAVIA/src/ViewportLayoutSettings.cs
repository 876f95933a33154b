/*
 * Stores one named viewport arrangement: a grid layout, the camera view of each of up to
 * MaximumViewportCount viewports, and four boolean flags per viewport. Each setter compares first
 * and raises Changed only when a value actually differs, so listeners see no repeats. Properties
 * marked with SceneAttribute expose the layout as bytes and the per-viewport data as lists for the
 * reflection-based helper returned by Applier. Their setters push values back through set_view and
 * set_viewport_property, so those writes raise Changed too.
 */
using Dallatix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Windows;
using DevExpress.Xpf.Charts;
using Eyeshot3DView;
using DevExpress.Xpf.Grid;
using System.Dynamic;
using devDept.Eyeshot;
using MathNet.Numerics.Distributions;


namespace LORRAVIA
{
    public class ViewportLayoutSettings : Scenes.IHasSceneSettings
    {
        /// <summary>
        /// Sets the length of the view array and of every flag array, so get_viewport_count always
        /// returns this value whatever the grid layout holds.
        /// </summary>
        public const int MaximumViewportCount = 5;

        public enum View
        {
            [DescriptionWithFileLabel("Perspective", "perspective")] Perspective,
            [DescriptionWithFileLabel("Top", "top")] Top,
            [DescriptionWithFileLabel("Bottom", "bottom")] Bottom,
            [DescriptionWithFileLabel("Left", "left")] Left,
            [DescriptionWithFileLabel("Right", "right")] Right,
            [DescriptionWithFileLabel("Front", "front")] Front,
            [DescriptionWithFileLabel("Back", "back")] Back,
        }

        public enum ViewportProperty
        {
            Orthographic,
            RotationEnabled,
            ZoomLocked,
            ShowLegend,
        }

        /// <summary>
        /// Creates a new helper wrapping this instance on every access.
        /// </summary>
        public Scenes.ISceneSettingsApplier Applier
        {
            get { return new Scenes.ReflectionSceneAttributeHelper<ViewportLayoutSettings>(this, false); }
        }

        public static ViewportLayoutSettings Default()
        {
            return _create_default_settings();
        }

        /// <summary>
        /// The default holds a 1-by-1 grid with one item set through set_item. Views and flags keep
        /// their zero defaults, which are Perspective and false.
        /// </summary>
        private static ViewportLayoutSettings _create_default_settings()
        {
            ViewportLayoutSettings settings = new ViewportLayoutSettings
            {
                layout = new Render.GridLayout(1, 1),
            };
            settings.layout.set_item(0, 0, 0, 1, 1);

            return settings;
        }

        public event EventHandler Changed;

        [Scenes.SceneAttribute(true)]
        public string ID
        {
            get { return _ID; }
            set
            {
                if (_ID != value)
                {
                    _ID = value;
                    _on_changed();
                }
            }
        }

        [Scenes.SceneAttribute(true)]
        public string display_name
        {
            get { return _display_name; }
            set
            {
                if (_display_name != value)
                {
                    _display_name = value;
                    _on_changed();
                }
            }
        }

        public Render.GridLayout layout
        {
            get { return _layout; }
            set
            {
                if (_layout != value)
                {
                    _layout = value;
                    _on_changed();
                }
            }
        }

        [Scenes.SceneAttribute(true)]
        public byte[] layoutSceneHelper
        {
            // Null when no layout is set. The setter deserializes into the existing layout object,
            // ignores the bytes when there is none, and raises no Changed itself.
            get { return _layout?.serialize(); }
            set { _layout?.deserialize(value); }
        }

        [Scenes.SceneAttribute(true)]
        public List<View> viewsSceneHelper
        {
            get { return _views.ToList(); }
            set
            {
                // value must hold at least get_viewport_count() entries; extra entries are
                // ignored, and Changed fires once per view that differs.
                for (int i = 0; i < get_viewport_count(); ++i)
                {
                    set_view(i, value[i]);
                }
            }
        }

        [Scenes.SceneAttribute(true)]
        public List<Tuple<ViewportProperty, bool[]>> per_viewport_properties_SceneHelper
        {
            // The tuples hold the stored arrays themselves, not copies, so writing into them
            // changes these settings without raising Changed.
            get
            {
                var list = new List<Tuple<ViewportProperty, bool[]>>();

                foreach (var keyValue in _per_viewport_properties)
                {
                    var tuple = Tuple.Create(keyValue.Key, keyValue.Value);
                    list.Add(tuple);
                }

                return list;
            }
            set
            {
                // Flags missing from value keep their current values; each supplied array must
                // have at least get_viewport_count() entries.
                foreach (var prop in value)
                {
                    for (int i = 0; i < get_viewport_count(); ++i)
                    {
                        set_viewport_property(prop.Item1, i, prop.Item2[i]);
                    }
                }
            }
        }

        /// <summary>
        /// viewport_index must be below MaximumViewportCount. All four flag keys exist from
        /// construction, and copy_from re-creates the keys present in the source.
        /// </summary>
        public void set_viewport_property(ViewportProperty property, int viewport_index, bool value)
        {
            if (_per_viewport_properties[property][viewport_index] == value)
            {
                return;
            }

            _per_viewport_properties[property][viewport_index] = value;
            _on_changed();
        }

        public bool get_viewport_property(ViewportProperty property, int viewport_index)
        {
            return _per_viewport_properties[property][viewport_index];
        }

        public void set_view(int viewport_index, View value)
        {
            if (_views[viewport_index] == value)
            {
                return;
            }

            _views[viewport_index] = value;
            _on_changed();
        }

        public View get_view(int viewport_index)
        {
            return _views[viewport_index];
        }

        public int get_viewport_count()
        {
            return _views.Length;
        }

        /// <summary>
        /// The copy carries the same ID as the source and none of its Changed subscribers.
        /// </summary>
        public ViewportLayoutSettings duplicate()
        {
            ViewportLayoutSettings settings = new ViewportLayoutSettings();
            settings.copy_from(this);
            return settings;
        }

        /// <summary>
        /// Arrays are copied element by element, so later edits to either object do not affect the
        /// other. Changed may fire several times: once for each of the three setters whose value
        /// differs, and once more at the end.
        /// </summary>
        public void copy_from(ViewportLayoutSettings other)
        {
            layout = other.layout.duplicate();
            display_name = other.display_name;
            ID = other.ID;

            _per_viewport_properties.Clear();
            foreach (var v in other._per_viewport_properties)
            {
                _per_viewport_properties[v.Key] = new bool[v.Value.Length];
                Array.Copy(v.Value, _per_viewport_properties[v.Key], v.Value.Length);
            }
            _views = other._views.ToArray();

            _on_changed();
        }

        private void _on_changed()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private Render.GridLayout _layout;
        /// <summary>
        /// Each new instance gets a fresh GUID string; copy_from overwrites it with the source's
        /// ID.
        /// </summary>
        private string _ID = Guid.NewGuid().ToString();
        private string _display_name = string.Empty;
        private View[] _views = new View[MaximumViewportCount];
        private Dictionary<ViewportProperty, bool[]> _per_viewport_properties = new Dictionary<ViewportProperty, bool[]>
        {
            { ViewportProperty.Orthographic, new bool[MaximumViewportCount] },
            { ViewportProperty.RotationEnabled, new bool[MaximumViewportCount] },
            { ViewportProperty.ZoomLocked, new bool[MaximumViewportCount] },
            { ViewportProperty.ShowLegend, new bool[MaximumViewportCount] },
        };
    }
}
