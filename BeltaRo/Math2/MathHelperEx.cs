/*
 * Static helpers over XNA vector and rectangle types. They turn direction vectors into angles and
 * find the signed shortest turn between two angles. They clip, intersect and split rectangles, map
 * points between a centred, Y-up game space and a top-left, Y-down screen space, and round
 * integers up to a power of two. Every method is static and works only on its arguments. ClipRect
 * returns a rectangle that lies inside its bounds, which is the shape SubdivideRect's strip sizes
 * assume.
 */
using System;

using Microsoft.Xna.Framework;

namespace BeltaRo.Math2
{
    public class MathHelperEx
    {
        // Constants
        public const float PI = (float)System.Math.PI;
        public const float TO_RADS = (float)0.017453292;
        public const float TO_DEGREES = (float)(180/System.Math.PI);
        public const float RADS360 = (float)(System.Math.PI * 2);
        public const float RADS270 = (float)(System.Math.PI * 1.5);
        public const float RADS180 = (float)System.Math.PI;
        public const float RADS90 = (float)(System.Math.PI / 2);
        public const float RADS0 = 0.0f;


        /// <summary>
        /// Returns the angle of vec from the positive X axis in radians, in the range -PI to PI.
        /// Acos of the normalized X gives 0..PI and a negative Y flips the sign, so (0,-1) gives
        /// -PI/2 rather than RADS270. Because vec is passed by ref, the caller's vector is left
        /// normalized.
        /// </summary>
        public static void VectorToAngle(ref Vector2 vec, out float rResult)
        {
            vec.Normalize();
            rResult = (float)System.Math.Acos(vec.X);
            if (vec.Y < 0)
                rResult = -rResult;
        }

        public static void SafeVectorToAngle(ref Vector2 vec, out float rResult)
        {
            vec.Normalize();

            // we do this, so that we return a result for RADS90,RADS180 and RADS270
            if (vec.X <= 0.00001f && vec.X >= -0.00001f)
            {
                if (vec.Y >= 0)
                    rResult = MathHelperEx.RADS90;
                else
                    rResult = MathHelperEx.RADS270;
            }
            else if (vec.Y <= 0.00001f && vec.Y >= -0.00001f)
            {
                if (vec.X >= 0)
                    rResult = MathHelperEx.RADS0;
                else
                    rResult = MathHelperEx.RADS180;
            }

            // The returned angle comes from this Acos and sign flip, with the same -PI to PI range
            // as VectorToAngle.
            rResult = (float)System.Math.Acos(vec.X);
            if (vec.Y < 0)
                rResult = -rResult;
        }

        /// <summary>
        /// Same computation as the ref overload but on a local vector, so nothing of the caller's
        /// is modified; (1,1) gives PI/4.
        /// </summary>
        public static float VectorToAngle(float x, float y)
        {
            Vector2 vec = new Vector2(x, y);
            vec.Normalize();
            float rResult = (float)System.Math.Acos(vec.X);
            if (vec.Y < 0)
                rResult = -rResult;
            return rResult;
        }
        #region Transformation of Rectangles

        /// <summary>
        /// returns the angle from - to
        /// </summary>
        public static float DistBetweenAngles(float from, float to)
        {
            // Wraps each angle into [0, RADS360) by subtracting whole turns; Floor rounds toward
            // negative infinity, so negative inputs wrap too, e.g. -PI/2 becomes 3PI/2.
            float angleA = from - (float)(System.Math.Floor(from / RADS360) * RADS360);
            float angleB = to - (float)(System.Math.Floor(to / RADS360) * RADS360);

            if (angleA < 0)
                angleA = RADS360 + angleA;

            if (angleB < 0)
                angleB = RADS360 + angleB;

            float angleDiff;

            // mult tracks the sign of the result. Swapping so that angleA <= angleB flips it, and
            // taking the other way round when the gap exceeds RADS180 flips it back, giving the
            // shorter turn in [-PI, PI]. Example: from 350° to 10° swaps (mult -1), the 340° gap
            // exceeds 180° so mult becomes +1, and angleDiff = 10 + 360 - 350 = 20°, returning
            // +20°. From 10° to 350° returns -20°.
            float mult = 1.0f;
            if (angleA > angleB)
            {
                mult = -1.0f;
                float temp = angleA;
                angleA = angleB;
                angleB = temp;
            }

            angleDiff = angleB - angleA;
            if (angleDiff > RADS180)
            {
                mult = -mult;
                angleDiff = angleA + RADS360 - angleB;
            }

            return mult * angleDiff;
        }

