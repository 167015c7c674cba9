/*
 * Stores report builder settings as attributes of XML elements under a MATCHReportBuilder root, in
 * the manner of a registry: element paths act as keys and attributes act as values. The public
 * constructor loads the file and creates the root element in memory if it is absent. OpenKey
 * returns another Registry wrapping a child element of the same document, so reads and writes
 * through it change the same tree. Value names take the form "key\\subkey@attr", with backslashes
 * turned into XPath slashes. Changes stay in the in-memory document; this class never saves them
 * back to the file.
 */
using System;
using System.Xml;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Web
{
    public class Registry: IRegistry
    {
        XmlNode rootNode;
        /// <summary>
        /// Throws if the path is null, empty or names no existing file; XmlDocument.Load throws on
        /// malformed XML.
        /// </summary>
        public Registry(string xmlFilePath)
        {
            if (String.IsNullOrEmpty(xmlFilePath) || !System.IO.File.Exists(xmlFilePath))
            {
                throw new Exception("Invalid Report Builder registry file path or file does not exists");
            }

            XmlDocument RegFile = new XmlDocument();
            RegFile.Load(xmlFilePath);
            rootNode = RegFile.SelectSingleNode("MATCHReportBuilder");
            if (rootNode == null)
            {
                rootNode = RegFile.CreateNode(XmlNodeType.Element, "MATCHReportBuilder",null);
                RegFile.AppendChild(rootNode);
            }
        }

        /// <summary>
        /// Used by OpenKey to wrap an existing node without reloading the file.
        /// </summary>
        private Registry(XmlNode RootNode)
        {
            rootNode = RootNode;
        }

        #region IRegistry Members

        /// <summary>
        /// Element name of the wrapped node, so the top-level object reports "MATCHReportBuilder".
        /// </summary>
        public string CurrentKeyName
        {
            get
            {
                return rootNode.Name;
            }
        }

        /// <summary>
        /// DefaultValue must not be null, since ToString is called on it; the result is always a
        /// string.
        /// </summary>
        public object GetValue(string Name, object DefaultValue)
        {
            return GetValue(Name, DefaultValue.ToString());
        }
        /// <summary>
        /// A stored attribute that is not an integer makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        public int GetValue(string Name, int DefaultValue)
        {
            return Convert.ToInt32(GetValue(Name, DefaultValue.ToString()));
        }
        /// <summary>
        /// For example, "Export\\CSV@Delimiter" becomes the XPath "Export/CSV" and the attribute
        /// "Delimiter". The '@' must be past position 0, so a name with no '@', or one starting
        /// with it, always returns DefaultValue, as does a missing element or attribute.
        /// </summary>
        public string GetValue(string Name, string DefaultValue)
        {
            int i = Name.IndexOf('@');
            if (i > 0)
            {
                string xPathExpr = Name.Substring(0, i).Replace('\\', '/');
                string AttrName = Name.Substring(i + 1);//Remove '@'
                XmlNode TargetNode = rootNode.SelectSingleNode(xPathExpr);
                if (TargetNode != null && TargetNode.Attributes[AttrName] != null)
                {
                    return TargetNode.Attributes[AttrName].Value;
                }
            }
            return DefaultValue;
        }
        /// <summary>
        /// Convert.ToBoolean accepts "True" or "False" in any case; any other stored text throws.
        /// </summary>
        public bool GetValue(string Name, bool DefaultValue)
        {
            return Convert.ToBoolean(GetValue(Name, DefaultValue.ToString()));
        }
        /// <summary>
        /// Unlike GetValue, a name without '@' here sets an attribute of that name on the wrapped
        /// node itself. Each path segment is found or appended as a child element, so "A\\B@x"
        /// creates A and B when missing before setting x.
        /// </summary>
        public void SetValue(string Name, object Value)
        {
            XmlNode baseNode = rootNode;
            string path, AttrName;
            int i = Name.IndexOf('@');
            if (i > 0)
            {
                path = Name.Substring(0, i).Replace('\\', '/');
                AttrName = Name.Substring(i + 1);//Remove '@'

                foreach (string n in path.Split('/'))
                {
                    if (baseNode.SelectSingleNode(n) == null)
                    {
                        baseNode = baseNode.AppendChild(baseNode.OwnerDocument.CreateNode(XmlNodeType.Element, n, null));
                    }
                    else
                    {
                        baseNode = baseNode.SelectSingleNode(n);
                    }
                }
            }
            else
            {
                AttrName = Name;
            }

            if (baseNode.Attributes[AttrName] == null)
            {
                baseNode.Attributes.Append(baseNode.OwnerDocument.CreateAttribute(AttrName)).Value = Value.ToString();
            }
            else
            {
                baseNode.Attributes[AttrName].Value = Value.ToString();
            }
        }
        public IRegistry OpenKey(string KeyPath)
        {
            // A missing key is created, as the WinForms Registry's OpenKey does, so reads of it
            // give their defaults.
            XmlNode keyNode = rootNode;
            foreach (string n in KeyPath.Replace('\\', '/').Split('/'))
            {
                keyNode = keyNode.SelectSingleNode(n) ?? keyNode.AppendChild(keyNode.OwnerDocument.CreateNode(XmlNodeType.Element, n, null));
            }
            return new Registry(keyNode);
        }
        /// <summary>
        /// Lists every child node, including comment or text nodes, which appear under names such
        /// as "#comment".
        /// </summary>
        public string[] GetSubkeyNames()
        {
            string[] Names = new string[rootNode.ChildNodes.Count];
            for (int i = 0; i < rootNode.ChildNodes.Count; i++)
            {
                Names[i] = rootNode.ChildNodes[i].Name;
            }
            return Names;
        }
        /// <summary>
        /// Removes only the first node the path matches; a missing key is ignored.
        /// </summary>
        public void DeleteKey(string KeyPath)
        {
            XmlNode targetNode = rootNode.SelectSingleNode(KeyPath.Replace('\\','/'));
            if (targetNode != null)
            {
                targetNode.ParentNode.RemoveChild(targetNode);
            }
        }

        /// <summary>
        /// The path is evaluated as XPath relative to the wrapped node.
        /// </summary>
        public bool KeyExists(string KeyPath)
        {
            return (rootNode.SelectSingleNode(KeyPath.Replace('\\','/')) != null);
        }

        #endregion
    }

}
