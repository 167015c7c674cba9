/*
 * An exception carrying a message, optionally with an inner exception; the watcher's methods throw
 * it with a message only.
 */
using System;

namespace TelriVo
{
    public class FTFileWatcherException : Exception
    {
        public FTFileWatcherException(string sMessage) : base(sMessage)
        {            
        }
        public FTFileWatcherException(string sMessage, Exception innerException) : base(sMessage,innerException)
        {
        }
    }
}
