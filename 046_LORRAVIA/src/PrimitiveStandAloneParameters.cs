/*
 * Holds the settings for standalone primitive shapes: cylinder, cone, sphere, torus, spring,
 * ellipsoid, polyline and plane. Each class passes its own label to the PrimitiveParameters base,
 * and all but the polyline class offer a copy constructor. Each class saves through a
 * toSerialObject and fromSerialObject pair that must write and read fields in the same order;
 * points and vectors go through shDoc and scalars through shObject. FromSerial reads the same
 * fields from a plain BinaryReader. handleGraphGlobalOffsetChanged shifts stored positions when
 * the graph's global offset changes, except in the plane class, which applies the offset only when
 * it builds its world transformation.
 */
using System;
using System.Collections.Generic;

using devDept;
using devDept.Geometry;


using EyeshotExtensions;

namespace LORRAVIA
{
  /// <summary>
  /// Stores a cylinder as two axis end points, a radius and a slice count.
  /// </summary>
  public class PrimitiveCylinderParameters : PrimitiveParameters
  {
    #region Class Constants

    /// <summary>
    /// Passed to the base constructor by every constructor of this class.
    /// </summary>
    public const string PARAM_FOR_CYLINDER = "CylinderParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveCylinderParameters() : base(PrimitiveCylinderParameters.PARAM_FOR_CYLINDER)
    {
      // Defaults give an axis from the origin to (0,10,0), 10 units along +Y, with radius 1 and 20
      // slices.
      this.Axis0 = new Point3D(0.0, 0.0, 0.0);
      this.Axis1 = new Point3D(0.0, 10.0, 0.0);
      this.Radius = 1.0;
      this.Slices = 20;
    }  //  end of constructor

    // copy constructor
    public PrimitiveCylinderParameters(PrimitiveCylinderParameters other) : base(PrimitiveCylinderParameters.PARAM_FOR_CYLINDER)
    {
      // Copies each axis point component by component, so the copy never shares a Point3D with
      // other. other and both of its axes must be non-null, or this throws.
      Axis0 = new Point3D(other.Axis0.X, other.Axis0.Y, other.Axis0.Z);
      Axis1 = new Point3D(other.Axis1.X, other.Axis1.Y, other.Axis1.Z);
      Radius = other.Radius;
      Slices = other.Slices;
    }

    #endregion

    #region Public Properties

    public Point3D Axis0 { get; set; }
    public Point3D Axis1 { get; set; }

    public double Radius { get; set; }
    public int Slices { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Adds the old offset back, then subtracts the new one, so the net move is old minus new.
    /// Example: old (10,0,0), new (15,0,0), Axis0 (1,2,3) becomes (11,2,3) and then (-4,2,3). A
    /// null offset skips its half, and a null axis is left untouched.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.
      //
      if (oldValue != null)
      {
        if (Axis0 != null)
        {
          Axis0 += oldValue;
        }
        if (Axis1 != null)
        {
          Axis1 += oldValue;
        }
      }

      if (newValue != null)
      {
        if (Axis0 != null)
        {
          Axis0 -= newValue;
        }
        if (Axis1 != null)
        {
          Axis1 -= newValue;
        }
      }
    }

    /// <summary>
    /// The two points go to shDoc and the two scalars to shObject, in this order. fromSerialObject
    /// reads them back in the same order, so any change here must be made there too.
    /// </summary>
    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      shDoc.pointToBinary(Axis0);
      shDoc.pointToBinary(Axis1);
      shObject.Write(this.Radius);
      shObject.Write(this.Slices);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Must mirror toSerialObject exactly: points from shDoc first, then the double radius and
      // the int slice count from shObject.
      Axis0 = shDoc.pointFromBinary();
      Axis1 = shDoc.pointFromBinary();
      this.Radius = shObject.ReadDouble();
      this.Slices = shObject.ReadInt32();

    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Reads the same four fields as fromSerialObject, but from a single BinaryReader, with
      // points taken through the base ReadPoint3D helper. The version argument is not consulted.
      Axis0 = ReadPoint3D(reader);
      Axis1 = ReadPoint3D(reader);
      this.Radius = reader.ReadDouble();
      this.Slices = reader.ReadInt32();
    }

