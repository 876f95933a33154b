/*
 * Holds the settings for thinning a point cloud (an on/off flag, a method, a point count for
 * random sampling and a grid size) and reads or writes them as four values in sequence.
 */
using System.Runtime.CompilerServices;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using Deswik.Serialization;


namespace LORRAVIA
{
    /// <summary>
    /// Serialization class for point cloud simplification params
    /// </summary>
    public class PointCloudSimplificationParameters: ISerialHierarchicalConvertible
    {
        public bool UseSimplification { get; set; }
        public ePCSimplificationMethod Method { get; set; }
        public int RandSamplingNumPointsToKeep { get; set; }
        public double GridSize { get; set; }

        /// <summary>
        /// Reads in exactly the order toSerialObject writes: flag, enum, int, then double. Changing
        /// one order without the other shifts every later value.
        /// </summary>
        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            UseSimplification = shObject.ReadBoolean();
            Method = shObject.ReadEnum<ePCSimplificationMethod>();
            RandSamplingNumPointsToKeep = shObject.ReadInt32();
            GridSize = shObject.ReadDouble();
        }

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(UseSimplification);
            shObject.WriteEnum<ePCSimplificationMethod>(Method);
            shObject.Write(RandSamplingNumPointsToKeep);
            shObject.Write(GridSize);
            return shObject;
        }
    }
}
