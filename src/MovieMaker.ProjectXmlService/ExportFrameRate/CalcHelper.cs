/*
 * Frame scaling helpers: CalcValue multiplies and rounds half to even (25 × 0.5 gives 12), while
 * CalcRateValue truncates but also outputs the exact product.
 */
using System;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class CalcHelper
    {
        internal static int CalcValue(int value,double rate)
        {
            return (int)Math.Round(value * rate,0); 
        }

        internal static int CalcRateValue(int val,decimal rate, out decimal realValue)
        {
            realValue = val * rate;
            return (int) realValue;
        }
    }
}
