namespace BlockModel
{
    using System.IO;

    /// <summary>
    /// This is a data structure that creates a new part of the block model.
    /// </summary>
    public class MaterialBlock : BaseBlock
    {
        public MaterialBlock() : base()
        {
        }

        public string Material = "";

        public override void Serialize(BinaryWriter w)
        {
            base.Serialize(w);
            // The base class is called first, so the base fields always come before Material in
            // the stream.
            if (w == null) return;
            // BinaryWriter writes the string with a length prefix, and ReadString in Deserialize
            // expects that format.
            w.Write(Material);
        }

        public override void Deserialize(BinaryReader r)
        {
            base.Deserialize(r);
            if (r == null) return;
            Material = r.ReadString();
        }
    }
}
