namespace LORRAVIA
{
   /// <summary>
   /// Arithmetic on coordinate pairs, component by component; the result is a new object of the
   /// requested type, the operands are left as they are.
   /// </summary>
   public static class LORRAVIA2DComparableMath
   {
      public static TResult Add<TLeft, TRight, TResult>(TLeft left, TRight right)
         where TLeft : IRFC2DComparable where TRight : IRFC2DComparable where TResult : IRFC2DComparable, new()
      {
         return new TResult { X = left.X + right.X, Y = left.Y + right.Y };
      }

      /// <summary>
      /// left - right.
      /// </summary>
      public static TResult Subtract<TLeft, TRight, TResult>(TLeft left, TRight right)
         where TLeft : IRFC2DComparable where TRight : IRFC2DComparable where TResult : IRFC2DComparable, new()
      {
         return new TResult { X = left.X - right.X, Y = left.Y - right.Y };
      }

      public static TResult Multiply<T, TResult>(T value, double factor)
         where T : IRFC2DComparable where TResult : IRFC2DComparable, new()
      {
         return new TResult { X = value.X * factor, Y = value.Y * factor };
      }

      public static TResult Divide<T, TResult>(T value, double divisor)
         where T : IRFC2DComparable where TResult : IRFC2DComparable, new()
      {
         return new TResult { X = value.X / divisor, Y = value.Y / divisor };
      }

      public static double DistanceToSquared(IRFC2DComparable a, IRFC2DComparable b)
      {
         double dx = a.X - b.X;
         double dy = a.Y - b.Y;
         return dx * dx + dy * dy;
      }

      /// <summary>
      /// The larger X and the larger Y of the two, e.g. (0.5, 3) and (1, 1) give (1, 3).
      /// </summary>
      public static T PairwiseMax<T>(T a, T b) where T : IRFC2DComparable, new()
      {
         return new T { X = System.Math.Max(a.X, b.X), Y = System.Math.Max(a.Y, b.Y) };
      }

      /// <summary>
      /// True when a is smaller than b in X, in Y or in both.
      /// </summary>
      public static bool XorYSmallerThan(IRFC2DComparable a, IRFC2DComparable b)
      {
         return a.X < b.X || a.Y < b.Y;
      }
   }
}
