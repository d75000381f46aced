// Stand-in for the certificate store on the user's machine that the broker API's signing calls
// (ucClient.GetSignature, GetCertStatus) use; the broker's CA component cannot be had. Add makes a
// self-signed X.509 certificate with a new RSA key for a certificate ID (the user's ID number),
// valid until the date the set-up gives; signatures are RSA-SHA256 with that key.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Concord.API.Future.Client
{
    public static class CertStore
    {
        private static readonly Dictionary<string, Tuple<X509Certificate2, RSA>> _certs = new Dictionary<string, Tuple<X509Certificate2, RSA>>();

        /// <summary>
        /// 建立 (或換新) certId 的憑證, valid for the year up to notAfter; returns it.
        /// </summary>
        public static X509Certificate2 Add(string certId, DateTime notAfter)
        {
            RSA key = RSA.Create();
            RSAParameters p = key.ExportParameters(false);
            byte[] serial = Guid.NewGuid().ToByteArray().Take(8).ToArray();
            serial[0] &= 0x7F;
            byte[] spki = Der(0x30, RsaEncryption, Der(0x03, new byte[] { 0 }, Der(0x30, Integer(p.Modulus), Integer(p.Exponent))));
            byte[] tbs = Der(0x30, Integer(serial), Sha256WithRsa, Name(certId),
                Der(0x30, UtcTime(notAfter.AddYears(-1)), UtcTime(notAfter)), Name(certId), spki);
            byte[] cert = Der(0x30, tbs, Sha256WithRsa, Der(0x03, new byte[] { 0 }, key.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
            var certificate = new X509Certificate2(cert);
            lock (_certs)
            {
                _certs[certId] = Tuple.Create(certificate, key);
            }
            return certificate;
        }

        internal static Tuple<X509Certificate2, RSA> Find(string certId)
        {
            lock (_certs)
            {
                Tuple<X509Certificate2, RSA> found;
                return _certs.TryGetValue(certId ?? "", out found) ? found : null;
            }
        }

        internal static string Sign(RSA key, string text)
        {
            return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// True when signature is certId's signature of text.
        /// </summary>
        internal static bool Verify(string certId, string text, string signature)
        {
            var found = Find(certId);
            if (found == null || string.IsNullOrEmpty(signature)) return false;
            return found.Item1.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        #region DER
        private static readonly byte[] Sha256WithRsa = Der(0x30, new byte[] { 6, 9, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 1, 0x0B }, new byte[] { 5, 0 });
        private static readonly byte[] RsaEncryption = Der(0x30, new byte[] { 6, 9, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 1, 1 }, new byte[] { 5, 0 });

        private static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] content = parts.SelectMany(o => o).ToArray();
            int n = content.Length;
            byte[] length = (n < 0x80) ? new[] { (byte)n } : (n < 0x100) ? new byte[] { 0x81, (byte)n } : new byte[] { 0x82, (byte)(n >> 8), (byte)n };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        private static byte[] Integer(byte[] value)
        {
            return Der(0x02, ((value[0] & 0x80) != 0) ? new byte[] { 0 }.Concat(value).ToArray() : value);
        }

        /// <summary> CN=name </summary>
        private static byte[] Name(string cn)
        {
            return Der(0x30, Der(0x31, Der(0x30, new byte[] { 6, 3, 0x55, 4, 3 }, Der(0x0C, Encoding.UTF8.GetBytes(cn)))));
        }

        private static byte[] UtcTime(DateTime time)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(time.ToUniversalTime().ToString("yyMMddHHmmss") + "Z"));
        }
        #endregion
    }
}
