/*
 * Defines a six-level entity enumeration numbered from one and the uploader event delegate
 * carrying FileUploaderEventArge data.
 */
using NewProtector;

namespace NewProtector
{
    public enum EntityEnum
    {
        Exchange = 1,
        Region = 2,
        Branch = 3,
        Family = 4,
        Client = 5,
        Terminal = 6
    }

    public delegate void FileUploaderEventHandler(object sender, FileUploaderEventArge e);
}
