/*
 * Holds parameter sets for building a tunnel path: a direction with offset and depths, a data file
 * with its type, a drawing plane with its orientation, and a stretch cut from an existing curve.
 * Each class has a copy constructor and a toXML/fromXML pair that write and read the same keys on
 * one XObjectElement. Where a copy constructor copies vectors, planes or curves, it gives the copy
 * its own objects. SubPathParameters differs in one respect: its curves are stored in the
 * document's ArbitraryData under keys built from its ID, so the ID must be read before the curves
 * can be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using devDept.Geometry;
using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace TunnelDesigner
{
    /// <summary>
    /// Direction, offset and depths for a path. IsDefined tells a set built from real values apart
    /// from the zeroed default that Initialize produces.
    /// </summary>
    public class ExtrudePathParameters
    {
        public Vector3D Direction { get; private set; }
        public double Offset { get; private set; }
        public double Depth { get; set; }
        public bool IsDefined { get; private set; }
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }

        /// <summary>
        /// This property is getter-only and is only ever set to NONE, and neither toXML nor fromXML
        /// stores it, so it is always NONE.
        /// </summary>
        public PathSmoothingType SmoothingType { get; } = PathSmoothingType.NONE;

        public ExtrudePathParameters(Vector3D v, double off, double depth, double startdepth, double enddepth)
        {
            // The components are copied so that later changes to the caller's vector do not reach
            // Direction.
            Direction = new Vector3D(v.X, v.Y, v.Z);
            Offset = off;
            Depth = depth;
            IsDefined = true;
            StartDepth = startdepth;
            EndDepth = enddepth;
        }

        public ExtrudePathParameters(ExtrudePathParameters p)
        {
            // A null or undefined source gives the zeroed, undefined state instead of a copy of
            // its fields.
            if (p == null || !p.IsDefined) {
                Initialize();
            } else {
                // The vector is built from the component array so the copy owns its own Direction.
                Direction = new Vector3D(p.Direction.ToArray());
                Offset = p.Offset;
                Depth = p.Depth;
                IsDefined = true;
                StartDepth = p.StartDepth;
                EndDepth = p.EndDepth;
                SmoothingType = PathSmoothingType.NONE;
            }
        }

        /// <summary>
        /// This chains to the copy constructor with null, which runs Initialize: zero direction,
        /// zero offset and depths, and IsDefined false.
        /// </summary>
        public ExtrudePathParameters() : this(null) {}

        /// <summary>
        /// The direction components are written into the existing Direction vector rather than
        /// replacing it. IsDefined is read back as well, so a loaded set keeps its defined or
        /// undefined state.
        /// </summary>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            Direction.X = xData.Item("Direction.X", Direction.X);
            Direction.Y = xData.Item("Direction.Y", Direction.Y);
            Direction.Z = xData.Item("Direction.Z", Direction.Z);
            Offset = xData.Item("Offset", Offset);
            Depth = xData.Item("Depth", Depth);
            IsDefined = xData.Item("IsDefined", IsDefined);
            StartDepth = xData.Item("StartDepth", StartDepth);
            EndDepth = xData.Item("EndDepth", EndDepth);
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("Direction.X", Direction.X);
            xData.Item("Direction.Y", Direction.Y);
            xData.Item("Direction.Z", Direction.Z);
            xData.Item("Offset", Offset);
            xData.Item("Depth", Depth);
            xData.Item("IsDefined", IsDefined);
            xData.Item("StartDepth", StartDepth);
            xData.Item("EndDepth", EndDepth);
            return xData;
        }

        private void Initialize()
        {
            Direction = new Vector3D(0, 0, 0);
            Offset = 0;
            Depth = 0;
            IsDefined = false;
            StartDepth = 0.0;
            EndDepth = 0.0;
        }

    }

    /// <summary>
    /// Describes a path taken from a file: its data type, location, depths and smoothing. IsEmpty
    /// is true when FilePath is null or empty.
    /// </summary>
    public class DataPathParameters
    {
        public string FilePath { get; private set; }
        public PathDataType DataType { get; private set; }
        public bool IsEmpty { get { return string.IsNullOrEmpty(FilePath); } }
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }
        public PathSmoothingType SmoothingType { get; set; }

        /// <summary>
        /// Every argument is optional, so a default instance has type NONE, an empty path (IsEmpty
        /// true) and zero depths.
        /// </summary>
        public DataPathParameters(PathDataType input = PathDataType.NONE, 
            string filepath = "", double startLen = 0.0, double endLen = 0.0,
            PathSmoothingType smoothingType = PathSmoothingType.NONE)
        {
            DataType = input;
            FilePath = filepath;
            StartDepth = startLen;
            EndDepth = endLen;
            SmoothingType = smoothingType;
        }

        /// <summary>
        /// FilePath is copied as it is, so both objects name the same file until CloneFileNotPath
        /// is called on one of them.
        /// </summary>
        public DataPathParameters(DataPathParameters p)
        {
            DataType = p.DataType;
            FilePath = p.FilePath;
            StartDepth = p.StartDepth;
            EndDepth = p.EndDepth;
            SmoothingType = p.SmoothingType;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // Unlike the other fields, DataType is given NONE as its second argument rather than
            // its current value.
            DataType = xData.Item("DataType", PathDataType.NONE);
            FilePath = xData.Item("FilePath", FilePath);
            StartDepth = xData.Item("StartDepth", StartDepth);
            EndDepth = xData.Item("EndDepth", EndDepth);
            
            // Smoothing is stored as the enum's file label string, not its numeric value, and is
            // mapped back to the enum through EnumViewConverter; toXML writes the same label.
            var s = xData.Item("PathSmoothType", EnumViewConverter.GetEnumFileLabel(SmoothingType));
            SmoothingType = (PathSmoothingType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PathSmoothingType), s);
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("DataType", DataType);
            xData.Item("FilePath", FilePath);
            xData.Item("StartDepth", StartDepth);
            xData.Item("EndDepth", EndDepth);
            xData.Item("PathSmoothType", EnumViewConverter.GetEnumFileLabel(SmoothingType));
            return xData;
        }

        /// <summary>
        /// Copies the file at FilePath to a new file named by a fresh GUID in the same directory,
        /// then points FilePath at the copy, so this object stops sharing the file with the one it
        /// was copied from. An empty path does nothing. Any exception is swallowed, and because
        /// FilePath is assigned last, it then stays unchanged.
        /// </summary>
        public void CloneFileNotPath()
        {
            if (string.IsNullOrEmpty(FilePath)) { return; }
            try
            {

                var p = System.IO.Path.GetDirectoryName(FilePath);

                // GetDirectoryName returns null for a root path and an empty string for a bare
                // file name. In both cases the new name is the GUID alone, with no extension,
                // relative to the working directory.
                var newpath = p == null ? Guid.NewGuid().ToString() : System.IO.Path.Combine(p, Guid.NewGuid().ToString());

                // File.Copy without overwrite throws when the target exists, so any file already
                // under that name is deleted first.
                if (System.IO.File.Exists(newpath))
                {
                    System.IO.File.Delete(newpath);
                }
                System.IO.File.Copy(FilePath, newpath);

                FilePath = newpath;
            }
            catch (Exception) {}
        }




    }

    /// <summary>
    /// Describes a path drawn on a plane: the plane, its orientation, the start and end depths, and
    /// the smoothing.
    /// </summary>
    public class DrawPathParameters
    {
        public double StartDepth { get; set; }
        public double EndDepth { get; set; }
        public PathSmoothingType SmoothingType { get; set; }

        public PlaneOrientation DrawPlaneOrientation { get; private set; }

        public Plane DrawPlane { get; private set; }


        public DrawPathParameters()
        {
            StartDepth = 0.0;
            EndDepth = 0.0;
            SmoothingType = PathSmoothingType.NONE;
            DrawPlaneOrientation = new PlaneOrientation();
            DrawPlane = Plane.XY;
        }

        /// <summary>
        /// pln and ori are stored as passed, without copying, unlike in SetDrawPlane and the copy
        /// constructor.
        /// </summary>
        public DrawPathParameters(Plane pln, PlaneOrientation ori, double startLen = 0.0, double endLen = 0.0, PathSmoothingType smoothingType = PathSmoothingType.NONE)
        {
            StartDepth = startLen;
            EndDepth = endLen;
            SmoothingType = smoothingType;
            DrawPlaneOrientation = ori;
            DrawPlane = pln;
        }

        public DrawPathParameters(DrawPathParameters p)
        {
            StartDepth = p.StartDepth;
            EndDepth = p.EndDepth;
            SmoothingType = p.SmoothingType;
            DrawPlaneOrientation = new PlaneOrientation(p.DrawPlaneOrientation);
            // The plane is rebuilt from its equation so the copy does not share the Plane object.
            DrawPlane = new Plane(p.DrawPlane.Equation);
            
        }

        /// <summary>
        /// Clones are stored, so later changes the caller makes to pln or ori do not affect this
        /// object.
        /// </summary>
        public void SetDrawPlane(Plane pln, PlaneOrientation ori)
        {
            DrawPlane = pln.Clone() as Plane;
            DrawPlaneOrientation = ori.Clone() as PlaneOrientation;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            StartDepth = xData.Item("StartDepth", StartDepth);
            EndDepth = xData.Item("EndDepth", EndDepth);

            var s = xData.Item("PathSmoothType", EnumViewConverter.GetEnumFileLabel(SmoothingType));
            SmoothingType = (PathSmoothingType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PathSmoothingType), s);


            // Reads back the coefficient list that toXML writes: first the count, then c0 up to
            // c(count-1), which together rebuild the plane.
            int numCoef = xData.Item("NumCoefficients", 0);

            var list = new List<double>(numCoef);

            for (int i = 0; i < numCoef; i++)
            {
                var val = xData.Item("c" + i.ToString(), 0.0);
                list.Add(val);
            }

            DrawPlane = new Plane(list.ToArray());

            // The orientation reads its own keys from this same element, into the existing
            // DrawPlaneOrientation object.
            DrawPlaneOrientation.fromXML(xData, xDoc);
      
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("StartDepth", StartDepth);
            xData.Item("EndDepth", EndDepth);
            xData.Item("PathSmoothType", EnumViewConverter.GetEnumFileLabel(SmoothingType));

            // For a four-coefficient equation, this writes NumCoefficients as 4 and the keys c0 to
            // c3.
            var coef = DrawPlane.Equation.ToArray();
            xData.Item("NumCoefficients", coef.Length);
            var cnt = 0;
            foreach (var c in coef)
            {
                xData.Item("c" + cnt.ToString(), c);
                cnt++;
            }

            // The orientation's keys go into this same element, so they must not clash with the
            // keys written above.
            DrawPlaneOrientation.toXML(xData, xDoc);

            return xData;

        }




    }

    /// <summary>
    /// Records a stretch of a path curve: the full path, the extracted sub-curve, its start and end
    /// lengths, its parameter values, and an ID that keys the curves in saved documents.
    /// </summary>
    public class SubPathParameters
    {
        /// <summary>
        /// Leaves the ID, curves and values unset; fromXML fills them in.
        /// </summary>
        public  SubPathParameters() {}
        public SubPathParameters(ICurve path, ICurve subpath, double startlen, double endlen, double tstart, double tend)
        {
            // Each new sub-path gets a fresh GUID, which later names its curves in ArbitraryData.
            ID = Guid.NewGuid().ToString();
            Path = path;
            SubPath = subpath;
            StartLength = startlen;
            EndLength = endlen;
            TStart = tstart;
            TEnd = tend;
        }
        public SubPathParameters(SubPathParameters p)
        {
            // If either curve is missing, the copy stays empty and has no ID.
            if (p.Path == null || p.SubPath == null) { return; }
            ID = p.ID;
            // The curves are cloned through Entity so the copy owns its geometry; a curve that is
            // not an Entity becomes null.
            Path = (p.Path as Entity)?.Clone() as ICurve;
            SubPath = (p.SubPath as Entity)?.Clone() as ICurve;
            StartLength = p.StartLength;
            EndLength = p.EndLength;
            TStart = p.TStart;
            TEnd = p.TEnd;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // ID has to be read first, because the curve keys in ArbitraryData are built from it.
            // A stored curve is taken as the object held in the dictionary, without cloning, and a
            // key that is absent leaves that curve unchanged.
            ID = xData.Item("ID", ID);
            StartLength = xData.Item("StartLength", StartLength);
            EndLength = xData.Item("EndLength", EndLength);
            TStart = xData.Item("TStart", TStart);
            TEnd = xData.Item("TEnd", TEnd);
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "SubPath"))
                SubPath = xDoc.ArbitraryData["<!Tunnel>" + ID + "SubPath"] as ICurve;
            if (xDoc.ArbitraryData.ContainsKey("<!Tunnel>" + ID + "Path"))
                Path = xDoc.ArbitraryData["<!Tunnel>" + ID + "Path"] as ICurve;
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("ID", ID);
            xData.Item("StartLength", StartLength);
            xData.Item("EndLength", EndLength);
            xData.Item("TStart", TStart);
            xData.Item("TEnd", TEnd);
            // The curves are not written to the element. Instead, clones are placed in the
            // document's ArbitraryData under keys made from the ID, replacing any entry with the
            // same key.
            if (SubPath != null)
                xDoc.ArbitraryData["<!Tunnel>" + ID + "SubPath"] = (SubPath as Entity).Clone();
            if (Path != null)
                xDoc.ArbitraryData["<!Tunnel>" + ID + "Path"] = (Path as Entity).Clone();
            return xData;
        }

        public string ID { get; private set; }
        public ICurve SubPath { get; private set; }
        public double StartLength { get; private set; }
        public double EndLength { get; private set; }
        public double TStart { get; private set; }
        public double TEnd { get; private set; }

        /// <summary>
        /// Private; it is used only by the copy constructor and by serialization.
        /// </summary>
        private ICurve Path { get; set; }


    }


}
