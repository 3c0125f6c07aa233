using System;

namespace Lib
{
    public class Tarih
    {
        public static DateTime GunBasi(DateTime tarih)
        {
            return tarih.Date;
        }
        public static DateTime GunSonu(DateTime tarih)
        {
            return tarih.Date.AddDays(1).AddSeconds(-1);
        }
        public static DateTime YilBasi()
        {
            return new DateTime(DateTime.Today.Year, 1, 1);
        }
        /// <summary>
        /// A date before every record, for "from the beginning" ranges.
        /// </summary>
        public static DateTime Ezel()
        {
            return new DateTime(1900, 1, 1);
        }
    }
}
