using ETModel;
using Xunit;

namespace Server.Tests
{
    public class HeroSpiritTests
    {
        [Fact]
        public void Active()
        {
            var player = TestHelper.NewPlayer((1301, 2));
            Assert.Null(player.Run("HEROSPIRIT_ACTIVE {\"configId\":1}").Error());
            Assert.Equal(1, player.Items.QueryInt("1301"));
            Assert.Equal(100L, player.Role.CultivateData.Attrs["HeroSpirit"].QueryLong("1"));
        }
    }
}
