/*
 * Abstract base holding a line definition: its points, an optional height and angle per segment
 * with constant fallbacks, the method enums and a perpendicular-planes flag. getHeight and
 * getAngle resolve the value for one index. copy_settings takes over every field from another
 * instance. toSerialObject and fromSerialObject write and read the fields in the same fixed order,
 * and perpendicularPlanes is read back only when the stored version metadata is at least 1.
 */
using System.Collections.Generic;
using System;
using devDept.Geometry;
using LORRAVIA;
using System.Linq;

namespace Rocfall3
{
    public abstract class LineDefinitionParameters : PrimitiveParameters, ICopyableSettings
    {
        /// <summary>
        /// Each value carries display text and the label used for it in files.
        /// </summary>
        public enum eLineAngleMethod
        {
            [DescriptionWithFileLabel("Constant Angle", "ConstantAngle")]
            CONSTANT_ANGLE,
            [DescriptionWithFileLabel("Angle Per Segment", "AnglePerSegment")]
            ANGLE_PER_SEGMENT
        }

        public enum eLineHeightMethod
        {
            [DescriptionWithFileLabel("Constant Height", "ConstantHeight")]
            CONSTANT_HEIGHT,
            [DescriptionWithFileLabel("Height Per Segment", "HeightPerSegment")]
            HEIGHT_PER_SEGMENT
        }

        public eLineHeightMethod heightDefineMethod { get; set; }
        public eLineAngleMethod angleDefineMethod { get; set; }

        /// <summary>
        /// The lists start empty rather than null, so the lookups, copy_settings and serialization
        /// can run on a new instance.
        /// </summary>
        public List<Point3D> Points { get; set; } = new List<Point3D>();
        public List<double> Heights { get; set; } = new List<double>();
        public List<double> Angles { get; set; } = new List<double>();

        public bool perpendicularPlanes { get; set;  }
        public double constantHeight { get; set; }
        public double angleFromVertical { get; set; }

        public LineDefinitionParameters(string typeLabel) : base(typeLabel)
        {
            heightDefineMethod = eLineHeightMethod.CONSTANT_HEIGHT;
            angleDefineMethod = eLineAngleMethod.CONSTANT_ANGLE;
            constantHeight = 5.0;
            angleFromVertical = 0.0;
            perpendicularPlanes = false;
        }


        /// <summary>
        /// This is empty, so a change of the global offset leaves Points unchanged.
        /// </summary>
        public override void
        handleGraphGlobalOffsetChanged( Vector3D oldValue, Vector3D newValue )
        { }

        /// <summary>
        /// Returns the stored height when the list is long enough, and constantHeight otherwise. A
        /// null list also falls back, since the lifted comparison is false. For example, with 2
        /// heights, index 1 reads Heights[1] and index 2 returns constantHeight.
        /// </summary>
        public double getHeight( int index )
        {
            if( Heights?.Count > index )
            {
                return Heights[ index ];
            }
            else
            {
                return constantHeight;
            }
        }

        public double getAngle( int index )
        {
            // Index 0 always yields double.MaxValue, without looking at Angles or
            // angleFromVertical. Any later index follows the same fallback rule as getHeight.
            if( index == 0 )
            {
                return double.MaxValue;
            }

            if( Angles?.Count > index )
            {
                return Angles[ index ];
            }
            else
            {
                return angleFromVertical;
            }
        }

