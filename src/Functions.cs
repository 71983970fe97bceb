/*
 * Shared helpers; handleQuotes replaces single and double quotes with placeholder tokens so names
 * fit inside single-quoted output fields.
 */
using System;

namespace TorbeRel
{
    public class Functions
    {
        public int FortranInt(double x)
        {
            return Convert.ToInt16(Math.Floor(x));
        }

        public string handleQuotes(string name)
        {
            string snew = name.Replace("\'", "@#$sq$#@");
            snew = snew.Replace("\"", "@#$dq$#@");
            return snew;
        }
    }
}
