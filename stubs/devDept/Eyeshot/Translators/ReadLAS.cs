// Stand-in for devDept.Eyeshot.Translators.ReadLAS (outside library not served by any registry): the LAS (LiDAR point cloud) reader: reads the point records' scaled X, Y, Z as point entities, following the public header layout of LAS 1.0 to 1.4.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class ReadLAS : ReadFileAsync
    {
        public ReadLAS(string fileName)
            : base(fileName)
        {
        }

        public override void DoWork()
        {
            using (var reader = new BinaryReader(OpenStream()))
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "LASF")
                {
                    Entities = new Entity[0];
                    Log = FileName + " is not a LAS file.";
                    return;
                }

                // Public header block: version at 24, point data offset at 96, record format and
                // length at 104, legacy point count at 107, scale factors at 131, offsets at 155.
                reader.BaseStream.Position = 24;
                byte versionMajor = reader.ReadByte();
                byte versionMinor = reader.ReadByte();
                reader.BaseStream.Position = 96;
                uint pointDataOffset = reader.ReadUInt32();
                reader.BaseStream.Position = 105;
                ushort recordLength = reader.ReadUInt16();
                ulong count = reader.ReadUInt32();
                reader.BaseStream.Position = 131;
                double scaleX = reader.ReadDouble(), scaleY = reader.ReadDouble(), scaleZ = reader.ReadDouble();
                double offsetX = reader.ReadDouble(), offsetY = reader.ReadDouble(), offsetZ = reader.ReadDouble();
                if (count == 0 && (versionMajor > 1 || versionMinor >= 4))
                {
                    // LAS 1.4 keeps the full 64-bit point count at 247.
                    reader.BaseStream.Position = 247;
                    count = reader.ReadUInt64();
                }

                var points = new List<Entity>();
                for (ulong i = 0; i < count; i++)
                {
                    reader.BaseStream.Position = pointDataOffset + (long)i * recordLength;
                    int x = reader.ReadInt32(), y = reader.ReadInt32(), z = reader.ReadInt32();
                    points.Add(new Point(x * scaleX + offsetX, y * scaleY + offsetY, z * scaleZ + offsetZ));
                }

                Entities = points.ToArray();
                PutOnDefaultLayer();
            Result = true;
                Log = "Read " + Entities.Length + " point(s) from " + FileName + ".";
            }
        }
    }
}
