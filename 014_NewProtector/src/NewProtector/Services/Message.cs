/*
 * Defines the fixed binary layout of an adhoc deposit upload request and the codes it carries.
 * Header and AdhocDepositUploadRequest use sequential layout with Pack = 1, so their fields
 * marshal in declaration order with no padding. The request's constructor builds a Header stamped
 * with the current time and sets its message code and upload type.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using NewProtector;


namespace NewProtector.Services
{
    #region ODIN Client Limit Update Structures

    /// <summary>
    /// Of these codes, only UPLOAD_REQUEST and ADHOC_DEPOSIT_UPLOAD are used by the request
    /// constructor in this file.
    /// </summary>
    public class ODINPackets
    {
        public static readonly short UPLOAD_REQUEST = 0x761B;   //DEC - 30235
        public static readonly short UPLOAD_RESPONSE = 0x761C;   //DEC - 30236

        //Upload Type
        public static readonly short SURVEILLANCE_MASTER_UPLOAD = 0x02;
        public static readonly short CLIENT_RISK_PREFERENCE_UPLOAD = 0x03;
        public static readonly short ADHOC_DEPOSIT_UPLOAD = 0x04;
        public static readonly short DEALER_MASTER_WITH_PASSWORD_UPLOAD = 0x09;
        public static readonly short PASSWORD_UPLOAD = 0x20;
    }

    /// <summary>
    /// Field order and the SizeConst values fix the byte layout, so reordering or resizing any
    /// field changes the packet.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class Header
    {
        /// <summary>
        /// Time of creation of message in epoch form (no. of seconds since 01-01-1970 midnight)
        /// </summary>
        public int timeStamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 3)]
        public string Filler1;
        /// <summary>
        /// The message Code.
        /// </summary>
        public Int16 MsgCode;
        public Int16 Filler2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
        public string Filler3;

        /// <summary>
        /// Specifies the message length of the body
        /// </summary>
        public Int16 MsgLength;
        public int Filler4;

        public short UploadType;

        /// <summary>
        /// Gets the time stamp derived from seconds value in epoch form
        /// </summary>
        public DateTime TimeStamp
        {
            // Reads and writes go through timeStamp, so the marshalled field always holds the
            // seconds form.
            get { return Methods.GetDateTime(timeStamp); }
            set { timeStamp = Methods.GetTimeInSeconds(value); }
        }
        public Header()
        {
            TimeStamp = System.DateTime.Now;
            // Every new header carries this fixed length, whatever data is set later.
            MsgLength = 2080;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class AdhocDepositUploadRequest
    {
        public Header header;
        public int MessageIdentifier;
        /// <summary>
        /// Held in a private field so that the marshalled layout keeps a fixed 2048-character slot
        /// while the property gives plain access.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
        private string uploadData;


        public string UploadData
        {
            get { return uploadData; }
            set { uploadData = value; }
        }

        public AdhocDepositUploadRequest()
        {
            header = new Header();
            // Each request gets its own Header, with its upload type and message code set before
            // use.
            header.UploadType = ODINPackets.ADHOC_DEPOSIT_UPLOAD;
            header.MsgCode = ODINPackets.UPLOAD_REQUEST;
        }
    }

    #endregion

}
