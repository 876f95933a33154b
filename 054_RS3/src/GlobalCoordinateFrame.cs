using devDept.Geometry;
using System;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// This class represents a coordinate frame defined at a node in a cad model entity.
    /// </summary>
    public class GlobalCoordinateFrame : ICoordinateFrameSource
    {
        private DefinedCoordinates _globalFrame;
        /// <summary>
        /// Name is just a String tag that labels the Cordinate System contained inside.
        /// <para> - This is not the name of the CoordinateFrameSource ICoordinateFrameSource.Name</para>
        /// <para> - This is not the UID of the CoordinateFrameSource ICoordinateFrameSource.UID</para>
        /// </summary>
        public string Name
        {
            get
            {
                return "Global Frame";
            }
        }

        /// <summary>
        /// The mesh node, face map and surface normal are ignored; every node gets the same
        /// identity frame.
        /// </summary>
        public DefinedCoordinates getFrameForNodeID(int meshNodeID, IReadOnlyDictionary<(string, int), List<List<int>>> faceIDToFaceNodeIDs, Vector3D surfaceNormal)
        {
            // Built lazily on first request and cached, so all callers share one instance.
            if (_globalFrame == null)
            {
                _globalFrame = new DefinedCoordinates();
                _globalFrame.setAxesDirectly(Vector3D.AxisX, Vector3D.AxisY, Vector3D.AxisZ);
                _globalFrame.SetTranslationVector(0, 0, 0);
            }
            return _globalFrame;
        }
    }
}
