/*
 * Checks that the signer created for an ID signs with that ID's certificate in the test
 * certificate store, and that it refuses a certificate that has expired.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Concord.API.Future.Client;
using ConcordsDigSgn;
using Xunit;

namespace Concord64.Tests
{
    public class ConcordsDigSgnCreaterTests
    {
        [Fact]
        public void SignsWithTheIdsCertificate()
        {
            // Each test uses a random ten-character ID, so it gets its own certificate in the
            // store.
            string id = "B" + Guid.NewGuid().ToString("N").Substring(0, 9);
            var cert = CertStore.Add(id, DateTime.Today.AddYears(1));
            var creater = new ConcordsDigSgnCreater();

            Assert.True(creater.CreateSigner(id, id, null, out string msg), msg);
            string signature = creater.Sign("F020000|1234567|R1|TXF.202612|B|17000|2");

            // The Base64 signature must verify under the certificate's RSA public key as SHA-256
            // with PKCS#1 v1.5 padding over the UTF-8 bytes.
            Assert.True(cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes("F020000|1234567|R1|TXF.202612|B|17000|2"),
                Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            Assert.Equal(cert.SerialNumber, creater.CertNo);
        }

        [Fact]
        public void RefusesAnExpiredCertificate()
        {
            string id = "C" + Guid.NewGuid().ToString("N").Substring(0, 9);
            CertStore.Add(id, DateTime.Today.AddDays(-1));
            var creater = new ConcordsDigSgnCreater();

            // A certificate that ended yesterday makes creation fail. The reason is returned in
            // msg, and LastErr keeps the same text.
            Assert.False(creater.CreateSigner(id, id, null, out string msg));
            Assert.Contains("憑證逾期", msg);
            Assert.Equal(msg, creater.LastErr);
        }
    }
}
