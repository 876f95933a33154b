/*
 * Lists all six protocol classes in one static field. Readonly fixes only the reference, so
 * entries can still be added through the IList.
 */
using System;
using System.Collections.Generic;

namespace CADViewerComProtocol
{
    public static class ValidTypes
    {
        public static readonly IList<Type> knownTypes = new List<Type>()
        {
            typeof(DataPacket), 
            typeof(DataBase), 
            typeof(UploadableModel), 
            typeof(HandShake), 
            typeof(Geometry),
            typeof(Material)
        };
    }
}
