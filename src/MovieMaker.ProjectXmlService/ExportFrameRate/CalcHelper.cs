using System;

namespace MovieMaker.ProjectXmlService.ExportFrameRate
{
    internal class CalcHelper
    {
        internal static int CalcValue(int in_iValue,double in_dRate)
        {
            return (int)Math.Round(in_iValue * in_dRate,0); 
        }

        internal static int CalcRateValue(int val,decimal rate, out decimal realValue)
        {
            decimal ret = val * rate;
            realValue = ret;
            return (int) realValue;
        }
    }
}
