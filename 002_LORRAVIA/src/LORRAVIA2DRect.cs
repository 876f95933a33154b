/*
 * Axis-aligned rectangle stored as four public edge values in a Y-up frame, where a normalized
 * rectangle has Top >= Bottom and Left <= Right. Bounding boxes are built by seeding with
 * IntializeForExpansion, which inverts the edges, and then calling ExpandToContain with points,
 * point lists or other rectangles. IsValidRect then reports whether any edge still holds its seed
 * value. Width, Height and the containment and overlap queries first call NormalizeRect, so they
 * rewrite this object's fields, and the pair tests also rewrite the argument's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LORRAVIA
{
   public class LORRAVIA2DRect
   {
      public double Left;
      public double Top;
      public double Right;
      public double Bottom;

      /// <summary>
      /// True only for the all-zero state the parameterless constructor produces; a zero-size
      /// rectangle at any other position is not empty.
      /// </summary>
      public bool IsEmpty => (Left == 0 && Top == 0 && Right == 0 && Bottom == 0);

      /// <summary>
      /// Returns a new instance on each access, so callers may change it freely.
      /// </summary>
      public static LORRAVIA2DRect Empty => new LORRAVIA2DRect();

      public LORRAVIA2DRect() : this(0.0, 0.0, 0.0, 0.0)
      {
      }
      /// <summary>
      /// When false, all four edges keep their default of zero.
      /// </summary>
      public LORRAVIA2DRect(bool init_for_expansion)
      {
         if (init_for_expansion)
            IntializeForExpansion();
      }
      /// <summary>
      /// Height is measured downward from the top, so (0, 10, 4, 3) gives Left 0, Top 10, Right 4,
      /// Bottom 7.
      /// </summary>
      public LORRAVIA2DRect(double initialLeft, double initialTop, double width, double height)
      {
         this.set(initialLeft, initialTop, initialLeft + width, initialTop - height);
      }
      /// <summary>
      /// Seeding first lets the two points arrive in any order: (4,2) then (1,5) gives Left 1, Top
      /// 5, Right 4, Bottom 2.
      /// </summary>
      public LORRAVIA2DRect(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2)
      {
         IntializeForExpansion();
         ExpandToContain(pt1);
         ExpandToContain(pt2);
      }

      public void set(LORRAVIA2DPoint topLeftCorner, LORRAVIA2DPoint bottomRightCorner)
      {
         this.set(topLeftCorner.X, topLeftCorner.Y, bottomRightCorner.X, bottomRightCorner.Y);
      }
      public void set(double left, double top, double right, double bottom)
      {
         this.Left = left;
         this.Top = top;
         this.Right = right;
         this.Bottom = bottom;
      }

      public LORRAVIA2DPoint TopLeft()
      {
         return new LORRAVIA2DPoint(Left, Top);
      }

      public LORRAVIA2DPoint TopRight()
      {
         return new LORRAVIA2DPoint(Right, Top);
      }

      public LORRAVIA2DPoint BottomRight()
      {
         return new LORRAVIA2DPoint(Right, Bottom);
      }

      public LORRAVIA2DPoint BottomLeft()
      {
         return new LORRAVIA2DPoint(Left, Bottom);
      }

      public LORRAVIA2DPoint Center()
      {
         return new LORRAVIA2DPoint((Left + Right) * .5, (Top + Bottom) * .5);
      }

      /// <summary>
      /// Normalizing first keeps the result non-negative, but it reorders the stored edges as a
      /// side effect.
      /// </summary>
      public double Width()
      {
         this.NormalizeRect();
         return Right - Left;
      }

      public double Height()
      {
         this.NormalizeRect();
         return Top - Bottom;
      }

      public void InflateRect(double inflateX, double inflateY)
      {
         this.Left -= inflateX;
         this.Right += inflateX;
         this.Top += inflateY;
         this.Bottom -= inflateY;
      }

      public void OffsetRect(double offsetX, double offsetY)
      {
         this.Left += offsetX;
         this.Right += offsetX;
         this.Top += offsetY;
         this.Bottom += offsetY;
      }

      public void OffsetRect(LORRAVIA2DVector offsetVector)
      {
         OffsetRect(offsetVector.X, offsetVector.Y);
      }



      /// <summary>
      /// Swaps edges in place so that Top &gt;= Bottom and Left &lt;= Right; an already normalized
      /// rectangle is left unchanged.
      /// </summary>
      public void NormalizeRect()
      {
         if (this.Bottom > this.Top)
         {
            double temp = this.Top;
            this.Top = this.Bottom;
            this.Bottom = temp;
         }
         if (this.Left > this.Right)
         {
            double temp = this.Left;
            this.Left = this.Right;
            this.Right = temp;
         }           
      }

      /// <summary>
      /// Puts Left at the maximum X, Right at the minimum X, Top at the minimum Y and Bottom at the
      /// maximum Y, so the first ExpandToContain call replaces every edge with that point's
      /// coordinates.
      /// </summary>
      public void IntializeForExpansion()
      {
         LORRAVIA2DPoint minPoint = LORRAVIA2DPoint.MinValue;
         LORRAVIA2DPoint maxPoint = LORRAVIA2DPoint.MaxValue;
         this.set(new LORRAVIA2DPoint(  maxPoint.X, minPoint.Y), new LORRAVIA2DPoint(minPoint.X, maxPoint.Y));
      }


      public void ExpandToContain(LORRAVIA2DPoint pointToAdd)
      {
         if(pointToAdd == null )
         {
            return;
         }
         ExpandToContain(pointToAdd.X, pointToAdd.Y);
      }

      public void ExpandToContain(IEnumerable<LORRAVIA2DPoint> pointsToAdd)
      {
         if (pointsToAdd == null)
            return;

         foreach( LORRAVIA2DPoint point in pointsToAdd )
         {
            ExpandToContain(point);
         }
      }

      /// <summary>
      /// NaN rectangles are skipped because Math.Min and Math.Max return NaN when either argument
      /// is NaN, which would spread NaN into every edge.
      /// </summary>
      public void ExpandToContain(LORRAVIA2DRect rectToAdd)
      {
         if (rectToAdd == null || rectToAdd.AnyNaN())
         {
            return;
         }
         
         // Two opposite corners are enough even for an unnormalized argument, since the min/max in
         // the scalar overload handles either edge order.
         ExpandToContain(rectToAdd.TopLeft().X, rectToAdd.TopLeft().Y);
         ExpandToContain(rectToAdd.BottomRight().X, rectToAdd.BottomRight().Y);
      }

      /// <summary>
      /// Each edge grows independently, and a point already inside leaves the rectangle unchanged.
      /// </summary>
      public void ExpandToContain(double x, double y)
      {
         Left = Math.Min(Left, x);
         Top = Math.Max(Top, y);
         Right = Math.Max(Right, x);
         Bottom = Math.Min(Bottom, y);
      }

      public bool PointInside(LORRAVIA2DPoint point)
      {
         NormalizeRect();
         // The edges are inclusive, so a point lying on the border counts as inside.
         return (point.X >= Left && point.X <= Right && point.Y <= Top && point.Y >= Bottom);
      }

      public LORRAVIA2DPoint ClosestPointInside(LORRAVIA2DPoint pointToCheck)
      {
         NormalizeRect();
         // Clamps each coordinate to the edges: for a rectangle from (0,10) to (10,0), the point
         // (15,-3) becomes (10,0).
         double newX = Math.Max(Math.Min(pointToCheck.X, Right), Left);
         double newY = Math.Min(pointToCheck.Y, Top);
         newY = Math.Max(newY, Bottom);
         return new LORRAVIA2DPoint(newX, newY);
      }


      /// <summary>
      /// Rectangles that only touch along an edge or corner count as overlapping, because the
      /// rejection tests are strict.
      /// </summary>
      public bool DoesRectOverlap(LORRAVIA2DRect otherRect)
      {
         NormalizeRect();
         otherRect.NormalizeRect();
         if(Bottom > otherRect.Top || Top < otherRect.Bottom || Left > otherRect.Right || Right < otherRect.Left)
         {
            return false;
         }
         return true;
      }


      /// <summary>
      /// The comparisons are inclusive, so a rectangle completely contains an identical one.
      /// </summary>
      public bool DoesRectCompletelyContain(LORRAVIA2DRect otherRect)
      {
         NormalizeRect();
         otherRect.NormalizeRect();
         if(Bottom <= otherRect.Bottom && Top >= otherRect.Top && Left <= otherRect.Left && Right >= otherRect.Right)
         {
            return true;
         }
         return false;
      }

      public void SetNaN()
      {
         set(double.NaN, double.NaN, double.NaN, double.NaN); 
      }

      public bool AnyNaN()
      {
         return (Left.IsNaN() || Top.IsNaN() || Right.IsNaN() || Bottom.IsNaN() );
      }
      /// <summary>
      /// Reports whether an edge still holds the value written by IntializeForExpansion, meaning
      /// that no expansion has reached that edge.
      /// </summary>
      public bool AnyInfinity()
      {
         return(Right == LORRAVIA2DPoint.MinValue.X || Left == LORRAVIA2DPoint.MaxValue.X || Top == LORRAVIA2DPoint.MinValue.Y || Bottom == LORRAVIA2DPoint.MaxValue.Y);
      }
      public bool IsValidRect()
      {
         return !(AnyNaN() || AnyInfinity());
      }

   }
}
