// Stand-in for devDept.Eyeshot.TextureMappingData (outside library not served by any registry): how a texture is laid on an entity (the mapping kind, the scales and the box it spans), as plain state.
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace devDept.Eyeshot
{
    public class TextureMappingData
    {
        public TextureMappingData(textureMappingType mappingMode, double scaleX, double scaleY, Point3D min, Point3D max)
        {
            MappingMode = mappingMode;
            ScaleX = scaleX;
            ScaleY = scaleY;
            Min = min;
            Max = max;
        }

        public textureMappingType MappingMode { get; }

        public double ScaleX { get; }

        public double ScaleY { get; }

        public Point3D Min { get; }

        public Point3D Max { get; }
    }
}
