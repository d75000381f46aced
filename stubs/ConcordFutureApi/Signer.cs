// Stand-in for Concord.API.Future.Client.Signer, the broker API's signer object, which cannot be
// had. Only its certificate is read (AccRec.HasCertificate).
using System.Security.Cryptography.X509Certificates;

namespace Concord.API.Future.Client
{
    public class Signer
    {
        public X509Certificate2 Certificate { get; private set; }
    }
}
