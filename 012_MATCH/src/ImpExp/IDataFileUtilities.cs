/*
 * Declares a field kind whose values are character codes, and a disposable schema for data files:
 * fields reachable by name or index, start line, target table and format flags.
 */
using System;

namespace MATCH.ImpExp
{
    public enum FieldTypeEnum
    {
        FileField = 'F',
        ConstantField = 'C',
        DummyField = 'D'
    }

    public interface IDataFileSchema: IDisposable
    {
        DataField[] Fields { get; }
        DataField this[string name] { get; }
        DataField this[int index] { get; }
        int FieldCount { get; }
        int IndexOfField(string name);
        int StartLineNumber { get; }
        string TargetTable { get; }
        bool IsFixedLength { get; }
        bool ExportHeaders { get; }
        bool UseFileStreamOnly { get; }
    }
}
