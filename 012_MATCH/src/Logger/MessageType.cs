/*
 * Message severities held as character codes, so a cast yields one letter.
 */
using Message = System.Messaging.Message;

namespace MATCH.Logger
{
    public enum MessageType
    {
        Information = 'I',
        Warning = 'W',
        Error = 'E'
    }
}
