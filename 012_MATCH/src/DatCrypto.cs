/*
 * Converts text files to and from a form where each line is space-separated decimal numbers, each
 * a character code plus the code of a repeating key character chosen by product. Decrypt decodes
 * the bytes as Latin-1 (code page 28591); for NumberDats it stores the first line in NumDatHeader
 * and the last in NumDatFooter and returns only the middle lines. The two static fields are shared
 * state that each NumberDats decrypt overwrites.
 */
using System;
using System.IO;
using System.Text;

namespace MATCH
{
    public static class DatCrypto
    {
        /// <summary>
        /// Decoded first line of the most recent NumberDats file decrypted; both this and the
        /// footer are reset when that file's first line is read.
        /// </summary>
        public static string NumDatHeader;

        public static string NumDatFooter;

        public static void Decrypt(string datFilePath, string txtFilePath, MATCHProduct Product)
        {
            File.WriteAllText(txtFilePath, Decrypt(datFilePath, Product));
        }

        public static string Decrypt(string datFilePath, MATCHProduct Product)
        {
            try
            {
                string[] lines = File.ReadAllLines(datFilePath);
                StringBuilder sb = new StringBuilder();

                string decryptionKey;

                int decryptionKeyLength = 0;
                int byteArrayIndex = 0;

                if (Product == MATCHProduct.CashDats || Product == MATCHProduct.NumberDats)
                    decryptionKey = "FT-EncryptDecrypt";
                else
                    decryptionKey = "FT-Quality";

                decryptionKeyLength = decryptionKey.Length;

                for (int j = 0; j <= lines.GetUpperBound(0); j++)
                {
                    string[] byteStrings;
                    // Empty lines come out as empty lines for every product and never become the
                    // NumberDats header or footer.
                    if (lines[j] == "")
                        sb.AppendLine();
                    else
                    {
                        if (Product == MATCHProduct.NumberDats && j == 0)
                        {
                            NumDatHeader = string.Empty;
                            NumDatFooter = string.Empty;
                            // The first whitespace-separated token of a NumberDats file's first
                            // line is dropped before decoding.
                            string[] headerStrings = lines[j].Trim().Split();
                            byteStrings = new string[headerStrings.Length - 1];
                            for (int i = 1; i < headerStrings.Length; i++)
                                byteStrings[i - 1] = headerStrings[i];
                        }
                        else
                            byteStrings = lines[j].Trim().Split();

                        byte[] decryptedBytes = new byte[byteStrings.GetUpperBound(0) + 1];

                        for (int i = 0; i <= byteStrings.GetUpperBound(0); i++)
                        {
                            // The key restarts at position 0 on each line: with a 10-character
                            // key, token 10 uses key character 0 again.
                            byteArrayIndex = i % decryptionKeyLength;
                            // For example token "280" with a key character of code 80 gives 200;
                            // the byte cast wraps modulo 256, and a non-numeric token throws and
                            // ends in the catch.
                            decryptedBytes[i] = (byte)(Convert.ToInt16(byteStrings[i]) - decryptionKey[byteArrayIndex]);
                        }

                        if(Product == MATCHProduct.NumberDats)
                        {
                            if (j == 0)
                            {
                                NumDatHeader = Encoding.GetEncoding(28591).GetString(decryptedBytes);
                                j++;
                            }
                            else if (j >= 3 && j <= lines.GetUpperBound(0)-3)
                                sb.AppendLine(Encoding.GetEncoding(28591).GetString(decryptedBytes));
                            else if (j == lines.GetUpperBound(0))
                                NumDatFooter = Encoding.GetEncoding(28591).GetString(decryptedBytes);
                        }
                        else
                        {
                            sb.AppendLine(Encoding.GetEncoding(28591).GetString(decryptedBytes));
                        }
                    }

                }
                return sb.ToString();
            }
            catch (Exception e)
            {
                // Only the inner message text is kept in the new exception.
                throw new Exception("Invalid file. File cannot be decrypted " + e.Message);
            }
        }

        public static void Encrypt(string inputFilePath, string outputFilePath, MATCHProduct Product)
        {
            File.WriteAllText(outputFilePath,Encrypt(inputFilePath, Product));            
        }

        public static string Encrypt(string inputFilePath, MATCHProduct Product)
        {

            try
            {
                string[] lines = File.ReadAllLines(inputFilePath);

                StringBuilder sb = new StringBuilder();

                string encryptionKey;

                int encryptionKeyLength = 0;
                int byteArrayIndex = 0;

                // Encrypt picks the key by product as Decrypt does, so a round trip uses the same
                // key.
                if (Product == MATCHProduct.CashDats || Product == MATCHProduct.NumberDats)
                    encryptionKey = "FT-EncryptDecrypt";
                else
                    encryptionKey = "FT-Quality";

                encryptionKeyLength = encryptionKey.Length;
                for (int j = 0; j <= lines.GetUpperBound(0); j++)
                {
                    string encryptedBytes = "";
                    for (int i = 0; i < lines[j].Length; i++)
                    {
                        byteArrayIndex = i % encryptionKeyLength;
                        // Each character is cut to its low byte and added to the key code; the int
                        // sum can exceed 255, e.g. 200 + 80 = 280, which Decrypt subtracts back.
                        // Numbers are joined by single spaces with none after the last.
                        encryptedBytes = encryptedBytes + Convert.ToString((byte)lines[j][i] + (byte)encryptionKey[byteArrayIndex]) + (i < lines[j].Length - 1 ? " " : "");

                    }
                    sb.AppendLine(encryptedBytes);
                }

                return sb.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("Invalid file. File cannot be Encrypted. " + e.Message);
            }
        }
        
    }
}
