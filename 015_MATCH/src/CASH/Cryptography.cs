/*
 * Provides static string helpers: a character-averaging cipher with several compatibility layouts,
 * a salted SHA-256 hex digest, and AES encryption with a fixed key and IV, returned as Base64.
 * Encrypt picks a layout by mode, pads or replaces the key, then passes the work to
 * CashEncryptDecrypt or IMATCHCryptString. Decrypt undoes only the CASH layout, through the
 * decrypt branch of CashEncryptDecrypt. The AES pair wraps EncryptStringToBytes and
 * DecryptStringFromBytes, which must agree on key, IV, CBC mode and PKCS7 padding for a round trip
 * to work. No state is kept between calls.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Security;


namespace MATCH.CASH
{
    /// <summary>
    /// Summary description for Cryptography.
    /// </summary>
    public class Cryptography
    {
        #region Enumeration
        /// <summary>
        /// Selects the padding and key handling that Encrypt applies. Regular and Streamlined have
        /// the same values as CASH and iMatch, so a switch on the value treats each pair
        /// identically.
        /// </summary>
        public enum CashComaptibilityMode
        {
            CASH,
            Settlement2210,
            iMatch,
            // The names the report builder's login uses.
            Regular = CASH,
            Streamlined = iMatch
        }
        #endregion

        /// <summary>
        /// Defaults to the iMatch layout, which replaces LogPassword, so the key passed here has no
        /// effect on the result.
        /// </summary>
        public static string Encrypt(string PlainText, string LogPassword, string Seed)
        {
            return Encrypt(PlainText, LogPassword, Seed, CashComaptibilityMode.iMatch);
        }

        public static string Encrypt(string PlainText, string LogPassword, string Seed, CashComaptibilityMode CashComaptibilityMode)
        {
            string cipher = String.Empty;
            switch (CashComaptibilityMode)
            {
                case CashComaptibilityMode.CASH:
                    // The CASH layout pads the plaintext to at least 10 characters and the key to
                    // at least 5, the same padding Decrypt applies to the cipher and key.
                    PlainText = (PlainText.Length < 10) ? PlainText.PadRight(10, ' ') : PlainText;
                    LogPassword = (LogPassword.Length < 5) ? LogPassword.PadRight(5, ' ') : LogPassword;
                    cipher = CashEncryptDecrypt(PlainText, LogPassword, Seed, true);
                    break;
                case CashComaptibilityMode.Settlement2210:
                    // Settlement2210 trims the plaintext instead of padding it. An all-blank
                    // plaintext therefore becomes empty and makes CashEncryptDecrypt throw on its
                    // first character read.
                    PlainText = PlainText.Trim();
                    // This layout pads the key to at least 10 characters, not 5.
                    LogPassword = (LogPassword.Length < 10) ? LogPassword.PadRight(10, ' ') : LogPassword;
                    cipher = CashEncryptDecrypt(PlainText, LogPassword, Seed, true);
                    break;
                case CashComaptibilityMode.iMatch:
                    // The caller's key is discarded and a fixed key string is used in its place.
                    LogPassword = "LEGACY_KEY";
                    cipher = IMATCHCryptString(PlainText, LogPassword, Seed, true);
                    break;
            }
            // Trimming removes any cipher character that happens to be a space at either end of
            // the result.
            return cipher.Trim();
        }

        /// <summary>
        /// Reverses only the CASH layout: the cipher is padded to at least 10 and the key to at
        /// least 5, as Encrypt does for CASH. Seed must supply a 0 or 1 digit for each cipher
        /// position; the decrypt branch of CashEncryptDecrypt reads these digits.
        /// </summary>
        public static string Decrypt(string Cypher, string LogPassword, string Seed)
        {
            Cypher = (Cypher.Length < 10) ? Cypher.PadRight(10, ' ') : Cypher;
            LogPassword = (LogPassword.Length < 5) ? LogPassword.PadRight(5, ' ') : LogPassword;
            return CashEncryptDecrypt(Cypher, LogPassword, Seed, false).Trim();
        }

        /// <summary>
        /// Encrypts only: when vBoolCrypt is false the loops are skipped and an empty string is
        /// returned. Each output character is the floor of the average of a plaintext code and a
        /// key code. The key index advances once per block of li_ctr2 plaintext characters.
        /// </summary>
        static string IMATCHCryptString(string vStr1, string vStr2, string vStr3, bool vBoolCrypt)
        {

            int ln1, ln2;

            int li_ctr2 = 0;
            int x, y, z;
            int total = 0;
            x = 1;
            y = 1;
            z = 1;

            string sH, str;
            string st2 = "";
            sH = "";
            //----------------Added for encryption method compatibility with Settlement 2210 hence 450 trade limitation----------------//
            ln1 = vStr1.Length;
            ln2 = vStr2.Length;

            double tmpval1 = ln1 / ln2;
            // Block size is the plaintext length divided by the key length, rounded up. Example:
            // 23 characters against a 10-character key gives 3, so key character 1 covers
            // positions 1 to 3 and key character 8 covers 22 and 23.
            li_ctr2 = (int)Math.Ceiling((decimal)ln1 / (decimal)ln2); // Int(ln1 / ln2) + 1

            if ((tmpval1 - li_ctr2) > 0)
            {
                li_ctr2++;
            }

            //-------------------------------------------------------------------//

            if (vBoolCrypt)
            {
                do
                {
                    z = 1;
                    do
                    {
                        // x and y are 1-based positions, hence the -1 when indexing.
                        total = vStr1[x - 1] + vStr2[y - 1];
                        double tmpval = ((double)total / 2);
                        // Integer halving drops the low bit of the sum; the digit appended to
                        // vStr3 below records whether that bit was 1.
                        total = (int)(total / 2);
                        if ((tmpval - total) > 0)
                        {
                            vStr3 += "1";
                        }
                        else
                        {
                            vStr3 += "0";
                        }
                        sH = Convert.ToChar(total).ToString();

                        str = sH;
                        st2 += str;
                        z = z + 1;
                        x = x + 1;
                        //------------------Added for encryption method compatibility with Settlement 2210 hence 450 trade limitation--------------//
                        if (x > ln1)
                        {
                            // Ends the inner loop once the plaintext is used up, even partway
                            // through a block.
                            z = li_ctr2 + 1;
                        }
                        //--------------------------------------------------//
                    }
                    while (z <= li_ctr2);
                    if (x > ln1)
                    {
                        // Pushing y past the key length while x is past the plaintext makes both
                        // outer conditions false, ending the loop.
                        y = ln2 + 1;
                    }
                    else
                    {
                        y++;
                    }
                }
                while (y <= ln2 || x <= ln1);
            }
            return st2;
        }
        /// <summary>
        /// Shared by Encrypt (ab_flg true) and Decrypt (false). Encryption maps plaintext code p
        /// and key code k to h = floor((p+k)/2) and appends the parity digit of p+k to as_str3.
        /// Decryption computes 2*h - k + parity, taking the parity digits from as_str3, which
        /// recovers p. Example: p 65 and k 68 sum to 133, giving h 66 with digit 1; 2*66 - 68 + 1 =
        /// 65.
        /// </summary>
        static string CashEncryptDecrypt(string as_str1, string LogPassword, string as_str3, bool ab_flg)
        {

            long ln1, ln2;
            long li_ctr2 = 0;
            long x, y, z;
            long total = 0;
            x = 1;
            y = 1;
            z = 1;

            string sH, str;
            string st2 = "";
            sH = "";

            if (as_str1.Length > LogPassword.Length)
            {
                // iRepeat counts the started tens beyond the first 10 characters. Example: 25
                // characters gives ceil(15/10) = 2.
                int iRepeat = as_str1.Length > 10 ? (int)Math.Ceiling((double)((as_str1.Length - 10) / 10d)) : 0;  //as_str1.Length / 10;
                // A blank key is replaced by a fixed fallback string before it is repeated.
                LogPassword = LogPassword.Trim() != string.Empty ? LogPassword : "LEGACY_KEY.";
                // Joining iRepeat+2 null elements with the key as separator yields iRepeat+1
                // copies of the key. A 5-character key with iRepeat 2 becomes 15 characters.
                LogPassword = string.Join(LogPassword, new string[iRepeat + 2]);
            }

            ln1 = 0;
            ln2 = 0;
            li_ctr2 = 0;
            total = 0;
            x = 1;
            y = 1;
            z = 1;
            sH = "";
            //----------------Added for encryption method compatibility with Settlement 2210 hence 450 trade limitation----------------//
            ln1 = as_str1.Length;
            ln2 = LogPassword.Length;
            double tmpval1 = (double)ln1 / ln2;
            // Block size is long division, rounded up by the check below. 25 characters with a
            // 15-character key gives 1, raised to 2; 10 with 5 stays 2; a plaintext shorter than
            // the key gives 0, raised to 1.
            li_ctr2 = ln1 / ln2;

            if ((tmpval1 - li_ctr2) > 0)
            {
                li_ctr2++;
            }

            //-------------------------------------------------------------------//

            if (ab_flg)
            {
                // The do-while body runs at least once, so an empty as_str1 makes the first
                // Substring throw.
                do
                {
                    z = 1;
                    do
                    {

                        // Takes the single character at 1-based position x.
                        char tmpChar = Convert.ToChar(as_str1.Substring((int)x - 1, 1));
                        int tmpInt = Convert.ToChar(LogPassword.Substring((int)y - 1, 1));

                        total = tmpChar + tmpInt;

                        double tmpval = ((double)total / 2);
                        total = (long)(total / 2);
                        if ((tmpval - total) > 0)
                        {
                            as_str3 += "1";
                        }
                        else
                        {
                            as_str3 += "0";
                        }
                        // After halving, total is at most 65535, so it always converts to a char.
                        sH = Convert.ToChar(total).ToString();

                        str = sH;
                        st2 += str;
                        z = z + 1;
                        x = x + 1;
                        //------------------Added for encryption method compatibility with Settlement 2210 hence 450 trade limitation--------------//
                        if (x > ln1)
                        {
                            z = li_ctr2 + 1;
                        }
                        //--------------------------------------------------//
                    }
                    while (z <= li_ctr2);
                    if (x > ln1)
                    {
                        y = ln2 + 1;
                    }
                    else
                    {
                        y++;
                    }
                }
                while (y <= ln2 || x <= ln1);
            }
            else
            {
                // Walks positions and key characters exactly as the encrypt branch does, so each
                // position pairs with the key character that encryption used for the same lengths.
                do
                {
                    z = 1;
                    do
                    {
                        total = (int)Convert.ToChar(as_str1.Substring((int)x - 1, 1));
                        total = total * 2;
                        total = total - (int)Convert.ToChar(LogPassword.Substring((int)y - 1, 1));

                        // Reads the parity digit at position x from as_str3. A seed shorter than
                        // the cipher, or one holding a non-digit at that position, makes this
                        // throw.
                        total = total + Convert.ToInt32(as_str3.Substring((int)x - 1, 1));

                        sH = Convert.ToChar(total).ToString();

                        str = sH;
                        st2 += str;
                        z = z + 1;
                        x = x + 1;
                        //------------------Added for encryption method compatibility with Settlement 2210 hence 450 trade limitation--------------//
                        if (x > ln1)
                        {
                            z = li_ctr2 + 1;
                        }
                        //--------------------------------------------------//
                    }
                    while (z <= li_ctr2);
                    if (x > ln1)
                    {
                        y = ln2 + 1;
                    }
                    else
                    {
                        y++;
                    }
                }
                while (y <= ln2 || x <= ln1);
            }

            return st2;
        }

        /// <summary>
        /// Appends a fixed salt to rawData, hashes the UTF-8 bytes with SHA-256 and returns 64
        /// lowercase hex characters. A null rawData hashes the salt alone, because string
        /// concatenation treats null as empty. Any exception yields an empty string.
        /// </summary>
        public static string ComputeHash256(string rawData)
        {
            string result = string.Empty;
            string SALT = "<HASH_SALT>";
            try
            {
                // Create a SHA256 
                using (SHA256 sha256Hash = SHA256.Create())
                {
                    // ComputeHash - returns byte array  
                    byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData + SALT));

                    // Convert byte array to a string   
                    StringBuilder builder = new StringBuilder();
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // x2 writes each byte as two lowercase hex digits and keeps leading zeros,
                        // e.g. 10 becomes 0a.
                        builder.Append(bytes[i].ToString("x2"));
                    }

                    return result= builder.ToString();
                   
                }
            }
            catch (Exception)
            {
                return result;
            }

        }
        
        /// <summary>
        /// Uses the same fixed key and IV as DecryptAESToString, so output from this method
        /// decrypts only with that one. Null or empty input throws ArgumentNullException; the
        /// ciphertext bytes are returned as Base64.
        /// </summary>
        public static string EncryptStringToAES(string plainText)
        {
            byte[] Key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            byte[] IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");

            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            return Convert.ToBase64String(EncryptStringToBytes(plainText, Key, IV));
        }

        /// <summary>
        /// Input that is not valid Base64 throws a FormatException before any decryption is
        /// attempted.
        /// </summary>
        public static string DecryptAESToString(string encryptedString)
        {
            byte[] Key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");
            byte[] IV = Encoding.UTF8.GetBytes("YOUR_AES_IV_16BY");
            byte[] ciphertext = Convert.FromBase64String(encryptedString);          
            return DecryptStringFromBytes(ciphertext, Key, IV).ToString();

        }

        /// <summary>
        /// Decrypts with CBC and PKCS7 and reads the whole plaintext through a StreamReader over a
        /// CryptoStream. A wrong key or altered ciphertext usually fails the PKCS7 padding check
        /// and throws.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText, byte[] key, byte[] iv)
        {
            if (cipherText == null || cipherText.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (key == null || key.Length <= 0)
                throw new ArgumentNullException("key");
            if (iv == null || iv.Length <= 0)
                throw new ArgumentNullException("key");

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                //Settings
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = key;
                rijAlg.IV = iv;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);


                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {

                        // StreamReader decodes UTF-8 by default, which matches the StreamWriter
                        // default used in EncryptStringToBytes.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }

            }

            return plaintext;

        }

        /// <summary>
        /// Its mode, padding, key and IV settings must match DecryptStringFromBytes exactly for a
        /// round trip.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText, byte[] key, byte[] iv)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (key == null || key.Length <= 0)
                throw new ArgumentNullException("key");
            if (iv == null || iv.Length <= 0)
                throw new ArgumentNullException("key");
            byte[] encrypted;
            // Create a RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                //Settings
                rijAlg.Mode = CipherMode.CBC;
                rijAlg.Padding = PaddingMode.PKCS7;
                rijAlg.FeedbackSize = 128;

                rijAlg.Key = key;
                rijAlg.IV = iv;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {

                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Reads the bytes only after the writer is disposed. Disposing it closes
                        // the CryptoStream, which writes the final padded block, so reading
                        // earlier would miss that block. ToArray still works on the closed
                        // MemoryStream.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }


            // Return the encrypted bytes  stream.
            return encrypted;

        }

    }
}
