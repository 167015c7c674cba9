/*
 * Writes the rows of a DataTable to a text file following an IDataFileSchema, appending to any
 * existing file. Each field takes its value from the row column of the same name or from the
 * schema's constant, can pass it through a format string, and is followed by its separator;
 * fixed-length schemas also pad or cut each value to the field length. An optional run of field
 * names comes first, and the count of data rows written is returned.
 */
using System.IO;
using System.Data;

namespace MATCH.ImpExp
{
    public class DataFileExporter
    {
        /// <summary>
        /// Set once in the constructor and read through Schema.
        /// </summary>
        IDataFileSchema exportFileSchema = null;

        public IDataFileSchema Schema
        {
            get { return exportFileSchema; }
        }

        public DataFileExporter(IDataFileSchema exportFileSchema)
        {
            this.exportFileSchema = exportFileSchema;
        }

        public int Export(DataTable  dtExport, string exportFilePath)
        {
            int recordCount = 0;
            // The true argument opens the file in append mode, so each call adds to what is
            // already there.
            TextWriter tw = new StreamWriter(exportFilePath, true);

            if (Schema.IsFixedLength)
            {
                if(exportFileSchema.ExportHeaders)
                {
                    for (int i = 0; i < exportFileSchema.FieldCount; i++)
                    {
                        // Names are padded and then cut to the field length, so the record keeps
                        // its width. Each field is followed by its separator, as the reader
                        // expects, so the last field's separator ends the record.
                        tw.Write(Schema.Fields[i].Name.PadRight(Schema.Fields[i].Length).Substring(0, Schema.Fields[i].Length));
                        tw.Write(Schema.Fields[i].Seprator);
                    }
                }
                for (int i = 0; i < dtExport.Rows.Count; i++)
                {   
                    for (int j = 0; j < exportFileSchema.FieldCount; j++)
                    {
                        DataField df = exportFileSchema.Fields[j];
                        // Fields of any other type write no value, only their separator.
                        if (df.FieldType == FieldTypeEnum.FileField)
                        {
                            // With length 5, "AB" becomes "AB   " and "ABCDEFG" becomes "ABCDE"; a
                            // format "{0:0.00}" turns 3.14159 into "3.14" before padding.
                            if (!string.IsNullOrEmpty(df.OutPutFormat))
                                tw.Write(string.Format(df.OutPutFormat, dtExport.Rows[i][df.Name]).PadRight(df.Length).Substring(0, df.Length));
                            else
                                tw.Write(dtExport.Rows[i][df.Name].ToString().PadRight(df.Length).Substring(0, df.Length));
                        }
                        else if (df.FieldType == FieldTypeEnum.ConstantField)
                        {
                            if (!string.IsNullOrEmpty(df.OutPutFormat))
                                tw.Write(string.Format(df.OutPutFormat, df.NullOrConstantValue).PadRight(df.Length).Substring(0, df.Length));
                            else
                                tw.Write(df.NullOrConstantValue.ToString().PadRight(df.Length).Substring(0, df.Length));
                        }
                        tw.Write(df.Seprator);
                    } 
                    // Only data rows are counted, not the header names.
                    recordCount++;
                }
            }
            else
            {
                if (exportFileSchema.ExportHeaders)
                {
                    for (int i = 0; i < exportFileSchema.FieldCount; i++)
                    {
                        // Delimited names and values are written at their own length, with no
                        // padding or cutting.
                        tw.Write(Schema.Fields[i].Name);
                        tw.Write(Schema.Fields[i].Seprator);
                    }
                }
                for (int i = 0; i < dtExport.Rows.Count; i++)
                {
                    {                        
                        for (int j = 0; j < exportFileSchema.FieldCount; j++)
                        {
                        DataField df = exportFileSchema.Fields[j];
                        string fieldValue;
                        if (df.FieldType == FieldTypeEnum.FileField)
                        {
                            fieldValue = dtExport.Rows[i][df.Name].ToString();
                            // This Write overload formats like string.Format, with the row value
                            // as argument {0}.
                            if (!string.IsNullOrEmpty(df.OutPutFormat))
                                tw.Write(df.OutPutFormat, dtExport.Rows[i][df.Name]);
                            else
                                tw.Write(fieldValue);
                        }
                        else if (df.FieldType == FieldTypeEnum.ConstantField)
                        {
                            if (!string.IsNullOrEmpty(df.OutPutFormat))
                                tw.Write(df.OutPutFormat, df.NullOrConstantValue);
                            else
                                tw.Write(df.NullOrConstantValue.ToString());
                        }

                            tw.Write(df.Seprator);
                        }
                        recordCount++;
                    }
                }
                
            }
            // Closing flushes the writer's buffer to the file.
            tw.Close();
            return recordCount;
        }
    }
}
