/*
 * Loads a Leapfrog model file, which is an XML header followed by a compressed binary section at
 * the end of the file, and turns it into a list of Eyeshot meshes with names and colours. The
 * constructor stores the file path and the temporary-file provider, and getVolumes does all the
 * work. getVolumes parses the header and writes the whole decompressed binary section to a
 * temporary file. For each mesh it then uses the decompressArray overloads to inflate the vertex
 * and triangle blocks, whose offsets count from the start of the binary section. Finally it moves
 * a boundary mesh to the front and recentres every mesh on that first mesh's bounding box.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Windows.Media;
using Microsoft.Win32;
using System.Xml.Linq;
using devDept.Geometry;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace LORRAVIA
{
    public class LeapfrogReader
	{
		/// <summary>
		/// Only stores its arguments; nothing is opened or read until getVolumes is called.
		/// </summary>
		public LeapfrogReader(string filename, TemporaryPersistence tempPersist)
		{
			Filename = filename;
			TempPersist = tempPersist;
		}


		/// <summary>
		/// Returns one (mesh, mesh name, colour) entry per attributedMesh, in document order,
		/// except for the boundary reordering done near the end. Each call reads the file again and
		/// asks TempPersist for a new temporary file.
		/// </summary>
		public List<Tuple<Mesh, string, Color>> getVolumes()
		{
			List<Tuple<Mesh, string, Color>> volumes= new List<Tuple<Mesh, string, Color>>();
			// Log is cleared on every call.
			Log = "";

            // read the xml headers
            string content = "";
			// FileShare.ReadWrite lets the header be read while another process still has the file
			// open for writing.
			using (StreamReader sr = new StreamReader(File.Open(Filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				string line;
				do
				{
					line = sr.ReadLine();
					// Lines are joined with no separator, so line breaks inside text values are
					// lost. XML markup itself parses fine without them.
					content += line;
				} while (line != null && line != LAST_LINE);
				sr.Read();
				sr.Read();
			}
            var xdoc = XDocument.Parse(content);

			XNamespace ns = "http://www.leapfrog3d.com/leapfrogmodelfile";
			XElement root = xdoc.Element(ns + "leapfrogModelFile");

			// extract binary data from lfm
			ulong binary_length = 0;
			XElement binaryInfo = root.Element(ns + "binaryInfo");
			XAttribute binaryInfoCompression = binaryInfo.Attribute("compression");
			XAttribute binaryInfoEndian = binaryInfo.Attribute("endian");
			// The binary section is taken to be the last binary_length bytes of the file. For
			// example, with a 1000-byte file and length 400, it starts at byte 600.
			binary_length = Convert.ToUInt64(binaryInfo.Attribute("length").Value);
			// The temporary file name is based on the model's file name plus the "bin" extension.
			string leapfrogBin = TempPersist.getTemporaryFile(Path.GetFileName(Filename), "bin");

            using (FileStream leapfrogFs = File.Open(Filename, FileMode.Open, FileAccess.Read))
            using (FileStream tempFs = File.Open(leapfrogBin, FileMode.CreateNew, FileAccess.Write))
            {
                // This check keeps the negative seek below from moving before the start of the
                // file.
                if (binary_length > (ulong)leapfrogFs.Length)
                    throw new InvalidDataException("Binary section length exceeds the model file size.");
                leapfrogFs.Seek(-(long)binary_length, SeekOrigin.End);
                leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
                leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
                // DeflateStream decodes raw deflate data only, which is why the two leading bytes
                // are consumed by hand before it starts.
                using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress))
                    stream.CopyTo(tempFs);
            }

            // process objects
            using (FileStream leapfrogFs = File.Open(Filename, FileMode.Open, FileAccess.Read))
			{
				// A second handle is opened so that every mesh block can be reached by seeking,
				// independently of the temporary copy.
				foreach (XElement leapfrogObject in root.Elements(ns + "leapfrogObject"))
				{
					XElement collectionOfMeshes = leapfrogObject.Element(ns + "collectionOfMeshes");
					string volumeName = collectionOfMeshes.Element(ns + "name").Value;
					foreach (XElement attributedMesh in collectionOfMeshes.Elements(ns + "attributedMesh"))
					{
						XElement mesh = attributedMesh.Element(ns + "mesh");
						string meshName = mesh.Element(ns + "name").Value;

						XElement meshVertices = mesh.Element(ns + "vertices");
						XAttribute meshVerticesCompressionLevel = meshVertices.Attribute("datatype");
                        long meshVertices_file_offset = Convert.ToInt64(meshVertices.Attribute("offset").Value);
                        long meshVertices_file_size = Convert.ToInt64(meshVertices.Attribute("size").Value);
                        // The range is checked before any seek, so an out-of-range offset fails
                        // with a clear InvalidDataException instead of reading unrelated bytes.
                        checkSection(meshVertices_file_offset, meshVertices_file_size, binary_length);
                        // tripleCount divides numElements by 3, so the array holds one entry per
                        // x,y,z point.
                        Tuple<double, double, double>[] vertices = new Tuple<double, double, double>[tripleCount(meshVertices)];
                        // Rewinding to the start of the binary section before each read is
                        // required because decompressArray seeks relative to the current position.
                        // With the section starting at byte 600 and offset 50, decoding begins at
                        // byte 650.
                        leapfrogFs.Seek(-(long)binary_length, SeekOrigin.End);
                        decompressArray(leapfrogFs, vertices, meshVertices_file_offset, meshVertices_file_size);
                        Point3D[] point3Ds = new Point3D[vertices.Length];
						for (int n = 0; n < vertices.Length; n++)
						{
							point3Ds[n] = new Point3D(vertices[n].Item1, vertices[n].Item2, vertices[n].Item3);
						}

						XElement meshTriangles = mesh.Element(ns + "triangles");
						XAttribute meshTrianglesCompressionLevel = meshTriangles.Attribute("datatype");
						long meshTriangles_file_offset = Convert.ToInt64(meshTriangles.Attribute("offset").Value);
						long meshTriangles_file_size = Convert.ToInt64(meshTriangles.Attribute("size").Value);
						checkSection(meshTriangles_file_offset, meshTriangles_file_size, binary_length);
                        // Each entry holds the three vertex indices of one triangle.
                        Tuple<int, int, int>[] meshTriangles_triangles = new Tuple<int, int, int>[tripleCount(meshTriangles)];
                        // Same rewind as for the vertices, so this offset is also relative to the
                        // binary section.
                        leapfrogFs.Seek(-(long)binary_length, SeekOrigin.End);
                        decompressArray(leapfrogFs, meshTriangles_triangles, meshTriangles_file_offset, meshTriangles_file_size);
                        IndexTriangle[] indexTriangles = new IndexTriangle[meshTriangles_triangles.Length];
						for (int n = 0; n < meshTriangles_triangles.Length; n++)
						{
							indexTriangles[n] = new IndexTriangle(meshTriangles_triangles[n].Item1, meshTriangles_triangles[n].Item2, meshTriangles_triangles[n].Item3);
						}

						// Meshes without a colour element get alpha 0, which is fully transparent
						// black. A listed colour is always fully opaque.
						Color volumeColor = Color.FromArgb(0, 0, 0, 0);
						XElement meshColour = mesh.Element(ns + "colour");
						if (meshColour != null)
						{
							// Convert.ToByte throws on values outside 0 to 255.
							byte red = Convert.ToByte(meshColour.Attribute("red").Value);
							byte green = Convert.ToByte(meshColour.Attribute("green").Value);
							byte blue = Convert.ToByte(meshColour.Attribute("blue").Value);
							volumeColor = Color.FromArgb(255, red, green, blue);
						}

						Mesh volumeMesh = new Mesh(point3Ds.Length, indexTriangles.Length, Mesh.natureType.Smooth);
						volumeMesh.Vertices = point3Ds;
						volumeMesh.Triangles = indexTriangles;
						// Regen rebuilds the mesh's derived data, including the BoxMin and BoxMax
						// used for centring below.
						volumeMesh.Regen(0);
						volumeMesh.FixNormals();
						volumes.Add(new Tuple<Mesh, string, Color>(volumeMesh, meshName, volumeColor));

						// mesh vertex attributes
						foreach (XElement vertexAttribute in attributedMesh.Elements(ns + "vertexAttribute"))
						{
						}
					}
				}
			}

			// find boundaries, pass them at position 0 for rendering
			for (int i = 1; i < volumes.Count; i++)
			{
				// Index 0 itself is never tested. When several names match, each match is swapped
				// into slot 0 in turn, so the last one wins. With boundaries at indexes 2 and 4,
				// slot 0 ends up holding the one from 4, and slot 4 holds the one from 2.
				if (volumes[i].Item2.EndsWith(" - Boundary"))
				{
					var swap = volumes[0];
					volumes[0] = volumes[i];
					volumes[i] = swap;
				}
			}

			// leapfrog meshes are sometimes not centered, so centering them
			if (volumes.Count > 0)
			{
				// The centre is the midpoint of the first mesh's bounding box. For example, BoxMin
				// (0,0,0) and BoxMax (10,20,4) give (5,10,2). It is computed once, before any
				// vertex moves, so every mesh is shifted by the same vector.
				Point3D center = 0.5 * (volumes[0].Item1.BoxMax + volumes[0].Item1.BoxMin);
				foreach (Tuple<Mesh, string, Color> volume in volumes)
				{
					for (int i = 0; i < volume.Item1.Vertices.Length; i++)
					{
						volume.Item1.Vertices[i] -= center;
					}
					// Regen refreshes each mesh's bounds and derived data after its vertices have
					// moved.
					volume.Item1.Regen(0);
				}
			}

			return volumes;
		}

		public string Filename { get; private set; }
		public TemporaryPersistence TempPersist { get; private set; }
		public string Log { get; private set; }
		/// <summary>
		/// Marks the last header line; getVolumes stops reading text once it meets this line.
		/// </summary>
		public const string LAST_LINE = "</leapfrogModelFile>";

		/// <summary>
		/// Returns a single-selection dialog filtered to .lfm files; the caller shows it.
		/// </summary>
		public static OpenFileDialog getOpenFileDialog()
		{
			return new OpenFileDialog { Multiselect = false, FilterIndex = 1, Filter = "Leapfrog Model Files|*.lfm" };
		}

		/// <summary>
		/// Accepts a block only if it lies entirely inside the binary section. Because of
		/// short-circuit evaluation, the subtraction runs only once offset is known to be no
		/// greater than binaryLength, so it cannot wrap around. With binaryLength 100, offset 90
		/// and size 20, the check 20 &gt; 10 throws.
		/// </summary>
		private static void checkSection(long offset, long size, ulong binaryLength)
		{
			if (offset < 0 || size < 0 || (ulong)offset > binaryLength || (ulong)size > binaryLength - (ulong)offset)
				throw new InvalidDataException("Mesh data section lies outside the binary section.");
		}

		/// <summary>
		/// numElements counts scalar values; any remainder from dividing by 3 is dropped, so 31
		/// gives 10.
		/// </summary>
		private static int tripleCount(XElement element)
		{
			int numElements = Convert.ToInt32(element.Attribute("numElements").Value);
			if (numElements < 0)
				throw new InvalidDataException("Negative element count in mesh data.");
			return numElements / 3;
		}

		/// <summary>
		/// Every overload follows the same pattern. It seeks offset bytes forward from the current
		/// position, skips two bytes, and inflates exactly array.Length values, read little-endian
		/// as BinaryReader always does. It then restores the original position, so the caller's
		/// position is unaffected by the decoder reading ahead. A stream that runs out early raises
		/// EndOfStreamException from BinaryReader.
		/// </summary>
		protected static void decompressArray(FileStream leapfrogFs, double[] array, long offset, long size, double nodataValue = Double.MaxValue)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			// leaveOpen is true so that disposing the decoder does not close the shared
			// FileStream, which later blocks still need.
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadDouble();
					// Values equal to nodataValue become Double.MaxValue. With the default
					// argument nothing changes. With -9999 passed in, every -9999 read becomes
					// Double.MaxValue.
					if (array[i] == nodataValue)
					{
						array[i] = Double.MaxValue;
					}
				}
			}

			// Restoring the saved position undoes both the seek and whatever the decoder read
			// beyond the block.
			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, sbyte[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadSByte();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, int[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadInt32();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, long[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadInt64();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, byte[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
            leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
            leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
            using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadByte();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, uint[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadUInt32();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		protected static void decompressArray(FileStream leapfrogFs, ulong[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = reader.ReadUInt64();
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		/// <summary>
		/// Reads three consecutive doubles per entry, in x, y, z order. This is the vertex layout
		/// getVolumes relies on.
		/// </summary>
		protected static void decompressArray(FileStream leapfrogFs, Tuple<double, double, double>[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
            leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
            leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
            using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					double x = reader.ReadDouble();
					double y = reader.ReadDouble();
					double z = reader.ReadDouble();
					array[i] = Tuple.Create(x, y, z);
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
		/// <summary>
		/// Reads three consecutive 32-bit integers per entry as triangle vertex indices. They are
		/// copied as-is, with no check against the vertex count.
		/// </summary>
		protected static void decompressArray(FileStream leapfrogFs, Tuple<int, int, int>[] array, long offset, long size)
		{
			long position = leapfrogFs.Position;

			leapfrogFs.Seek(offset, SeekOrigin.Current);
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			leapfrogFs.ReadByte(); // skip first two bytes of deflate stream
			using (DeflateStream stream = new DeflateStream(leapfrogFs, CompressionMode.Decompress, true))
			using (BinaryReader reader = new BinaryReader(stream))
			{
				for (int i = 0; i < array.Length; i++)
				{
					int index0 = reader.ReadInt32();
					int index1 = reader.ReadInt32();
					int index2 = reader.ReadInt32();
					array[i] = Tuple.Create(index0, index1, index2);
				}
			}

			leapfrogFs.Seek(position, SeekOrigin.Begin);
		}
	}
}
