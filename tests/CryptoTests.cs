/*
 * Round-trip checks for the program's encryption helpers: each test encrypts a known text, checks
 * the shape of the cipher and decrypts it back. The CEncryptDecrypt tests go through Crypto, so
 * every call gets a fresh instance bound to an application ID. That lets them show that a cipher
 * made under one ID does not open under another, while the hash of a text does not depend on the
 * ID. The other tests cover the static Utils1/Utils2 pair, the two Cryptography classes and
 * DatCrypto, which works on text files in a new folder.
 */
using System.IO;
using System.Text;
using Xunit;
using ZalsaLix;

namespace MATCH.Tests
{
    public class CryptoTests
    {
        /// <summary>
        /// Builds a new instance on every call with the constructor flag false and the given ID, so
        /// the encrypting and decrypting sides of a test share no state.
        /// </summary>
        private static CEncryptDecrypt Crypto(string applicationId)
        {
            CEncryptDecrypt crypto = new CEncryptDecrypt(false);
            crypto.ApplicationID = applicationId;
            return crypto;
        }

        [Fact]
        public void CEncryptDecryptRoundTripsEveryAlgorithmAndNamesItInTheCipher()
        {
            // Five algorithm values are covered; SymmetricAlgoType.Rijndael, used in the next
            // test, is a different member from RIJNDAEL because C# names are case-sensitive.
            foreach (SymmetricAlgoType algo in new[] { SymmetricAlgoType.RC2_Algo, SymmetricAlgoType.DES_Algo,
                SymmetricAlgoType.X3DES, SymmetricAlgoType.RIJNDAEL, SymmetricAlgoType.AES })
            {
                string cipher = null, err = null;
                Assert.Equal(0, Crypto("Match").EncryptText(algo, "pässwörd", ref cipher, ref err));
                // An eight-character text must give a cipher longer than 100 characters; the
                // failure message names the algorithm and the actual length.
                Assert.True(cipher.Length > 100, algo + ": " + cipher.Length);
                // Callers hand the buffer they have; Decrypt replaces it with the plain bytes only.
                byte[] plain = new byte[4000];
                string e1 = "", e2 = "";
                Assert.Equal(0, Crypto("Match").Decrypt(cipher, ref plain, ref e1, ref e2));
                // The plain bytes are UTF-16, so the umlauts survive only with Unicode decoding.
                // The 4000-byte buffer must have been replaced by one of exactly the plain length,
                // or trailing zero characters would break the equality.
                Assert.Equal("pässwörd", Encoding.Unicode.GetString(plain));
            }
        }

        [Fact]
        public void CEncryptDecryptRefusesAnotherApplicationIdAndAlteredOrPlainText()
        {
            string cipher = null, err = null;
            Crypto("Match").EncryptText(SymmetricAlgoType.Rijndael, "secret", ref cipher, ref err);
            byte[] plain = null;
            string e1 = "", e2 = "";
            // Same cipher, different application ID: decryption must fail and must fill the second
            // error string.
            Assert.NotEqual(0, Crypto("Other").Decrypt(cipher, ref plain, ref e1, ref e2));
            Assert.NotEmpty(e2);
            // Sets the character at index 40 to 'A', or to 'B' if it already was 'A', so exactly
            // one cipher character changes.
            string altered = cipher.Substring(0, 40) + (cipher[40] == 'A' ? 'B' : 'A') + cipher.Substring(41);
            Assert.NotEqual(0, Crypto("Match").Decrypt(altered, ref plain, ref e1, ref e2));
            Assert.NotEqual(0, Crypto("Match").Decrypt("plain password", ref plain, ref e1, ref e2));
            // plain starts null and must still be null after three failed decrypts, so a failure
            // hands back no bytes.
            Assert.Null(plain);
        }

