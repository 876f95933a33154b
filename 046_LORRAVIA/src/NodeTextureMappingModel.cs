/*
 * Links a node to a texture ID and a set of texture coordinates, raising PropertiesChangeEvent
 * with the model's UID whenever either value actually changes. The coordinates round-trip through
 * a compact binary form: ConvertTextureCoordinatesToByteArray writes them and the static
 * ConvertByteArrayToTextureCoordinates rebuilds the array.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace LORRAVIA
{
    public class NodeTextureMappingModel
    {
        public string UID { get; }
        public string AppliedNode { get; set; }

        public NodeTextureMappingModel(string uid = null)
        {
            // A null or empty uid gets a new GUID, so passing a stored UID back reproduces the
            // same identity.
            UID = string.IsNullOrEmpty(uid) ? Guid.NewGuid().ToString() : uid;
        }

        private string _appliedTextureId;
        public string AppliedTexture
        {
            get => _appliedTextureId;
            set
            {
                // Null or empty IDs are rejected; setting the current value again changes nothing
                // and raises no event.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Applied Texture ID cannot be null or empty.");
                }

                if (_appliedTextureId != value)
                {
                    _appliedTextureId = value;

                    this.PropertiesChangeEvent?.Invoke(this, new NodeTextureMappingModelChangeEventArgs(this.UID));
                }
            }
        }



        private PointF[] _textureCoordinates;
        public PointF[] TextureCoordinates
        {
            get => _textureCoordinates;
            set
            {
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentException("Texture Coordinates cannot be null or empty.");
                }

                // SequenceEqual compares the points one by one, so a new array with equal contents
                // raises no event. The caller's array itself is stored, so editing that array
                // afterwards changes the model without any notification.
                if (_textureCoordinates == null || !_textureCoordinates.SequenceEqual(value))
                {
                    _textureCoordinates = value;

                    this.PropertiesChangeEvent?.Invoke(this, new NodeTextureMappingModelChangeEventArgs(this.UID));
                }
            }
        }
        public event EventHandler<NodeTextureMappingModelChangeEventArgs> PropertiesChangeEvent;

        /// <summary>
        /// Serialize the texture coordinates to a byte array.
        /// </summary>
        /// <returns></returns>
        public byte[] ConvertTextureCoordinatesToByteArray()
        {
            if(_textureCoordinates == null)
            {
                throw new Exception("Texture coordinates are null.");
            }

            byte[] result;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // The layout is an Int32 point count, then X and Y as 4-byte floats for each
                // point; two points give 4 + 2 × 8 = 20 bytes.
                writer.Write(_textureCoordinates.Length);

                for (int i = 0; i < _textureCoordinates.Length; i++)
                {
                    PointF pt = _textureCoordinates[i];
                    writer.Write(pt.X);
                    writer.Write(pt.Y);
                }

                result = ms.ToArray();
            }
            return result;
        }

        /// <summary>
        /// DeSerialize the texture coordinates from a byte array.
        /// </summary>
        /// <param name="binaryBytes"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static PointF[] ConvertByteArrayToTextureCoordinates(byte[] binaryBytes)
        {
            if (binaryBytes == null)
            {
                throw new ArgumentNullException("Binary bytes array is null.");
            }

            PointF[] textureCoords;
            using (MemoryStream ms = new MemoryStream(binaryBytes))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                // The count written first sizes the array. Input shorter than the count implies,
                // including an empty array, makes BinaryReader throw EndOfStreamException.
                var texCoordLength = reader.ReadInt32();
                textureCoords = new PointF[texCoordLength];

                for (int i = 0; i < texCoordLength; i++)
                {
                    float x = reader.ReadSingle();
                    float y = reader.ReadSingle();

                    textureCoords[i] = new PointF(x, y);
                }
            }
            return textureCoords;
        }
    }

    /// <summary>
    /// Carries only the UID of the model that changed, not the new values.
    /// </summary>
    public class NodeTextureMappingModelChangeEventArgs : EventArgs
    {
        public string UID { get; }

        public NodeTextureMappingModelChangeEventArgs(string uid)
        {
            UID = uid;
        }
    }
}
