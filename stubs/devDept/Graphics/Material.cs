// Stand-in for devDept.Graphics.Material (outside library not served by any registry): a named material with its colours, shininess and texture image as plain state; nothing is uploaded to a graphics device.
using System.Drawing;

namespace devDept.Graphics
{

    public class Material : System.ICloneable
    {
        public Material()
            : this(string.Empty)
        {
        }

        public Material(string name)
            : this(name, Color.Gray)
        {
        }

        public Material(string name, Color diffuse)
        {
            Name = name;
            Diffuse = diffuse;
            Ambient = Color.FromArgb(diffuse.A, diffuse.R / 2, diffuse.G / 2, diffuse.B / 2);
            Specular = Color.Black;
            Shininess = 0f;
        }

        public Material(string name, Color ambient, Color diffuse, Color specular, float shininess)
        {
            Name = name;
            Ambient = ambient;
            Diffuse = diffuse;
            Specular = specular;
            Shininess = shininess;
        }

        public Material(string name, Color ambient, Color specular, float shininess, Bitmap textureImage)
        : this(name, ambient, Color.Gray, specular, shininess)
    {
        TextureImage = textureImage;
    }

    public Material(string name, Bitmap textureImage)
            : this(name, Color.White)
        {
            TextureImage = textureImage;
        }

        /// <summary>A textured material from any image; the image is kept as a bitmap.</summary>
        public Material(string name, Image textureImage)
            : this(name, textureImage as Bitmap ?? (textureImage == null ? null : new Bitmap(textureImage)))
        {
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public Color Ambient { get; set; }

        public Color Diffuse { get; set; }

        public Color Specular { get; set; }

        public float Shininess { get; set; }

        public Bitmap TextureImage { get; set; }

        /// <summary>The graphics device texture made from TextureImage; none is ever made here.</summary>
        public TextureBase Texture { get; set; }

    /// <summary>A copy sharing the texture image and device texture.</summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
    }
}