        /// <summary>
        /// Applies the scalar version to each component separately, so X, Y and Z are each wrapped
        /// and compared as an angle in radians.
        /// </summary>
        public static void DistBetweenAngles(ref Vector3 rFrom, ref Vector3 rTo, out Vector3 rRes)
        {
            rRes = Vector3.Zero;
            rRes.X = DistBetweenAngles(rFrom.X, rTo.X);
            rRes.Y = DistBetweenAngles(rFrom.Y, rTo.Y);
            rRes.Z = DistBetweenAngles(rFrom.Z, rTo.Z);
        }

        /// <summary>
        /// Clamps each edge of rect to againstRect. Edges are exclusive, so rectangles that only
        /// touch give Rectangle.Empty. Example: against (0,0,100,100), rect (80,-10,50,50) clamps
        /// right 130 to 100 and top -10 to 0, giving (80,0,20,40).
        /// </summary>
        public static void ClipRect(ref Rectangle againstRect, ref Rectangle rect, out Rectangle rResult)
        {
            if (rect.Right <= againstRect.Left || rect.Left >= againstRect.Right ||
                rect.Bottom <= againstRect.Top || rect.Top >= againstRect.Bottom)
            {
                rResult = Rectangle.Empty;
            }
            else
            {
                int left = rect.Left;
                int right = rect.Right;
                int top = rect.Top;
                int bottom = rect.Bottom;
                if (left < againstRect.Left)
                    left = againstRect.Left;

                if (right > againstRect.Right)
                    right = againstRect.Right;

                if (top < againstRect.Top)
                    top = againstRect.Top;

                if (bottom > againstRect.Bottom)
                    bottom = againstRect.Bottom;

                rResult = new Rectangle(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// Uses the same strict comparisons as ClipRect's empty test, so it returns true exactly
        /// when ClipRect would not return Empty, and rectangles sharing only an edge do not
        /// intersect.
        /// </summary>
        public static bool Intersects(ref Rectangle rRect1, ref Rectangle rRect2)
        { 
            return ((rRect1.Right > rRect2.Left) && (rRect1.Left < rRect2.Right) &&
                    (rRect1.Bottom > rRect2.Top) && (rRect1.Top < rRect2.Bottom));
        }

        /// <summary>
        /// Writes the area of outerRect not covered by innerRect into rectArray from startIdx as up
        /// to four non-overlapping strips and returns how many were written. Top and bottom strips
        /// span the full outer width while the side strips span only the inner height, so corners
        /// appear once. rectArray needs four slots from startIdx. Example: outer (0,0,100,100),
        /// inner (20,30,50,40) yields (0,0,100,30), (0,30,20,40), (70,30,30,40), (0,70,100,30) and
        /// returns 4.
        /// </summary>
        public static int SubdivideRect(ref Rectangle outerRect, ref Rectangle innerRect, Rectangle[] rectArray, int startIdx)
        {
            int iterator = startIdx;
            if (innerRect.Top > outerRect.Top)
            {
                rectArray[iterator].X = outerRect.Left;
                rectArray[iterator].Y = outerRect.Top;
                rectArray[iterator].Width = outerRect.Right - outerRect.Left;
                rectArray[iterator].Height = innerRect.Top - outerRect.Top;
                ++iterator; 
            }

            if (innerRect.Left > outerRect.Left)
            {
                rectArray[iterator].X = outerRect.Left;
                rectArray[iterator].Y = innerRect.Top;
                rectArray[iterator].Width = innerRect.Left - outerRect.Left;
                rectArray[iterator].Height = innerRect.Bottom - innerRect.Top;
                ++iterator; 
            }

            if (innerRect.Right < outerRect.Right)
            {
                rectArray[iterator].X = innerRect.Right;
                rectArray[iterator].Y = innerRect.Top;
                rectArray[iterator].Width = outerRect.Right - innerRect.Right;
                rectArray[iterator].Height = innerRect.Bottom - innerRect.Top;
                ++iterator; 
            }

            if (innerRect.Bottom < outerRect.Bottom)
            {
                rectArray[iterator].X = outerRect.Left;
                rectArray[iterator].Y = innerRect.Bottom;
                rectArray[iterator].Width = outerRect.Right - outerRect.Left;
                rectArray[iterator].Height = outerRect.Bottom - innerRect.Bottom;
                ++iterator; 
            }

            return (iterator - startIdx);
        }

        /// <summary>
        /// Same strips as the array overload, returned by name; a side with no gap comes back as
        /// Rectangle.Empty instead of being skipped.
        /// </summary>
        public static void SubdivideRect(ref Rectangle outerRect, ref Rectangle innerRect, out Rectangle rRectTop, out Rectangle rRectLeft, out Rectangle rRectRight, out Rectangle rRectBottom)
        {
            if (innerRect.Top > outerRect.Top)
                rRectTop = new Rectangle(outerRect.Left, outerRect.Top, outerRect.Right - outerRect.Left, innerRect.Top - outerRect.Top);
            else
                rRectTop = Rectangle.Empty;

            if (innerRect.Left > outerRect.Left)
                rRectLeft = new Rectangle(outerRect.Left, innerRect.Top, innerRect.Left - outerRect.Left, innerRect.Bottom - innerRect.Top);
            else
                rRectLeft = Rectangle.Empty;

            if (innerRect.Right < outerRect.Right)
                rRectRight = new Rectangle(innerRect.Right, innerRect.Top, outerRect.Right - innerRect.Right, innerRect.Bottom - innerRect.Top);
            else
                rRectRight = Rectangle.Empty;

            if (innerRect.Bottom < outerRect.Bottom)
                rRectBottom = new Rectangle(outerRect.Left, innerRect.Bottom, outerRect.Right - outerRect.Left, outerRect.Bottom - innerRect.Bottom);
            else
                rRectBottom = Rectangle.Empty;
        }

        #endregion

        #region Screen <=> Game Conversions

        /// <summary>
        /// Half sizes use integer division, so an odd width of 801 centres at 400. Example: on an
        /// 800x600 screen, game (10,20) maps to screen (410,280).
        /// </summary>
        public static float ToScreenSpaceX(int screenWidth, float x)
        {
            int halfScreenWidth = screenWidth / 2;
            return x + halfScreenWidth;
        }

        /// <summary>
        /// The Y flip is its own inverse, so FromScreenSpaceY uses the same formula.
        /// </summary>
        public static float ToScreenSpaceY(int screenHeight, float y)
        {
            int halfScreenHeight = screenHeight / 2;
            return halfScreenHeight - y;
        }

        public static void ToScreenSpace(int screenWidth, int screenHeight, ref Vector2 src, out Vector2 dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Vector2(src.X + halfScreenWidth, halfScreenHeight - src.Y);
        }

        public static void ToScreenSpace(int screenWidth, int screenHeight, ref Vector3 src, out Vector3 dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Vector3(src.X + halfScreenWidth, halfScreenHeight - src.Y, src.Z);
        }

        public static void ToScreenSpace(int screenWidth, int screenHeight, ref Point src, out Point dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Point(src.X + halfScreenWidth, halfScreenHeight - src.Y);
        }

        /// <summary>
        /// Inverse of ToScreenSpace: screen (410,280) on 800x600 returns game (10,20).
        /// </summary>
        public static void FromScreenSpace(int screenWidth, int screenHeight, ref Vector2 src, out Vector2 dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Vector2(src.X - halfScreenWidth, halfScreenHeight - src.Y);
        }

        public static void FromScreenSpace(int screenWidth, int screenHeight, ref Vector3 src, out Vector3 dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Vector3(src.X - halfScreenWidth, halfScreenHeight - src.Y, src.Z);
        }

        public static void FromScreenSpace(int screenWidth, int screenHeight, ref Point src, out Point dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Point(src.X - halfScreenWidth, halfScreenHeight - src.Y);
        }

        /// <summary>
        /// Only the corner is mapped and Width and Height are kept. The result's Y therefore holds
        /// the game-space coordinate of the rectangle's upper screen edge.
        /// </summary>
        public static void FromScreenSpace(int screenWidth, int screenHeight, ref Rectangle src, out Rectangle dst)
        {
            int halfScreenWidth = screenWidth / 2;
            int halfScreenHeight = screenHeight / 2;
            dst = new Rectangle(src.X - halfScreenWidth, halfScreenHeight - src.Y, src.Width, src.Height);
        }

        public static float FromScreenSpaceX(int screenWidth, float x)
        {
            int halfScreenWidth = screenWidth / 2;
            return x - halfScreenWidth;
        }

        public static float FromScreenSpaceY(int screenHeight, float y)
        {
            int halfScreenHeight = screenHeight / 2;
            return halfScreenHeight - y;
        }

        #endregion

        /// <summary>
        /// Decrements, then ORs the value with itself shifted by 1, 2, 4, 8 and 16 so that every
        /// bit below the highest set bit becomes 1, and adds one. Example: 100 becomes 99
        /// (1100011), spreads to 127 and returns 128. An exact power such as 64 returns itself
        /// because of the first decrement, and 0 returns 0.
        /// </summary>
        public static int NextPowerOfTwo(int value)
        {
            value--;
            for (int i = 1; i < 32; i <<= 1)
                value = value | value >> i;
            return value + 1;
        }
    }
}
