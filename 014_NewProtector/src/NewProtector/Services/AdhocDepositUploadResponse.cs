/*
 * Byte-packed, sequential message layout for an adhoc deposit upload response; the constructor
 * presets the header message code and upload type and empties ResponseString.
 */
using System.Runtime.InteropServices; //Structlayout,Marshal AS
namespace NewProtector.Services
{
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public class AdhocDepositUploadResponse
  {
    public Header tagHeader;

    public short UploadType;
    public int MessageIdentifier;
    /// <summary>
    /// Marshalled inline as a fixed 2048-character buffer and exposed read-only through UploadData.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
    string uploadData;
    public string UploadData
    { get { return uploadData; } }
    public bool SuccessOrFailure;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
    public string ResponseString;

    public AdhocDepositUploadResponse()
    {
      tagHeader = new Header();
      UploadType = ODINPackets.ADHOC_DEPOSIT_UPLOAD;
      tagHeader.MsgCode = ODINPackets.UPLOAD_RESPONSE;
      ResponseString = string.Empty;
    }
  }
}
