/*
 * A NodeReader that reads headers using the header text given at construction whenever the caller
 * passes no root label.
 */
using System.IO;

namespace LORRAVIA
{
    public sealed class RFCBasicNodeReader
        : NodeReader
    {
        protected override void ReadHeader(Stream stream, string rootLabel, out string log)
        {
            // Only a null label is replaced; any other label goes to the base reader unchanged.
            if (rootLabel == null)
            {
                rootLabel = file_header;
            }
            base.ReadHeader(stream, rootLabel, out log);
        }
        public RFCBasicNodeReader(Project project_, string file_header_)
            : base(project_)
        {
            file_header = file_header_;
        }

        string file_header;
    }
}
