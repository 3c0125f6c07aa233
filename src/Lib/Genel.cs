using System;
using System.Collections.Generic;

namespace Lib
{
    public class Genel
    {
        /// <summary>
        /// The receipt lines last listed by VT.SatisBilgi, shown on the customer display.
        /// </summary>
        public static List<frFis> MusteriEkraniList { get; set; }

        /// <summary>
        /// The Windows version by its usual name ("XP", "Vista", "7", "8", "8.1", "10"); another
        /// system gives its platform name.
        /// </summary>
        public static string getOS()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT)
                return os.Platform.ToString();
            switch (os.Version.Major + "." + os.Version.Minor)
            {
                case "5.1": return "XP";
                case "6.0": return "Vista";
                case "6.1": return "7";
                case "6.2": return "8";
                case "6.3": return "8.1";
                default: return os.Version.Major.ToString();
            }
        }
    }
}
