/*
 * Turns a string of up to 97 characters into a fixed 100-character cipher string and back, using a
 * date as the key. Encrypt first rearranges the text into a 100-character layout. Its first
 * character, plus two digits after it for text of 9 or more characters, tells Decrypt how long the
 * text was and where each piece sits; the remaining positions get caret filler. Both directions
 * turn the seed date into the number of seconds since 1 Jan 1000, repeat that digit text ten
 * times, and use its first 100 digits as per-position shifts: Encrypt lowers each character code
 * by its digit and Decrypt raises it by the same digit. Decrypt only restores the text when it
 * gets a seed that converts to the same date Encrypt used, which is why the one-argument overloads
 * share one default date string. Input of the wrong length throws, while failures inside the
 * conversion make either method return null.
 */
namespace MATCH.ELVALIX
{
    /// <summary>
    /// Class to encrypt and decrypt passwords
    /// 
    /// </summary>
    public class Cryptography
    {
        // * Static Function to encrypt a plain text into cypher text
        // * If no seed is provided, a default seed is used as 1st Jan 2001
        // * 
        public static string Encrypt(string PlainText)
        {
            // Passes a fixed default date string as the seed. Text encrypted here can be read back
            // by the one-argument Decrypt, or by Decrypt with any seed that converts to the same
            // date.
            return Cryptography.Encrypt(PlainText, "01/01/2001");
        }
        // * Static Function to decrypt a cypher text into plain text
        // * If no seed is provided, a default seed is used as 1st Jan 2001
        // * 
        public static string Decrypt(string CypherText)
        {
            // Uses the same default date string as the one-argument Encrypt, so the two overloads
            // reverse each other.
            return Cryptography.Decrypt(CypherText, "01/01/2001");
        }
        // * Static Function to encrypt a plain text into cypher text
        // * The function requires a seed value.
        // */
        public static string Encrypt(string PlainText, object Seed)
        {
            // Holds one character code per output position, 0 through 99. The values are stored as
            // boxed ints, so each later loop converts them again.
            object[] charCodes = new object[100];
            //* Holds the ASCII Number of the characters
            //* in the ciphered string
            object[] k_heldValues = new object[100];
            // Grows by one character per loop pass, so on success it always ends with exactly 100
            // characters, the length Decrypt demands.
            string cypherText = "";
            //* Function returns a string containing the encrypted text
            if (PlainText.Length > 97)
            {
                // This check sits outside the try block, so it reaches the caller as an exception
                // rather than as a null result. A null PlainText also fails here, on Length, with
                // a NullReferenceException. The limit of 97 follows from the layout for long text,
                // which spends three characters on a marker and a two-digit count before the 97
                // content characters.
                throw new System.Exception("Plain text longer than 97");
            }
            // Any exception from here on is swallowed and turns into a null return. That includes
            // an empty PlainText, which matches no case, stays empty and then fails in the
            // Substring loop, and a seed that cannot be converted to a date.
            try
            {
                //* Put the actual length at a fixed position starting at pos 1
                switch (PlainText.Length)
                {
                    // Each case rewrites PlainText into a layout that starts with a marker
                    // character, and Decrypt checks that character to know which positions hold
                    // the original characters. Lengths 1 to 8 each have their own marker and
                    // shuffle, and every length from 9 upward shares one pattern.
                    case 1:
                        // Length 1: the marker '*' goes at position 0, the character at position
                        // 1, then fixed filler. Decrypt reads back only position 1.
                        PlainText = "*" + PlainText.Substring(0, 1) + "#^:@>^=$^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 2: the marker '!' is followed by both characters, unchanged, at
                    // positions 1 and 2.
                    case 2:
                        PlainText = "!" + PlainText.Substring(0, 2) + "^:@>^=$^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 3: characters 0 and 1 go to positions 1 and 2, six fixed characters
                    // fill 3 to 8, and character 2 lands at position 9, where Decrypt picks it up.
                    case 3:
                        PlainText = "&" + PlainText.Substring(0, 2) + "^:@>^=" + PlainText.Substring(2, 1) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 4: the layout is the marker, c0 c1, four fixed characters, c3 at
                    // position 7, a fixed character at 8 and c2 at 9. Decrypt joins positions 1-2,
                    // 9 and 7 to get c0 c1 c2 c3.
                    case 4:
                        PlainText = "#" + PlainText.Substring(0, 2) + "^:@>" + PlainText.Substring(3, 1) + "=" + PlainText.Substring(2, 1) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 5: c4, c3 and c2 go to positions 5, 7 and 9, with single fixed
                    // characters between them. Decrypt reads 1-2, 9, 7 and 5 in that order to
                    // restore c0 to c4.
                    case 5:
                        PlainText = "@" + PlainText.Substring(0, 2) + "^:" + PlainText.Substring(4, 1) + ">" + PlainText.Substring(3, 1) + "=" + PlainText.Substring(2, 1) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 6: the pairs are stored as c4c5 at 1-2, c0c1 at 5-6 and c2c3 at 8-9,
                    // with two fixed characters at 3-4 and one at 7. Decrypt concatenates 5-6, 8-9
                    // and 1-2.
                    case 6:
                        PlainText = "]" + PlainText.Substring(4, 2) + ":]" + PlainText.Substring(0, 2) + ">" + PlainText.Substring(2, 2) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 7: c1c2c3 go to 1-3, c0 to 5 and c4c5c6 to 7-9, with single fixed
                    // characters at 4 and 6.
                    case 7:
                        PlainText = "~" + PlainText.Substring(1, 3) + "[" + PlainText.Substring(0, 1) + "<" + PlainText.Substring(4, 3) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // Length 8: the escaped backslash is one character at position 3, so the pairs
                    // land as c6c7 at 1-2, c4c5 at 4-5, c0c1 at 6-7 and c2c3 at 8-9. Decrypt takes
                    // positions 6-9 as one block of four for c0 to c3.
                    case 8:
                        PlainText = "/" + PlainText.Substring(6, 2) + "\\" + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    // From 9 characters on, positions 1-2 hold the number of characters beyond the
                    // first eight, written as two digits. For 9 characters that number is 01, and
                    // for 97 it is 89.
                    case 9:
                        // Layout for 9 or more characters: '(' and the count at 0-2, then c6c7 at
                        // 3-4, c4c5 at 5-6, c0c1 at 7-8, c2c3 at 9-10, and the rest of the text
                        // from position 11 on. For example, 10 characters give '(02', the four
                        // shuffled pairs, c8c9 at 11-12 and filler to the end. Decrypt reads '02'
                        // and takes two characters from position 11.
                        PlainText = "(01" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 1) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 10:
                        PlainText = "(02" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 2) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 11:
                        PlainText = "(03" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 3) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 12:
                        PlainText = "(04" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 4) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 13:
                        PlainText = "(05" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 5) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 14:
                        PlainText = "(06" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 6) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 15:
                        PlainText = "(07" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 7) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 16:
                        PlainText = "(08" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 8) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 17:
                        PlainText = "(09" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 9) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 18:
                        PlainText = "(10" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 10) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 19:
                        PlainText = "(11" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 11) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 20:
                        PlainText = "(12" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 12) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 21:
                        PlainText = "(13" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 13) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 22:
                        PlainText = "(14" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 14) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 23:
                        PlainText = "(15" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 15) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 24:
                        PlainText = "(16" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 16) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 25:
                        PlainText = "(17" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 17) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 26:
                        PlainText = "(18" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 18) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 27:
                        PlainText = "(19" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 19) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 28:
                        PlainText = "(20" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 20) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 29:
                        PlainText = "(21" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 21) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 30:
                        PlainText = "(22" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 22) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 31:
                        PlainText = "(23" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 23) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 32:
                        PlainText = "(24" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 24) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 33:
                        PlainText = "(25" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 25) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 34:
                        PlainText = "(26" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 26) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 35:
                        PlainText = "(27" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 27) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 36:
                        PlainText = "(28" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 28) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 37:
                        PlainText = "(29" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 29) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 38:
                        PlainText = "(30" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 30) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 39:
                        PlainText = "(31" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 31) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 40:
                        PlainText = "(32" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 32) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 41:
                        PlainText = "(33" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 33) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 42:
                        PlainText = "(34" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 34) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 43:
                        PlainText = "(35" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 35) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 44:
                        PlainText = "(36" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 36) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 45:
                        PlainText = "(37" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 37) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 46:
                        PlainText = "(38" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 38) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 47:
                        PlainText = "(39" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 39) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 48:
                        PlainText = "(40" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 40) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 49:
                        PlainText = "(41" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 41) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 50:
                        PlainText = "(42" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 42) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 51:
                        PlainText = "(43" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 43) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 52:
                        PlainText = "(44" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 44) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 53:
                        PlainText = "(45" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 45) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 54:
                        PlainText = "(46" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 46) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 55:
                        PlainText = "(47" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 47) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 56:
                        PlainText = "(48" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 48) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 57:
                        PlainText = "(49" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 49) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 58:
                        PlainText = "(50" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 50) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 59:
                        PlainText = "(51" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 51) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 60:
                        PlainText = "(52" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 52) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 61:
                        PlainText = "(53" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 53) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 62:
                        PlainText = "(54" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 54) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 63:
                        PlainText = "(55" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 55) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 64:
                        PlainText = "(56" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 56) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 65:
                        PlainText = "(57" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 57) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 66:
                        PlainText = "(58" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 58) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 67:
                        PlainText = "(59" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 59) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 68:
                        PlainText = "(60" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 60) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 69:
                        PlainText = "(61" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 61) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 70:
                        PlainText = "(62" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 62) + "^^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 71:
                        PlainText = "(63" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 63) + "^^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 72:
                        PlainText = "(64" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 64) + "^^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 73:
                        PlainText = "(65" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 65) + "^^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 74:
                        PlainText = "(66" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 66) + "^^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 75:
                        PlainText = "(67" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 67) + "^^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 76:
                        PlainText = "(68" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 68) + "^^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 77:
                        PlainText = "(69" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 69) + "^^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 78:
                        PlainText = "(70" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 70) + "^^^^^^^^^^^^^^^^^^^";
                        break;
                    case 79:
                        PlainText = "(71" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 71) + "^^^^^^^^^^^^^^^^^^";
                        break;
                    case 80:
                        PlainText = "(72" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 72) + "^^^^^^^^^^^^^^^^^";
                        break;
                    case 81:
                        PlainText = "(73" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 73) + "^^^^^^^^^^^^^^^^";
                        break;
                    case 82:
                        PlainText = "(74" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 74) + "^^^^^^^^^^^^^^^";
                        break;
                    case 83:
                        PlainText = "(75" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 75) + "^^^^^^^^^^^^^^";
                        break;
                    case 84:
                        PlainText = "(76" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 76) + "^^^^^^^^^^^^^";
                        break;
                    case 85:
                        PlainText = "(77" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 77) + "^^^^^^^^^^^^";
                        break;
                    case 86:
                        PlainText = "(78" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 78) + "^^^^^^^^^^^";
                        break;
                    case 87:
                        PlainText = "(79" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 79) + "^^^^^^^^^^";
                        break;
                    case 88:
                        PlainText = "(80" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 80) + "^^^^^^^^^";
                        break;
                    case 89:
                        PlainText = "(81" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 81) + "^^^^^^^^";
                        break;
                    case 90:
                        PlainText = "(82" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 82) + "^^^^^^^";
                        break;
                    case 91:
                        PlainText = "(83" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 83) + "^^^^^^";
                        break;
                    case 92:
                        PlainText = "(84" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 84) + "^^^^^";
                        break;
                    case 93:
                        PlainText = "(85" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 85) + "^^^^";
                        break;
                    case 94:
                        PlainText = "(86" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 86) + "^^^";
                        break;
                    case 95:
                        PlainText = "(87" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 87) + "^^";
                        break;
                    case 96:
                        PlainText = "(88" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 88) + "^";
                        break;
                    case 97:
                        // At 97 characters the count is 89 and the content fills positions 11 to
                        // 99, so no filler is added. Since 11 + 89 = 100, any longer text would
                        // not fit, which is why it is rejected above.
                        PlainText = "(89" + PlainText.Substring(6, 2) + PlainText.Substring(4, 2) + PlainText.Substring(0, 2) + PlainText.Substring(2, 2) + PlainText.Substring(8, 89);
                        break;
                }
                // Convert.ToDateTime accepts a DateTime or a date string, which it parses with the
                // current culture. The difference from the fixed reference date of 1 Jan 1000
                // becomes the key. A seed that cannot be converted throws here, and the method
                // returns null.
                System.TimeSpan DiffTime = System.Convert.ToDateTime(Seed).Subtract(System.Convert.ToDateTime("01/01/1000"));
                // The key is the number of seconds between the two dates. Seed is reused to hold
                // each stage of the key, here as a double.
                Seed = DiffTime.TotalSeconds;
                // The seconds text is passed as the format string. Since it holds no braces, the
                // second argument is never inserted, and Seed ends up as that same seconds text.
                Seed = string.Format(System.Convert.ToString(Seed), "0000000000");
                // Ten copies of the seconds text form the digit string indexed 0 to 99 below. It
                // is long enough only if the seconds text has at least ten characters; a shorter
                // text makes Substring throw in the shift loop, giving null. Each character must
                // also be a digit, because each one is parsed with ToInt16.
                Seed = System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed);

                //* Loop to get ASCII number from the strings
                for (int i = 0; i <= 99; i++)
                {
                    // Reads exactly 100 characters from the padded layout. If the layout were
                    // shorter, Substring would throw and the method would return null.
                    charCodes[i] = (int)System.Convert.ToChar(PlainText.Substring(i, 1));
                }
                //* Subtract the seed digit from each character code
                for (int i = 0; i <= 99; i++)
                {
                    // Each code is lowered by the key digit at the same position, which is 0 to 9.
                    // For example, 'A' (65) with key digit 3 becomes 62, the '>' character. A code
                    // smaller than its digit gives a negative value, which Convert.ToChar rejects
                    // in the next loop, so the result is null.
                    charCodes[i] = (int)(System.Convert.ToInt16(charCodes[i]) - System.Convert.ToInt16(System.Convert.ToString(Seed).Substring(i, 1)));
                }
                //* Get the ASCII character from the ASCII code stored in array charCodes
                for (int i = 0; i <= 99; i++)
                {
                    // Turns each shifted code back into a character and appends it, building the
                    // 100-character cipher text position by position.
                    cypherText = cypherText + System.Convert.ToString(System.Convert.ToChar(charCodes[i]));
                }
                // The returned text must be handed to Decrypt unchanged and in full, because
                // Decrypt accepts only exactly 100 characters.
                return cypherText;
            }
            catch
            {
                // Every failure inside the try block ends here, so callers must treat null as a
                // failed encryption rather than as cipher text.
                return null;
            }
        }

        //* Static Function to decrypt a cypher text into plain text
        //* The function requires a seed value.
        //*
        public static string Decrypt(string CypherText, object Seed)
        {
            // Same per-position code store as in Encrypt: it first holds the cipher text codes and
            // then the codes after the shift is undone.
            object[] charCodes = new object[100];
            //* Holds the ASCII Number of the characters
            //* in the deciphered string
            object[] k_heldValues = new object[100];
            // Receives the 100 unshifted characters, which still contain the layout Encrypt built:
            // the marker, optional count digits, shuffled content and filler.
            string decoded = "";
            string lengthText;
            // Stays empty if the first decoded character matches none of the markers, and that
            // empty string is then returned.
            string result = "";
            //* Function returns a string containing the Decrypted text
            if (CypherText.Length != 100)
            {
                // Any successful output of Encrypt is 100 characters, so other lengths are
                // rejected before decoding. This throw sits outside the try block and reaches the
                // caller, unlike the null returned for later failures; a null CypherText also
                // fails here on Length.
                throw new System.Exception("Inappropiate Cypher or Seed");
            }
            try
            {
                // The key is built exactly as in Encrypt. A seed that names a different date gives
                // different digits, and adding them will not undo Encrypt's shift, so both calls
                // must get the same date.
                System.TimeSpan DiffTime = System.Convert.ToDateTime(Seed).Subtract(System.Convert.ToDateTime("01/01/1000"));
                Seed = DiffTime.TotalSeconds;
                Seed = string.Format(System.Convert.ToString(Seed), "0000000000");
                // As in Encrypt, ten copies of the seconds text form the digit string read at
                // positions 0 to 99.
                Seed = System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed) + System.Convert.ToString(Seed);

                //* Loop to get ASCII number from the strings
                for (int i = 0; i <= 99; i++)
                {
                    // Takes the code of each of the 100 cipher characters.
                    charCodes[i] = (int)System.Convert.ToChar(CypherText.Substring(i, 1));
                }
                //* Add the seed digit to each character code to get the original
                for (int i = 0; i <= 99; i++)
                {
                    // Adding the digit undoes Encrypt's subtraction at the same position. In the
                    // example above, 62 plus 3 gives 65, which is 'A' again.
                    charCodes[i] = (int)(System.Convert.ToInt16(charCodes[i]) + System.Convert.ToInt16(System.Convert.ToString(Seed).Substring(i, 1)));
                }
                //* Get the ASCII character from the ASCII code stored in array charCodes
                for (int i = 0; i <= 99; i++)
                {
                    // Rebuilds the padded layout one character at a time.
                    decoded = decoded + System.Convert.ToString(System.Convert.ToChar(charCodes[i]));
                }
                //* Get the Exact Length of the orginal string
                if (decoded.IndexOf("*") == 0)
                {
                    // The first decoded character selects the layout; IndexOf(...) == 0 is true
                    // only when that marker sits at position 0. Each branch reads the positions
                    // its Encrypt case wrote, in the order that restores the original text.
                    result = decoded.Substring(1, 1);
                }
                else if (decoded.IndexOf("!") == 0)
                {
                    // Two characters, stored in order at positions 1 and 2.
                    result = decoded.Substring(1, 2);
                }
                else if (decoded.IndexOf("&") == 0)
                {
                    // Three characters: positions 1-2, then position 9.
                    result = decoded.Substring(1, 2) + decoded.Substring(9, 1);
                }
                else if (decoded.IndexOf("#") == 0)
                {
                    // Four characters: reading 1-2, then 9, then 7 undoes the layout that put c2
                    // at 9 and c3 at 7.
                    result = decoded.Substring(1, 2) + decoded.Substring(9, 1) + decoded.Substring(7, 1);
                }
                else if (decoded.IndexOf("@") == 0)
                {
                    // Five characters: positions 9, 7 and 5 hold c2, c3 and c4.
                    result = decoded.Substring(1, 2) + decoded.Substring(9, 1) + decoded.Substring(7, 1) + decoded.Substring(5, 1);
                }
                else if (decoded.IndexOf("]") == 0)
                {
                    // Six characters: the pair at 5-6 is c0c1, the pair at 8-9 is c2c3 and the
                    // pair at 1-2 is c4c5.
                    result = decoded.Substring(5, 2) + decoded.Substring(8, 2) + decoded.Substring(1, 2);
                }
                else if (decoded.IndexOf("~") == 0)
                {
                    // Seven characters: c0 from position 5, c1c2c3 from 1-3 and c4c5c6 from 7-9.
                    result = decoded.Substring(5, 1) + decoded.Substring(1, 3) + decoded.Substring(7, 3);
                }
                else if (decoded.IndexOf("/") == 0)
                {
                    // Eight characters: the block at 6-9 is c0 to c3, then c4c5 from 4-5 and c6c7
                    // from 1-2.
                    result = decoded.Substring(6, 4) + decoded.Substring(4, 2) + decoded.Substring(1, 2);
                }
                else if (decoded.IndexOf("(") == 0)
                {
                    // Positions 1-2 hold the two-digit count of characters past the first eight.
                    // Convert.ToInt32 parses it; non-digits there make it throw, and the method
                    // returns null.
                    lengthText = System.Convert.ToString(decoded.Substring(1, 2));
                    // Reassembles c0-c3 from positions 7-10, c4c5 from 5-6 and c6c7 from 3-4, then
                    // takes the counted tail from position 11. For a count of 05, five characters
                    // are taken from positions 11 to 15, giving 13 in all, and the filler after
                    // them is dropped.
                    result = decoded.Substring(7, 4) + decoded.Substring(5, 2) + decoded.Substring(3, 2) + decoded.Substring(11, System.Convert.ToInt32(lengthText));
                }
                // Returns the restored text, or an empty string when no marker matched.
                return result;
            }
            catch
            {
                // Conversion, overflow and Substring failures inside the try block end here with
                // null.
                return null;
            }
        }
    }
}
