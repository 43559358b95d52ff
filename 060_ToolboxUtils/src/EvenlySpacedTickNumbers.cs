/*
 * Chooses a round tick step for an axis from min to max and lists the tick values. The raw step,
 * range divided by the wanted count, is snapped to 1, 2 or 5 times a power of ten. Ticks then
 * start at a multiple of that step near min and continue up to max.
 */
using System;
using System.Collections.Generic;

namespace Toolbox.Utils
{
    public class EvenlySpacedTickNumbers
    {
        public static List<double> GetTickNumbers(double min, double max, double wantedNumberOfTicks)
        {
            var tickNumbers = new List<double>();
            double range = max - min;
            // Returns an empty list when max is not above min.
            if(range <= 0)
                return tickNumbers;

            // For example, min 0, max 97 and 5 ticks give 19.4 per tick, exponent 1 and normalized
            // 1.94, which yields a step of 20 and ticks 0, 20, 40, 60, 80.
            double rangePerWantedTick = range / wantedNumberOfTicks;

            // n in in {1,2,5}·10n 
            double exponentOfTick = Math.Floor(Math.Log10(rangePerWantedTick));

            double normalizedTickSize = rangePerWantedTick * Math.Pow(10, -1 * exponentOfTick);

            double tickSize = rangePerWantedTick;
            if(normalizedTickSize > 2)
            {
                tickSize = 5 * Math.Pow(10, exponentOfTick);
            }
            else if(normalizedTickSize > 1)
            {
                tickSize = 2 * Math.Pow(10, exponentOfTick);
            }
            else
            {
                tickSize = 1 * Math.Pow(10, exponentOfTick);
            }

            // The Int32 cast truncates toward zero. With step 10, a min of 15 starts at 10, below
            // min, while a min of -15 starts at -10, above min.
            var firstTick = (Int32)(min / tickSize) * tickSize;

            for(double tickCurrent = firstTick; tickCurrent <= max + double.Epsilon; tickCurrent += tickSize)
                tickNumbers.Add(tickCurrent);

            return tickNumbers;
        }
    }
}
