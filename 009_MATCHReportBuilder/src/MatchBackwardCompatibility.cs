/*
 * Checks whether two password values match and reports the outcome through a ref return code
 * rather than a return value: 0 for a match, 3 for a mismatch, 1 or 2 when the first or second
 * value fails to decrypt, and -1 when hashing fails. Encryption type "11" takes a hash or trimming
 * path, and every other type, null included, decrypts both values with DecryptTextNew and compares
 * the plain text.
 */
using System;
using System.Text;

public static class MatchBackwardCompatibility
{
    /// <summary>
    /// With type "11", pm_vsIn1 must equal the SHA-256 hash, as the ZalsaLix encryptor computes it,
    /// of trimmed pm_vsIn2 followed by the trimmed challenge.
    /// </summary>
    public static void VerifyPassword(string pm_vsIn1, string pm_vsIn2, ref int pm_viReturnCode, 
        string pm_vsChallenge, string pm_viEncryptionType)
    {
        try
        {
            string DecryptedText1 = ""; string DecryptedText2 = "";
            string DecryptedHashText = ""; string DummyHashText = "";
            ZalsaLix.CEncryptDecrypt oCEncryptDecrypt = new ZalsaLix.CEncryptDecrypt(false);
            oCEncryptDecrypt.ApplicationID = "Match";

            if (pm_viEncryptionType == "11")
            {
                // A nonzero status from the hash call means no usable hash, so the check stops
                // with -1 before any comparison.
                if (oCEncryptDecrypt.GetEncryptHashCodeOfText(ZalsaLix.HashAlgoType.SHA_256, pm_vsIn2.Trim() + pm_vsChallenge.Trim(),
                ref DecryptedHashText, ref DummyHashText) != 0)
                {
                    pm_viReturnCode = -1;
                    return;
                }

                if (pm_vsIn1 == DecryptedHashText)
                {
                    pm_viReturnCode = 0;
                }
                else
                {
                    pm_viReturnCode = 3;
                }
            }
            else
            {
                // The second value is never decrypted once the first fails, so code 1 hides
                // whether the second would have failed too.
                if (DecryptTextNew(pm_vsIn1, ref DecryptedText1) == false)
                {
                    pm_viReturnCode = 1;
                    return;
                }


                if (DecryptTextNew(pm_vsIn2, ref DecryptedText2) == false)
                {
                    pm_viReturnCode = 2;
                    return;
                }


                if (DecryptedText1 == DecryptedText2)
                {
                    pm_viReturnCode = 0;
                }
                else
                {
                    pm_viReturnCode = 3;
                }
            }
        }
        catch (System.Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Unlike VerifyPassword, type "11" here compares text without hashing: pm_vsIn1 loses its
    /// first and last 10 characters, so a 25-character value leaves its middle 5 to compare against
    /// trimmed pm_vsIn2.
    /// </summary>
    public static void VerifyChangePassword(string pm_vsIn1, string pm_vsIn2, ref int pm_viReturnCode,
	string pm_vsChallenge, string pm_viEncryptionType)
    {
        string DecryptedText1 = ""; string DecryptedText2 = "";
        ZalsaLix.CEncryptDecrypt oCEncryptDecrypt = new ZalsaLix.CEncryptDecrypt(false);
        oCEncryptDecrypt.ApplicationID = "Match";

        if (pm_viEncryptionType == "11")
        {
            // pm_vsIn1 needs at least 20 characters, or one of these Substring calls throws
            // ArgumentOutOfRangeException.
            pm_vsIn1 = pm_vsIn1.Substring(10, pm_vsIn1.Length - 10);
            pm_vsIn1 = pm_vsIn1.Substring(0, pm_vsIn1.Length - 10);
            if (pm_vsIn1 == pm_vsIn2.Trim())
            {
                pm_viReturnCode = 0;
            }
            else
            {
                pm_viReturnCode = 3;
            }
        }
        else
        {
            if (DecryptTextNew(pm_vsIn1, ref DecryptedText1) == false)
            {
                pm_viReturnCode = 1;
                return;
            }


            if (DecryptTextNew(pm_vsIn2, ref DecryptedText2) == false)
            {
                pm_viReturnCode = 2;
                return;
            }


            if (DecryptedText1 == DecryptedText2)
            {
                pm_viReturnCode = 0;
            }
            else
            {
                pm_viReturnCode = 3;
            }
        }
    }

    /// <summary>
    /// Decrypts one value into a 1000-byte buffer and, only on status 0, decodes it as UTF-16 text
    /// into the ref output; on failure false is returned and the output keeps its prior value.
    /// </summary>
    private static bool DecryptTextNew(string pm_vsIn, ref string pm_rsDecryptedText)
    {
        byte[] oDecrypteddata = new byte[1000];
        string DummyUserIntegrityCheck = "";
        string DummyILIntegrityCheck = "";
        ZalsaLix.CEncryptDecrypt oCEncryptDecrypt = new ZalsaLix.CEncryptDecrypt(false);
        oCEncryptDecrypt.ApplicationID = "Match";
        if (oCEncryptDecrypt.Decrypt(pm_vsIn, ref oDecrypteddata, ref DummyUserIntegrityCheck, ref DummyILIntegrityCheck) == 0)
        {
            pm_rsDecryptedText = System.Text.Encoding.Unicode.GetString(oDecrypteddata);
            return true;
        }
        else
        {
            return false;
        }
    }
}
