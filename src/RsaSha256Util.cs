using System;
using System.Linq;
using System.Security.Cryptography;

using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Security;
using Renci.SshNet.Security.Cryptography;
using Renci.SshNet.Security.Cryptography.Ciphers;

namespace ObbeNor
{
    /// <summary>
    /// RSA signatures with SHA-256 ("rsa-sha2-256", RFC 8332), which the units of the Plus platforms
    /// require and SSH.NET 2020.0.2 lacks: it signs and verifies RSA with SHA-1 ("ssh-rsa") only.
    /// </summary>
    static class RsaSha256Util
    {
        public const string AlgorithmName = "rsa-sha2-256";

        /// <summary>
        /// Makes the key file log in with rsa-sha2-256 signatures instead of ssh-rsa.
        /// </summary>
        public static void ConvertToKeyWithSha256Signature(PrivateKeyFile keyFile)
        {
            var key = (RsaKey)((KeyHostAlgorithm)keyFile.HostKey).Key;
            var sha256Key = new RsaSha256Key(key.Modulus, key.Exponent, key.D, key.P, key.Q, key.InverseQ);
            // SSH.NET gives the host key no public setter.
            typeof(PrivateKeyFile).GetProperty("HostKey").SetValue(keyFile, new RsaSha256HostAlgorithm(sha256Key));
        }

        /// <summary>
        /// Offers rsa-sha2-256 first among the connection's host key algorithms and verifies the
        /// server's RSA host key with SHA-256. SSH.NET looks the verifier up by the name inside the
        /// key, "ssh-rsa", so that entry verifies SHA-256 signatures from here on.
        /// </summary>
        public static void SetupConnection(ConnectionInfo connection)
        {
            Func<byte[], KeyHostAlgorithm> verifier = data => new RsaSha256HostAlgorithm(new RsaSha256Key(), data);
            connection.HostKeyAlgorithms["ssh-rsa"] = verifier;
            var others = connection.HostKeyAlgorithms.ToList();
            connection.HostKeyAlgorithms.Clear();
            connection.HostKeyAlgorithms.Add(AlgorithmName, verifier);
            foreach (var algorithm in others)
            {
                connection.HostKeyAlgorithms.Add(algorithm);
            }
        }

        /// <summary>
        /// Signs under the name rsa-sha2-256; the public key itself keeps its "ssh-rsa" format.
        /// </summary>
        private class RsaSha256HostAlgorithm : KeyHostAlgorithm
        {
            public RsaSha256HostAlgorithm(RsaSha256Key key) : base(AlgorithmName, key)
            {
            }

            public RsaSha256HostAlgorithm(RsaSha256Key key, byte[] data) : base(AlgorithmName, key, data)
            {
            }

            public override byte[] Data
            {
                get { return new KeyHostAlgorithm("ssh-rsa", Key).Data; }
            }
        }

        private class RsaSha256Key : RsaKey
        {
            public RsaSha256Key()
            {
            }

            public RsaSha256Key(BigInteger modulus, BigInteger exponent, BigInteger d, BigInteger p, BigInteger q, BigInteger inverseQ)
                : base(modulus, exponent, d, p, q, inverseQ)
            {
            }

            protected override DigitalSignature DigitalSignature
            {
                get { return new RsaSha256Signature(this); }
            }
        }

        /// <summary>
        /// PKCS #1 v1.5 signature over a SHA-256 digest (OID 2.16.840.1.101.3.4.2.1).
        /// </summary>
        private class RsaSha256Signature : CipherDigitalSignature
        {
            public RsaSha256Signature(RsaKey key) : base(new ObjectIdentifier(2, 16, 840, 1, 101, 3, 4, 2, 1), new RsaCipher(key))
            {
            }

            protected override byte[] Hash(byte[] input)
            {
                using (var sha256 = SHA256.Create())
                {
                    return sha256.ComputeHash(input);
                }
            }
        }
    }
}
