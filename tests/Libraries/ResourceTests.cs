using Xunit;

namespace Tests.Libraries
{
    public class ResourceTests
    {
        [Fact]
        public void NeutralStringIsFound()
        {
            Assert.Equal("Active Directory Server", WCResources.Resource.ID_AD_SERVER);
        }
    }
}
