using System;
using System.Linq;

namespace Telmevio.Common
{
    public static class ArithmeticalExtensions
    {
        /// <summary>
        /// Raises the value to the power of the given exponent
        /// </summary>
        /// <param name="base">The value to raise</param>
        /// <param name="exponent"></param>
        /// <returns></returns>
        public static int Pow(this int @base, int exponent)
        {
            // Multiplies the base into 1 once per exponent step, so 2.Pow(3) = 8 and any exponent
            // of 0 gives 1. A negative exponent makes Enumerable.Repeat throw, and the product
            // wraps on overflow without checking.
            return Enumerable
                .Repeat(@base, exponent)
                .Aggregate(1, (a, b) => a * b);
        }

        /// <summary>
        /// Compares the value to the current float and returns true, if the values are within percent range
        /// </summary>
        /// <param name="v"></param>
        /// <param name="other"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        public static bool NearBy(this float v, float other, float factor)
        {
            // The tolerance is a fraction of v, not of other: for v = 100 and factor 0.05 the
            // range is 95 to 105, both ends included.
            float upperBound = v + Math.Abs(v * factor);
            float lowerBound = v - Math.Abs(v * factor);
            return other >= lowerBound && other <= upperBound;
        }
    }
}
