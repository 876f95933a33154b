/*
 * Empty abstract base that every payload type in a DataPacket derives from.
 */
namespace CADViewerComProtocol
{
    public abstract class DataBase
    {
        protected DataBase() {}
    }
}
