/*
 * Writes the rows of a DataTable to a text file, laid out by a schema of DataField descriptors.
 * Each DataField holds a column's name, width, type, formats and separator, and says whether its
 * value comes from the table or is a constant; GetValue turns raw text back into a typed value.
 * Export walks the schema's fields in order, first for an optional header line and then for every
 * row. It either pads and cuts each value to the field's width or writes it unchanged, appends the
 * result to the target file, and returns the number of rows written.
 */
using System.Data;
using System.IO;

namespace MATCH.ImpExp
{
    /// <summary>
    /// Describes one column of a data file. Every setting except NullOrConstantValue and ColumnId
    /// is fixed by the constructor and is read-only after that.
    /// </summary>
    public class DataField
    {
        private int index;

        private string name;
        private int length;

        private System.Type dataType;

        private string inputFormat;
        private string outputFormat;
        /// <summary>
        /// Text written after every value of this field, in header lines and data rows alike, in
        /// both layouts.
        /// </summary>
        private string seprator;
        private FieldTypeEnum fieldType;
        /// <summary>
        /// For ConstantField entries the exporter writes this value in place of a table cell. It
        /// has a setter, so a caller can change it after construction.
        /// </summary>
        private object nullOrConstantValue;
        /// <summary>
        /// Set only by the nine-argument constructor; the other constructor leaves it null.
        /// </summary>
        private string columnId;

        public string Name
        {
            get { return name; }
        }

        public int Length
        {
            get { return length; }
        }

        public System.Type DataType
        {
            get { return dataType; }
        }

        public string InputFormat
        {
            get { return inputFormat; }
        }

        public string OutPutFormat
        {
            get { return outputFormat; }
        }

        public string Seprator
        {
            get { return seprator; }
        }

        public FieldTypeEnum FieldType
        {
            get { return fieldType; }
        }

        public object NullOrConstantValue
        {
            get { return nullOrConstantValue; }
            set { nullOrConstantValue = value; }
        }

        public string ColumnId
        {
            get { return columnId; }
            set { columnId = value; }
        }

        /// <summary>
        /// Validates before assigning anything. A null type is rejected, and a DateTime field must
        /// have an input format because GetValue parses dates with ParseExact against it. ColumnId
        /// stays null.
        /// </summary>
        public DataField(string fieldName, int dataLength, System.Type fieldDataType, string fieldInputFormat,
                       string fieldSeprator, FieldTypeEnum fieldType, object fieldNullOrConstantValue, string fieldOutPutFormat)
        {
            if (fieldDataType == null)
                throw new System.Exception(string.Format("Field '{0}' data type is Unknown or not defined.", fieldName));
            if (fieldDataType == typeof(System.DateTime) && string.IsNullOrEmpty(fieldInputFormat))
                throw new System.Exception(string.Format("Field '{0}' is of type DateTime and its input format is not defined.",
                                                  fieldName));

            this.name = fieldName;
            this.length = dataLength;
            this.dataType = fieldDataType;
            this.inputFormat = fieldInputFormat;
            this.outputFormat = fieldOutPutFormat;
            this.seprator = fieldSeprator;
            this.fieldType = fieldType;
            this.nullOrConstantValue = fieldNullOrConstantValue;
        }

        /// <summary>
        /// Same checks and assignments as the constructor above, plus ColumnId.
        /// </summary>
        public DataField(string fieldName, int dataLength, System.Type fieldDataType, string fieldInputFormat,
                       string fieldSeprator, FieldTypeEnum fieldType, object fieldNullOrConstantValue, string fieldOutPutFormat, string fieldColumnId)
        {
            if (fieldDataType == null)
                throw new System.Exception(string.Format("Field '{0}' data type is Unknown or not defined.", fieldName));
            if (fieldDataType == typeof(System.DateTime) && string.IsNullOrEmpty(fieldInputFormat))
                throw new System.Exception(string.Format("Field '{0}' is of type DateTime and its input format is not defined.",
                                                  fieldName));

            this.name = fieldName;
            this.length = dataLength;
            this.dataType = fieldDataType;
            this.inputFormat = fieldInputFormat;
            this.outputFormat = fieldOutPutFormat;
            this.seprator = fieldSeprator;
            this.fieldType = fieldType;
            this.nullOrConstantValue = fieldNullOrConstantValue;
            this.columnId = fieldColumnId;
        }

        /// <summary>
        /// Converts one raw text value according to DataType. Strings pass through, int uses
        /// int.Parse, and DateTime uses ParseExact with InputFormat; any other type returns the
        /// text unchanged. For example, "42" on an int field becomes 42, while "4x" makes int.Parse
        /// throw FormatException. Length is not applied here.
        /// </summary>
        public object GetValue(string data)
        {
            if (this.dataType == typeof(string))
            {
                return data;
            }
            else if (this.dataType == typeof(int))
            {
                return int.Parse(data);
            }
            else if (this.dataType == typeof(System.DateTime))
            {
                // Parsing is strict and culture-independent: with DateTimeStyles.None the text
                // must match InputFormat exactly, with no extra whitespace, or FormatException is
                // thrown.
                return System.DateTime.ParseExact(data, this.inputFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo
                                          , System.Globalization.DateTimeStyles.None);
            }
            return data;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>
    /// Keeps the schema passed to its constructor. Each Export call reads FieldCount, Fields,
    /// IsFixedLength and ExportHeaders from it.
    /// </summary>
    public class DataFileExporter
    {
        private IDataFileSchema exportFileSchema;

