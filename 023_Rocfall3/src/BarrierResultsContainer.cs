/*
 * Holds one rock's impact record against a barrier: an id, the impact position and velocity, a map
 * of result values keyed by result type, and an impact angle and height. ToSerialObject and
 * FromSerialObject write and read the same fixed sequence (id, position, result count, label/value
 * pairs, angle, velocity, height), so any change to one must be mirrored in the other or older
 * streams will misread.
 */
using static Rocfall3.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

/*!
 * \file BarrierResultsContainer.cs
 * \addtogroup Rocfall
 * @{
 * \mainpage
 * \brief Container for one rock's impact result with a Barrier, including metadata
 */
namespace Rocfall3
{
    public class BarrierResultsContainer
    {
        public int Id { get; set; }
        public Point3D Position { get; set; }

        public Vector3D ImpactVelocity { get; set; }

        /// <summary>
        /// Keys are written by FileLabel and looked up by that label on read, so each key's label
        /// must resolve back to a double-valued result type.
        /// </summary>
        public Dictionary<IResultType<double>, double> Results = new Dictionary<IResultType<double>, double>();

        // Barrier Impact Angle (measured from impactVelocity and barrier global vertical axis)
        public double ImpactAngle { get; set; } = double.NaN;
        /// <summary>
        /// NaN marks the angle and height as not yet computed; they are only filled in after
        /// construction.
        /// </summary>
        public double ImpactHeight { get; set; } = double.NaN;
        /// <summary>
        /// Results starts empty and ImpactVelocity keeps its default until assigned.
        /// </summary>
        public BarrierResultsContainer(int id, Point3D pos)
        {
            Id = id;
            Position = pos;
        }

        /// <summary>
        /// The stream must be positioned at the start of a record written by ToSerialObject.
        /// </summary>
        public BarrierResultsContainer(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            FromSerialObject(shObject, shDoc);
        }

        public SerialHierarchicalObjectElement ToSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            shObject.Write(Id);
            shDoc.pointToBinary(Position);
            shObject.Write(Results.Count);
            foreach (KeyValuePair<IResultType<double>, double> res in Results)
            {
                shObject.Write(res.Key.FileLabel);
                shObject.Write(res.Value);
            }
            shObject.Write(ImpactAngle);
            // The velocity goes through the document's point writer as a point and is turned back
            // into a vector on read.
            shDoc.pointToBinary(ImpactVelocity.AsPoint);
            shObject.Write(ImpactHeight);

            return shObject;

        }

        /// <summary>
        /// Entries are appended with Add, so reading into a container that already holds one of the
        /// keys throws instead of overwriting.
        /// </summary>
        public void FromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
        {
            Id = shObject.ReadInt32();
            Position = shDoc.pointFromBinary();
            int resCount = shObject.ReadInt32();
            for (int i = 0; i < resCount; i++)
            {
                IResultType<double> key = (IResultType<double>)ResultType.getResultTypeByFileLabel(shObject.ReadString());
                double value = shObject.ReadDouble();
                Results.Add(key, value);
            }
            ImpactAngle = shObject.ReadDouble();
            ImpactVelocity = shDoc.pointFromBinary().AsVector;
            ImpactHeight = shObject.ReadDouble();
        }
    }
}
