/*
 * Models a borehole as a property: a top point, a downward direction, an ordered list of soil
 * layers (material, thickness, bottom and top elevation) and a groundwater method with a water
 * elevation. Each constructor calls CommonConstructor first, because it creates the point and
 * direction the later steps write into, then fills the layers, then calls SetListeners. Layer and
 * direction change events all go to ChildChanged, which keeps a layer's thickness and bottom
 * elevation consistent with its top. The shared ignore_mat_update flag keeps those corrections
 * from re-triggering each other. toXML and fromXML save and restore the borehole, and each layer
 * also has binary and hierarchical serial forms.
 */
using LORRAVIA;
using LORRAVIA.Unit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using devDept.Geometry;
using System.Windows.Media;
using System.Xml.Linq;

namespace LORRAVIA
{
public class BoreholeData : PropertyData, IRFCProperty
{
    /// <summary>
    /// Palette that getDefaultColor cycles through; the parameterless overload always returns the
    /// first entry.
    /// </summary>
    private static Color[] _DEFAULT_COLOURS = { Color.FromArgb(255, 140, 146, 172), //SlateBlue
                                                 Color.FromArgb(255, 102,153,204), //SceniceBlue
                                                 Color.FromArgb(255, 112,128,144),  //SlateGrey
                                                 Color.FromArgb(255, 94, 113, 106), //cambridge blue
                                                 Color.FromArgb(255, 54, 69, 79)}; //charleston green 


    /// <summary>
    /// Layers in list order; each must have ChildChanged attached to its PropertyChanged so
    /// thickness and elevation edits stay consistent.
    /// </summary>
    private ObservableCollection<ObservableIndexedBoreholeLayer> _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();
    /// <summary>
    /// Held by reference and copied as a reference by the copy constructors.
    /// </summary>
    private WaterSurfaceData water_settings_;
    /// <summary>
    /// Set by CommonConstructor to the same object as _direction, so values copied into _direction
    /// with copyFrom are also seen through orientation.
    /// </summary>
    private LinearDirection orientation_;
    /// <summary>
    /// Default borehole: origin top, default direction, no layers and no listeners on layers, since
    /// SetListeners is not called here.
    /// </summary>
    public BoreholeData()
            : base("Borehole Data", getDefaultColor(), "BoreholeData")
    {
        CommonConstructor();
    }

    /// <summary>
    /// Starts with one layer of the given material spanning 10 down to -10 (its top stays at the
    /// default 0), a water elevation of -5 and the dry method.
    /// </summary>
    public BoreholeData(string name, int index, PropertyData defaultPropertyData) : base(name, getDefaultColor(), "BoreholeData")
    {
        CommonConstructor();

        this.Name = name;
        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        // Thickness 10 with bottom -10 matches the layer's default top of 0, so 0 - (-10) = 10
        // holds from the start.
        ObservableIndexedBoreholeLayer layer = new ObservableIndexedBoreholeLayer
        {
            Material = defaultPropertyData,
            Thickness = 10,
            BottomElevation = -10
        };
        this.BoreholeLayers.Add(layer);

        // These go through the property setters, so change events are raised; no listeners are
        // attached yet, so nothing reacts.
        water_elevation = -5;
        gw_borehole_method = GWBoreholeMethod.GW_BOREHOLE_DRY;

        SetListeners();
    }



