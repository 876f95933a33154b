using System;

namespace LORRAVIA
{
   /// <summary>
   /// Common base of the two dimensional coordinate pairs (points, vectors, dimensions), so they
   /// can be combined by LORRAVIA2DComparableMath and edited as a pair of numbers.
   /// </summary>
   public abstract class LORRAVIA2DComparable : IRFC2DComparable, ICloneable
   {
      private double _x;
      private double _y;

      protected LORRAVIA2DComparable(double x, double y)
      {
         _x = x;
         _y = y;
      }

      public virtual double X
      {
         get { return _x; }
         set { _x = value; }
      }

      public virtual double Y
      {
         get { return _y; }
         set { _y = value; }
      }

      public abstract object Clone();

      public override string ToString()
      {
         return "(" + X + ", " + Y + ")";
      }
   }
}
