using Xunit;

namespace VLANClient.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void 连接状态图标从资源载入()
        {
            // Reading Width forces each icon to load from the resources.
            Assert.Equal(16, Properties.Resources.lan_disconnect.Width);
            Assert.Equal(16, Properties.Resources.Network_Internet.Width);
        }
    }
}