    /// <summary>
    /// Copies name, top point, layers and water values from b; the direction stays as
    /// CommonConstructor made it.
    /// </summary>
    public BoreholeData(string name, BoreholeData b, bool settleFlag)
        : base(name, b.Colour, "BoreholeData")
    {
        CommonConstructor();

        water_settings = b.water_settings;

        this.Name = name;
        // Coordinates are copied one by one into the point CommonConstructor created, rather than
        // taking b's point object.
        this.topLocation_.X = b.topLocation_.X;
        this.topLocation_.Y = b.topLocation_.Y;
        this.topLocation_.Z = b.topLocation_.Z;

        // New layer objects are built, but each Material is the same PropertyData object as in b,
        // so editing a material affects both boreholes.
        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        // TopElevation is copied explicitly because the layer's constructor only sets thickness
        // and bottom, leaving top at 0.
        foreach (var original_layer in b.BoreholeLayers)
        {
            var layer = new ObservableIndexedBoreholeLayer
            {
                Material = original_layer.Material,
                Thickness = original_layer.Thickness,
                BottomElevation = original_layer.BottomElevation,
                TopElevation = original_layer.TopElevation
            };

            this._boreholeLayers.Add(layer);
        }

        water_elevation = b.water_elevation;
        gw_borehole_method = b.gw_borehole_method;

        SetListeners();
    }

    /// <summary>
    /// Full copy of b under a new colour, including the direction values copied into this
    /// borehole's own direction object.
    /// </summary>
    public BoreholeData(BoreholeData b, Color color_)
        : base(b.Name, color_, "BoreholeData")
    {
        CommonConstructor();

        water_settings = b.water_settings;

        this.Name = b.Name;
        this.topLocation_.X = b.topLocation_.X;
        this.topLocation_.Y = b.topLocation_.Y;
        this.topLocation_.Z = b.topLocation_.Z;
        // copyFrom writes into the existing object, which orientation_ also refers to, so
        // orientation follows the copied values.
        this._direction.copyFrom(b._direction);

        this.gw_borehole_method = b.gw_borehole_method;

        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        foreach (var original_layer in b.BoreholeLayers)
        {
            var layer = new ObservableIndexedBoreholeLayer { 
                Material = original_layer.Material, 
                Thickness = original_layer.Thickness, 
                BottomElevation = original_layer.BottomElevation,
                TopElevation = original_layer.TopElevation
            };

            _boreholeLayers.Add(layer);
        }

        water_elevation = b.water_elevation;
        gw_borehole_method = b.gw_borehole_method;

        SetListeners();
    }

    /// <summary>
    /// Full copy of b with both a new name and a new colour.
    /// </summary>
    public BoreholeData(BoreholeData b, string name, Color color_)
        : base(name, color_, "BoreholeData")
    {
        CommonConstructor();

        water_settings = b.water_settings;

        this.Name = name;
        this.topLocation_.X = b.topLocation_.X;
        this.topLocation_.Y = b.topLocation_.Y;
        this.topLocation_.Z = b.topLocation_.Z;
        this._direction.copyFrom(b._direction);

        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        foreach (var original_layer in b.BoreholeLayers)
        {
            var layer = new ObservableIndexedBoreholeLayer
            {
                Material = original_layer.Material,
                Thickness = original_layer.Thickness,
                BottomElevation = original_layer.BottomElevation,
                TopElevation = original_layer.TopElevation
            };

            _boreholeLayers.Add(layer);
        }

        water_elevation = b.water_elevation;
        gw_borehole_method = b.gw_borehole_method;

        SetListeners();
    }

    /// <summary>
    /// Copies layers and water values but not the top point or direction, which stay at the origin
    /// and the default from CommonConstructor.
    /// </summary>
    public BoreholeData(BoreholeData b, string name)
        : base(name, b.Colour, "BoreholeData")
    {
        CommonConstructor();

        water_settings = b.water_settings;

        this.Name = name;
        
        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        foreach (var original_layer in b.BoreholeLayers)
        {
            var layer = new ObservableIndexedBoreholeLayer
            {
                Material = original_layer.Material,
                Thickness = original_layer.Thickness,
                BottomElevation = original_layer.BottomElevation,
                TopElevation = original_layer.TopElevation
            };

            _boreholeLayers.Add(layer);
        }

        water_elevation = b.water_elevation;
        gw_borehole_method = b.gw_borehole_method;

        SetListeners();
    }

