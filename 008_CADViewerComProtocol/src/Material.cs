/*
 * Holds texture bytes and material colour floats; both start null until assigned.
 */
using System.Collections.Generic;

namespace CADViewerComProtocol
{
    public class Material: DataBase
    {
        public List<byte> textures ;
        public float[] materialColors ;
	}
}