        public IDataFileSchema Schema
        {
            get { return exportFileSchema; }
        }

        public DataFileExporter(IDataFileSchema exportFileSchema)
        {
            this.exportFileSchema = exportFileSchema;
        }

        /// <summary>
        /// Opens the file in append mode, so repeated calls add to what the file already holds.
        /// Cells are looked up in each row by field Name, so every FileField name must be a column
        /// of dtExport or the indexer throws. The returned count covers data rows only; an empty
        /// table gives 0, though a header may still be written.
        /// </summary>
        public int Export(DataTable dtExport, string exportFilePath)
        {
            int recordsExported = 0;

            // Each field is followed by its separator in both layouts, as the reader expects, so a
            // record ends with its last field's separator (a line break such as "\r\n").
            TextWriter tw = new StreamWriter(exportFilePath, true);
            // The layout is chosen once per call. Both branches write the same field sequence, but
            // only the fixed-length one pads and cuts values.
            if (Schema.IsFixedLength)
            {
                if (exportFileSchema.ExportHeaders == true)
                {
                    for (int fieldCnt = 0; fieldCnt < exportFileSchema.FieldCount; fieldCnt++)
                    {
                        // Values are padded and then cut to Length, so every column keeps its
                        // width. For example, "ABCDEFG" in a 5-wide field becomes "ABCDE".
                        tw.Write(Schema.Fields[fieldCnt].Name.PadRight(Schema.Fields[fieldCnt].Length).Substring(0, Schema.Fields[fieldCnt].Length));
                        tw.Write(Schema.Fields[fieldCnt].Seprator);
                    }

                }
                for (int RowCounter = 0; RowCounter < dtExport.Rows.Count; RowCounter++)
                {
                    for (int fieldCnt = 0; fieldCnt < exportFileSchema.FieldCount; fieldCnt++)
                    {
                        DataField field = exportFileSchema.Fields[fieldCnt];

                        // Fields of any other type write no value here, but their separator is
                        // still written below.
                        if (field.FieldType == FieldTypeEnum.FileField)
                        {
                            if (!string.IsNullOrEmpty(field.OutPutFormat))
                            {
                                // OutPutFormat is a composite format string with the cell as
                                // argument 0. For example, "{0:0.00}" turns 3.5 into "3.50", which
                                // in a 6-wide field becomes "3.50" followed by two spaces.
                                tw.Write(string.Format(field.OutPutFormat, dtExport.Rows[RowCounter][field.Name]).PadRight(field.Length).Substring(0, field.Length));
                            }
                            else
                            {
                                // A DBNull cell converts to an empty string, so it is written as
                                // Length spaces.
                                tw.Write(dtExport.Rows[RowCounter][field.Name].ToString().PadRight(field.Length).Substring(0, field.Length));
                            }
                        }
                        else if (field.FieldType == FieldTypeEnum.ConstantField)
                        {
                            if (!string.IsNullOrEmpty(field.OutPutFormat))
                            {
                                tw.Write(string.Format(field.OutPutFormat, field.NullOrConstantValue).PadRight(field.Length).Substring(0, field.Length));
                            }
                            else
                            {
                                // NullOrConstantValue must be non-null on this path, because
                                // ToString is called on it directly.
                                tw.Write(field.NullOrConstantValue.ToString().PadRight(field.Length).Substring(0, field.Length));
                            }
                        }
                        tw.Write(field.Seprator);
                    }
                    recordsExported++;
                }
            }
            else
            {
                if (exportFileSchema.ExportHeaders == true)
                {
                    for (int fieldCnt = 0; fieldCnt < exportFileSchema.FieldCount; fieldCnt++)
                    {
                        // Header names are written as they are, without padding, in the delimited
                        // layout.
                        tw.Write(Schema.Fields[fieldCnt].Name);
                        tw.Write(Schema.Fields[fieldCnt].Seprator);
                    }

                }
                for (int RowCounter = 0; RowCounter < dtExport.Rows.Count; RowCounter++)
                {
                    for (int fieldCnt = 0; fieldCnt < exportFileSchema.FieldCount; fieldCnt++)
                    {
                        DataField field = exportFileSchema.Fields[fieldCnt];

                        if (field.FieldType == FieldTypeEnum.FileField)
                        {
                            // This converted text is used only when the field has no OutPutFormat.
                            string dataFieldValue = dtExport.Rows[RowCounter][field.Name].ToString();
                            if (!string.IsNullOrEmpty(field.OutPutFormat))
                            {
                                // The format is applied to the raw cell value, as in the
                                // fixed-length layout.
                                tw.Write(field.OutPutFormat, dtExport.Rows[RowCounter][field.Name]);
                            }
                            else
                            {
                                tw.Write(dataFieldValue);
                            }
                        }
                        else if (field.FieldType == FieldTypeEnum.ConstantField)
                        {
                            if (!string.IsNullOrEmpty(field.OutPutFormat))
                            {
                                // TextWriter.Write(format, arg) formats as string.Format does,
                                // with no width limit in this layout.
                                tw.Write(field.OutPutFormat, field.NullOrConstantValue);
                            }
                            else
                            {
                                tw.Write(field.NullOrConstantValue.ToString());
                            }
                        }

                        tw.Write(field.Seprator);
                    }
                    recordsExported++;
                }
            }
            // Closing flushes the buffered writer; until it runs, the last part of the output may
            // not have reached the file.
            tw.Close();

            return recordsExported;
        }
    }
}
