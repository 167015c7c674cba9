using System;
using System.Windows.Forms;

namespace NewProtector
{
    /// <summary>
    /// An ImportExport that also reports how long the import took (Tickes).
    /// </summary>
    public class DataFileImport : ImportExport
    {
        private long tickes;
        private DateTime started;

        /// <param name="CustomFileImport">Accepted as callers pass it; the skeleton names the layout.</param>
        /// <param name="IsOnlineFile">Accepted as callers pass it; the file is read as it stands.</param>
        public DataFileImport(string FilePath, int ImpExpType, int StartBCPLine, Form Owner, bool CustomFileImport, string FileType,
            int ExNo, int UserNo, string ExName, bool IsOnlineFile)
            : base(FilePath, ImpExpType, StartBCPLine, Owner, FileType, string.Empty, ExNo, UserNo, ExName)
        {
        }

        /// <summary>Duration of the last import, in ticks.</summary>
        public long Tickes
        {
            get { return tickes; }
        }

        protected override void LoadFile(ProtectorConnection connection)
        {
            started = DateTime.Now;
            base.LoadFile(connection);
        }

        protected override void RaiseComplete()
        {
            tickes = (DateTime.Now - started).Ticks;
            base.RaiseComplete();
        }
    }
}
