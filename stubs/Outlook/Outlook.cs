// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook). Outlook cannot run
// here, so, as on a machine without it, the Application cannot be created; the other types are
// the interfaces its objects would have.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlDefaultFolders { olFolderOutbox = 4 }

    public class Application
    {
        public Application()
        {
            throw new COMException("Outlook is not installed on this machine.");
        }

        /// <summary>
        /// GetNamespace and CreateItem also throw COMException in this stub, where the real
        /// Application returns the MAPI namespace and a new item.
        /// </summary>
        public _NameSpace GetNamespace(string type)
        {
            throw new COMException("Outlook is not installed on this machine.");
        }

        public object CreateItem(OlItemType itemType)
        {
            throw new COMException("Outlook is not installed on this machine.");
        }
    }

    public interface _NameSpace
    {
        void Logon(object profile, object password, object showDialog, object newSession);
        MAPIFolder GetDefaultFolder(OlDefaultFolders folder);
    }

    public interface MAPIFolder
    {
    }

    public interface Recipients
    {
        object Add(string name);
        bool ResolveAll();
    }

    public interface Attachments
    {
        object Add(object source, object type, object position, object displayName);
    }

    public interface _MailItem
    {
        Recipients Recipients { get; }
        Attachments Attachments { get; }
        string CC { get; set; }
        string BCC { get; set; }
        string Subject { get; set; }
        string HTMLBody { get; set; }
        string Body { get; set; }
        bool ReadReceiptRequested { get; set; }
        bool OriginatorDeliveryReportRequested { get; set; }
        void Send();
    }
}
