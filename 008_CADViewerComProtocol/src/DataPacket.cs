/*
 * Groups payloads under one name; the list starts empty and packetName starts null.
 */
using System.Collections.Generic;
using CADViewerComProtocol;

namespace CADViewerComProtocol
{
    public class DataPacket
    {
        public List<DataBase> data;
        public string packetName;

        public DataPacket()
        {
            data = new List<DataBase>();
        }
    }
}
