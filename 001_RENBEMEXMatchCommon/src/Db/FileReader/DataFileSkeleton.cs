/*
 * Holds the layout of a flat data file: a name, a target table, how many leading lines to skip,
 * whether it is fixed-length, and an ordered array of DataField definitions. The layout is filled
 * in one of three ways: from the sp_DataFileSchema stored procedure, from a pair of template
 * DataTables, or built from an export DataTable's columns. Each field carries the separator
 * written after it, so the last field's separator ends the row. Name lookups scan the array in
 * order and stop at the first match.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace RENBEMEX.Match.Common.Db.FileReader
{
	public class DataFileSkeleton: IDataFileSchema, IDisposable
	{
		private int skeletonId;
		private string targetTable;
		private string          name;
        private bool exportHeaders = false;
        private bool useFileStreamOnly = false;
		private DataField[]     fields;
		private int     startLineNumber;
		private bool    isFixedLength;

        public int SkeletonId
        {
            get
            {
                return skeletonId;
            }
        }

        public string TargetTable
        {
            set
            {
                targetTable = value;
            }
            get
            {
                return targetTable;
            }
        }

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

        /// <summary>
        /// Only the id is stored. The fields array stays null until a LoadSchema overload runs or
        /// the Fields setter is used, so FieldCount, AddField and both indexers throw before that.
        /// </summary>
        public DataFileSkeleton( int schemaId )
		{
			skeletonId      = schemaId;
		}
		
		public void LoadSchema(string connectionString )
		{
			LoadSchema( connectionString, false );
		}

        public bool UseFileStreamOnly
        {
            get
            {
                return useFileStreamOnly;
            }
            set
            {
                useFileStreamOnly = value;
            }
        }

		/// <summary>
		/// The mode is "GET_SKELETON" when loadSkeleton is true and "GET_SCHEMA" otherwise. The
		/// first result table must hold at least one header row, and the second holds one row per
		/// field, in field order.
		/// </summary>
		public void LoadSchema( string connectionString, bool loadSkeleton )
		{
			SqlConnection           con     = new SqlConnection( connectionString );
			connectionString = string.Empty;
			connectionString = null;			

			SqlDataAdapter          da      = new SqlDataAdapter("sp_DataFileSchema", con );
			da.SelectCommand.CommandType    = System.Data.CommandType.StoredProcedure;
			da.SelectCommand.Parameters.Clear ();
			da.SelectCommand.Parameters.AddWithValue("@Ps_Mode", loadSkeleton ? "GET_SKELETON" : "GET_SCHEMA" );
			da.SelectCommand.Parameters.AddWithValue("@Pn_SchemaId", skeletonId );

			DataSet                 ds      = new DataSet();
			da.Fill  ( ds );

			this.name               = ds.Tables[0].Rows [0]["SchemaName"].ToString();
			this.startLineNumber    = Convert.ToInt32   ( ds.Tables [0].Rows [0]["StartLineNumber"] );
			this.targetTable        = ds.Tables[0].Rows [0]["TargetTable"].ToString();
			
			// The array is sized from the second table's row count before the loop, so field i
			// always comes from row i.
			this.fields             = new DataField[ (int) ds.Tables [1].Rows.Count ];
			this.isFixedLength      = Convert.ToBoolean ( ds.Tables [0].Rows [0] ["IsFixedLength"] );
            // ExportHeaders and UseFileStreamOnly are optional result columns; when a column is
            // absent, its flag is false rather than an exception.
            this.exportHeaders      = ds.Tables[0].Columns.Contains("ExportHeaders") 
                                      && Convert.ToBoolean(ds.Tables[0].Rows[0]["ExportHeaders"]);
            this.useFileStreamOnly  = ds.Tables[0].Columns.Contains( "UseFileStreamOnly" ) 
                                        && Convert.ToBoolean ( ds.Tables [0].Rows [0] ["UseFileStreamOnly"] );

			for( int i = 0; i < ds.Tables [1].Rows.Count; i++ )
			{
				DataRow                 row     = ds.Tables [1].Rows [i];				

				// With throwOnError false, an unknown type name yields null, and that null is
				// passed on into the DataField.
				Type                    type    = Type.GetType( row["DataType"].ToString(), false, false );
				// Convert.ToChar turns the one-character Fieldtype value into a char, and the enum
				// is cast from that char's numeric code.
				FieldTypeEnum           ft      = (FieldTypeEnum) Convert.ToChar ( row [ "Fieldtype" ] );
				
				this.fields [i] = new DataField ( 
					row ["Name"].ToString(), 
					Convert.ToInt32 ( row["DataLength"] ),
					type,
					row ["InputFormat"].ToString(), 
					row ["Seprator"].ToString().Replace ( "\\r", "\r" ).Replace ( "\\n", "\n" ).Replace ( "\\t", "\t"), //Special characters should be converted from string to equivalent characters.
					ft,
					row ["NullOrConstantValue"],
					row ["OutputFormat"].ToString()		    
				);
			}

			da.Dispose  (); ds.Dispose ();
			con.Dispose ();

			da  = null;
			ds  = null;
			con = null;
		}

		public DataField[] Fields
		{
			set
			{
				this.fields = value;
			}
			get
			{
				return this.fields;
			}
		}

		/// <summary>
		/// The == comparison is ordinal and case-sensitive, so "Amount" does not match "amount".
		/// The indexer returns null when no field has the name.
		/// </summary>
		public DataField this[ string name ]
		{
			get
			{
				for ( int i = 0; i < this.fields.Length; i++ )
				{
					if ( this.fields [i].Name == name )
						return this.fields [i];
				}
				return null;
			}
		}

		public DataField this [ int index ]
		{
			get
			{
				return this.fields[index];
			}
		}

		/// <summary>
		/// Setting the count resizes the array in place. For example, setting 3 on a five-field
		/// schema keeps indexes 0 to 2, and setting 7 adds two null entries at the end.
		/// </summary>
		public int FieldCount
		{
			set
			{
				System.Array.Resize(ref this.fields, value);
			}
			get
			{
				return this.fields.Length;
			}
		}

		/// <summary>
		/// Uses the same first-match, case-sensitive rule as the name indexer, but returns -1
		/// instead of null when there is no match.
		/// </summary>
		public int IndexOfField( string name )
		{
			for ( int i = 0; i < this.fields.Length; i++ )
				if ( this.fields [i].Name == name ) return i;

			return -1;
		}

		/// <summary>
		/// Each call copies the array into one that is one slot longer, so adding N fields one at a
		/// time costs N copies.
		/// </summary>
		public void AddField( DataField field )
		{
			Array.Resize<DataField> ( ref this.fields, this.fields.Length + 1 );
			this.fields[ this.fields.Length - 1 ] = field;
		}

		public int StartLineNumber
		{
			set
			{
				this.startLineNumber = value;
			}
			get
			{
				return this.startLineNumber;
			}
		}

		public bool IsFixedLength
		{
			set
			{
				this.isFixedLength = value;
			}
			get
			{
				return isFixedLength;
			}
		}

		/// <summary>
		/// Only drops the references; no database resources are held between calls.
		/// </summary>
		public void Dispose()
		{
			this.name = null;
			this.fields = null;
		}

		public override string ToString()
		{
			return this.name;
		}

		/// <summary>
		/// Every column becomes a 255-length FileField with empty formats. Only \r and \n escapes
		/// are turned into characters here, not \t. For example, three columns with "," and
		/// "\\r\\n" give fields 0 and 1 a "," separator and field 2 a CR LF separator. With zero
		/// columns, the field array is empty.
		/// </summary>
		public static IDataFileSchema CreateDelimitedSchema ( DataTable dtExport, string rowDelimiter, string colDelimiter, bool exportHeaders )
		{
			DataFileSkeleton        schema = new DataFileSkeleton( 0 );
			schema.name                     = "DelimitedSchema";
			schema.startLineNumber          = 0;
			schema.targetTable              = null;
			schema.fields                   = new DataField[ dtExport.Columns.Count ];
			schema.isFixedLength            = false;
            schema.exportHeaders            = exportHeaders;

			for ( int i = 0; i < dtExport.Columns.Count; i++ )
			{
                Type        type    = dtExport.Columns[i].DataType;

                // Every column except the last uses the column delimiter; the last column uses the
                // row delimiter, so writing the fields in order ends each row.
                if (i + 1 < dtExport.Columns.Count)
                    schema.fields[i] = new DataField
                                       (
                                          dtExport.Columns[i].ColumnName,
                                           255,
                                           type,
                                           string.Empty,
                                           colDelimiter.Replace("\\r", "\r").Replace("\\n", "\n"),
                                           FieldTypeEnum.FileField,
                                           null,
                                           string.Empty
                                       );
                else
                    schema.fields[i] = new DataField
                                       (
                                          dtExport.Columns[i].ColumnName,
                                           255,
                                           type,
                                           string.Empty,
                                           rowDelimiter.Replace("\\r", "\r").Replace("\\n", "\n"),
                                           FieldTypeEnum.FileField,
                                           null,
                                           string.Empty
                                       ); 
			}	

			return schema;
		}

        /// <summary>
        /// SkipLines becomes the start line and OutputTableName the target table. IsFixedLength and
        /// ExportHeaders are not touched, so they keep whatever values they held before.
        /// </summary>
        public void LoadSchema(DataTable p_dtFileTemplate, DataTable p_dtFileColsTemplate)
        {
            this.name = p_dtFileTemplate.Rows[0]["TemplateName"].ToString();
            this.startLineNumber = Convert.ToInt32(p_dtFileTemplate.Rows[0]["SkipLines"]);
            this.targetTable = p_dtFileTemplate.Rows[0]["OutputTableName"].ToString();
            this.fields = new DataField[(int)p_dtFileColsTemplate.Rows.Count];
            this.useFileStreamOnly = p_dtFileTemplate.Columns.Contains("UseFileStreamOnly")
                                        && Convert.ToBoolean(p_dtFileTemplate.Rows[0]["UseFileStreamOnly"]);
                                                                            
            String lineDelim = string.Empty;
            String colDelim = string.Empty;
            for (int i = 0; i < p_dtFileColsTemplate.Rows.Count; i++)
            {
                DataRow row = p_dtFileColsTemplate.Rows[i];

                Type type = Type.GetType(row["DataType"].ToString(), false, false);
                FieldTypeEnum ft = FieldTypeEnum.FileField;
                // The field at index ColumnsInSheet minus 1 gets the line delimiter, and every
                // other field gets the column delimiter. With ColumnsInSheet of 4 and six column
                // rows, only field 3 ends a line.
                if (i == Convert.ToInt32(p_dtFileTemplate.Rows[0]["ColumnsInSheet"].ToString()) - 1)
                {
                    lineDelim = p_dtFileTemplate.Rows[0]["LineDelimiter"].ToString();
                }
                else
                {
                    lineDelim = p_dtFileTemplate.Rows[0]["ColumnDelimiter"].ToString();
                }
                // Despite its name, colDelim is passed as the fourth DataField argument, the input
                // format. DateTime fields get a fixed date pattern, and all other fields get an
                // empty format.
                if (type == typeof(DateTime))
                {
                    colDelim = "dd MMM yyyy HH:mm:ss";
                }
                this.fields[i] = new DataField
                (
                    row["ColumnName"].ToString(),
                    Convert.ToInt32(row["PrecisionLength"]),
                    type,                    
                    colDelim,
                    lineDelim.ToString().Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t"),//Special characters should be converted from string to equivalent characters.
                    ft,
                    null,
                    ""
                );
                // The value is reset so that a DateTime pattern does not carry over to the next
                // non-date field.
                colDelim = string.Empty;
            }
        }
    }
}