        /// <summary>
        /// The lists are cleared and refilled in place, so references to these list objects held
        /// elsewhere keep seeing the new contents. An argument that is not a
        /// LineDefinitionParameters is ignored and changes nothing.
        /// </summary>
        public virtual void copy_settings( object other )
        {
            LineDefinitionParameters otherLine = other as LineDefinitionParameters;

            if( otherLine != null )
            {
                Points.Clear( );
                Points.AddRange( otherLine.Points );

                Heights.Clear( );
                Heights.AddRange( otherLine.Heights );

                Angles.Clear( );
                Angles.AddRange( otherLine.Angles );

                heightDefineMethod = otherLine.heightDefineMethod;
                angleDefineMethod = otherLine.angleDefineMethod;

                constantHeight = otherLine.constantHeight;
                angleFromVertical = otherLine.angleFromVertical;

                perpendicularPlanes = otherLine.perpendicularPlanes;
            }
        }
        public override SerialHierarchicalObjectElement toSerialObject(
                                            SerialHierarchicalObjectElement shObject,
                                            SerialHierarchicalDocumentWithMetadata shDoc )
        {
            // fromSerialObject checks this label to decide whether the trailing
            // perpendicularPlanes value is in the stream.
            shDoc.addVersionMetadata("ROCFALL3_LINE_PARAMS_VERSION_LABEL", 1.0, "F3");

            shObject.WriteEnum<eLineHeightMethod>(heightDefineMethod);
            shObject.WriteEnum<eLineAngleMethod>(angleDefineMethod);

            shObject.Write(constantHeight);
            shObject.Write(angleFromVertical);

            // Each list is written as a count followed by its entries, and a null list is written
            // as count 0. The points go through shDoc.pointToBinary, so the reader has to use
            // shDoc.pointFromBinary to stay in step.
            if (Points == null)
            {
                shObject.Write(0);
            }
            else
            {
                shObject.Write(Points.Count);
            }

            foreach (var entry in Points)
            {
                shDoc.pointToBinary(entry);
            }

            if (Heights == null)
            {
                shObject.Write(0);
            }
            else
            {
                shObject.Write(Heights.Count);
            }

            foreach (var entry in Heights)
            {
                shObject.Write(entry);
            }

            if (Angles == null)
            {
                shObject.Write(0);
            }
            else
            {
                shObject.Write(Angles.Count);
            }

            foreach (var entry in Angles)
            {
                shObject.Write(entry);
            }
            // This must stay the last value written, because older streams end before it and the
            // reader skips it for those.
            shObject.Write(perpendicularPlanes);
            return shObject;
        }

        public override void 
        fromSerialObject( SerialHierarchicalObjectElement shObject,
                                SerialHierarchicalDocumentWithMetadata shDoc )
        {
            // The read order must match toSerialObject exactly: two enums, two doubles, then
            // points, heights and angles as count-prefixed lists, then the flag.
            heightDefineMethod = shObject.ReadEnum<eLineHeightMethod>( );
            angleDefineMethod = shObject.ReadEnum<eLineAngleMethod>( );

            constantHeight = shObject.ReadDouble( );
            angleFromVertical = shObject.ReadDouble( );

            // A count of 0 reads no entries, and the next value in the stream is the following
            // count.
            Points = new List<Point3D>( );

            int count = shObject.ReadInt32( );
            if( count != 0 )
            {
                Points.Capacity = count;
                for( int i = 0; i < count; i++ )
                {
                    Points.Add( shDoc.pointFromBinary( ) );
                }
            }

            count = shObject.ReadInt32( );
            if( count != 0 )
            {
                Heights.Capacity = count;
                for( int i = 0; i < count; i++ )
                {
                    Heights.Add( shObject.ReadDouble( ) );
                }
            }

            count = shObject.ReadInt32( );
            if( count != 0 )
            {
                Angles.Capacity = count;
                for( int i = 0; i < count; i++ )
                {
                    Angles.Add( shObject.ReadDouble( ) );
                }
            }

            // When the label is missing the result is NaN, and it is treated as 0. Such a stream
            // has no flag, so perpendicularPlanes keeps its current value, which is false after
            // the constructor.
            double fileFormatVersion = shDoc.getVersionMetadata( "ROCFALL3_LINE_PARAMS_VERSION_LABEL" );

            fileFormatVersion = double.IsNaN( fileFormatVersion ) ? 0.0 : fileFormatVersion;

            if (fileFormatVersion >= 1)
            {
                perpendicularPlanes = shObject.ReadBoolean();
            }

        }


        /// <summary>
        /// This overload reads nothing; the data is read through fromSerialObject.
        /// </summary>
        public override void
        FromSerial( System.IO.BinaryReader reader, double version ) 
        { }


    }
}
