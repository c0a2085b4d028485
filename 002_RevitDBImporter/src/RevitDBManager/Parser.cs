/*
 * Converts decimal strings to doubles, choosing the decimal separator for each string: a string
 * that contains a comma uses the comma, and any other uses a point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RevitDBImporter.RevitDBManager
{
    public static class Parser
    {
        /// <summary>
        /// Works on a cloned invariant culture, so changing its separator does not affect the
        /// shared culture. The separator is reset for each string, so a mixed list such as "2,5"
        /// and "0.24" gives 2.5 and 0.24. A null entry throws at Contains.
        /// </summary>
        public static List<double> parseStringDimetionsToDouble(List<string> stringDim)
        {
            List<double> doubleDim = new List<double>();
            CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            double x = 0.0;

            foreach (string sdouble in stringDim)
            {
                if (sdouble.Contains(","))
                {
                    ci.NumberFormat.NumberDecimalSeparator = ",";
                }
                else
                {
                    ci.NumberFormat.NumberDecimalSeparator = ".";
                }

                x = double.Parse(sdouble, ci);

                doubleDim.Add(x);
            }

            return doubleDim;
        }

        /// <summary>
        /// Single-value form of the same rule, so "0,175" gives 0.175; a null string throws before
        /// parsing.
        /// </summary>
        public static double stringToDouble(string stringNum)
        {
            CultureInfo ci = CultureInfo.InvariantCulture.Clone() as CultureInfo;
            double x = 0.0;

            if (stringNum.Contains(","))
            {
                ci.NumberFormat.NumberDecimalSeparator = ",";
            }
            else
            {
                ci.NumberFormat.NumberDecimalSeparator = ".";
            }

            x = double.Parse(stringNum, ci);

            return x;
        }
    }
}
