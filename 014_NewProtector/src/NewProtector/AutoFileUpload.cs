/*
 * Declares a plain sender-and-EventArgs event delegate for automatic file-upload notifications.
 */
using System;
using System.Data.SqlClient;

namespace NewProtector
{
    public delegate void FTAutoFileUploadEventHandler(object sender, EventArgs e);
}
