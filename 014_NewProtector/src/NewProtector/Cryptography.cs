/*
 * Routes encryption and decryption to one of two routines chosen by a flag, either the static
 * UseRC2 for the one-argument overloads or an explicit argument.
 */
namespace NewProtector
{
    using BraneLix;
    public class Cryptography
    {
        /// <summary>
        /// Defaults to false, so the one-argument overloads use MATCH.ELVALIX.Cryptography until
        /// this is set.
        /// </summary>
        public static bool UseRC2;

        public static string Decrypt(string cipher)
        {
            return Decrypt(cipher, UseRC2);
        }

        public static string Decrypt(string cipher, bool useRC2)
        {
            // Null or empty input returns an empty string without calling either routine.
            if (string.IsNullOrEmpty(cipher))
                return string.Empty;

            // Utils.Utils2 writes two outputs, and only the first ref argument is returned; the
            // second is discarded.
            if (useRC2)
            {
                string sDecryptedPW = string.Empty;
                string sHashValue = string.Empty;
                Utils.Utils2(cipher, ref sHashValue, ref sDecryptedPW);
                return sHashValue;
            }
            else
            {
                return MATCH.ELVALIX.Cryptography.Decrypt(cipher);                
            }
        }

        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, UseRC2);
        }

        /// <summary>
        /// Unlike Decrypt, there is no empty check here, so null or empty text goes straight to the
        /// chosen routine.
        /// </summary>
        public static string Encrypt(string plainText, bool useRC2)
        {
            if (useRC2)
            {
                string sEncriptedPW = string.Empty;
                string sHashValue = string.Empty;
                // As in Decrypt, only the first ref output of Utils.Utils1 is returned.
                Utils.Utils1(plainText, ref sHashValue, ref sEncriptedPW);
                return sHashValue;
            }
            else
            {
                return MATCH.ELVALIX.Cryptography.Encrypt(plainText);
            }
        }
    }
}