    /// <summary>
    /// Full copy used by Clone: name, colour, top point, direction values, layers and water values.
    /// </summary>
    public BoreholeData(BoreholeData b)
        : base(b.Name, b.Colour, "BoreholeData")
    {
        CommonConstructor();

        water_settings = b.water_settings;

        this.Name = b.Name;
        this.topLocation_.X = b.topLocation_.X;
        this.topLocation_.Y = b.topLocation_.Y;
        this.topLocation_.Z = b.topLocation_.Z;
        this._direction.copyFrom(b._direction);

        _boreholeLayers = new ObservableCollection<ObservableIndexedBoreholeLayer>();

        foreach (var original_layer in b.BoreholeLayers)
        {
            var layer = new ObservableIndexedBoreholeLayer
            {
                Material = original_layer.Material,
                Thickness = original_layer.Thickness,
                BottomElevation = original_layer.BottomElevation,
                TopElevation = original_layer.TopElevation
            };

            _boreholeLayers.Add(layer);
        }

        water_elevation = b.water_elevation;
        gw_borehole_method = b.gw_borehole_method;

        SetListeners();
    }

    public override void copyProperties(PropertyData other)
    {
    }

    /// <summary>
    /// Must run before anything touches topLocation_ or _direction, since both start null until it
    /// creates them.
    /// </summary>
    private void CommonConstructor()
    {
        this.FileLabel = "Borehole Property";
        ignore_mat_update = false;

        this.topLocation_ = new Point3D(0, 0, 0);
        this._direction = new LinearDirection();
        // Both fields now refer to one LinearDirection object.
        orientation_ = _direction;
    }

    public override string GetContextIndependentIconPath()
    {
        return "/ScientificComputing;component/Icons/Entities/borehole.ico";
    }

    public WaterSurfaceData water_settings
    {
        get { return water_settings_; }
        // Assigns only when the reference differs and raises no change event.
        set
        {
            if (value != water_settings_)
            {
                water_settings_ = value;
            }
        }
    }


    #region Water Surface Parameters

    /// <summary>
    /// The attribute strings are the labels saved by toXML and looked up again by fromXML.
    /// </summary>
    public enum GWBoreholeMethod
    {
        [DescriptionWithFileLabelAttribute("Dry", "Dry")]
        GW_BOREHOLE_DRY,
        [DescriptionWithFileLabelAttribute("Elevation", "Elevation")]
        GW_BOREHOLE_ELEVATION,
        [DescriptionWithFileLabelAttribute("Top", "Top")]
        GW_BOREHOLE_TOP,
        [DescriptionWithFileLabelAttribute("Bottom", "Bottom")]
        GW_BOREHOLE_BOTTOM,
        /// <summary>
        /// Has no label attribute; its value, 4, equals the number of members declared before it.
        /// </summary>
        GWBoreholeMethodSize
    };

    /// <summary>
    /// Getter and setter use orientation_ directly and raise no change event.
    /// </summary>
    [DisplayName("Orientation")]
    [SearchablePropertyAttribute(true, true)]
    [DisplayProperty("Orientation", "orientation")]
    public LinearDirection orientation
    {
        get { return orientation_; }
        set { orientation_ = value; }
    }


    [DisplayName("Water Elevation")]
    [SearchablePropertyAttribute(true, true)]
    [DisplayProperty("Water Elevation", Unit.UnitType.LENGTH, "water_elevation")]
    public double water_elevation
    {
        get
        {
            return water_elevation_;
        }
        // Equal values return early, so no event is raised; otherwise the event carries both the
        // old and the new value.
        set
        {
            if (water_elevation_ == value)
                return;

            double oldVal = water_elevation_;
            water_elevation_ = value;

            this.RaisePropertyChanged("water_elevation", oldVal, value);
        }
    }

