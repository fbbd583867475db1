/*
 * Static numeric helpers: a greatest common divisor by repeated remainders, rounding down to a set
 * number of decimals, and swapping a byte's two 4-bit halves.
 */
using System;

namespace Beldavia.Mathematics
{
    public static class MathUtil
    {
        #region Static Members

        /// <summary>
        /// Get the Greatest Common Denominator, using the Euclidean algorithm (iterative for maximal speed).
        /// </summary>
        public static int GreatestCommonDenominator(int a, int b)
        {
            if (a < 0) a *= -1;
            if (b < 0) b *= -1;

            if (a > b)
            {
                int temp = a;
                a = b;
                b = temp;
            }

            // Replaces the pair with (b, a mod b) until b is zero; -12 and 18 go (12,18), (18,12),
            // (12,6), (6,0), returning 6.
            while (b != 0)
            {
                int remainder = a % b;
                a = b;
                b = remainder;
            }

            return a;
        }
        #endregion


        public static double Floor(double nr, int nrOfDecimals)
        {
            if (nrOfDecimals < 1)
            {
                throw new ArgumentException("Can't floor to less than 1 decimal", "nrOfDecimals");
            }
            // Only the fraction is floored: 3.14159 with 2 decimals gives 14.159, floored to 14,
            // so 3.14.
            long i = (long)nr;
            double d = nr - i;
            double pow = Math.Pow(10, nrOfDecimals);
            d = d * pow;
            d = Math.Floor(d);
            d = d / pow;
            return i + d;
        }

        public static byte SwapEndian(byte b)
        {
            // 58 splits into 3 and 10 and becomes 163.
            byte i = (byte)(b / 16);
            byte d = (byte)(b % 16);
            b = (byte)(d * 16 + i);
            return b;
    }
    }
}
