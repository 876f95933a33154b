using System;
using System.Linq.Expressions;
using System.Windows;
using MessagePack;
namespace LORRAVIA
{
   /// <summary>
   /// This is a two dimensional vector.  Typically we use LORRAVIA2DPoints and its equality and comparison operators for Location
   /// information and use LORRAVIA2DVector for simply a vector in space with NO location implications (i.e. a velocity where we don't care where it is a snapshot of time.
   /// </summary>
   public class LORRAVIA2DVector : LORRAVIA2DComparable
   {
      /// <summary>
      /// Raised with the vector itself after Normalize, SetLength and FlipVector; direct writes to
      /// X or Y do not raise it.
      /// </summary>
      public RFCSenderEventHandler     VectorGeometryChanged;
      /// <summary>
      /// Default constructor.
      /// </summary>
      public LORRAVIA2DVector() : this(0, 0)
      {
      }
      /// <summary>
      /// Constructor given a certain point.
      /// </summary>
      /// <param name="point"></param>
      public LORRAVIA2DVector(double x, double y) : base(x, y)
      {
      }
      /// <summary>
      /// Constructor given two points.  Note that the delta vector will be toPoint - fromPoint.  I.E. it assumes a start and end.
      /// </summary>
      /// <param name="point"></param>
      public LORRAVIA2DVector(LORRAVIA2DPoint fromPoint, LORRAVIA2DPoint toPoint) : this(toPoint.X - fromPoint.X, toPoint.Y - fromPoint.Y)
      { }
      /// <summary>
      /// Overloads mixing WPF points and LORRAVIA2DPoint all give toPoint - fromPoint, e.g. from
      /// (1,2) to (4,6) gives (3,4).
      /// </summary>
      public LORRAVIA2DVector(System.Windows.Point fromPoint, System.Windows.Point toPoint) : this(toPoint.X - fromPoint.X, toPoint.Y - fromPoint.Y)
      { }
      public LORRAVIA2DVector(System.Windows.Point fromPoint, LORRAVIA2DPoint toPoint) : this(toPoint.X - fromPoint.X, toPoint.Y - fromPoint.Y)
      { }
      public LORRAVIA2DVector(LORRAVIA2DPoint fromPoint, System.Windows.Point toPoint) : this(toPoint.X - fromPoint.X, toPoint.Y - fromPoint.Y)
      { }
      public LORRAVIA2DVector(LORRAVIA2DVector copyVector) : this(copyVector.X, copyVector.Y)
      { }

      /// <summary>
      /// Returns left - right, so the result points from right to left.
      /// </summary>
      public static LORRAVIA2DVector Subtract(LORRAVIA2DPoint left, LORRAVIA2DPoint right)
      {
         return LORRAVIA2DComparableMath.Subtract<LORRAVIA2DPoint, LORRAVIA2DPoint, LORRAVIA2DVector>(left, right);
      }

