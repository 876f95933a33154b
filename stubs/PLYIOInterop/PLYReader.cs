// Stand-in for PLYIOInterop.PLYReader (native PLY reader wrapper, not in this source): reads the
// vertex positions and the faces of an ASCII or binary PLY file; faces of more than three
// vertices are split into fans of triangles.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PLYIOInterop
{
    public class PLYReader
    {
        private readonly List<double> _vertices = new List<double>();
        private readonly List<int> _faces = new List<int>();

        /// <summary>The number of vertices read.</summary>
        public int size_vertex_list => _vertices.Count / 3;

        /// <summary>The number of triangles read.</summary>
        public int size_face_list => _faces.Count / 3;

        /// <summary>Reads the file; false when it is no PLY file this reader understands.</summary>
        public bool read_ply(string path)
        {
            _vertices.Clear();
            _faces.Clear();
            try
            {
                using (var stream = File.OpenRead(path))
                    return Read(stream);
            }
            catch (IOException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>Copies the vertices as x, y, z triples into the array.</summary>
        public void get_vertex_list(double[] vertices) => _vertices.CopyTo(0, vertices, 0, Math.Min(vertices.Length, _vertices.Count));

        /// <summary>Copies the triangles as vertex index triples into the array.</summary>
        public void get_face_list(int[] faces) => _faces.CopyTo(0, faces, 0, Math.Min(faces.Length, _faces.Count));

        private class Property
        {
            public string Name;
            public string Type;
            public string CountType; // set for a list property
        }

        private class Element
        {
            public string Name;
            public int Count;
            public readonly List<Property> Properties = new List<Property>();
        }

        private bool Read(Stream stream)
        {
            if (ReadHeaderLine(stream) != "ply")
                return false;
            string format = null;
            var elements = new List<Element>();
            for (string line = ReadHeaderLine(stream); line != "end_header"; line = ReadHeaderLine(stream))
            {
                if (line == null)
                    return false;
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0] == "comment" || parts[0] == "obj_info")
                    continue;
                if (parts[0] == "format")
                    format = parts[1];
                else if (parts[0] == "element")
                    elements.Add(new Element { Name = parts[1], Count = int.Parse(parts[2], CultureInfo.InvariantCulture) });
                else if (parts[0] == "property" && elements.Count > 0)
                {
                    var p = parts[1] == "list"
                        ? new Property { CountType = parts[2], Type = parts[3], Name = parts[4] }
                        : new Property { Type = parts[1], Name = parts[2] };
                    elements[elements.Count - 1].Properties.Add(p);
                }
            }

            Func<string, double> next;
            if (format == "ascii")
            {
                var tokens = new Queue<string>(new StreamReader(stream, Encoding.ASCII).ReadToEnd()
                    .Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                next = type => double.Parse(tokens.Dequeue(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            else if (format == "binary_little_endian" || format == "binary_big_endian")
            {
                var reader = new BinaryReader(stream);
                bool swap = (format == "binary_big_endian") == BitConverter.IsLittleEndian;
                next = type => ReadBinary(reader, type, swap);
            }
            else
                return false;

            foreach (var element in elements)
            {
                for (int n = 0; n < element.Count; n++)
                {
                    double x = 0, y = 0, z = 0;
                    List<int> face = null;
                    foreach (var p in element.Properties)
                    {
                        if (p.CountType != null)
                        {
                            int count = (int)next(p.CountType);
                            var items = new List<int>(count);
                            for (int k = 0; k < count; k++)
                                items.Add((int)next(p.Type));
                            if (p.Name == "vertex_indices" || p.Name == "vertex_index")
                                face = items;
                            continue;
                        }
                        double v = next(p.Type);
                        if (p.Name == "x") x = v;
                        else if (p.Name == "y") y = v;
                        else if (p.Name == "z") z = v;
                    }

                    if (element.Name == "vertex")
                    {
                        _vertices.Add(x);
                        _vertices.Add(y);
                        _vertices.Add(z);
                    }
                    else if (element.Name == "face" && face != null)
                    {
                        for (int k = 1; k + 1 < face.Count; k++)
                        {
                            _faces.Add(face[0]);
                            _faces.Add(face[k]);
                            _faces.Add(face[k + 1]);
                        }
                    }
                }
            }
            return true;
        }

        private static string ReadHeaderLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r')
                    sb.Append((char)b);
            return b < 0 && sb.Length == 0 ? null : sb.ToString().Trim();
        }

        private static double ReadBinary(BinaryReader reader, string type, bool swap)
        {
            switch (type)
            {
                case "char": case "int8": return reader.ReadSByte();
                case "uchar": case "uint8": return reader.ReadByte();
                case "short": case "int16": return BitConverter.ToInt16(Bytes(reader, 2, swap), 0);
                case "ushort": case "uint16": return BitConverter.ToUInt16(Bytes(reader, 2, swap), 0);
                case "int": case "int32": return BitConverter.ToInt32(Bytes(reader, 4, swap), 0);
                case "uint": case "uint32": return BitConverter.ToUInt32(Bytes(reader, 4, swap), 0);
                case "float": case "float32": return BitConverter.ToSingle(Bytes(reader, 4, swap), 0);
                case "double": case "float64": return BitConverter.ToDouble(Bytes(reader, 8, swap), 0);
                default: throw new FormatException("Unknown PLY property type " + type);
            }
        }

        private static byte[] Bytes(BinaryReader reader, int count, bool swap)
        {
            var bytes = reader.ReadBytes(count);
            if (bytes.Length < count)
                throw new FormatException("The PLY file ends early.");
            if (swap)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
