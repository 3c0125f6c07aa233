namespace Lib
{
    /// <summary>
    /// The modules switched on for this installation; all off until assigned.
    /// </summary>
    public class Modul
    {
        public static bool CekSenet { get; set; }
        public static bool Paket { get; set; }
    }
    public class Login
    {
        public static int KullaniciId { get; set; }
    }
    public static class Enumlar
    {
    }
}
