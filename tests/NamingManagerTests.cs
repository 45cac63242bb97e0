using ValleTia.StationLogic;
using Xunit;

namespace ValleTia.Tests
{
    public class NamingManagerTests
    {
        [Theory]
        [InlineData("Station_1.a", true)]
        [InlineData("bad-name", false)]
        [InlineData("_name", false)]
        [InlineData("name.", false)]
        public void IsValidSystemNameChecksCharactersAndEnds(string name, bool valid)
        {
            Assert.Equal(valid, NamingManager.IsValidSystemName(name));
        }

        [Fact]
        public void IsValidSystemNameRefusesMoreThan260Characters()
        {
            Assert.False(NamingManager.IsValidSystemName(new string('a', 261)));
        }
    }
}