    [DisplayName("Water Method")]
    [SearchablePropertyAttribute(true, true)]
    [DisplayProperty("Water Method", "gw_borehole_method")]
    [ComboPropertyAttribute(typeof(GWBoreholeMethod))]
    public GWBoreholeMethod gw_borehole_method
    {
        get { return gw_borehole_method_; }
        // Raises the event with the name only, without old and new values.
        set
        {
            if (value == gw_borehole_method_)
                return;

            gw_borehole_method_ = value;
            this.RaisePropertyChanged("gw_borehole_method");
        }
    }
    
    private double water_elevation_;
    private GWBoreholeMethod gw_borehole_method_;


    #endregion


    #region GENERAL INPUTS


    private Point3D topLocation_;

    /// <summary>
    /// A new point raises TopLocation and the three coordinate names, each with its old and new
    /// value; the layers are not shifted, unlike with the TopElevation setter.
    /// </summary>
    [DisplayProperty("Top Location", "TopLocation")]
    public Point3D TopLocation 
    {
        get { return topLocation_; }
        set
        {
            if (this.topLocation_ != value)
            {
                Point3D oldVal = this.topLocation_;
                this.topLocation_ = value;
                this.RaisePropertyChanged("TopLocation", oldVal, value);
                this.RaisePropertyChanged("TopXCoord", oldVal.X, value.X);
                this.RaisePropertyChanged("TopYCoord", oldVal.Y, value.Y);
                this.RaisePropertyChanged("TopElevation", oldVal.Z, value.Z);
            }

        }
    }

    /// <summary>
    /// Adds oldVal and subtracts newVal: a top of (0,0,100) with oldVal (10,0,0) and newVal
    /// (15,0,0) becomes (-5,0,100). The field is written directly, so no event is raised and layer
    /// elevations stay as they are.
    /// </summary>
    public void updateTopLocationWithGlobalOffset(Vector3D oldVal, Vector3D newVal)
    {
        Point3D temp = this.topLocation_ + oldVal - newVal;
        this.topLocation_ = temp;
    }

    /// <summary>
    /// Changes the point in place and raises only TopXCoord, not TopLocation; TopYCoord works the
    /// same way.
    /// </summary>
    public double TopXCoord
    {
        get { return topLocation_.X; }
        set
        {
            if (this.topLocation_.X != value)
            {
                double oldVal = this.topLocation_.X;
                this.topLocation_.X = value;
                this.RaisePropertyChanged("TopXCoord", oldVal, value);
            }

        }
    }

    public double TopYCoord
    {
        get { return topLocation_.Y; }
        set
        {
            if (this.topLocation_.Y != value)
            {
                double oldVal = this.topLocation_.Y;
                this.topLocation_.Y = value;
                this.RaisePropertyChanged("TopYCoord", oldVal, value);
            }
        }
    }

    /// <summary>
    /// Moving the top moves every layer by the same amount, so the profile keeps its shape relative
    /// to the collar.
    /// </summary>
    public double TopElevation
    {
        get { return topLocation_.Z; }
        set
        {
            if (this.topLocation_.Z != value)
            {
                double oldVal = this.topLocation_.Z;
                this.topLocation_.Z = value;

                ignore_mat_update = true;
                
                // Example: top moving from 0 to 5 gives a shift of 5, so a layer from 0 down to
                // -10 becomes 5 down to -5 and keeps a thickness of 10.
                double verticalShift = topLocation_.Z - oldVal;
                foreach (var layer in BoreholeLayers)
                {
                    // With the flag set, ChildChanged skips the Thickness and BottomElevation
                    // events raised by these writes, which would otherwise recompute values
                    // mid-shift.
                    layer.BottomElevation += verticalShift;
                    layer.TopElevation += verticalShift;
                    layer.Thickness = layer.TopElevation - layer.BottomElevation;
                }

                ignore_mat_update = false;
                this.RaisePropertyChanged("TopElevation", oldVal, value);
            }
        }
    }


