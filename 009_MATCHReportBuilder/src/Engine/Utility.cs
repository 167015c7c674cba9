/*
 * Static helpers that read and write XML attributes with typed defaults, test strings for
 * characters, and decrypt a cipher string. The setters create a missing attribute through the
 * node's owner document and otherwise overwrite the existing one. The getters return the caller's
 * default whenever the node, its attribute collection or the attribute is absent, or the text
 * cannot be parsed. A value written by a setter therefore reads back through the matching getter:
 * a bool stored as 1 or 0 reads back as true or false.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace MATCH.ReportBuilder.Engine
{
    /// <summary>
    /// Utility Class.
    /// </summary>
    public class Utility
    {
        /// <summary>
        /// Expand is default
        /// </summary>
        public static bool bExpand = true;

        /// <summary>
        /// Writes true as 1 and false as 0. The bool getter accepts these along with true/false and
        /// on/off.
        /// </summary>
        internal static void setAttributeValue(XmlNode Node, string AttributeName, bool Value)
        {
            setAttributeValue(Node, AttributeName, Value ? 1 : 0);
        }

        /// <summary>
        /// The value is stored through ToString, so a null Value throws. A missing attribute is
        /// created and appended before its value is set; an existing one is overwritten in place.
        /// </summary>
        internal static void setAttributeValue(XmlNode Node, string AttributeName, object Value)
        {
            if (Node.Attributes[AttributeName] == null)
            {
                Node.Attributes.Append(Node.OwnerDocument.CreateAttribute(AttributeName)).Value = Value.ToString();
            }
            else
            {
                Node.Attributes[AttributeName].Value = Value.ToString();
            }
        }

        internal static string getAttributeValue(XmlNode Node, string AttributeName, string DefaultValue)
        {
            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                return Node.Attributes[AttributeName].Value;
            }
            return DefaultValue;
        }

        internal static int getAttributeValue(XmlNode Node, string AttributeName, int DefaultValue)
        {
            int i = DefaultValue;

            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                // On failure TryParse leaves i at 0, which is why DefaultValue is returned
                // explicitly: "42" gives 42, while "4.2" or "" gives DefaultValue.
                if (int.TryParse(Node.Attributes[AttributeName].Value, out i))
                {
                    return i;
                }
                else
                {
                    return DefaultValue;
                }
            }
            return DefaultValue;
        }

        internal static char getAttributeValue(XmlNode Node, string AttributeName, char DefaultValue)
        {
            char i = DefaultValue;

            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                // char.TryParse succeeds only for a string of exactly one character, so "Y" gives
                // 'Y' while "YES" or "" gives DefaultValue.
                if (char.TryParse(Node.Attributes[AttributeName].Value, out i))
                {
                    return i;
                }
                else
                {
                    return DefaultValue;
                }
            }
            return DefaultValue;
        }

        internal static bool getAttributeValue(XmlNode Node, string AttributeName, bool DefaultValue)
        {
            if (Node != null && Node.Attributes != null && Node.Attributes[AttributeName] != null)
            {
                // ToLower makes the match case-insensitive: "TRUE" and "On" give true, "Off" gives
                // false, and any other text such as "yes" falls back to DefaultValue.
                string b = Node.Attributes[AttributeName].Value.ToLower();

                if (b == "1" || b == "true" || b == "on")
                    return true;
                else if (b == "0" || b == "false" || b == "off")
                    return false;
                else
                    return DefaultValue;
            }
            return DefaultValue;
        }

        /// <summary>
        /// Checks wheter the given string contains any char in the "charlist" char array
        /// </summary>
        /// <param name="text">Input string</param>
        /// <param name="charList">chars to check</param>
        /// <returns>true or false</returns>
        public static bool ContainsAnyChar(string text, string charList)
        {
            // A null text counts as containing nothing, and an empty charList also gives false
            // because the loop never runs. For example, text "a-b" with charList "-_" returns true
            // on '-'.
            if (text == null)
                return false;
            foreach (char c in charList)
                if (text.IndexOf(c) >= 0) return true;
            return false;
        }

        /// <summary>
        /// Checks wheter the given string contains any special symbols
        /// </summary>
        /// <param name="text">Input string</param>
        /// <returns>true or false</returns>
        public static bool ContainsAnySymbol(string text)
        {
            // The list covers ASCII punctuation, including the underscore but not the space, so
            // "my_col" gives true and "my col" gives false.
            return ContainsAnyChar(text, "~!@#$%^&*()_+`-={}|[]\\:\";'<>?,./");
        }

        /// <summary>
        /// Decrypts the given encrypted string to Unicode
        /// </summary>
        /// <param name="cipher">Encrypted string</param>
        /// <returns>Decrypted Password</returns>
        public static string ZalsaLixDecrypt(string cipher)
        {
            ZalsaLix.CEncryptDecrypt encrypt = new ZalsaLix.CEncryptDecrypt(false);
            
            byte[] password = new byte[4000];
            string error_msg = string.Empty;
            string warning_msg = string.Empty;
            string result = string.Empty;

            encrypt.ApplicationID = "Match";
            // The application ID must be set before Decrypt is called. The buffer is passed by
            // ref, and whatever it holds afterwards is decoded as UTF-16, two bytes per character.
            encrypt.Decrypt(cipher, ref password, ref error_msg, ref warning_msg);
            result = System.Text.Encoding.Unicode.GetString(password);

            password = null;
            error_msg = null;
            warning_msg = null;

            return result;
        }
    }
}
