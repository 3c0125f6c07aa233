using System;
using System.Globalization;

namespace Lib
{
    public class Format
    {
        /// <summary>
        /// Reads a number written in the current culture, such as ToString("n3") gives; 0 when
        /// it is not a number.
        /// </summary>
        public static decimal StringToDecimal(string yazi)
        {
            decimal sonuc;
            decimal.TryParse(yazi, NumberStyles.Number, CultureInfo.CurrentCulture, out sonuc);
            return sonuc;
        }
        /// <summary>
        /// The number as a SQL literal: a point for decimals and no group separators.
        /// </summary>
        public static string Dec(decimal sayi)
        {
            return sayi.ToString(CultureInfo.InvariantCulture);
        }
    }
}
