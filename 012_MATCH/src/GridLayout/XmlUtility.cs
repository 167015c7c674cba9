/*
 * Reads and writes XML attributes with typed defaults. The getters return the caller's default
 * whenever the node or its attribute collection is null, the attribute is missing, or its text
 * cannot be parsed. Nothing is thrown for absent data. The setters create the attribute on demand
 * and store the value's ToString() text.
 */
using System;
using System.Xml;

namespace MATCH.GridLayout
{
    internal static class XmlUtility
    {
        internal static void setAttributeValue(XmlNode Node, string AttributeName, bool Value)
        {
            // A bool is stored as 1 or 0, which the bool getter reads back as true or false.
            setAttributeValue(Node, AttributeName, Value ? 1 : 0);
        }

        internal static void setAttributeValue(XmlNode Node, string AttributeName, object Value)
        {
            // A missing attribute is created through the node's OwnerDocument and appended. Value
            // must not be null, and numbers are written with the current culture's ToString
            // formatting.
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
            // Returns DefaultValue for a null node, for a node with no attribute collection, or
            // when the attribute is absent.
            if (Node != null)
            {
                if (Node.Attributes != null)
                {
                    if (Node.Attributes[AttributeName] != null)
                    {
                        return Node.Attributes[AttributeName].Value;
                    }
                }
            }

            return DefaultValue;
        }

        internal static int getAttributeValue(XmlNode Node, string AttributeName, int DefaultValue)
        {
            int result = DefaultValue;
            if (Node != null)
            {
                if (Node.Attributes != null)
                {
                    if (Node.Attributes[AttributeName] != null)
                    {
                        // TryParse sets result to 0 on failure, so the default is returned
                        // explicitly rather than through result. For example, "12x" yields
                        // DefaultValue, not 0.
                        if (int.TryParse(Node.Attributes[AttributeName].Value, out result))
                        {
                            return result;
                        }
                        else
                        {
                            return DefaultValue;
                        }
                    }
                }
            }

            return DefaultValue;
        }

        internal static char getAttributeValue(XmlNode Node, string AttributeName, char DefaultValue)
        {
            char result = DefaultValue;
            if (Node != null)
            {
                if (Node.Attributes != null)
                {
                    if (Node.Attributes[AttributeName] != null)
                    {
                        // char.TryParse accepts only a string of exactly one character; an empty
                        // string or "ab" yields DefaultValue.
                        if (char.TryParse(Node.Attributes[AttributeName].Value, out result))
                        {
                            return result;
                        }
                        else
                        {
                            return DefaultValue;
                        }
                    }
                }
            }

            return DefaultValue;
        }

        internal static bool getAttributeValue(XmlNode Node, string AttributeName, bool DefaultValue)
        {
            if (Node != null)
            {
                if (Node.Attributes != null)
                {
                    if (Node.Attributes[AttributeName] != null)
                    {
                        // The text is lowercased first, so TRUE, On and 0 are all recognised. Any
                        // other text, including an empty value, yields DefaultValue.
                        string input = Node.Attributes[AttributeName].Value.ToLower();
                        if (input == "1" || input == "true" || input == "on")
                        {
                            return true;
                        }
                        else if (input == "0" || input == "false" || input == "off")
                        {
                            return false;
                        }
                        else
                        {
                            return DefaultValue;
                        }
                    }
                }
            }

            return DefaultValue;
        }
    }
}
