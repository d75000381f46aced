/*
 * Round-trips a repetitive UTF-8 buffer through the Gzip and UnGzip extensions, checking that it
 * shrinks and then comes back byte for byte.
 */
using System.Text;
using Core.Gzip;
using Xunit;

namespace Concord64.Tests
{
    public class GZipTests
    {
        [Fact]
        public void CompressedBytesComeBackUnchanged()
        {
            var data = Encoding.UTF8.GetBytes(new string('康', 500) + "{\"acct\":\"F001\"}");

            var packed = data.Gzip();

            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, packed.UnGzip());
        }
    }
}
