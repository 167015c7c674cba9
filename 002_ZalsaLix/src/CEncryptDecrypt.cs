/*
 * Encrypts strings into self-describing hexadecimal cipher text and reads them back, and hashes
 * strings. EncryptText and Decrypt both resolve the algorithm with CreateAlgorithm and derive a
 * cipher key and an HMAC key with DeriveKeys. DeriveKeys uses the shared m_sApplicationID, so
 * ApplicationID must be set before either call, and to the same value on both sides. Decrypt goes
 * through DecryptBytes, which parses the hex with FromHex, checks the HMAC over every byte before
 * the MAC, and only then decrypts. GetEncryptHashCodeOfText needs no key and no ApplicationID.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZalsaLix
{
    /// <summary>
    /// Encrypts text with one of the SymmetricAlgoType algorithms and hashes text with one of the
    /// HashAlgoType algorithms. Keys are derived from ApplicationID, so a value is decrypted only
    /// with the ApplicationID that encrypted it. The cipher text is hexadecimal: the algorithm id
    /// (two digits), then salt, IV, encrypted UTF-16 bytes and an HMAC-SHA256 of all that went
    /// before; it is always longer than 100 characters.
    /// Every method returns 0 on success and a non-zero code otherwise.
    /// </summary>
    public class CEncryptDecrypt
    {
        /// <summary>
        /// Returned by every public method. The ref outputs are written only on the path taken: the
        /// result on success, the error text on failure.
        /// </summary>
        public const long Success = 0;
        public const long InvalidAlgorithm = 1;
        public const long InvalidInput = 2;
        public const long IntegrityCheckFailed = 3;
        public const long CryptoFailed = 4;

        /// <summary>
        /// A fresh 16-byte salt per encryption gives new keys each time, so the same text encrypts
        /// differently. Changing SaltLength or KeyIterations makes earlier cipher texts fail to
        /// parse or fail the integrity check.
        /// </summary>
        private const int SaltLength = 16;
        /// <summary>
        /// Size of the HMAC-SHA256 output, and also of the HMAC key taken from DeriveKeys.
        /// </summary>
        private const int MacLength = 32;
        private const int KeyIterations = 1000;

        private string m_sApplicationID = string.Empty;

        /// <summary>
        /// The flag is accepted as callers pass it; values written with either setting are read
        /// by both.
        /// </summary>
        public CEncryptDecrypt(bool p_bFlag)
        {
        }

        public string ApplicationID
        {
            // A null value is stored as empty, so null and an empty value derive the same keys.
            set { m_sApplicationID = value ?? string.Empty; }
        }

        public long EncryptText(SymmetricAlgoType p_eAlgo, string p_sText, ref string p_sCipherText, ref string p_sErrorMsg)
        {
            // An empty text is accepted and still encrypts to one padded block.
            if (p_sText == null)
            {
                p_sErrorMsg = "No text to encrypt.";
                return InvalidInput;
            }
            try
            {
                using (SymmetricAlgorithm algo = CreateAlgorithm(p_eAlgo))
                {
                    if (algo == null)
                    {
                        p_sErrorMsg = "Unknown algorithm " + (int)p_eAlgo + ".";
                        return InvalidAlgorithm;
                    }
                    byte[] salt = new byte[SaltLength];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        rng.GetBytes(salt);
                    byte[] macKey;
                    // KeySize/8 is the provider's default key length in bytes, for example 256
                    // bits for AES gives 32.
                    algo.Key = DeriveKeys(salt, algo.KeySize / 8, out macKey);
                    // The IV length is BlockSize/8: 8 bytes for the DES family and 16 for AES.
                    // DecryptBytes relies on the same length.
                    algo.GenerateIV();
                    byte[] plain = Encoding.Unicode.GetBytes(p_sText);
                    byte[] encrypted;
                    using (ICryptoTransform enc = algo.CreateEncryptor())
                        encrypted = enc.TransformFinalBlock(plain, 0, plain.Length);

                    // Layout is [id][salt][IV][cipher]. Example: AES with 5 characters gives 10
                    // UTF-16 bytes and 16 encrypted bytes. The body is then 1+16+16+16 = 49 bytes,
                    // and with the 32-byte MAC that makes 81 bytes, or 162 hex characters.
                    byte[] body = new byte[1 + SaltLength + algo.IV.Length + encrypted.Length];
                    // DecryptBytes reads this byte back to choose the algorithm, so the
                    // SymmetricAlgoType values must fit in a byte and keep their numbers.
                    body[0] = (byte)p_eAlgo;
                    Buffer.BlockCopy(salt, 0, body, 1, SaltLength);
                    Buffer.BlockCopy(algo.IV, 0, body, 1 + SaltLength, algo.IV.Length);
                    Buffer.BlockCopy(encrypted, 0, body, 1 + SaltLength + algo.IV.Length, encrypted.Length);
                    byte[] mac;
                    // The MAC covers id, salt, IV and cipher. A change to any of them is caught
                    // before decryption is attempted.
                    using (HMACSHA256 hmac = new HMACSHA256(macKey))
                        mac = hmac.ComputeHash(body);

                    // ToHex writes upper case; FromHex parses either case.
                    p_sCipherText = ToHex(body) + ToHex(mac);
                    return Success;
                }
            }
            catch (CryptographicException ex)
            {
                p_sErrorMsg = ex.Message;
                return CryptoFailed;
            }
        }

        /// <summary>
        /// On success p_baPlainBytes is replaced by exactly the UTF-16 bytes of the plain text.
        /// On failure the reason is in both message outputs.
        /// </summary>
        public long Decrypt(string p_sCipherText, ref byte[] p_baPlainBytes, ref string p_sErrorMsg, ref string p_sErrorDesc)
        {
            // On success neither message output is touched.
            long result = DecryptBytes(p_sCipherText, ref p_baPlainBytes, ref p_sErrorDesc);
            if (result != Success)
                p_sErrorMsg = p_sErrorDesc;
            return result;
        }

        private long DecryptBytes(string p_sCipherText, ref byte[] p_baPlainBytes, ref string p_sErrorDesc)
        {
            // FromHex returns null for empty, odd-length or unparsable text, so all of these are
            // reported as not an encrypted text.
            byte[] data = FromHex(p_sCipherText);
            // This is the minimum known before the algorithm is chosen: 1 + 16 + 32 = 49 bytes.
            // The IV length is checked once the block size is known.
            if (data == null || data.Length < 1 + SaltLength + MacLength)
            {
                p_sErrorDesc = "The value is not an encrypted text.";
                return InvalidInput;
            }
            try
            {
                using (SymmetricAlgorithm algo = CreateAlgorithm((SymmetricAlgoType)data[0]))
                {
                    if (algo == null)
                    {
                        p_sErrorDesc = "Unknown algorithm " + data[0] + ".";
                        return InvalidAlgorithm;
                    }
                    int ivLength = algo.BlockSize / 8;
                    // The MAC is the last 32 bytes; everything before it is the body.
                    int bodyLength = data.Length - MacLength;
                    if (bodyLength < 1 + SaltLength + ivLength)
                    {
                        p_sErrorDesc = "The value is not an encrypted text.";
                        return InvalidInput;
                    }
                    byte[] salt = new byte[SaltLength];
                    Buffer.BlockCopy(data, 1, salt, 0, SaltLength);
                    byte[] macKey;
                    // The same salt and ApplicationID reproduce both keys from encryption.
                    algo.Key = DeriveKeys(salt, algo.KeySize / 8, out macKey);

                    byte[] mac;
                    using (HMACSHA256 hmac = new HMACSHA256(macKey))
                        mac = hmac.ComputeHash(data, 0, bodyLength);
                    // Every byte difference is ORed together, so the loop always runs all 32
                    // bytes. Its time does not depend on where the first mismatch is.
                    int diff = 0;
                    for (int i = 0; i < MacLength; i++)
                        diff |= mac[i] ^ data[bodyLength + i];
                    // A different ApplicationID gives a different MAC key, so it fails here rather
                    // than as a padding error.
                    if (diff != 0)
                    {
                        p_sErrorDesc = "Integrity check failed: the value was changed or made with another ApplicationID.";
                        return IntegrityCheckFailed;
                    }

                    byte[] iv = new byte[ivLength];
                    Buffer.BlockCopy(data, 1 + SaltLength, iv, 0, ivLength);
                    algo.IV = iv;
                    // An empty ciphertext part, or one that is not a whole number of blocks,
                    // throws CryptographicException in the decryptor and returns CryptoFailed.
                    int start = 1 + SaltLength + ivLength;
                    using (ICryptoTransform dec = algo.CreateDecryptor())
                        p_baPlainBytes = dec.TransformFinalBlock(data, start, bodyLength - start);
                    return Success;
                }
            }
            catch (CryptographicException ex)
            {
                p_sErrorDesc = ex.Message;
                return CryptoFailed;
            }
        }

        /// <summary>
        /// The hash of the text's UTF-16 bytes, as upper-case hexadecimal.
        /// </summary>
        public long GetEncryptHashCodeOfText(HashAlgoType p_eAlgo, string p_sText, ref string p_sHash, ref string p_sErrorMsg)
        {
            if (p_sText == null)
            {
                p_sErrorMsg = "No text to hash.";
                return InvalidInput;
            }
            // The text is hashed as UTF-16 bytes, so the result matches only hashes of that same
            // encoding.
            HashAlgorithm hash;
            switch (p_eAlgo)
            {
                case HashAlgoType.MD5: hash = MD5.Create(); break;
                case HashAlgoType.SHA_1: hash = SHA1.Create(); break;
                case HashAlgoType.SHA_256: hash = SHA256.Create(); break;
                case HashAlgoType.SHA_384: hash = SHA384.Create(); break;
                case HashAlgoType.SHA_512: hash = SHA512.Create(); break;
                default:
                    p_sErrorMsg = "Unknown hash algorithm " + (int)p_eAlgo + ".";
                    return InvalidAlgorithm;
            }
            // using on an existing variable still disposes the hash object after the one
            // computation.
            using (hash)
                p_sHash = ToHex(hash.ComputeHash(Encoding.Unicode.GetBytes(p_sText)));
            return Success;
        }

        /// <summary>
        /// Returns a new provider per call for the caller to dispose, or null for an unlisted
        /// value; both callers check for null.
        /// </summary>
        private static SymmetricAlgorithm CreateAlgorithm(SymmetricAlgoType p_eAlgo)
        {
            switch (p_eAlgo)
            {
                case SymmetricAlgoType.RC2: return new RC2CryptoServiceProvider();
                case SymmetricAlgoType.DES: return new DESCryptoServiceProvider();
                case SymmetricAlgoType.TripleDES: return new TripleDESCryptoServiceProvider();
                case SymmetricAlgoType.Rijndael: return new RijndaelManaged();
                case SymmetricAlgoType.AES: return new AesManaged();
                default: return null;
            }
        }

        private byte[] DeriveKeys(byte[] salt, int keyLength, out byte[] macKey)
        {
            // Rfc2898DeriveBytes is PBKDF2. The two GetBytes calls continue one output stream, so
            // the cipher key and MAC key differ; swapping their order would change both keys.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(m_sApplicationID, salt, KeyIterations))
            {
                byte[] key = derive.GetBytes(keyLength);
                macKey = derive.GetBytes(MacLength);
                return key;
            }
        }

        private static string ToHex(byte[] bytes)
        {
            // Two upper-case digits per byte: for example {0x0A, 0xFF} gives "0AFF".
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        private static byte[] FromHex(string text)
        {
            // Each byte takes exactly two characters, so an odd length cannot be valid.
            if (string.IsNullOrEmpty(text) || text.Length % 2 != 0)
                return null;
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                int lo;
                // A pair that does not parse makes the whole input invalid, and FromHex returns
                // null.
                if (!int.TryParse(text.Substring(2 * i, 2), System.Globalization.NumberStyles.HexNumber, null, out lo))
                    return null;
                bytes[i] = (byte)lo;
            }
            return bytes;
        }
    }
}