    /// <summary>
    /// orientation vector of the boreholes. By convention it is defined as the downward vector from the start location of the borehole
    /// </summary>
    private LinearDirection _direction;
    /// <summary>
    /// Replacing the object does not move ChildChanged onto the new value, and orientation_ keeps
    /// referring to the previous object.
    /// </summary>
    public LinearDirection Direction
    {
        get
        {
            return _direction;
        }
        set
        {
            if (_direction != value)
            {
                var oldVal = _direction;

                _direction = value;
                this.RaisePropertyChanged("Direction", oldVal, value);
            }
        }
    }
    #endregion

    #region COMPONENT LAYERS
    /// <summary>
    /// An index of -1 appends; any other value goes to Insert, which throws if it is negative or
    /// greater than the count. The new layer has the default thickness 10, bottom -10 and top 0.
    /// </summary>
    public void AddLayer(int indx, PropertyData material)
    {
        ObservableIndexedBoreholeLayer newband = new ObservableIndexedBoreholeLayer();
        newband.Material = material; 
        newband.PropertyChanged += ChildChanged;

        if (indx == -1)
            BoreholeLayers.Add(newband);
        else
            BoreholeLayers.Insert(indx, newband);
    }

    /// <summary>
    /// Assigning a new collection raises BoreholeLayers but attaches ChildChanged to none of its
    /// items.
    /// </summary>
    public ObservableCollection<ObservableIndexedBoreholeLayer> BoreholeLayers
    {
        get
        {
            return _boreholeLayers;
        }
        set
        {
            if (_boreholeLayers != value)
            {
                _boreholeLayers = value;
                this.RaisePropertyChanged("BoreholeLayers");
            }
        }
    }

    /// <summary>
    /// While true, ChildChanged ignores thickness, bottom elevation and material events; it is set
    /// and reset around each correction that would otherwise echo back.
    /// </summary>
    public bool ignore_mat_update;

    /// <summary>
    /// the reason for the use of this function instead of a simple event handler for the BoreholeLayers variable is because
    /// I created classes that are wholly owned by the parent. The wholly operands cannot notify the parent of any changes made</summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void ChildChanged(object sender, PropertyChangedEventArgs e)
    {
        // Any change to the direction's trend, plunge or vector components is forwarded as a
        // single Direction change on the borehole.
        if (e.PropertyName == "Trend" || e.PropertyName == "Plunge"
            || e.PropertyName == "not_normX" || e.PropertyName == "not_normY" || e.PropertyName == "not_normZ")
        {
            this.RaisePropertyChanged("Direction");
        }

        // A new thickness keeps the layer's top fixed and moves its bottom: top 0 and thickness 4
        // give bottom -4. Only this layer changes; its neighbours keep their values.
        if (e.PropertyName == "Thickness" && (!this.ignore_mat_update))
        {
            var layer = sender as ObservableIndexedBoreholeLayer;
            
            var oldBottomElevation = layer.TopElevation - layer.Thickness;
            
            // The flag stops the BottomElevation event from this write from reaching the branch
            // below and recomputing the thickness.
            this.ignore_mat_update = true;
            layer.BottomElevation = oldBottomElevation;
            this.ignore_mat_update = false;

            this.RaisePropertyChanged("Thickness");
        }
        else if (e.PropertyName == "BottomElevation" && (!this.ignore_mat_update))
        {
            // A new bottom keeps the top fixed and recomputes the thickness: top 0 and bottom -7
            // give thickness 7.
            var layer = sender as ObservableIndexedBoreholeLayer;

            // A bottom above the top gives a negative thickness here; no check is made.
            var newThickness = layer.TopElevation - layer.BottomElevation;

            this.ignore_mat_update = true;
            layer.Thickness = newThickness;
            this.ignore_mat_update = false;

            this.RaisePropertyChanged("BottomElevation");
        }
        else if (e.PropertyName == "Material" && (!this.ignore_mat_update))
        {
            this.RaisePropertyChanged("Material");
        }
    }