    #endregion
  }

  /// <summary>
  /// Stores a cone as two axis end points, separate top and bottom radii, and a slice count.
  /// </summary>
  public class PrimitiveConeParameters : PrimitiveParameters
  {
    #region Class Constants

    public const string PARAM_FOR_CONE = "ConeParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveConeParameters() : base(PrimitiveConeParameters.PARAM_FOR_CONE)
    {
      // Defaults give a 10-unit axis along +Y, top radius 1, bottom radius 2 and 20 slices.
      this.Axis0 = new Point3D(0.0, 0.0, 0.0);
      this.Axis1 = new Point3D(0.0, 10.0, 0.0);
      this.TopRadius = 1.0;
      this.BottomRadius = 2.0;
      this.Slices = 20;
    }  //  end of constructor

    /// <summary>
    /// Copies the axis points by value; other and its axes must be non-null.
    /// </summary>
    public PrimitiveConeParameters(PrimitiveConeParameters other) : base(PrimitiveConeParameters.PARAM_FOR_CONE)
    {
      Axis0 = new Point3D(other.Axis0.X, other.Axis0.Y, other.Axis0.Z);
      Axis1 = new Point3D(other.Axis1.X, other.Axis1.Y, other.Axis1.Z);
      TopRadius = other.TopRadius;
      BottomRadius = other.BottomRadius;
      Slices = other.Slices;
    }

    #endregion

    #region Public Properties

    public Point3D Axis0 { get; set; }
    public Point3D Axis1 { get; set; }

    public double TopRadius { get; set; }
    public double BottomRadius { get; set; }
    public int Slices { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Same net shift as the cylinder: each non-null axis point moves by oldValue minus newValue,
    /// and a null offset skips its half.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.
      //
      if (oldValue != null)
      {
        if (Axis0 != null)
        {
          Axis0 += oldValue;
        }
        if (Axis1 != null)
        {
          Axis1 += oldValue;
        }
      }

      if (newValue != null)
      {
        if (Axis0 != null)
        {
          Axis0 -= newValue;
        }
        if (Axis1 != null)
        {
          Axis1 -= newValue;
        }
      }
    }

    /// <summary>
    /// Order is Axis0, Axis1 (through shDoc), then TopRadius, BottomRadius and Slices (through
    /// shObject). The two radii are both doubles, so swapping them on one side only would load
    /// silently with the radii exchanged.
    /// </summary>
    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      shDoc.pointToBinary(Axis0);
      shDoc.pointToBinary(Axis1);
      shObject.Write(this.TopRadius);
      shObject.Write(this.BottomRadius);
      shObject.Write(this.Slices);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Reads in the order toSerialObject writes.
      Axis0 = shDoc.pointFromBinary();
      Axis1 = shDoc.pointFromBinary();
      this.TopRadius = shObject.ReadDouble();
      this.BottomRadius = shObject.ReadDouble();
      this.Slices = shObject.ReadInt32();

    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Same field order as fromSerialObject, read from one BinaryReader; version is unused.
      Axis0 = ReadPoint3D(reader);
      Axis1 = ReadPoint3D(reader);
      this.TopRadius = reader.ReadDouble();
      this.BottomRadius = reader.ReadDouble();
      this.Slices = reader.ReadInt32();
    }

    #endregion
  }   //  end of class PrimitiveConeParameters

  /// <summary>
  /// Stores a sphere as a center vector and radius, plus tessellation counts and the Method, Shape,
  /// Recursion and Clockwise options.
  /// </summary>
  public class PrimitiveSphereParameters : PrimitiveParameters
  {
    #region Class Constants

    public const string PARAM_FOR_SPHERE = "SphereParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveSphereParameters() : base(PrimitiveSphereParameters.PARAM_FOR_SPHERE)
    {
      // Defaults: centered at the origin with radius 5, 20 slices and stacks, UV_SPHERE method,
      // OCTAHEDRON shape, recursion 4, not clockwise.
      Center = new Vector3D(0.0, 0.0, 0.0);
      Radius = 5.0;
      Slices = 20;
      Stacks = 20;
      Method = SphereCreationMethods.UV_SPHERE;
      Shape = SphereShapes.OCTAHEDRON;
      Recursion = 4;
      Clockwise = false;
    }  //  end of constructor

    /// <summary>
    /// Copies center by value, so center must be non-null. All options take the same defaults as
    /// the parameterless constructor.
    /// </summary>
    public PrimitiveSphereParameters(Vector3D center, double radius) : base(PrimitiveSphereParameters.PARAM_FOR_SPHERE)
    {
      Center = new Vector3D(center.X, center.Y, center.Z);
      Radius = radius;
      Slices = 20;
      Stacks = 20;
      Method = SphereCreationMethods.UV_SPHERE;
      Shape = SphereShapes.OCTAHEDRON;
      Recursion = 4;
      Clockwise = false;
    }  //  end of constructor

    // copy constructor
    public PrimitiveSphereParameters(PrimitiveSphereParameters other) : base(PrimitiveSphereParameters.PARAM_FOR_SPHERE)
    {
      // Copies every field; Center is rebuilt rather than shared.
      Center = new Vector3D(other.Center.X, other.Center.Y, other.Center.Z);
      Radius = other.Radius;
      Slices = other.Slices;
      Stacks = other.Stacks;
      Method = other.Method;
      Shape = other.Shape;
      Recursion = other.Recursion;
      Clockwise = other.Clockwise;
    }

    #endregion

    #region Public Properties

    public Vector3D Center { get; set; }
    public double Radius { get; set; }
    public int Slices { get; set; }
    public int Stacks { get; set; }

    /// <summary>
    /// Saved as its integer value, so the numeric values of the enum members must stay fixed for
    /// saved data to read back the same.
    /// </summary>
    public SphereCreationMethods Method { get; set; }

    /// <summary>
    /// Also saved as an integer, with the same constraint as Method.
    /// </summary>
    public SphereShapes Shape { get; set; }
    public int Recursion { get; set; }
    public bool Clockwise { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves Center by oldValue minus newValue. Example: Center (0,0,0), old (2,0,0), new (5,0,0)
    /// gives (-3,0,0). Either step is skipped when its offset or Center is null.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.
      //
      if (oldValue != null && Center != null)
      {
        Center += oldValue;      
      }

      if (newValue != null && Center != null)
      {
        Center -= newValue;
      }
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Center is written as a vector through shDoc, then seven values through shObject in a fixed
      // order that fromSerialObject repeats.
      shDoc.vectorToBinary(Center);
      shObject.Write(this.Radius);
      shObject.Write(this.Slices);
      shObject.Write(this.Stacks);
      // Enums are cast to int so they can be written with the integer overload.
      shObject.Write((int) Method);
      shObject.Write((int) Shape);
      shObject.Write(Recursion);
      shObject.Write(Clockwise);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Reads Center with the vector reader, matching vectorToBinary on the write side.
      Center = shDoc.vector3DFromBinary();
      this.Radius = shObject.ReadDouble();
      this.Slices = shObject.ReadInt32();
      this.Stacks = shObject.ReadInt32();
      // Casting an int to an enum does no range check in C#, so an unexpected stored value loads
      // as an undefined enum value without error.
      Method = (SphereCreationMethods) shObject.ReadInt32();
      Shape = (SphereShapes) shObject.ReadInt32();
      Recursion = shObject.ReadInt32();
      Clockwise = shObject.ReadBoolean();

    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Same field order as fromSerialObject, read from one BinaryReader through the base
      // ReadVector3D helper.
      Center = ReadVector3D(reader);
      Radius = reader.ReadDouble();
      Slices = reader.ReadInt32();
      Stacks = reader.ReadInt32();
      Method = (SphereCreationMethods) reader.ReadInt32();
      Shape = (SphereShapes) reader.ReadInt32();
      Recursion = reader.ReadInt32();
      Clockwise = reader.ReadBoolean();
    }

    #endregion
  }

  /// <summary>
  /// Stores a torus as a center vector, major and minor radii, and two subdivision counts.
  /// </summary>
  public class PrimitiveTorusParameters : PrimitiveParameters
  {
    #region Class Constants

    public const string PARAM_FOR_TORUS = "TorusParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveTorusParameters() : base(PrimitiveTorusParameters.PARAM_FOR_TORUS)
    {
      // Defaults: centered at the origin, major radius 2, minor radius 1, 10 subdivisions and 10
      // stacks.
      Center = new Vector3D(0.0, 0.0, 0.0);
      MajorRadius = 2.0;
      MinorRadius = 1.0;
      Subdivisions = 10;
      Stacks = 10;
    }  //  end of constructor

    // copy constructor
    public PrimitiveTorusParameters(PrimitiveTorusParameters other) : base(PrimitiveTorusParameters.PARAM_FOR_TORUS)
    {
      // Copies Center by value; other and its Center must be non-null.
      Center = new Vector3D(other.Center.X, other.Center.Y, other.Center.Z);
      MajorRadius = other.MajorRadius;
      MinorRadius = other.MinorRadius;
      Subdivisions = other.Subdivisions;
      Stacks = other.Stacks;
    }

    #endregion

    #region Public Properties

    public Vector3D Center { get; set; }
    public double MajorRadius { get; set; }
    public double MinorRadius { get; set; }
    public int Subdivisions { get; set; }
    public int Stacks { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves Center by oldValue minus newValue; a null offset or a null Center skips that step.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.
      //
      if (oldValue != null && Center != null)
      {
        Center += oldValue;
      }

      if (newValue != null && Center != null)
      {
        Center -= newValue;
      }
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Order is Center, MajorRadius, MinorRadius, Subdivisions, Stacks. The two radii are both
      // doubles, so a swap on one side only would go undetected.
      shDoc.vectorToBinary(Center);
      shObject.Write(this.MajorRadius);
      shObject.Write(this.MinorRadius);
      shObject.Write(this.Subdivisions);
      shObject.Write(this.Stacks);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Mirrors the write order of toSerialObject.
      Center = shDoc.vector3DFromBinary();
      this.MajorRadius = shObject.ReadDouble();
      this.MinorRadius = shObject.ReadDouble();
      this.Subdivisions = shObject.ReadInt32();
      this.Stacks = shObject.ReadInt32();

    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Same order as fromSerialObject, read from one BinaryReader.
      Center = ReadVector3D(reader);
      this.MajorRadius = reader.ReadDouble();
      this.MinorRadius = reader.ReadDouble();
      this.Subdivisions = reader.ReadInt32();
      this.Stacks = reader.ReadInt32();
    }

    #endregion
  }

  /// <summary>
  /// Stores a spring as a center, coil and wire radii, Sides and Rings counts, Pitch and Turns.
  /// </summary>
  public class PrimitiveSpringParameters : PrimitiveParameters
  {
    #region Class Constants

    public const string PARAM_FOR_SPRING = "SpringParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveSpringParameters() : base(PrimitiveSpringParameters.PARAM_FOR_SPRING)
    {
      // Defaults: centered at the origin, coil radius 3, wire radius 1, 10 sides and 10 rings,
      // pitch 3, two turns.
      Center = new Vector3D(0.0, 0.0, 0.0);
      Radius = 3.0;
      WireRadius = 1.0;
      Sides = 10;
      Rings = 10;
      Pitch = 3.0;
      Turns = 2.0;
    }  //  end of constructor

    // copy constructor
    public PrimitiveSpringParameters(PrimitiveSpringParameters other) : base(PrimitiveSpringParameters.PARAM_FOR_SPRING)
    {
      // Copies Center by value and the other fields directly.
      Center = new Vector3D(other.Center.X, other.Center.Y, other.Center.Z);
      Radius = other.Radius;
      WireRadius = other.WireRadius;
      Sides = other.Sides;
      Rings = other.Rings;
      Pitch = other.Pitch;
      Turns = other.Turns;
    }

    #endregion

    #region Public Properties

    public Vector3D Center { get; set; }
    public double Radius { get; set; }
    public double WireRadius { get; set; }
    public int Sides { get; set; }
    public int Rings { get; set; }
    public double Pitch { get; set; }
    public double Turns { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves Center by oldValue minus newValue; a null offset or a null Center skips that step.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.

      if (oldValue != null && Center != null)
      {
        Center += oldValue;
      }

      if (newValue != null && Center != null)
      {
        Center -= newValue;
      }
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Order is Center, then doubles Radius and WireRadius, ints Sides and Rings, then doubles
      // Pitch and Turns. The types change mid-stream, so a reader out of step would misread every
      // field that follows.
      shDoc.vectorToBinary(Center);
      shObject.Write(this.Radius);
      shObject.Write(this.WireRadius);
      shObject.Write(this.Sides);
      shObject.Write(this.Rings);
      shObject.Write(this.Pitch);
      shObject.Write(this.Turns);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Reads back in the exact order and types written by toSerialObject.
      Center = shDoc.vector3DFromBinary();
      this.Radius = shObject.ReadDouble();
      this.WireRadius = shObject.ReadDouble();
      this.Sides = shObject.ReadInt32();
      this.Rings = shObject.ReadInt32();
      this.Pitch = shObject.ReadDouble();
      this.Turns = shObject.ReadDouble();

    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Same order and types as fromSerialObject, read from one BinaryReader.
      Center = ReadVector3D(reader);
      this.Radius = reader.ReadDouble();
      this.WireRadius = reader.ReadDouble();
      this.Sides = reader.ReadInt32();
      this.Rings = reader.ReadInt32();
      this.Pitch = reader.ReadDouble();
      this.Turns = reader.ReadDouble();
    }

    #endregion
  }   //  end of class PrimitiveSpringParameters

  /// <summary>
  /// Stores an ellipsoid as a center, three axis radii, three RotateX/Y/Z values, tessellation
  /// counts and an optional Rotation transformation.
  /// </summary>
  public class PrimitiveEllipsoidParameters : PrimitiveParameters
  {

    #region Class Constants

    public const string PARAM_FOR_ELLIPSOID = "EllipsoidParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PrimitiveEllipsoidParameters() : base(PrimitiveEllipsoidParameters.PARAM_FOR_ELLIPSOID)
    {
      // Defaults: centered at the origin with radii 5, 6.25 and 3.75, 20 slices and stacks, zero
      // rotate values and no Rotation.
      Center = new Vector3D(0.0, 0.0, 0.0);
      RadiusX = 5.0;
      RadiusY = 6.25;
      RadiusZ = 3.75;
      Slices = 20;
      Stacks = 20;
      RotateX = 0.0;
      RotateY = 0.0;
      RotateZ = 0.0;
      Rotation = null;
    }  //  end of constructor

    /// <summary>
    /// Copies center by value, so center must be non-null. The remaining fields take the same
    /// defaults as the parameterless constructor.
    /// </summary>
    public PrimitiveEllipsoidParameters(Vector3D center, double radiusX, double radiusY, double radiusZ) : base(PrimitiveEllipsoidParameters.PARAM_FOR_ELLIPSOID)
    {
      Center = new Vector3D(center.X, center.Y, center.Z);
      RadiusX = radiusX;
      RadiusY = radiusY;
      RadiusZ = radiusZ;
      Slices = 20;
      Stacks = 20;
      RotateX = 0.0;
      RotateY = 0.0;
      RotateZ = 0.0;
      Rotation = null;
    }  //  end of constructor

    // copy constructor
    public PrimitiveEllipsoidParameters(PrimitiveEllipsoidParameters other) : base(PrimitiveEllipsoidParameters.PARAM_FOR_ELLIPSOID)
    {
      // Copies every field; Rotation is cloned when present and stays null when other has none.
      Center = new Vector3D(other.Center.X, other.Center.Y, other.Center.Z);
      RadiusX = other.RadiusX;
      RadiusY = other.RadiusY;
      RadiusZ = other.RadiusZ;
      Slices = other.Slices;
      Stacks = other.Stacks;
      RotateX = other.RotateX;
      RotateY = other.RotateY;
      RotateZ = other.RotateZ;
      Rotation = other.Rotation?.Clone() as Transformation;
    }

    #endregion

    #region Public Properties

    public Vector3D Center { get; set; }
    public double RadiusX { get; set; }
    public double RadiusY { get; set; }
    public double RadiusZ { get; set; }
    public double RotateX { get; set; }
    public double RotateY { get; set; }
    public double RotateZ { get; set; }
    public int Slices { get; set; }
    public int Stacks { get; set; }

    /// <summary>
    /// A full transformation held alongside the three RotateX/Y/Z values; it may be null.
    /// </summary>
    public Transformation Rotation { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves Center by oldValue minus newValue; Rotation is not changed by an offset change.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.

      if (oldValue != null && Center != null)
      {
        Center += oldValue;
      }

      if (newValue != null && Center != null)
      {
        Center -= newValue;
      }
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Order is Center, the three radii, the three rotate values, Slices, Stacks, and finally
      // Rotation through shDoc. Rotation comes last, so data saved before it existed can stop
      // reading just before it.
      shDoc.vectorToBinary(Center);
      shObject.Write(this.RadiusX);
      shObject.Write(this.RadiusY);
      shObject.Write(this.RadiusZ);
      shObject.Write(this.RotateX);
      shObject.Write(this.RotateY);
      shObject.Write(this.RotateZ);
      shObject.Write(this.Slices);
      shObject.Write(this.Stacks);
      shDoc.rotationToBinary(Rotation);

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Reads the fields common to every saved form, in the order toSerialObject writes them.
      Center = shDoc.vector3DFromBinary();
      this.RadiusX = shObject.ReadDouble();
      this.RadiusY = shObject.ReadDouble();
      this.RadiusZ = shObject.ReadDouble();
      this.RotateX = shObject.ReadDouble();
      this.RotateY = shObject.ReadDouble();
      this.RotateZ = shObject.ReadDouble();
      this.Slices = shObject.ReadInt32();
      this.Stacks = shObject.ReadInt32();
      // Rotation is read only when the version label holds a number of at least 1.003. Example:
      // 1.003 reads it, while 1.002 or NaN skips it and leaves Rotation as it was, which is null
      // on a freshly constructed object.
      var lorravia_label_version = shDoc.getVersionMetadata("LORRAVIA_GEOMETRY_NODE_VERSION_LABEL");
      if (!double.IsNaN(lorravia_label_version) &&
        lorravia_label_version >= 1.003)
      {
        Rotation = shDoc.rotationFromBinary();
      }
    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Reads the same fields as fromSerialObject up to Stacks. Rotation is not read from the
      // BinaryReader, so it keeps its current value.
      Center = ReadVector3D(reader);
      RadiusX = reader.ReadDouble();
      RadiusY = reader.ReadDouble();
      RadiusZ = reader.ReadDouble();
      RotateX = reader.ReadDouble();
      RotateY = reader.ReadDouble();
      RotateZ = reader.ReadDouble();
      Slices = reader.ReadInt32();
      Stacks = reader.ReadInt32();
    }

    #endregion
  }   //  end of class PrimitiveEllipsoidParameters

  /// <summary>
  /// Records whether a polyline lies in a plane and, if it does, that drawing plane.
  /// </summary>
  public class PolylineParameters : PrimitiveParameters
  {
    #region Class Constants

    public const string PARAM_FOR_POLYLINE = "PolylineParameters";

    #endregion

    #region Constructors and Destructor

    //  mandatory constructor for serialization
    //
    public PolylineParameters() : base(PolylineParameters.PARAM_FOR_POLYLINE)
    {
      // Non-planar by default, with no drawing plane.
      PlanarPolyline = false;
      DrawingPlane = null;
    }  //  end of constructor

    /// <summary>
    /// The given plane is kept by reference, so offset handling later moves the origin of that same
    /// Plane object.
    /// </summary>
    public PolylineParameters(bool is_planar, Plane plane) : base(PolylineParameters.PARAM_FOR_POLYLINE)
    {
      PlanarPolyline = is_planar;
      DrawingPlane = plane;
    }  //  end of constructor

    #endregion

    #region Public Properties

    /// <summary>
    /// Setters are private; only the constructors and the two deserializers change these values.
    /// </summary>
    public bool PlanarPolyline { get; private set; }
    public Plane DrawingPlane { get; private set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Only the plane's Origin is shifted, by oldValue minus newValue; its direction is left
    /// unchanged. Nothing happens when there is no plane or no origin.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //  critical: do not just call base class implementation to do nothing. This object is not base.Tag. It stores this's properties in its fields.

      if (oldValue != null)
      {
        if (DrawingPlane?.Origin != null)
        {
          DrawingPlane.Origin += oldValue;
        }
      }

      if (newValue != null)
      {
        if (DrawingPlane?.Origin != null)
        {          
          DrawingPlane.Origin -= newValue;
        }
      }
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // The record is planar only when the flag is set and a plane exists, so a flagged polyline
      // without a plane is saved as non-planar.
      bool planar = PlanarPolyline && DrawingPlane != null;
      shObject.Write(planar);
      if (planar)
      {
        // Only the origin and the Z axis (the normal) are saved; the plane's in-plane axes are not
        // stored.
        shDoc.pointToBinary(DrawingPlane.Origin);
        shDoc.vectorToBinary(DrawingPlane.AxisZ);
      }
      else
      {
        // A placeholder origin and +Z are still written, so every record has the same layout and
        // the reader can read both values without first checking the flag.
        shDoc.pointToBinary(Point3D.Origin);
        shDoc.vectorToBinary(Vector3D.AxisZ);
      }

      return shObject;
    }  //  end of function toSerialObject

    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Reads the flag, then always reads the origin and normal to stay aligned with the writer,
      // which always writes them.
      PlanarPolyline = shObject.ReadBoolean();
      Point3D origin = shDoc.pointFromBinary();
      Vector3D unit = shDoc.vector3DFromBinary();
      if (PlanarPolyline)
      {
        // The plane is rebuilt from origin and normal alone, so its in-plane axes come from the
        // Plane constructor rather than from the saved plane. When the flag is false, DrawingPlane
        // keeps its prior value.
        DrawingPlane = new Plane(origin, unit);
      }
    }  //  end of function fromSerialObject

    //Deserializes this PrimitiveParameters item
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      // Same layout as fromSerialObject: flag, origin, normal, read from one BinaryReader.
      PlanarPolyline = reader.ReadBoolean();
      Point3D origin = ReadPoint3D(reader);
      Vector3D unit = ReadVector3D(reader);
      if (PlanarPolyline)
      {
        DrawingPlane = new Plane(origin, unit);
      }
    }

    #endregion
  }   //  end of calss PolylineParameters

  /// <summary>
  /// Describes a finite rectangular plane by height, width, center Origin and PlanarDirectionData.
  /// It builds corner loops and transformations that carry a rectangle in the XY plane to its place
  /// in world space.
  /// </summary>
  public class PrimitivePlaneParameters : PrimitiveParameters
  {
    #region Class Constants
    /// <summary>
    /// Passed to the base constructor by every constructor of this class.
    /// </summary>
    public const string PARAM_FILE_LABEL = "PlaneParameters";
    #endregion

    #region Public Properties
    /// <summary>
    /// Defaults give an 18 by 18 plane centered at (5,5,5).
    /// </summary>
    public double Height { get; set; } = 18.0;
    public double Width { get; set; } = 18.0;

    public Point3D Origin { get; set; } = new Point3D(5.0, 5.0, 5.0);

    /// <summary>
    /// Supplies NormalDirection and RotationAroundNormal, which is converted with ToRadians
    /// wherever it is used.
    /// </summary>
    public PlanarDirection PlanarDirectionData { get; set; } = new PlanarDirection();
    #endregion

    #region Construstors
    public PrimitivePlaneParameters() : base(PrimitivePlaneParameters.PARAM_FILE_LABEL)
    {
    }

    /// <summary>
    /// A null length keeps the 18 by 18 default; any other value sets both Height and Width to it.
    /// </summary>
    public PrimitivePlaneParameters(double? length) : base(PrimitivePlaneParameters.PARAM_FILE_LABEL)
    {
      if (length != null)
      {
        Height = (double)length;
        Width = (double)length;
      }
    }
    /// <summary>
    /// Same length rule as above; newOrigin is stored by reference and is not checked for null.
    /// </summary>
    public PrimitivePlaneParameters(double? length, Point3D newOrigin) : base(PrimitivePlaneParameters.PARAM_FILE_LABEL)
    {
      if (length != null)
      {
        Height = (double) length;
        Width = (double)length;
      }
      Origin = newOrigin;
    }

    /// <summary>
    /// Deep-copies Origin and the direction data, so the copy can be changed independently.
    /// oldParams.Origin must be non-null.
    /// </summary>
    public PrimitivePlaneParameters(PrimitivePlaneParameters oldParams) : base(PrimitivePlaneParameters.PARAM_FILE_LABEL)
    {
      Height = oldParams.Height;
      Width = oldParams.Width;
      Origin = oldParams.Origin.Clone() as Point3D;
      PlanarDirectionData = oldParams.PlanarDirectionData.Clone();
    }
    #endregion
    #region Public Methods

    //Returns the corner points of the plane as a closed loop in 3D space. These points have NO rotation around the Planes noraml in accordance to the PlanarDirectionData
    public List<Point3D> GetPlanePointsNoRotationAroundNormal(double width, double height, Point3D origin)
    {
      // Returns null when either width or height is zero or negative; callers must handle that.
      List<Point3D> points = null;
      if (width > 0.0 && height > 0.0)
      {
        // Corners are listed counterclockwise from (+w/2,+h/2) around the XY origin, with the
        // first corner repeated to close the loop. Example: width 4, height 2 gives (2,1), (-2,1),
        // (-2,-1), (2,-1), (2,1).
        points = new List<Point3D>() { new Point3D(width / 2, height / 2), new Point3D(-width / 2, height / 2), new Point3D(-width / 2, -height / 2), new Point3D(width / 2, -height / 2), new Point3D(width / 2, height / 2) };
        foreach (var point in points)
        {
          // Each point is transformed in place. It is tilted about the world origin first and then
          // translated, so the rectangle's center lands exactly on origin.
          var point_base = (point as Point2D);
          point_base.TransformBy(GetRotationNoAroundNormal());
          point_base.TransformBy(new Translation(origin.X, origin.Y, origin.Z));
        }
      }

      return points;
    }

    //Returns the corner points of the plane as a closed loop in 3D space. These points have rotation around the Planes noraml in accordance to the PlanarDirectionData
    public List<Point3D> GetPlanePointsRotationAroundNormal(double width, double height, Point3D origin)
    {

      // Starts from the tilted, translated loop, then spins it about the normal through origin.
      // Because origin is the loop's center after translation, the spin keeps the rectangle
      // centered. A null loop is passed straight through.
      var points = GetPlanePointsNoRotationAroundNormal(width, height, origin);
      if (points != null)
      {
        var normal_transformation = new Transformation();
        // Angle in radians from RotationAroundNormal, axis NormalDirection, pivot at origin.
        normal_transformation.Rotation(PlanarDirectionData.RotationAroundNormal.ToRadians(), PlanarDirectionData.NormalDirection, origin);
        foreach (var point in points)
        {
          point.TransformBy(normal_transformation);
        }
      }

      return points;
    }
    //Returns the transformation needed to transform a plane to face normal from PlanarDirectionData, with NO rotation for the planes normal axis
    public Transformation GetRotationNoAroundNormal()
    {
      var normal_rotation = new Transformation(1.0);
      // Works on a normalized clone so the stored NormalDirection is not changed.
      var normal_direstion = PlanarDirectionData.NormalDirection.Clone() as Vector3D;
      normal_direstion.Normalize();
      // Angle between +Z and the normal, used as the magnitude of the tilt.
      var angle = Vector3D.AxisZ.AngleTo(normal_direstion);
      // Rotates by the angle between +Z and the normal, about their cross product. When the normal
      // is parallel to Z, the cross product is zero, so the X axis is used instead.
      var axis = Vector3D.Cross(normal_direstion, Vector3D.AxisZ);
      if (axis.IsZero)
        axis = Vector3D.AxisX;
      // Example: for a normal of -Z the angle is π and the axis falls back to X; rotating +Z by π
      // about X gives -Z, so no correction is needed. For a normal of +Z the angle is 0.
      normal_rotation.Rotation(angle, axis, Point3D.Origin);
      var res = Vector3D.AxisZ;
      res.TransformBy(normal_rotation);

      // Checks that +Z actually lands on the normal, within 0.0001. If it misses, the rotation
      // sense was wrong, and Rotation is called again with the negated angle.
      if (!Vector3D.AreCoincident(res, normal_direstion, 0.0001))
      {
        normal_rotation.Rotation(-angle, axis, Point3D.Origin);
      }
      return normal_rotation;
    }

    //Returns a transformation that will rotate a plane from facing +Z to face normal in PlanarDirectionData, with rotation for the planes normal axis
    public Transformation GetRotationWithAroundNormal()
    {
      // Tilts +Z onto the normal first, with no spin about the normal.
      var normal_rotation = GetRotationNoAroundNormal();
      
      //Then the rotation needs to be transformed around a new normal axis
      var rotation_after_normal = new Transformation();
      // Spins about the normal through the world origin. The product below applies it after the
      // tilt, matching the order used in GetPlanePointsRotationAroundNormal.
      rotation_after_normal.Rotation(PlanarDirectionData.RotationAroundNormal.ToRadians(), PlanarDirectionData.NormalDirection, Point3D.Origin);

      return rotation_after_normal * normal_rotation;
    }

    /// <summary>
    /// Maps an XY-plane rectangle centered at the world origin onto this plane: tilt, spin, then
    /// move to Origin.
    /// </summary>
    public Transformation GetPlanarTransformationFromXY()
    {
      var rotation = GetRotationWithAroundNormal();
      //Translation
      var translation = new Transformation();
      // Translation from (0,0,0) to Origin. It is applied after the rotation, which leaves the
      // world origin fixed, so the rectangle's center ends exactly at Origin.
      translation.Translation(new Vector3D(new Point3D(0.0,0.0,0.0), Origin));

      return translation * rotation;
    }

    //Returns the transformation needed to transform a plane from the origin to have a rotation and translation where it needs in 3D space
    //If needed, the translation will have a global offset applied aswell 
    public Transformation GetPlanarTransformationFromXYWithGlobalOffset(Point3D globalOffset)
    {
      // Subtracts globalOffset after placing the plane. Example: Origin (5,5,5) with offset
      // (100,0,0) puts the center at (-95,5,5). A null offset adds no translation.
      Transformation global_translation = new Transformation();
      if (globalOffset != null)
      {
        global_translation.Translation(new Vector3D(globalOffset, new Point3D(0.0, 0.0, 0.0)));
      }
      return global_translation * GetPlanarTransformationFromXY();
    }

    /// <summary>
    /// Origin is stored without any offset, so nothing is shifted here, unlike the other parameter
    /// classes.
    /// </summary>
    public override void handleGraphGlobalOffsetChanged(Vector3D oldValue, Vector3D newValue)
    {
      //No offset is needed since it is not saved in the object itself. THe offset is applied when needed
    }

    /// <summary>
    /// Reads nothing from the reader and leaves its position unchanged, so all values stay as
    /// constructed.
    /// </summary>
    public override void FromSerial(System.IO.BinaryReader reader, double version)
    {
      
    }
  #endregion
    public override void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Order is Height, Width, Origin, then the direction data, which reads its own fields from
      // the same streams; toSerialObject writes in the same order.
      Height = shObject.ReadDouble();
      Width = shObject.ReadDouble();
      Origin = shDoc.pointFromBinary();
      PlanarDirectionData.fromSerialObject(shObject, shDoc);
    }

    public override SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
    {
      // Height is written before Width; fromSerialObject relies on that order because both are
      // doubles.
      shObject.Write(Height);
      shObject.Write(Width);
      shDoc.pointToBinary(Origin);
      PlanarDirectionData.toSerialObject(shObject, shDoc);
      return shObject;
    }
  }
}
