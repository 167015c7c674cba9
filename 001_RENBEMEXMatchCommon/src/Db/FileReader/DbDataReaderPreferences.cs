using System;

namespace RENBEMEX.Match.Common.Db.FileReader
{
    /// <summary>
    /// Each value is the character code of its letter, so a value cast to char gives 'F', 'C' or
    /// 'D'.
    /// </summary>
    public enum FieldTypeEnum { FileField = (int)'F', ConstantField = (int)'C', DummyField = (int)'D' };

    /// <summary>
    /// Describes the column layout of an import file. Fields can be found by name or by position,
    /// and implementers release their resources in Dispose.
    /// </summary>
    public interface IDataFileSchema : IDisposable
    {

        #region Properties

        /// <summary>
        /// Gets or Sets Fields in the Schema file.
        /// </summary>
        DataField[] Fields { get;  set  ; }

        /// <summary>
        /// Returns DataField within the collection indexed by Column Name.
        /// </summary>
        DataField this[string name] { get; }

        /// <summary>
        /// Returns DataField within the collection indexed by Column Index.
        /// </summary>
        DataField this[int index] { get; }

        /// <summary>
        /// Returns no of columns in the DataFile Schema.
        /// </summary>
        int FieldCount { get; set; }

        #endregion //End Of Properties

        #region Public Functions

        /// <summary>
        /// Returns the index of the column as defined in data file schema.
        /// </summary>
        ///  <param name="name">DBField name for which the index is required.</param>
        int IndexOfField(string name);

        /// <summary>
        /// Returns or sets the start line number of the data file.
        /// </summary>
        int StartLineNumber { get; set; }

        /// <summary>
        /// Identifies whether the Headers should be exported or not.
        /// </summary>
        bool ExportHeaders { get; }

        /// <summary>
        /// Returns the name of the target Table from the schema file used.
        /// </summary>
        string TargetTable { get; set; }

        /// <summary>
        /// Indicates whether the file format is fixed length file.
        /// </summary>
        bool IsFixedLength { get; set; }

        /// <summary>
        /// Processes whole file in the file stream format.
        /// </summary>
        bool UseFileStreamOnly { get; set; }

        #endregion //End Of Public Functions
    }
}
