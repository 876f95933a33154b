/*
 * Holds four device and protocol description strings; each starts null until assigned.
 */
namespace CADViewerComProtocol
{
    public class HandShake: DataBase
    {
        public string deviceType;
        public string deviceVersion;
        public string comProtocolVersion;
        public string myIp;
    }
}