    #endregion

    [DisplayProperty("Trend", UnitType.ANGLE, "DegTrend")]
    public double DegTrend { get { return orientation.DegTrend; } }

    [DisplayProperty("Defined by", "DirectionType")]
    [ComboProperty(typeof(LinearDirectionType))]
    [ResettingProperty()]
    [DisplayName("Defined by")]
    public LinearDirectionType DirectionType { get { return orientation.DirectionType; } }

    [DisplayProperty("Plunge", UnitType.ANGLE, "DegPlunge")]
    public double DegPlunge { get { return orientation.DegPlunge; } }

    [DisplayProperty("(X,Y,Z)", "OrientationVector")]
    public Vector3D OrientationVector { get { return orientation.Vector; } }

    private void SetListeners()
    {
        this.Direction.PropertyChanged += ChildChanged;

        foreach (var item in BoreholeLayers)
        {
            item.PropertyChanged += ChildChanged;
        }
    }

    /// <summary>
    /// Wraps the index around the palette: index 7 gives 7 % 5 = 2, the third colour. The index
    /// must be non-negative, since C# % keeps the sign of a negative operand.
    /// </summary>
    public static Color getDefaultColor(int indx)
    {
        return _DEFAULT_COLOURS[indx % _DEFAULT_COLOURS.Length];
    }

    public static Color getDefaultColor()
    {
        return _DEFAULT_COLOURS[0];
    }

    /// <summary>
    /// Writes the base data, then the layers, the orientation and direction, the top coordinates,
    /// and the water values; fromXML reads them back under the same item names.
    /// </summary>
    public override XObjectElement toXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
    {
        base.toXML(xInterfaces, xDoc);

        // Each layer goes into its own child element of the list, under the layer's runtime type.
        xInterfaces.Item("_boreholeLayersCount", _boreholeLayers.Count);
        XObjectElement xBoreholeLayerList = new XObjectElement("InterfaceTypeList", typeof(ObservableIndexedBoreholeLayer[]));
        foreach (ObservableIndexedBoreholeLayer _mType in BoreholeLayers)
        {
            Type anInterfaceType = _mType.GetType();
            XObjectElement xOneBoreholeLayer = new XObjectElement("one_interfacetype", anInterfaceType);
            xBoreholeLayerList.Add(_mType.toXML(xOneBoreholeLayer, xDoc));
        }
        xInterfaces.Add(xBoreholeLayerList);

        orientation.toXML(xInterfaces, xDoc);
        Direction.toXML(xInterfaces, xDoc);

        xInterfaces.Item("top_location_x", TopXCoord);
        xInterfaces.Item("top_location_y", TopYCoord);
        xInterfaces.Item("top_location_z", TopElevation);

        // The method is stored by its label attribute, not its numeric value, so reordering the
        // enum does not change saved files.
        xInterfaces.Item("gw_borehole_method", EnumViewConverter.GetEnumFileLabel(gw_borehole_method));
        xInterfaces.Item("water_elevation", water_elevation);

        return xInterfaces;
    }
    /// <summary>
    /// Every read passes the current value as the default, so an item missing from the file leaves
    /// that value as it is.
    /// </summary>
    public override void fromXML(XObjectElement xInterfaces, XDocumentWithMetadata xDoc)
    {
        base.fromXML(xInterfaces, xDoc);

        // The layers themselves come from the list element's children, not from this count.
        int _boreholeLayersCount = xInterfaces.Item("_boreholeLayersCount",0);

        XObjectElement xObjElem_InterfaceList = xInterfaces.ObjectElement("InterfaceTypeList");
        if (xObjElem_InterfaceList != null)
        {
            // Loaded layers are appended to the existing list without clearing it first, and each
            // is hooked to ChildChanged here.
            foreach (XObjectElement xone_interface in xObjElem_InterfaceList.ObjectElements())
            {
                ObservableIndexedBoreholeLayer new_band = new ObservableIndexedBoreholeLayer();
                new_band.fromXML(xone_interface, xDoc);
                BoreholeLayers.Add(new_band);
                new_band.PropertyChanged += ChildChanged;
            }
        }


        // Since orientation and Direction start as the same object, both calls read into that one
        // object.
        orientation.fromXML(xInterfaces, xDoc);
        Direction.fromXML(xInterfaces, xDoc);
        // These go through the setters, so coordinate change events are raised during loading.
        TopXCoord = xInterfaces.Item("top_location_x", TopXCoord);
        TopYCoord = xInterfaces.Item("top_location_y", TopYCoord);
        // The top elevation is written directly after the layers are loaded, so the loaded
        // layers keep their stored elevations.
        topLocation_.Z = xInterfaces.Item("top_location_z", TopElevation);

        // The stored label is turned back into an enum value; the current method's label serves as
        // the default when the item is missing.
        string gw_borehole_method_description = xInterfaces.Item("gw_borehole_method", EnumViewConverter.GetEnumFileLabel(gw_borehole_method));
        gw_borehole_method = (GWBoreholeMethod)EnumViewConverter.GetEnumValueFromFileLabel(typeof(GWBoreholeMethod), gw_borehole_method_description);
        water_elevation = xInterfaces.Item("water_elevation", water_elevation);
    }

