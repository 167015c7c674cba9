using System;
using System.Runtime.InteropServices;

namespace NewProtector.Services
{
  public class Methods
  {
    public enum CurrencyConversionType : byte
    { Standard = 1, Imperial = 2 }
    public enum CurrencyUnitPlace : byte
    { BothAtInitial = 1, BothAtLast, UnitIntialDecimalEnd, UnitEndDecimalInitial }

    /// <summary>
    /// Base instant for the seconds-based times used by GetDateTime and GetTimeInSeconds; parsed
    /// once using the current culture.
    /// </summary>
    static DateTime dtFromTime = DateTime.Parse("01-01-1970");

    public static DateTime GetDateTime(int Seconds)
    {
      // Round-trips the base date through a string before adding seconds, so the result depends on
      // the current culture parsing its own output.
      return DateTime.Parse(dtFromTime.ToString()).AddSeconds(Seconds);
    }
    /// <summary>
    /// Converts a structure to array of bytes
    /// </summary>
    /// <param name="structure"></param>
    /// <returns></returns>
    public static byte[] StructToBytes(object structure)
    {
      // The size comes from the marshalled layout, not the managed object, so StructLayout and
      // MarshalAs attributes decide the byte count.
      int iSize = Marshal.SizeOf(structure);
      byte[] bufferBytes = new byte[iSize];
      IntPtr structurePtr = Marshal.AllocCoTaskMem(iSize);
      // The unmanaged buffer is uninitialised, so the third argument leaves the old contents alone.
      Marshal.StructureToPtr(structure, structurePtr, false);
      Marshal.Copy(structurePtr, bufferBytes, 0, iSize);
      Marshal.FreeCoTaskMem(structurePtr);
      return bufferBytes;
    }

    /// <summary>
    /// Method to convert a byte array to routing structure...
    /// </summary>
    /// <param name="byteArray"> Byte array which contains the structure</param>
    /// <param name="structType">Type of the structure</param>
    /// <returns></returns>
    public static object BytesToStruct(byte[] byteArray, Type structType)
    {
      // The buffer is at least the marshalled structure size and zero-filled, so a shorter array
      // leaves the missing fields zero.
      int iSize = Math.Max(byteArray.Length, Marshal.SizeOf(structType));
      IntPtr ptrData = Marshal.AllocCoTaskMem(iSize);
      Marshal.Copy(new byte[iSize], 0, ptrData, iSize);
      Marshal.Copy(byteArray, 0, ptrData, byteArray.Length);
      object objStruct = Activator.CreateInstance(structType);
      objStruct = Marshal.PtrToStructure(ptrData, structType);
      Marshal.FreeCoTaskMem(ptrData);
      return objStruct;
    }

    /// <summary>
    /// Method to convert a byte array to routing structure...
    /// </summary>
    /// <param name="byteArray"> Byte array which contains the structure</param>
    /// <param name="structType">Type of the structure</param>
    /// <returns></returns>
    public static object BytesToStruct(byte[] byteArray, Type structType, int m_Size)
    {
      // When the array is longer than the expected size the buffer grows to the array length plus
      // one, so the copy never overruns it; a shorter array still gets an m_Size buffer.
      if (byteArray.Length > m_Size)
      {
        m_Size = byteArray.Length + 1;
      }
      IntPtr ptrData = Marshal.AllocCoTaskMem(m_Size);
      Marshal.Copy(byteArray, 0, ptrData, byteArray.Length);
      object objStruct = Activator.CreateInstance(structType);
      objStruct = Marshal.PtrToStructure(ptrData, structType);
      Marshal.FreeCoTaskMem(ptrData);
      return objStruct;
    }
    /// <summary>
    /// Retrieves the difference in seconds for a given time
    /// </summary>
    /// <param name="dateTime">Input time</param>
    /// <returns></returns>
    public static int GetTimeInSeconds(DateTime dateTime)
    {
      TimeSpan difference = dateTime - dtFromTime;
      // The cast truncates fractional seconds; for example 1.9 seconds past the base returns 1.
      return (int)difference.TotalSeconds;
    }
  }
}
