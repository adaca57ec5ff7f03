/*
 * Supplies SSH login material for SimPad-family devices: a user name per platform, the stored
 * encrypted key text, and parsed PrivateKeyFile objects. The static constructor runs Decrypt on
 * both encrypted constants and turns each decrypted text into a PrivateKeyFile through a UTF-8
 * memory stream. It then hands the plus key to RsaSha256Util so that key signs with SHA-256.
 * GetRsaKey and SetupConnection both branch on IsPlusPlatform, so a caller building a connection
 * should pass the same platform to each. Key parsing happens in the static constructor, so a
 * failure there surfaces as a TypeInitializationException on the first use of any Constants
 * member.
 */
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
        /// <summary>
        /// Parsed key that GetRsaKey returns for platforms IsPlusPlatform rejects; it keeps the
        /// SSH.NET default signature.
        /// </summary>
        private static PrivateKeyFile privateKey;
        /// <summary>
        /// Parsed key for plus platforms. The static constructor converts it to SHA-256 signatures,
        /// so it cannot be swapped for privateKey without changing how plus devices authenticate.
        /// </summary>
        private static PrivateKeyFile privateKeyPlus;

        // The units' own key is hidden from readers of the source; these hold the key of the
        // stand-in device (stubs/simpad-device), in the form that Decrypt reads.
        private const string sshKeyPublicOpensshEncrypted = "5YfKeDtwDppGoESUXyClZ7ZWHvTHr2fsvGsnt/x2KoLnAoj+v3TpSBn/5CCQsDzMNjMOSvnD+AldVBCwiQdeWbgfTlgOxazTIh5Ek4Egw9NunNYYq1Vs+xFULcfWocDKAkbyoJeB+pP8EdjfYfj3jplQJUq+lR+6IZR7p58BABc4O2li9u/3iSw/PVPdZ7ZQZBaMgZ5A+oPU9z34UPI5ODD1kN2+FALOFNV+S5MVhiqLQ/zbX069Ys8JaknHUWFQW+Pp36cPs5NrhNCBauI5wCQ295mja6vD5aeScQXiytq0t1/4qUdYdr3DNJwmeb9A6BjsUP3Jg5i4xGizeg3X9cHqN7V8h8H9udRRIq3EJB1h4+qqHCxZUoJ+GKsRn33C/kFZHDUlmlEfYXqlDRDLtqfKyTNFrdS9X4xwz4IkoPMxjYuT+YoxlYpwxG/GiM9WKlp5XJlCFGgviWCVcWgDeHgZdbHP5qGngOktOw1H7xCxNp3mpZKKD4yVuRxIBaVWkyJPuxr/xi8b0A5QEYgVGdaial7yIwgomA3wzUu/bSMnKf0k4HynsbAL632duGcLdNiAB4/sp6q1Tgxr03GKDdbFI2oYXN9DiH0bkTnaJfhlVekdMBmGNxUneDCXU5FdD84YXJDssHsrOVjSsy3pamFGLYPVgkuMbiEj7k1HDmY1FN7ovJouyOt0rFAM3YcwuoY6YQl5cXe+g8eDrCgNm7WVXc8CucUnaMuy1jP3GeJ2xQPac/wUjIjTKxmzGuBnLRK8sAJ8qYlXzT9dXmWViXE8vU0R4PUx/MVDvcfS0APr1DXheaxVF4FocqMXSD0J6Nj+0nHmY1poxPRnXXtVUrkxwzXfqK341HvfqgxkZZeCI+NFuxMMwKUW6ZepUDOxbmwgJ9mltCAg40ndmQSNzvBmR2I3FgY5SYgHxLeWfTtvNKw9+TZoE8dtP2UJdFxiJXY6RSfFhlMuJ4sMz85TzZBWWr7Z+mAeT+4Uqn8yZKG+4QqK7mKljgRRAnZG8HdOXrKka2VlXNZfiJkGkulizje2gT6Hq/VaZtBvYvncKRzmnLOvPQjbUZiY2H2jJnqrBqeneiKyG8x/3VNOPOHk0cI4csXyjoKK7xRe0MtUaHaTZaL1it7Tv2DXlGfRgYGM8nf89VWOt31vnKt6uV/ANTDbnCSmrxHLgLuhzxO2i+g4+4Ez0JsKEvfrNZrnomM/BEW/Ays3bIY2z8UKx/VqYH5MVq43rPiTlzjBpy4SCErbd//SpGp/GOZwEe+Pf037m3Lw5GJKXQINUSr/ttsixgH5616Gxv0n1DM/KTXorsH9oyjG8qDoHL0zAmMoX3ZrSkh38lTWZXdbplXsSdO9gPDrMR3ONvxpMYaxTobPus7WxrVCd+pIIyV+ic6XVkIXqL58SslAWeto1TvmSqTguQEsNPKWA1hyJ2mFcrQVmI/P7TkRRW9kc8HnlNSiILLQHThYNQ+g8fZkXhUzAPTI/ely/uTCtMjq9zhGRMIaAC0EuLGdlLnMu2Pz/tx6AoYjA0g2ZyIM/OR1VdvX3RJ3awEo+zRy5Nh9KJDCu3js5vYHrXPjUlXGmfIc4j6LcyVjel/cKkfY0HGlOWPKptT31DgtcTbD/O3iyxUJZmU5qVmFivdX7oUx/d24QMuXqWa9q058mkf37X8AITKQE4Emz7ITfyKiiHmLrlZJXGPzMdPm1xx3i0J/o4ZyCJVyc4TOHjQzGI2QewX35uIJb2vePKEkfOk/a2B4KiCLKMj0ZSJVQ4nsjpiP1uI3Nt5iVH2kV4ryyb2m/W7ohUT4f25e+U1bsYOvkmAZKDrUP+meodYe4X0w9tQrK6PYvZkUz2oOEmW+mQZClfNJswqsEfMZCZelFOBHLCN6nzfDe/wD6zL81ess4mrTo7zfhigmZEyIBpYdQS4rC+nqC5FaQKJrDfY7F4ZUtHKYcwIb6rxI0rDZ7tetJku/awmHrJ9RIEjbyKC8YBE+u2utPnLRUhZF0yaMGYpDHbOvInV1MFe/Cppeky1wVk1IFy6RXAplxiOHmwYcTDazsEr6dA2ZA3Glo61cfPD3CN7mQb4M/llHv2iYOtcPLm5G3WvxBWDEpxtzytsyier4f5hxEOn0pNTxCjgOaW/OL79xRDctuhEGw6FbQ6gvDbfBofAI0b2EAwuqF7h3N+LgugQYJ9Y9jP5N1/PQRkoWTsFq5/8kfzSjmrfqyPFWc759s7noC4vpKQnrfh/bn/33nilijq7+cqMmnav2sjWrOcHgMODOll07U+XszKmuGXE9VcxxYg+Zrxic2Pwv8Zts2satBfSMcw6JJMa2JuMjfuMW+fS6MJbqTcMJJXpU++mZKCBE/7NBtnqHf+ya2VZL/1Xqbqj+GV6S9o/1izrTFciEu/BxmMGgj1LTJo6Yo/A7l/19BQflvDa+g63qa7QEwQcP7oe3wcm190IZjA/yRA4EaUiEl1VYEjcAIOVeNzpMMLVW3im5yM1DcR2kIDI33kkW74wRlmHVYEl1OUFRvMXlZnPjEh6LRqSA11GlvOztv2kCq46xuCblN8appaS/dsD84yacRvBOczAJSj9iIHxEBN/AoeSMfN1pY5H4kpFR9hXvse/WlzSA6J8LmazdHXcLhk27TeXgcXHiwgNNYkYEhqzoBSLG9W/gZ3ZY3dxrye489VGp3X1KXtoTzWErvtbbBAASLViMozurATXUKpsjm5C3Tnob0zlCOQ7wTFYU7S6Aw6P6E0+ftvvydIrKTAMNfSnqZYDwaYboUcbQ9SpD7MbQYt4hcrh+/X1K+WrqHD3wPQWTIWv8JDp2eAb19ajh+yt+OUR4SdZkyEDwqm8xagpC69yqZpXWT41YROmIVSsCDkjuHv1SBkuvMmdLp0oFwJmlTWTTRQl+UMGdlc38Rx/8cQ9CzK1pukgLwSgl6J3mkNCc7kFZS2MMB5OEf6lq9Rv2NYMhmr/lMAyA88zpQlOvmOixnS1uWXQxqXILKX409uYVwjNeGoXdJEPjMzpHM8TWIuaBc50cti9UbpubSFBaya++FqktPpkCEsfutJQmWfZmJn0y3h85MRi5xdtmzBAq5qdp0p+DKb8B1ntO3crOQdug1xiMfZMiyT76Bsq10E2H0Ua78bd+hDdMUoCA8U8NIynFd4JInI5s7OcpuzvNpumLqRDdXsvfeJ/OY+OnYO6HiILGCGNlkxkzBHh4lMxiDLbJ5llrxvGmZH8JKJ3GyIu+wUmHt26oNAzA7WOOTxMRyscwqg/Nvm8QMEKSSHmrATFBkr8AZAX5zah7axSBa025s3DNH5LVbkrDcwp5td4cxquYXUw8zGe249eHyLIwSfUnJgpdFX8ceKWoTzo5CDK52hhaS5IuRvQJTiu4uBqtWvEmCc6jSLfnq7F6aKge0iqvbFeP7+MH23JvRxKeHrvf3PMc1DpOvuO1fBmAL7BrfTSmHN7FrtFApowPBaPkYj2Zl2HJ3vmMjbwT+aTjOJlOE9e3GN2NZ+0L3mTvNkuzR2p/z1rd9fcVjbk/f9R1AlayIJHwInbk30poqQIxZwE+DIDeCWR0au7GQF0cb4SRswulfQoq/BwM8grF8fd5nCdTAqfGOGVoG5/EorxedBw41kh1RBCzOvEB4sbRi3O28Lo/SFhikdYIaXkkdltx2wg0WetP3zqYxuE/4vfsDAofB9ZlOceX2wkgQQoqtBn78NepgJauP0XiOBSf7OLc3eOHWAeLIlJ/SJa9pxubcZXVcPrYlQXk3gTUptZfUzMOiYMFchefOtLLSwfs5zFTColdm9y2R3YOCMzLu+5zRwnwtz4lbOfi1svzj1NrxFcymyR5z8U8QwsXLqq9DbkEpArFrEJVF+QhR3Rrz08d8Mo8j/YAXciY9VlF5ITDFk59szSHaYCas/u3ritHezGnjuya9PhcARnJv6WvV6tMb14UaRYKgUN2DZwnyaRbD/cSGJuiio3S8RZQZ6ZRgxWJJBw1g+CvmoFOgxEIpMMpXaLCGkp1G5IYR6So1obYRIhslEHZcOJ4SYqPgLk1EmSckp7V71AXUCDOQcfeE7hqWnSrIC9SHno2v4fdK3/AdVQ8tBX2djoIQMYggkH4AxkPUR21h7ol1jIfmrp06V1y5vUA0MNXYiekBMET/mlRVLImYXDIAJmZTARgdiML7ppO2Cd/WRHFHqZyg6IPKxdpJaRoMlPlo3xk5ZZU6bymhjZYKGFy4wtT0I2/kAtHX8/ceSHLlkPKKAKC/l/JqkKBeg9v82GsTaaHGqhAdItBlQ4nNfFnnA3ZsQM7uzCAlzzYSrlJXMqSNCS2WSj5qgQatRtOjDORPsZgXZW0BB2eqAzDIdYT92alHYRcm6aaFc084l+OYgvfb791yxkefUJeSgC+gIGuLMYUCArXl9+zGezXslxumAUj+VRmK4vA2fpl2LdKuZhGJwDYQ8AGVsSwfAaEw5WGSweWbS1QqCzYwmbetQIh";
        /// <summary>
        /// Points at the same text as the classic constant, so both fields parse the same key and
        /// differ only in the SHA-256 conversion applied to privateKeyPlus.
        /// </summary>
        private const string sshKeyPublicOpensshPlusEncrypted = sshKeyPublicOpensshEncrypted;

        /// <summary>
        /// Classic devices log in as vitalsim2, whose home is their upgrade folder "/data/"; all
        /// others as simpad, in the same way as SimPadUpgradeFolder.
        /// </summary>
        public static string SimPadUserName(SimPadPlatformType platform)
        {
            // Only PT_SIMPAD and PT_LINKBOX map to vitalsim2. Every other value, including the
            // plus and CAN CPU module types and any value added later, falls through to simpad.
            if (platform == SimPadPlatformType.PT_SIMPAD || platform == SimPadPlatformType.PT_LINKBOX)
            {
                return "vitalsim2";
            }

            return "simpad";
        }

        /// <summary>
        /// Returns the constant as stored, still encrypted. This switch keeps its own list of six
        /// plus-like platforms rather than calling IsPlusPlatform, so a new platform has to be
        /// added here separately.
        /// </summary>
        public static string GetEncryptedRsaKey(SimPadPlatformType platform)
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
            // Both constants are decrypted as soon as Constants is first touched. Malformed Base64
            // or bad padding throws here and leaves the whole Constants class unusable.
            string decryptedKey = Constants.sshKeyPublicOpensshEncrypted.Decrypt();
            string decryptedKeyPlus = Constants.sshKeyPublicOpensshPlusEncrypted.Decrypt();
            
            // PrivateKeyFile reads from a stream, so the decrypted text is re-encoded as UTF-8
            // bytes. This is a different encoding from the UTF-16 that Decrypt decodes with.
            privateKey = new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(decryptedKey)));
            privateKeyPlus = new PrivateKeyFile(new MemoryStream(Encoding.UTF8.GetBytes(decryptedKeyPlus)));

            // Only the plus key is converted. privateKey keeps the default signature that
            // GetRsaKey returns for classic platforms.
            RsaSha256Util.ConvertToKeyWithSha256Signature(privateKeyPlus);
        }

        /// <summary>
        /// Base64-decodes the text, DES-decrypts it in one TransformFinalBlock call with the key
        /// and IV below, and reads the plain bytes as text. DES.Create uses the default CBC mode
        /// with PKCS7 padding, so input whose length or padding does not fit throws a
        /// CryptographicException.
        /// </summary>
        private static string Decrypt(this string encryptedText)
        {
            
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] iv = { 8, 7, 6, 5, 4, 3, 2, 1 };

            var des = DES.Create();

            // Create a decryptor to perform the stream transform.
            ICryptoTransform desdecrypt = des.CreateDecryptor(key, iv);

            var encrypted = Convert.FromBase64String(encryptedText);
            byte[] decrypted = desdecrypt.TransformFinalBlock(encrypted, 0, encrypted.Length);
            // Encoding.Unicode is UTF-16 little-endian, so the text must have been encoded that
            // way before encryption; reading it as UTF-8 would garble it.
            return Encoding.Unicode.GetString(decrypted);
        }
        public static PrivateKeyFile GetRsaKey(SimPadPlatformType platform)
        {
            // IsPlusPlatform makes the choice here, not the explicit case list in
            // GetEncryptedRsaKey.
            if (!platform.IsPlusPlatform())
            {
                return privateKey; // ssh.net default
            }

            return privateKeyPlus; // use a sha256 signature
        }
        /// <summary>
        /// Only plus platforms have their ConnectionInfo changed through RsaSha256Util; for others
        /// conn is left untouched. Pair this with GetRsaKey for the same platform so the key and
        /// the connection agree on SHA-256.
        /// </summary>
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
