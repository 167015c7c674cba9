/*
 * Describes one field of a data file: its name, width, .NET type, separator, input and output
 * formats, field kind, and the value used for blank input or constants. Every property except
 * NullOrConstantValue is fixed by the constructor. The constructor rejects definitions that could
 * not be parsed later. GetValue turns raw text into the field's type.
 */
using System;
using System.Globalization;

namespace MATCH.ImpExp
{
    public class DataField
    {
        #region Properties

        private int index;

        private string name;
        public string Name
        {
            get { return name; }
        }

        private int length;
        public int Length
        {
            get { return length; }
        }

        private Type dataType;
        public Type DataType
        {
            get { return dataType; }
        }

        private string inputFormat;
        public string InputFormat
        {
            get { return inputFormat; }
        }

        private string outputFormat;
        public string OutPutFormat
        {
            get { return outputFormat; }
        }

        private string seprator;
        public string Seprator
        {
            get { return seprator; }
        }

        private FieldTypeEnum fieldType;
        public FieldTypeEnum FieldType
        {
            get { return fieldType; }
        }

        /// <summary>
        /// For blank input this value is used instead of parsing. For a constant field it is the
        /// field's value, with no input read at all.
        /// </summary>
        private object nullOrConstantValue;
        public object NullOrConstantValue
        {
            get { return nullOrConstantValue; }
            set { nullOrConstantValue = value; }
        }

        #endregion

        public DataField(string fieldName, int dataLength, Type fieldDataType, 
            string fieldInputFormat, string fieldSeprator, FieldTypeEnum fieldType, 
            object fieldNullOrConstantValue, string fieldOutPutFormat)
        {
            // A field with no type cannot be parsed, so construction fails with a plain Exception
            // naming the field.
            if (fieldDataType == null)
                throw new Exception(string.Format("Field '{0}' data type is Unknown or not defined.", fieldName));

            // DateTime values are parsed with an exact format, so a DateTime field must define
            // InputFormat up front rather than fail on the first row.
            if (fieldDataType == typeof(DateTime) && string.IsNullOrEmpty(fieldInputFormat))
                throw new Exception(string.Format("Field '{0}' is of type DateTime and its input format is not defined.", fieldName));

            name = fieldName;
            length = dataLength;
            dataType = fieldDataType;
            inputFormat = fieldInputFormat;
            outputFormat = fieldOutPutFormat;
            seprator = fieldSeprator;
            this.fieldType = fieldType;
            nullOrConstantValue = fieldNullOrConstantValue;
        }
        
        /// <summary>
        /// Converts only string, int and DateTime; any other type returns the raw text unchanged.
        /// int.Parse throws on non-numeric text. DateTime uses ParseExact with InputFormat and the
        /// invariant culture.
        /// </summary>
        public object GetValue(string data)
        {
            if (dataType == typeof(string))
                return data;
            else if (dataType == typeof(int))
                return int.Parse(data);
            else if (dataType == typeof(DateTime))
                return DateTime.ParseExact(data, inputFormat, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
            else
                return data;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
