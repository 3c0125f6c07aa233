using Lib;
using Xunit;

namespace Lib.Tests
{
    public class GenelTests
    {
        [Fact]
        public void FormatReadsBackN3()
        {
            Assert.Equal(1.235m, Format.StringToDecimal(1.23456m.ToString("n3")));
        }
    }
}
