using System.Text.RegularExpressions;
using Xunit;

namespace RenroVo.Tests
{
    public class MacTests
    {
        [Fact]
        public void MacAddressComesOutAsColonSeparatedUpperCaseHex()
        {
            var component = new GetMacAddressComponent().SolveWith();

            Assert.Empty(component.Errors());
            Assert.Matches(new Regex("^[0-9A-F]{2}(:[0-9A-F]{2})+$"), (string)Assert.Single(component.Out(0)));
        }
    }
}
