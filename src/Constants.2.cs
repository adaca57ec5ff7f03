using Renci.SshNet;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ObbeNor
{
    static partial class Constants
    {
        #region SimPad and Link Box
        private static PrivateKeyFile privateKey;
        private static PrivateKeyFile privateKeyPlus;

        public static string GetDecryptedRsaKey(SimPadPlatformType platform)
        {
            switch (platform) { 
                case SimPadPlatformType.PT_SIMPAD_PLUS:
                case SimPadPlatformType.PT_LINKBOX_PLUS:
                case SimPadPlatformType.PT_CAN_CPU_MODULE:
                case SimPadPlatformType.PT_SIMPAD_PLUS2:
                case SimPadPlatformType.PT_LINKBOX_PLUS2:
                case SimPadPlatformType.PT_CAN_CPU_MODULE2:
                    return Constants.sshKeyPublicOpensshPlusEncrypted;
            }

            return Constants.sshKeyPublicOpensshEncrypted;
        }

        static Constants()
        {
            string encryptedKey = Constants.sshKeyPublicOpensshEncrypted;
            string encryptedKeUsingSHA256 = Constants.sshKeyPublicOpensshPlusEncrypted;

            string decryptedKey = encryptedKey.Decrypt();
            string decryptedKeyPlus = encryptedKeUsingSHA256.Decrypt();
            
            privateKey = new PrivateKeyFile(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(decryptedKey)));
            privateKeyPlus = new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(decryptedKeyPlus)));

            RsaSha256Util.ConvertToKeyWithSha256Signature(privateKeyPlus);
        }

        private static string Decrypt(this string encryptedText)
        {
            
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] iv = { 8, 7, 6, 5, 4, 3, 2, 1 };

            var tmp = DES.Create();

            // Create a decryptor to perform the stream transform.
            ICryptoTransform desdecrypt = tmp.CreateDecryptor(key, iv);

            var byteArr = Convert.FromBase64String(encryptedText);
            byte[] outputBuffer2 = desdecrypt.TransformFinalBlock(byteArr, 0, byteArr.Count());
            return Encoding.Unicode.GetString(outputBuffer2);
        }
        public static PrivateKeyFile GetRsaKey(SimPadPlatformType platform)
        {
            if (!platform.IsPlusPlatform())
            {
                return privateKey; // ssh.net default
            }

            return privateKeyPlus; // use a sha256 signature
        }
        public static void SetupConnection(SimPadPlatformType platform, ConnectionInfo conn)
        {
            if (platform.IsPlusPlatform())
            {
                RsaSha256Util.SetupConnection(conn);
            }
        }

        #endregion
    }
}
