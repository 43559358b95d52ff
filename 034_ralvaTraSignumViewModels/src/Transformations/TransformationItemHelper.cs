/*
 * Inverts a semi-log scale: 0.5 gives 5 (linear below 1), and 2 gives 100.
 */
using System;

namespace ralvaTra.Signum.ViewModels.Transformations
{
    public class TransformationItemHelper
    {
        public static double SemiLogInverse(float v)
        {
            if (v < 1)
            {
                return 10*v;
            }
            return Math.Pow(10, v);
        }
    }
}
