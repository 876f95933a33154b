/*
 * Holds the display settings for study-region nodes (a stipple pattern, a line weight and a
 * colour) and two geometry-node types that each own one SSRSettings instance. The two node classes
 * are built the same way and differ only in the tag appended to NodeType and in their FileLabel.
 * Each exposes Pattern, LineWeight and Colour as pass-throughs to its Settings object. GetNewNode
 * produces a fresh node that carries over the name, the graph and the clean entity.
 */
using System;
using devDept.Eyeshot.Entities;
using System.Windows.Media;
using Newtonsoft.Json;
using EntityOperators;
using devDept.Geometry;

namespace LORRAVIA {
    /// <summary>
    /// Defines the SSR Settings object
    /// </summary>
    public class SSRSettings : PropertyData {
        public const string SSRSETTINGS = "SSRParameters";
        public StipplePattern pattern;
        public float lineWeight;
        public Color colour;

        /// <summary>
        /// Defaults are a dashed pattern, a line weight of 5 and opaque black (alpha 255, all
        /// colour channels zero).
        /// </summary>
        public SSRSettings() : base("SSR Parameters", Color.FromArgb(255, 0, 0, 0), "SSRParameters", null) {
            this.pattern = StipplePattern.DASH;
            this.lineWeight = 5f;
            this.colour = Color.FromArgb(255, 0, 0, 0);
        }

        /// <summary>
        /// The base is built with a fixed name, and then the three display fields and the base data
        /// are taken from other through copyProperties.
        /// </summary>
        public SSRSettings(SSRSettings other) : base("SSRParameters", null) {
            this.copyProperties(other);
        }

        public override void copyProperties(PropertyData other) {
            // A source that is not an SSRSettings is ignored silently, leaving this object
            // unchanged, including its base data.
            if (!(other is SSRSettings)) { return; }
            var otherSSRS = other as SSRSettings;
            this.pattern = otherSSRS.pattern;
            this.lineWeight = otherSSRS.lineWeight;
            this.colour = otherSSRS.colour;
            base.copyPropertyDataFrom(other);
        }

        public override object Clone() {
            // Cloning goes through the copy constructor, so the clone gets the same display fields
            // and base data.
            return new SSRSettings(this);
        }
    }

    public class SSRGeomNode : GeometryNode, IStudyRegionNode {

        public SSRGeomNode(
            string uid,
            string name,
            Entity origEnt,
            Entity cleanEnt,
            LORRAVIA.OperationNode parent,
            LORRAVIA.CAD3DGraph graph,
            bool initializeLater,
            SSRGeomNode node,
            PrimitiveParameters Params = null,
            SSRSettings settings = null
        ) : base(uid, name, cleanEnt, graph, false, initializeLater) {
            // Appends to the NodeType value set by the base constructor rather than replacing it.
            NodeType += "SSR";
            FileLabel = "SSRGeomNode";
            this.Params = Params;
            // The settings are copied rather than shared, so later edits through Pattern,
            // LineWeight or Colour do not reach the caller's object.
            if (settings == null) {
                Settings = new SSRSettings();
            } else {
                Settings = new SSRSettings(settings);
            }
            if (parent != null) {
                // One parent slot is grown before ParentOperation is assigned.
                growParents(1);
                this.ParentOperation = parent;
            }
            // Values from node are applied after the settings copy, so when both node and settings
            // are given, node's pattern, weight and colour win.
            if (node != null) { //Copying
                this.Settings.pattern = node.Pattern;
                this.Settings.lineWeight = node.LineWeight;
                this.Settings.colour = node.Colour;
            }
        }

        public IStudyRegionNode GetNewNode() {
            // The new node gets a fresh GUID and no parent, source node or settings, so its
            // display settings are the defaults rather than this node's.
            var N = new SSRGeomNode(System.Guid.NewGuid().ToString(), this.Name, null, null, null, this.GeomGraph, false, null);
            N.setCleanEntity(this.CleanEntity, false);
            return N;
        }

        public StipplePattern Pattern { get { return Settings.pattern; } set { Settings.pattern = value; } }
        public float LineWeight { get { return Settings.lineWeight; } set { Settings.lineWeight = value; } }
        public Color Colour { get { return Settings.colour; } set { Settings.colour = value; } }
        /// <summary>
        /// Get-only and assigned in both constructor branches, so the three pass-through properties
        /// always act on this one instance.
        /// </summary>
        public SSRSettings Settings { get; }
        public PrimitiveParameters Params { get; set; }
    }

    public class SSRExcludeGeomNode : GeometryNode, IStudyRegionNode {

        public SSRExcludeGeomNode(
            string uid,
            string name,
            Entity origEnt,
            Entity cleanEnt,
            LORRAVIA.OperationNode parent,
            LORRAVIA.CAD3DGraph graph,
            bool initializeLater,
            SSRExcludeGeomNode node,
            PrimitiveParameters Params = null,
            SSRSettings settings = null
        ) : base(uid, name, cleanEnt, graph, false, initializeLater) {
            // Built the same way as SSRGeomNode, but tagged SSRExclude.
            NodeType += "SSRExclude";
            FileLabel = "SSRExcludeGeomNode";
            this.Params = Params;
            if (settings == null) {
                Settings = new SSRSettings();
            } else {
                Settings = new SSRSettings(settings);
            }
            if (parent != null) {
                growParents(1);
                this.ParentOperation = parent;
            }
            if (node != null) { //Copying
                this.Settings.pattern = node.Pattern;
                this.Settings.lineWeight = node.LineWeight;
                this.Settings.colour = node.Colour;
            }
        }

        public IStudyRegionNode GetNewNode() {
            // As in SSRGeomNode.GetNewNode, the new node starts with default display settings.
            var N = new SSRExcludeGeomNode(System.Guid.NewGuid().ToString(), this.Name, null, null, null, this.GeomGraph, false, null);
            N.setCleanEntity(this.CleanEntity, false);
            return N;
        }

        public StipplePattern Pattern { get { return Settings.pattern; } set { Settings.pattern = value; } }
        public float LineWeight { get { return Settings.lineWeight; } set { Settings.lineWeight = value; } }
        public Color Colour { get { return Settings.colour; } set { Settings.colour = value; } }
        public SSRSettings Settings { get; }
        public PrimitiveParameters Params { get; set; }
    }
}
