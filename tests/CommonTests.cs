/*
 * Asserts which addresses Common.IsNeiWang counts as internal: 10.x, 172.16–172.31 and 192.168.x
 * pass, while their nearest neighbours outside, a public address and a host name fail.
 */
using Xunit;

namespace BrileTra.Tests
{
    public class CommonTests
    {
        [Fact]
        public void IsNeiWangKnowsThePrivateRanges()
        {
            Assert.True(Common.IsNeiWang("10.255.0.1"));
            Assert.False(Common.IsNeiWang("172.15.255.255"));
            Assert.True(Common.IsNeiWang("172.16.0.1"));
            Assert.True(Common.IsNeiWang("172.31.255.254"));
            Assert.False(Common.IsNeiWang("172.32.0.1"));
            Assert.True(Common.IsNeiWang("192.168.3.4"));
            Assert.False(Common.IsNeiWang("192.169.3.4"));
            Assert.False(Common.IsNeiWang("203.0.113.5"));
            Assert.False(Common.IsNeiWang("localhost"));
        }
    }
}
