/*
 * Declares a callback signature that receives the exception when an error occurs.
 */
using System;

namespace RENBEMEX.Match.Common.Log
{
    public delegate void ErrorOccur(Exception ex);
}
