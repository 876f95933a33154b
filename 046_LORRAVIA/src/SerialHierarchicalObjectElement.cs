using System;
using System.IO;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// One object of a serial hierarchical (binary) document. An object is written as its label
    /// (a BinaryWriter string), the byte length of its content (Int64), then the content: plain
    /// values written in order (BinaryWriter layout, no type marks) and child objects in the same
    /// form. Values are read back in the order they were written; the length lets a reader find
    /// the end of an object and skip a child object it does not read at all. A child read in part
    /// is read on from where the reader stands, through itself or through its parent: the entity
    /// reader takes the curves nested in a composite curve or region through the element list.
    /// Writing needs a seekable stream, since the length is filled in when the object is closed.
    /// </summary>
    public class SerialHierarchicalObjectElement : ISerialHierarchicalObjectForWriting
    {
        #region Instance Data

        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        /// <summary>
        /// Writing: the position of the content length, filled in by endWriteThis; -1 for an
        /// object without a header.
        /// </summary>
        private readonly long _lengthPosition = -1;

        /// <summary>
        /// Reading: the positions of the first content byte and just after the content.
        /// </summary>
        private readonly long _start;
        private readonly long _end;

        private SerialHierarchicalObjectElement _openChild;
        private SerialHierarchicalObjectElement _readChild;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts writing an object: its label and a place for its content length.
        /// </summary>
        public SerialHierarchicalObjectElement(string label, BinaryWriter writer)
        {
            Label = label;
            _writer = writer;
            _writer.Write(label);
            _lengthPosition = _writer.BaseStream.Position;
            _writer.Write(0L);
        }

        /// <summary>
        /// Starts reading an object at the reader's position. Throws when its label is not the
        /// expected one (a null expected label takes any).
        /// </summary>
        public SerialHierarchicalObjectElement(BinaryReader reader, string expectedLabel)
        {
            _reader = reader;
            Label = reader.ReadString();
            if (expectedLabel != null && Label != expectedLabel)
                throw new InvalidDataException(string.Format("Expected the object \"{0}\" but found \"{1}\".", expectedLabel, Label));
            long length = reader.ReadInt64();
            _start = reader.BaseStream.Position;
            _end = _start + length;
        }

        private SerialHierarchicalObjectElement(string label, BinaryWriter writer, BinaryReader reader, long start, long end)
        {
            Label = label;
            _writer = writer;
            _reader = reader;
            _start = start;
            _end = end;
        }

        /// <summary>
        /// An object without a header whose content is written straight at the writer's position,
        /// e.g. into a buffer of its own; it needs no closing.
        /// </summary>
        public static SerialHierarchicalObjectElement CreateWriter(string label, BinaryWriter writer)
        {
            return new SerialHierarchicalObjectElement(label, writer, null, 0, 0);
        }

        /// <summary>
        /// Reads content written by a CreateWriter object: the next length bytes at the reader's
        /// position.
        /// </summary>
        public static SerialHierarchicalObjectElement CreateReader(BinaryReader reader, string label, long length)
        {
            long start = reader.BaseStream.Position;
            return new SerialHierarchicalObjectElement(label, null, reader, start, start + length);
        }

        #endregion

        public string Label { get; }

        #region Child Objects

        /// <summary>
        /// Starts a child object; close it with endWriteNewObject on this object.
        /// </summary>
        public SerialHierarchicalObjectElement beginWriteNewObject(string label)
        {
            _openChild = new SerialHierarchicalObjectElement(label, _writer);
            return _openChild;
        }

        /// <summary>
        /// Closes the child object begun last.
        /// </summary>
        public void endWriteNewObject()
        {
            _openChild.endWriteThis();
            _openChild = null;
        }

        void ISerialHierarchicalObjectForWriting.endWriteThis()
        {
            endWriteThis();
        }

        private void endWriteThis()
        {
            Stream stream = _writer.BaseStream;
            long end = stream.Position;
            stream.Seek(_lengthPosition, SeekOrigin.Begin);
            _writer.Write(end - _lengthPosition - sizeof(long));
            stream.Seek(end, SeekOrigin.Begin);
        }

        /// <summary>
        /// Reads the child object at the reader's position, or gives null at the end of this
        /// object. A child given before and not read at all is skipped first.
        /// </summary>
        public SerialHierarchicalObjectElement ReadObjectElement()
        {
            if (getIsEndOfObject())
                return null;
            string label = _reader.ReadString();
            return beginReadChild(label);
        }

        /// <summary>
        /// Reads the next child object when it has the given label; otherwise nothing is read and
        /// null is given. A null label takes the next child whatever its label.
        /// </summary>
        public SerialHierarchicalObjectElement ReadObjectElement(string label)
        {
            if (label == null)
                return ReadObjectElement();
            if (getIsEndOfObject() || !ReadStringIfNext(label))
                return null;
            return beginReadChild(label);
        }

        private SerialHierarchicalObjectElement beginReadChild(string label)
        {
            long length = _reader.ReadInt64();
            long start = _reader.BaseStream.Position;
            _readChild = new SerialHierarchicalObjectElement(label, null, _reader, start, start + length);
            return _readChild;
        }

        /// <summary>
        /// Moves the reader past the child object given last when nothing of it has been read.
        /// </summary>
        private void leaveReadChild()
        {
            if (_readChild == null)
                return;
            if (_reader.BaseStream.Position == _readChild._start)
                _reader.BaseStream.Seek(_readChild._end, SeekOrigin.Begin);
            _readChild = null;
        }

        public bool getIsEndOfObject()
        {
            leaveReadChild();
            return _reader.BaseStream.Position >= _end;
        }

        /// <summary>
        /// Reads the next string only when it is the given text, e.g. a null marker written in
        /// place of another value; otherwise nothing is read. The bytes are compared as written,
        /// so other data is never read as a string.
        /// </summary>
        internal bool ReadStringIfNext(string text)
        {
            leaveReadChild();
            byte[] expected;
            using (MemoryStream written = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(written))
                {
                    writer.Write(text);
                }
                expected = written.ToArray();
            }

            long position = _reader.BaseStream.Position;
            byte[] next = _reader.ReadBytes(expected.Length);
            if (next.Length == expected.Length && next.SequenceEqual(expected))
                return true;
            _reader.BaseStream.Seek(position, SeekOrigin.Begin);
            return false;
        }

        /// <summary>
        /// Moves the reader past the rest of this object.
        /// </summary>
        public void skipToEnd()
        {
            _reader.BaseStream.Seek(_end, SeekOrigin.Begin);
        }

        #endregion

        #region Writing Values

        public void Write(bool value) { _writer.Write(value); }
        public void Write(byte value) { _writer.Write(value); }
        public void Write(byte[] value) { _writer.Write(value); }
        public void Write(int value) { _writer.Write(value); }
        public void Write(uint value) { _writer.Write(value); }
        public void Write(long value) { _writer.Write(value); }
        public void Write(ulong value) { _writer.Write(value); }
        public void Write(float value) { _writer.Write(value); }
        public void Write(double value) { _writer.Write(value); }
        public void Write(string value) { _writer.Write(value); }

        /// <summary>
        /// Writes a null string as the empty string.
        /// </summary>
        public void WriteStringOrDefault(string value)
        {
            _writer.Write(value ?? string.Empty);
        }

        /// <summary>
        /// Writes the enum value as an Int32.
        /// </summary>
        public void WriteEnum<T>(T value) where T : Enum
        {
            _writer.Write(Convert.ToInt32(value));
        }

        #endregion

        #region Reading Values

        public bool ReadBoolean() { leaveReadChild(); return _reader.ReadBoolean(); }
        public byte ReadByte() { leaveReadChild(); return _reader.ReadByte(); }
        public byte[] ReadBytes(int count) { leaveReadChild(); return _reader.ReadBytes(count); }
        public int ReadInt32() { leaveReadChild(); return _reader.ReadInt32(); }
        public long ReadInt64() { leaveReadChild(); return _reader.ReadInt64(); }
        public uint ReadUInt32() { leaveReadChild(); return _reader.ReadUInt32(); }
        public ulong ReadUInt64() { leaveReadChild(); return _reader.ReadUInt64(); }
        public float ReadSingle() { leaveReadChild(); return _reader.ReadSingle(); }
        public double ReadDouble() { leaveReadChild(); return _reader.ReadDouble(); }
        public string ReadString() { leaveReadChild(); return _reader.ReadString(); }

        /// <summary>
        /// Reads an enum value written by WriteEnum.
        /// </summary>
        public T ReadEnum<T>() where T : Enum
        {
            leaveReadChild();
            return (T)Enum.ToObject(typeof(T), _reader.ReadInt32());
        }

        #endregion
    }
}
