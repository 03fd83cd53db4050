using Xunit;
namespace MireMex.Tests
{
    public class Smoke
    {
        [Fact]
        public void Builds() { Assert.NotNull(typeof(MireMex.Game1)); }
    }
}