    /// <summary>
    /// Lists the properties shown for this borehole, choosing trend and plunge or a raw vector
    /// according to how the orientation is defined.
    /// </summary>
    public RFCPropertyTree buildTree(IStagedProject proj)
    {
        RFCPropertyTree rtn = new RFCPropertyTree(this);
        rtn.AddNodeToRoot("Name");
        rtn.AddNodeToRoot("TopLocation");


        rtn.AddNodeToRoot("DirectionType");
        if (orientation.DirectionType == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE)
        {
            rtn.AddNodeToRoot("DegTrend");
            rtn.AddNodeToRoot("DegPlunge");
        }
        else
        {
            rtn.AddNodeToRoot("OrientationVector");
        }

        rtn.AddNodeToRoot("gw_borehole_method");
        rtn.AddNodeToRoot("water_elevation");
        return rtn;
    }



    /// <summary>
    /// Uses the full copy constructor, so the clone gets its own layers and direction object but
    /// shares the layer materials.
    /// </summary>
    public override object Clone()
    {
        return new BoreholeData(this);
    }
}

/// <summary>
/// This class is a composite type within the borehole class. Its job is to encapsulate the property, thickness, and space of a geological band
/// </summary>
public class ObservableIndexedBoreholeLayer : PropertyChangedRaiser, IXMLConvertible, ISerialHierarchicalConvertible
{
    /// <summary>
    /// Together with the bottom of -10 set in the constructor and the default top of 0, gives a
    /// layer spanning 0 down to -10.
    /// </summary>
    public const double DEFAULT_THICKNESS = 10d;

    /// <summary>
    /// The layer has no link to its borehole; the owner must attach ChildChanged to PropertyChanged
    /// to keep thickness and bottom in step.
    /// </summary>
    public ObservableIndexedBoreholeLayer()
    {
        
        this._thickness = DEFAULT_THICKNESS;
        this._bottomElevation = -10;
    }

    private PropertyData _material;
    /// <summary>
    /// Raises the event only when the reference changes, carrying old and new materials.
    /// </summary>
    public PropertyData Material
    {
        get { return _material; }
        set
        {

            if (_material != value)
            {
                PropertyData oldValue = _material;
                _material = value;
                this.RaisePropertyChanged("Material", oldValue, value);
            }
        }
    }

    /// <summary>
    /// Writes the field without raising an event, so ChildChanged does not recompute the thickness.
    /// </summary>
    public void SetBottomElevation(double val)
    {
        _bottomElevation = val;
    }

