/*
 * Wraps an Image with a UID and an optional source path, and converts itself to and from a byte
 * array. Serialize writes the UID, the image byte count, the image bytes and the path. Deserialize
 * reads them back in that order and rebuilds the model through the private constructor, so the
 * stored UID is kept. Dispose releases the image.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;

namespace LORRAVIA
{
    [Serializable]
    public class TextureModel : IDisposable
    {
        public string UID { get;private set; }
        public Image Image { get; private set; }
        public string ImageFilePath { get; set; }

        /// <summary>
        /// Public construction always gets a fresh GUID UID; only Deserialize can supply an
        /// existing one.
        /// </summary>
        public TextureModel(Image image, string imageFilePath = "") : this(Guid.NewGuid().ToString(), image, imageFilePath)
        {
            
        }

        private TextureModel(string uid, Image image, string imageFilePath)
        {
            if(string.IsNullOrEmpty(uid))
            {
                throw new ArgumentException("UID cannot be null or empty.");
            }
            this.UID = uid;

            this.Image = image ?? throw new ArgumentNullException("Image cannot be null.");
            this.ImageFilePath = imageFilePath;
        }


        public byte[] Serialize()
        {
            // The bytes come from a Bitmap copy of Image, converted with ImageConverter.
            var image = new Bitmap(this.Image);

            ImageConverter ic = new ImageConverter();
            var imageBytes = (byte[])ic.ConvertTo(image, typeof(byte[]));
            var length = imageBytes.Length;

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write(UID);
                writer.Write(length);
                writer.Write(imageBytes);
                // BinaryWriter.Write(string) throws on null, so ImageFilePath must be non-null
                // here even though its public setter accepts any value.
                writer.Write(ImageFilePath);

                return ms.ToArray();
            }
        }

        public static TextureModel Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("Data for deserialization cannot be null.");
            }

            string uid = "";
            System.Drawing.Image image = null;
            byte[] newImageData = null;
            string imageFilePath = "";

            using (MemoryStream ms = new MemoryStream(data))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                int textLength = 0;


                uid = reader.ReadString();

                textLength = reader.ReadInt32();


                newImageData = reader.ReadBytes(textLength);

                // The path is optional on read: data that ends right after the image bytes leaves
                // it as an empty string.
                if (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    imageFilePath = reader.ReadString();
                }
            }

            // For some formats GDI+ needs the stream to stay open while the image is alive, so
            // this stream is left open for the image's lifetime.
            MemoryStream imageStream = new MemoryStream(newImageData);
            // Image.FromStream throws ArgumentException if the bytes are not a readable image.
            image = Image.FromStream(imageStream);

            return new TextureModel(uid, image, imageFilePath);
        }

        public void Dispose()
        {
            if(Image != null) 
            {
                Image.Dispose();
            }
        }
    }
}
