using NorvaRen.Client;
using Xunit;

namespace Enterprise.Tests.NorvaRen
{
    public class Request_v1Tests
    {
        [Fact]
        public void VersionOfMalformedXmlIsMinusOne()
        {
            Assert.Equal(-1, Request_v1.GetVersion("<not xml"));
        }
    }
}