    private bool to_show_error_;
    public bool to_show_error
    {
        get { return to_show_error_; }
        set
        {
            if (value != to_show_error_)
            {
                to_show_error_ = value;
                this.RaisePropertyChanged("to_show_error");
            }
        }
    }

    private double _thickness = DEFAULT_THICKNESS;
    public double Thickness
    {
        get { return _thickness; }
        set
        {

            if (_thickness != value)
            {
                double oldValue = _thickness;
                _thickness = value;
                this.RaisePropertyChanged("Thickness", oldValue, value);
            }
        }
    }

    private double _bottomElevation;
    /// <summary>
    /// Unlike Thickness, this setter and TopElevation raise an event even when the value is
    /// unchanged.
    /// </summary>
    public double BottomElevation
    {
        get { return _bottomElevation; }
        set
        {

            double oldValue = _bottomElevation;
            _bottomElevation = value;

            this.RaisePropertyChanged("BottomElevation", oldValue, value);
            
        }
    }

    private double _topElevation;
    public double TopElevation
    {
        get { return _topElevation; }
        set
        {

             double oldValue = _topElevation;
            _topElevation = value;
            this.RaisePropertyChanged("TopElevation", oldValue, value);

        }
    }

    /// <summary>
    /// Reads material ID, thickness and bottom in the order toSerialObject writes them; the
    /// material comes from the PropertyList stored under "propertyData". Top elevation is not part
    /// of this format and keeps its current value.
    /// </summary>
    public void fromSerialObject(System.IO.BinaryReader reader, double version, Dictionary<string, object> idToObjectMap)
    {
        string material_id = reader.ReadString();
        PropertyList mats = (PropertyList)idToObjectMap["propertyData"];
        _material = mats[material_id];

        // Fields are set directly, so no change events are raised while reading.
        _thickness = reader.ReadDouble();
        _bottomElevation = reader.ReadDouble();
    }

    public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
        string material_id = shObject.ReadString();
        PropertyList mats = (PropertyList)shDoc.ArbitraryData["propertyData"];
        _material = mats[material_id];

        _thickness = shObject.ReadDouble();
        _bottomElevation = shObject.ReadDouble();
    }

    /// <summary>
    /// Write order (material ID, thickness, bottom) must match the order both fromSerialObject
    /// overloads read.
    /// </summary>
    public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
        shObject.Write(this.Material.ID);
        shObject.Write(this._thickness);
        shObject.Write(this._bottomElevation);

        return shObject;
    }

    /// <summary>
    /// Fields are set directly; only Material goes through its setter. BoreholeData.fromXML
    /// attaches ChildChanged only after this returns, so that event reaches no parent.
    /// </summary>
    public void fromXML(XObjectElement xLinearDirection, XDocumentWithMetadata xDoc)
    {

        _thickness = xLinearDirection.Item("_thickness", _thickness);
        _topElevation = xLinearDirection.Item("_topElevation", _topElevation);
        _bottomElevation = xLinearDirection.Item("_bottomElevation", _bottomElevation);

        // The ID is looked up in the document's ArbitraryData; when the item is missing, the empty
        // default skips the lookup and Material stays as it was.
        string materialID = xLinearDirection.Item("material_id", "");
        if (materialID != "")
        {
            Material = xDoc.ArbitraryData[materialID] as PropertyData;
        }

    }

    /// <summary>
    /// Writes thickness, top, bottom and the material's ID, the same items fromXML reads.
    /// </summary>
    public XObjectElement toXML(XObjectElement xLinearDirection, XDocumentWithMetadata xDoc)
    {

        xLinearDirection.Item("_thickness", _thickness);
        xLinearDirection.Item("_topElevation", _topElevation);
        xLinearDirection.Item("_bottomElevation", _bottomElevation);

        xLinearDirection.Item("material_id", Material.ID);

        return xLinearDirection;
    }
}
}
