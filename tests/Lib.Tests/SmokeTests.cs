using System.Linq;
using Xunit;

namespace Lib.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void UrunAra()
        {
            var con = TestDb.Yeni("insert into frUrun (UrunAdi, Barkod) values ('Çay', '111'); insert into frUrun (UrunAdi) values ('Kahve')");
            var l = VT.UrunAra(con, "ahv");
            Assert.Equal("Kahve", Assert.Single(l).UrunAdi);
            Assert.Empty(VT.UrunAra(con, "zzz"));
        }
    }
}