        [Fact]
        public void HashIsStableHexOfTheText()
        {
            string h1 = null, h2 = null, err = null;
            // SHA-256 gives 32 bytes, which is 64 hex characters; the same text under another
            // application ID must give the identical hash.
            Assert.Equal(0, Crypto("Match").GetEncryptHashCodeOfText(HashAlgoType.SHA_256, "pwd" + "challenge", ref h1, ref err));
            Crypto("Other").GetEncryptHashCodeOfText(HashAlgoType.SHA_256, "pwd" + "challenge", ref h2, ref err);
            Assert.Equal(64, h1.Length);
            Assert.Equal(h1, h2);
            // A HashAlgoType made by casting 1 must be refused with a nonzero result.
            Assert.NotEqual(0, Crypto("Match").GetEncryptHashCodeOfText((HashAlgoType)1, "x", ref h1, ref err));
        }

        [Fact]
        public void BraneLixUtilsRoundTrip()
        {
            string cipher = "", plain = "", err = "";
            Assert.Equal(0, BraneLix.Utils.Utils1("db-password", ref cipher, ref err));
            Assert.Equal(0, BraneLix.Utils.Utils2(cipher, ref plain, ref err));
            Assert.Equal("db-password", plain);
            // Text that is not a cipher is reported by Utils2 with code 2, not by an exception.
            Assert.Equal(2, BraneLix.Utils.Utils2("not a cipher", ref plain, ref err));
        }

        [Fact]
        public void ElvalixRoundTripGivesHundredCharacters()
        {
            string cipher = MATCH.ELVALIX.Cryptography.Encrypt("Admin@123");
            // For this nine-character input the cipher is exactly 100 characters long.
            Assert.Equal(100, cipher.Length);
            Assert.Equal("Admin@123", MATCH.ELVALIX.Cryptography.Decrypt(cipher));
        }

        [Fact]
        public void CashRoundTrip()
        {
            string cipher = MATCH.CASH.Cryptography.Encrypt("pass1", "user", "",
                MATCH.CASH.Cryptography.CashComaptibilityMode.CASH);
            // Trim allows for padding in the cipher; the trimmed cipher must still differ from the
            // plain text.
            Assert.NotEqual("pass1", cipher.Trim());
            // Decrypt takes the parity of each character-plus-key sum that Encrypt halved: the
            // text is padded to 10 and each key character of "user " serves two of them.
            string padded = "pass1".PadRight(10), key = "user ", parity = "";
            // For example padded[0] is 'p' (112) and key[0] is 'u' (117); 229 is odd, so the first
            // parity digit is 1.
            for (int i = 0; i < padded.Length; i++)
                parity += (padded[i] + key[i / 2]) % 2;
            Assert.Equal("pass1", MATCH.CASH.Cryptography.Decrypt(cipher, "user", parity));
        }

        [Fact]
        public void DatCryptoRoundTrip()
        {
            string dir = TestFiles.NewFolder();
            string txt = Path.Combine(dir, "script.txt"), dat = Path.Combine(dir, "script.dat");
            File.WriteAllText(txt, "SELECT 1\r\nFROM t\r\n");
            foreach (MATCHProduct product in new[] { MATCHProduct.MATCHDerivatives, MATCHProduct.CashDats })
            {
                // Each product's format must hide the SQL text. The decrypted text is normalized
                // so that both bare LF and CRLF endings end up as CRLF before the comparison.
                DatCrypto.Encrypt(txt, dat, product);
                Assert.DoesNotContain("SELECT", File.ReadAllText(dat));
                Assert.Equal("SELECT 1\r\nFROM t\r\n", DatCrypto.Decrypt(dat, product).Replace("\n", "\r\n").Replace("\r\r", "\r"));
            }
            // A NumberDats file gives back its body lines (here the fourth of seven).
            File.WriteAllLines(txt, new[] { "H", "1", "2", "SELECT 3", "4", "5", "F" });
            DatCrypto.Encrypt(txt, dat, MATCHProduct.NumberDats);
            // Trim drops any line ending left on the returned body line.
            Assert.Equal("SELECT 3", DatCrypto.Decrypt(dat, MATCHProduct.NumberDats).Trim());
        }
    }
}