      public static LORRAVIA2DVector operator+(LORRAVIA2DVector left, LORRAVIA2DVector right)
      {
         return LORRAVIA2DComparableMath.Add<LORRAVIA2DVector, LORRAVIA2DVector, LORRAVIA2DVector>(left, right);
      }
      public static LORRAVIA2DVector operator-(LORRAVIA2DVector left, LORRAVIA2DVector right)
      {
         return  LORRAVIA2DComparableMath.Subtract<LORRAVIA2DVector, LORRAVIA2DVector, LORRAVIA2DVector>(left, right);
      }
      public static LORRAVIA2DVector operator*(LORRAVIA2DVector left, double right)
      {
         return LORRAVIA2DComparableMath.Multiply<LORRAVIA2DVector, LORRAVIA2DVector>(left, right);
      }
      /// <summary>
      /// Scalar on the left is forwarded with the operands swapped, so 2 * v and v * 2 give the
      /// same result.
      /// </summary>
      public static LORRAVIA2DVector operator*(double left, LORRAVIA2DVector right)
      {
         return LORRAVIA2DComparableMath.Multiply<LORRAVIA2DVector, LORRAVIA2DVector>(right, left);
      }
      public static LORRAVIA2DVector operator/(LORRAVIA2DVector left, double right)
      {
         return LORRAVIA2DComparableMath.Divide<LORRAVIA2DVector, LORRAVIA2DVector>(left, right);
      }
      /// <summary>
      /// Normalize the vector (make its total magnitude 1).
      /// </summary>
      public void Normalize()
      {
         double length = this.Length();
         // Lengths at or below 1e-9 leave the vector unchanged instead of dividing by zero or
         // near-zero, so a zero vector stays (0,0).
         if ((length != 0 && Math.Abs(length) > 1e-9))
         {
            this.X = this.X / length;
            this.Y = this.Y / length;
         }
         // Raised even when the vector was too short to normalize.
         VectorGeometryChanged?.Invoke(this);
      }
      /// <summary>
      /// Set the length of the vector.  Note that the orientation will most likely change when you use this.
      /// </summary>
      /// <param name="newLength"></param>
      public void SetLength(double newLength)
      {
         // Normalizing first makes the result newLength long, e.g. (3,4) with newLength 10 becomes
         // (6,8). A negative newLength reverses the direction, and a zero vector stays zero
         // whatever newLength is.
         this.Normalize();
         this.X *= newLength;
         this.Y *= newLength;
         // Listeners are notified twice, once from Normalize and once here.
         VectorGeometryChanged?.Invoke(this);
      }
      /// <summary>
      /// Flip the vector (i.e. point it in the exact opposite direction).
      /// </summary>
      public void FlipVector()
      {
         this.X *= -1;
         this.Y *= -1;
         VectorGeometryChanged?.Invoke(this);
      }
      /// <summary>
      /// Get the total length of the vector.
      /// </summary>
      /// <returns></returns>
      public double Length()
      {
         return Math.Sqrt(this.LengthSquared());
      }
      /// <summary>
      /// Get the length of the vector squared (in case we need to avoid the square root operation).
      /// </summary>
      /// <returns></returns>
      public double LengthSquared()
      {
         // Comparing squared lengths gives the same ordering as Length without the square root.
         return (X*X + Y*Y);
      }
      /// <summary>
      /// Get the dot product of two vectors.
      /// </summary>
      /// <param name="vector"></param>
      /// <returns></returns>
      public double DotProduct(LORRAVIA2DVector vector)
      {
         return (X * vector.X + Y * vector.Y);
      }
      /// <summary>
      /// Get the one dimensional cross product of ourselves with another vector (two dimensional).
      /// </summary>
      /// <param name="vector"></param>
      /// <returns></returns>
      public double CrossProduct(LORRAVIA2DVector vector)
      {
         // Positive when vector lies counterclockwise from this one, e.g. (1,0) cross (0,1) = 1.
         return (X * vector.Y - Y * vector.X);
      }

      /// <summary>
      /// The value vector is a struct copy and does not follow later changes to this vector.
      /// </summary>
      public LORRAVIA2DValueVector GetValueVector()
      {
         return new LORRAVIA2DValueVector(this);
      }

      /// <summary>
      /// IClonable interface.
      /// </summary>
      /// <returns></returns>
      public override object Clone()
      {
         // The copy has no VectorGeometryChanged handlers.
         return new LORRAVIA2DVector(this);
      }

   }

   /// <summary>
   /// Holds the width and height of an object as it exists in the computational reference frame.
   /// 
   /// NOTE: This has the same properties as LORRAVIA2DVector, but is seperate so in the case of an infinite loop in the logic, we dont get a stack overflow
   /// (Rather we will get a null refernce exception, which is easier to catch and deal with)
   /// </summary>
   public class LORRAVIA2DDimensions : LORRAVIA2DComparable
   {
      /// <summary>
      /// Default constructor.
      /// </summary>
      public LORRAVIA2DDimensions() : this(0, 0)
      {
      }
      /// <summary>
      /// Constructor given a certain point.
      /// </summary>
      /// <param name="point"></param>
      public LORRAVIA2DDimensions(double x, double y) : base(x, y)
      {
      }
      public LORRAVIA2DDimensions(LORRAVIA2DDimensions other) : this(other.X, other.Y)
      {
      }

