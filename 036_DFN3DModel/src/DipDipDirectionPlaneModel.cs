/*
 * Stores a plane orientation as a dip direction, a dip and an extra rotation angle, all in
 * degrees, and turns them into geometry. DipDipDirToNormal gives a unit normal vector, and
 * RotateAboutNormal gives a rotation by Angle about a normal through a given centre. The three
 * values are also read from and written to XML under matching keys.
 */
using devDept.Geometry;
using LORRAVIA;
using System;

namespace DFN3DModel
{
    public class DipDipDirectionPlaneModel
    {
        public DipDipDirectionPlaneModel() { }
        public DipDipDirectionPlaneModel(DipDipDirectionPlaneModel ddr)
        {
            DipDirection = ddr.DipDirection;
            Dip = ddr.Dip;
            Angle = ddr.Angle;

        }
        public double DipDirection { get; set; }
        public double Dip { get; set; }
        public double Angle { get; set; }

        public Vector3D DipDipDirToNormal()
        {
            // The dip is shifted by -90 degrees before conversion; LinearDirection.toVector then
            // takes the dip direction and this shifted angle in radians, and the result is
            // normalised.
            double dip_rad = Utility.DegToRad(this.Dip - 90.0);
            Vector3D normal_vector = LinearDirection.toVector(Utility.DegToRad(this.DipDirection), dip_rad);
            normal_vector.Normalize();
            return normal_vector;

        }

        public Transformation RotateAboutNormal(Vector3D normal_vector, Point3D centre)
        {
            Transformation trans = new Transformation();
            double rotation_rad = Utility.DegToRad(this.Angle);
            // The rotation axis is normal_vector passing through centre; Angle is in degrees and
            // is converted to radians first.
            trans.Rotation(rotation_rad, normal_vector, centre);
            return trans;
        }

        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            this.DipDirection = xData.Item("DipDirection", DipDirection);
            this.Dip = xData.Item("Dip", Dip);
            this.Angle = xData.Item("Angle", Angle);
        }

        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("DipDirection", DipDirection);
            xData.Item("Dip", Dip);
            xData.Item("Angle", Angle);
            return xData;

        }



    }
}
