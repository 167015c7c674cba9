/*
 * Describes a data file layout for import and export: a name, a target table, a start line, a
 * fixed-length flag, header and stream options, and an ordered array of field definitions. The
 * layout is filled either from the sp_DataFileSchema stored procedure or in memory from a
 * DataTable's columns by CreateDelimitedSchema. In the stored procedure's result, table 0 holds
 * one settings row and table 1 holds one row per field, in field order. The constructor stores
 * only the id, so a LoadSchema call must come before Fields, the indexers, FieldCount or AddField
 * are used, because the field array stays null until then.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace MATCH.ImpExp
{
	public class DataFileSkeleton : IDataFileSchema, IDisposable
	{
		// These variables are loaded from the database.
		private int skeletonId;
		private string targetTable;
		private string name;
        private bool blCustomeFileImport = false;
        /// <summary>
        /// Caches the start line so that later two-argument LoadSchema calls reuse it; while it is
        /// 0 the start line is read from the database.
        /// </summary>
        private int iStarBCPLine;
		private bool exportHeaders;
        /// <summary>
        /// Sent to the stored procedure only when custom file import is on; otherwise 0 is sent.
        /// </summary>
        public int iCustomeFileType = 0;
        private bool useFileStreamOnly = false;

		// These variables are loaded from the FieldSkeletons
		private DataField[] fields;
		private int startLineNumber;
		private bool isFixedLength;

		public int SkeletonId
		{
			get
			{
				return skeletonId;
			}
		}

		public string TargetTable
		{
			get
			{
				return targetTable;
			}
		}

		public string Connectionstring { get; set; }

		public string Name
		{
			get
			{
				return name;
			}
		}

		public bool ExportHeaders
		{
			get
			{
				return exportHeaders;
			}
		}

		#region Constructors

		public DataFileSkeleton(int schemaId)
		{
			skeletonId = schemaId;
		}

        /// <summary>
        /// The custom-import flag and type are stored before loading because LoadSchema reads them
        /// when it builds the parameters and the fields; the load uses GET_SKELETON mode.
        /// </summary>
        public void LoadSchemaFromImpExpSkeleton(string connectionString, SqlCredential secureCredentials, bool blIsCustomeFileImport, int iCustomeFileType, int iStarBCPLine)
        {
            blCustomeFileImport = blIsCustomeFileImport;
            this.iCustomeFileType = iCustomeFileType;
            LoadSchema(connectionString, secureCredentials, true, iStarBCPLine);
        }

        /// <summary>
        /// Uses GET_SCHEMA mode and passes the cached iStarBCPLine field as the start line.
        /// </summary>
        public void LoadSchema(string connectionString, SqlCredential secureCredentials)
        {
            LoadSchema(connectionString, secureCredentials, false, iStarBCPLine);
        }

        public bool UseFileStreamOnly
        {
            get
            {
                return useFileStreamOnly;
            }
        }

		public void LoadSchema(string connectionString, SqlCredential secureCredentials, bool loadSkeleton, int iStarBCPLine)
		{
		    Connectionstring = connectionString;

			SqlConnection sqlConn   = new SqlConnection(connectionString, secureCredentials);
            // This clears only the local parameter; the Connectionstring property set above still
            // holds the value.
            connectionString        = string.Empty;
            connectionString        = null;

			SqlDataAdapter sqlAdapter = new SqlDataAdapter("sp_DataFileSchema", sqlConn);
			sqlAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
			sqlAdapter.SelectCommand.Parameters.Clear();
			sqlAdapter.SelectCommand.Parameters.AddWithValue("@Ps_Mode", loadSkeleton ? "GET_SKELETON" : "GET_SCHEMA");
			sqlAdapter.SelectCommand.Parameters.AddWithValue("@Pn_SchemaId", skeletonId);
            sqlAdapter.SelectCommand.Parameters.AddWithValue("@Ps_CustomeFileImport", blCustomeFileImport ? "Y" : "N");
            // For example, if the flag is true and the type is 3, "Y" and 3 are sent; if the flag
            // is false, "N" and 0 are sent, whatever the type.
            sqlAdapter.SelectCommand.Parameters.AddWithValue("@Pn_CustomeFileType", blCustomeFileImport ? iCustomeFileType : 0);
			DataSet dsSchema = new DataSet();
			sqlAdapter.Fill(dsSchema);

			// Table 0 must have at least one row; an empty settings result throws here.
			name = dsSchema.Tables[0].Rows[0]["SchemaName"].ToString();
            // For example, a parameter of 0 with StartLineNumber 4 in the database sets both
            // startLineNumber and the cache to 4, while a parameter of 7 sets startLineNumber to 7
            // and leaves the cache unchanged.
            if (iStarBCPLine == 0)
            {
                startLineNumber = Convert.ToInt32(dsSchema.Tables[0].Rows[0]["StartLineNumber"]);
                this.iStarBCPLine = startLineNumber;
            }
            else
            {
                startLineNumber = iStarBCPLine;
            }
			targetTable = dsSchema.Tables[0].Rows[0]["TargetTable"].ToString();

			fields = new DataField[dsSchema.Tables[1].Rows.Count];

			isFixedLength = Convert.ToBoolean(dsSchema.Tables[0].Rows[0]["IsFixedLength"]);
			
			// These columns may be absent from the result; the short-circuit returns false without
			// reading the row.
			exportHeaders = dsSchema.Tables[0].Columns.Contains("ExportHeaders") 
				&& Convert.ToBoolean(dsSchema.Tables[0].Rows[0]["ExportHeaders"]);
			
			useFileStreamOnly = dsSchema.Tables[0].Columns.Contains("UseFileStreamOnly") 
				&& Convert.ToBoolean(dsSchema.Tables[0].Rows[0]["UseFileStreamOnly"]);

			for(int i = 0; i < dsSchema.Tables[1].Rows.Count; i++)
			{
				DataRow dr = dsSchema.Tables[1].Rows[i];

                // With throwOnError false, an unknown type name gives a null dataType instead of
                // an exception.
                Type dataType = Type.GetType(dr["DataType"].ToString(), false, false);

                // The column value is converted to a char and cast, so the enum's underlying
                // values are character codes.
                FieldTypeEnum fieldType = (FieldTypeEnum)Convert.ToChar(dr["Fieldtype"]);

                if (!blCustomeFileImport)
                {
                    // Escape text stored in the separator column, such as a backslash followed by
                    // t, becomes the real tab, carriage return or line feed character.
                    fields[i] = new DataField(
                        dr["Name"].ToString(), Convert.ToInt32(dr["DataLength"]), dataType, dr["InputFormat"].ToString(),
                        dr["Seprator"].ToString().Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t"),
                        fieldType, dr["NullOrConstantValue"], dr["OutputFormat"].ToString());
                }
                else
                {
                    // Custom file imports also pass ColumnId to the field.
                    fields[i] = new DataField(
                        dr["Name"].ToString(), Convert.ToInt32(dr["DataLength"]), 
                        dataType, dr["InputFormat"].ToString(),
                        dr["Seprator"].ToString().Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t"),
                        fieldType, dr["NullOrConstantValue"], 
                        dr["OutputFormat"].ToString(), dr["ColumnId"].ToString());
                }
			}

            sqlAdapter.Dispose();
            dsSchema.Dispose();
            sqlConn.Dispose();

            sqlAdapter = null;
            dsSchema = null;
            sqlConn = null;
		}

		#endregion Constructors
		#region Accesssors

		public DataField[] Fields
		{
			get
			{
				return fields;
			}
		}

		/// <summary>
		/// Linear search with an exact, case-sensitive match; returns the first matching field or
		/// null.
		/// </summary>
		public DataField this[string name]
		{
			get
			{
				for(int i = 0; i < fields.Length; i++)
				{
					if(fields[i].Name == name)
					{
						return fields[i];
					}
				}

				return null;
			}
		}

		public DataField this[int index]
		{
			get
			{
				return fields[index];
			}
		}

		public int FieldCount
		{
			get
			{
				return fields.Length;
			}
		}

		/// <summary>
		/// Same search as the name indexer, but returns the position, or -1 when no field has that
		/// name.
		/// </summary>
		public int IndexOfField(string name)
		{
			for(int i = 0; i < fields.Length; i++)
			{
				if(fields[i].Name == name)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Each call allocates a new array one element longer and copies the old one, so the field
		/// array must already exist.
		/// </summary>
		public void AddField(DataField field)
		{
			Array.Resize<DataField>(ref this.fields, fields.Length + 1);
			fields[fields.Length - 1] = field;
		}

		public int StartLineNumber
		{
			get
			{
				return startLineNumber;
			}
			set
			{
				startLineNumber = value;
			}
		}

		public bool IsFixedLength
		{
			get
			{
				return isFixedLength;
			}
		}

		/// <summary>
		/// Only drops references; after this call Fields is null and the indexers and FieldCount
		/// throw.
		/// </summary>
		public void Dispose() 
		{
            name = null;
            fields = null;
		}

		/// <summary>
		/// Null until a schema is loaded or built, and again after Dispose.
		/// </summary>
		public override string ToString()
		{
			return name;
		}


        /// <summary>
        /// To Create Delimited Schema from the dataTable.
        /// </summary>
        /// <param name="dtExport">Datatble having the data to be exported.</param>
        /// <param name="rowDelimiter">Deliinter between the rows.</param>
        /// <param name="colDelimiter">Deliinter between the Columns.</param>
        /// <param name="exportHeaders">Is Header needed in export</param>
        /// <returns></returns>
        public static IDataFileSchema CreateDelimitedSchema(DataTable dtExport, string rowDelimiter, string colDelimiter, Boolean exportHeaders)
        {
            // Id 0 is never sent to the database here; every value is set directly below.
            DataFileSkeleton objDataFileSkeleton = new DataFileSkeleton(0);
            objDataFileSkeleton.name           = "DelimitedSchema";
            objDataFileSkeleton.startLineNumber= 0;
            objDataFileSkeleton.targetTable    = null;
            objDataFileSkeleton.fields         = new DataField[dtExport.Columns.Count];
            objDataFileSkeleton.isFixedLength  = false;
            objDataFileSkeleton.exportHeaders  = exportHeaders;

            for (int iCount = 0; iCount < dtExport.Columns.Count; iCount++)
            {
                Type dataType = dtExport.Columns[iCount].DataType;

                // Every column except the last ends with the column delimiter, and the last ends
                // with the row delimiter: with three columns, fields 0 and 1 get colDelimiter and
                // field 2 gets rowDelimiter. Only the escapes for carriage return and line feed
                // are converted here.
                if (iCount + 1 < dtExport.Columns.Count)
                {
                    // Each field gets a fixed length of 255, empty input and output formats, and
                    // no null or constant value.
                    objDataFileSkeleton.fields[iCount] = new DataField(dtExport.Columns[iCount].ColumnName, 255,
                                                                       dataType, string.Empty,
                                                                       colDelimiter.Replace("\\r", "\r").Replace("\\n", "\n"),
                                                                       FieldTypeEnum.FileField , null, string.Empty);
                }
                else
                {
                    objDataFileSkeleton.fields[iCount] = new DataField(dtExport.Columns[iCount].ColumnName, 255,
                                                                       dataType, string.Empty,
                                                                       rowDelimiter.Replace("\\r", "\r").Replace("\\n", "\n"),
                                                                       FieldTypeEnum.FileField, null, string.Empty);
                }
            }
            return objDataFileSkeleton;
        }
		#endregion
	}
}