      public static LORRAVIA2DDimensions operator+(LORRAVIA2DDimensions left, LORRAVIA2DDimensions right)
      {
         return LORRAVIA2DComparableMath.Add<LORRAVIA2DDimensions, LORRAVIA2DDimensions, LORRAVIA2DDimensions>(left, right);
      }

      public static LORRAVIA2DDimensions operator-(LORRAVIA2DDimensions left, LORRAVIA2DDimensions right)
      {
         return LORRAVIA2DComparableMath.Subtract<LORRAVIA2DDimensions, LORRAVIA2DDimensions, LORRAVIA2DDimensions>(left, right);
      }

      public static LORRAVIA2DDimensions operator*(LORRAVIA2DDimensions left, double right)
      {
         return LORRAVIA2DComparableMath.Multiply<LORRAVIA2DDimensions, LORRAVIA2DDimensions>(left, right);
      }
      public static LORRAVIA2DDimensions operator*(double left, LORRAVIA2DDimensions right)
      {
         return LORRAVIA2DComparableMath.Multiply<LORRAVIA2DDimensions, LORRAVIA2DDimensions>(right, left);
      }
      public static LORRAVIA2DDimensions operator/(LORRAVIA2DDimensions left, double right)
      {
         return LORRAVIA2DComparableMath.Divide<LORRAVIA2DDimensions, LORRAVIA2DDimensions>(left, right);
      }

      public override object Clone()
      {
         return new LORRAVIA2DDimensions(this);
      }
   }

   /// <summary>
   /// MessagePack keys 0 and 1 fix the serialized order of X and Y; renumbering breaks existing
   /// data.
   /// </summary>
   [Serializable]
   [MessagePackObject(false)]
   public struct LORRAVIA2DValuePoint : IRFC2DComparable
   {
      [Key(0)]
      public double X { get; set; }
      [Key(1)]
      public double Y { get; set; }

      public LORRAVIA2DValuePoint(LORRAVIA2DPoint point) : this(point.X, point.Y)
      {

      }

      public LORRAVIA2DValuePoint(double x, double y)
      {
         X = x; Y = y;
      }

      /// <summary>
      /// These are mutable static fields, so assigning to one changes it for every caller.
      /// </summary>
      public static LORRAVIA2DValuePoint Origin      = new LORRAVIA2DValuePoint(0, 0);
      public static LORRAVIA2DValuePoint MinValue    = new LORRAVIA2DValuePoint(double.NegativeInfinity, double.NegativeInfinity);
      public static LORRAVIA2DValuePoint MaxValue    = new LORRAVIA2DValuePoint(double.PositiveInfinity, double.PositiveInfinity);
      public static LORRAVIA2DValuePoint NaNPoint       = new LORRAVIA2DValuePoint(double.NaN, double.NaN);
   }
   
   public struct LORRAVIA2DValueVector : IRFC2DComparable
   {
      public double X { get; set; }
      public double Y { get; set; }

      /// <summary>
      /// Returns pt1 - pt2, the opposite argument order to the LORRAVIA2DPoint constructor overload.
      /// </summary>
      public static LORRAVIA2DValueVector Subtract(LORRAVIA2DValuePoint pt1, LORRAVIA2DValuePoint pt2)
      {
         return new LORRAVIA2DValueVector(pt1.X - pt2.X, pt1.Y - pt2.Y);
      }

      public LORRAVIA2DValueVector(LORRAVIA2DVector vector) : this(vector.X, vector.Y)
      {
      }
      public LORRAVIA2DValueVector(double x, double y)
      {
         X = x;
         Y = y;
      }
   }
}
