/*
 * Holds one data field's definition (name, length, type, input and output formats, separator,
 * field kind), checks it when constructed, and turns raw text for the field into its declared
 * type.
 */
using System;

namespace RENBEMEX.Match.Common.Db.FileReader {
  public class DataField {

    private int index;
    private string name;
    private int length;
    private Type dataType;
    private string inputFormat;
    private string outputFormat;
    private string seprator;
    private FieldTypeEnum fieldType;
    private Object nullOrConstantValue;

    public string Name {
      get { return name; }
    }
    public int Length {
      get { return length; }
    }
    public Type DataType {
      get { return dataType; }
    }
    public string InputFormat {
      get { return inputFormat; }
    }
    public string OutPutFormat {
      get { return outputFormat; }
    }
    public string Seprator {
      get { return seprator; }
    }
    public FieldTypeEnum FieldType {
      get { return fieldType; }
    }
    /// <summary>
    /// This is the only setting that can be changed after construction.
    /// </summary>
    public Object NullOrConstantValue {
      get { return nullOrConstantValue; }
      set { nullOrConstantValue = value; }
    }

    /// <summary>
    /// Both checks run before any member is assigned, so a bad definition throws instead of
    /// producing a half-built field. A DateTime field needs an input format because GetValue hands
    /// it to ParseExact.
    /// </summary>
    public DataField(string fieldName, int dataLength, Type fieldDataType, string fieldInputFormat, string fieldSeprator, FieldTypeEnum fieldType, Object fieldNullOrConstantValue, string fieldOutPutFormat) {
      if (fieldDataType == null)
        throw new Exception(string.Format("Field '{0}' data type is Unknown or not defined.", fieldName));
      if (fieldDataType == typeof(DateTime) && string.IsNullOrEmpty(fieldInputFormat))
        throw new Exception(string.Format("Field '{0}' is of type DateTime and its input format is not defined.", fieldName));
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
    /// The conversion is picked by the declared type. int.Parse throws on null, empty or
    /// non-numeric text, and "042" gives 42. Dates must match inputFormat exactly under invariant
    /// culture. Any other type returns the text unchanged, as string does.
    /// </summary>
    public Object GetValue(string data) {
      if (dataType == typeof(string))
        return data;
      else if (dataType == typeof(int))
        return int.Parse(data);
      else if (dataType == typeof(DateTime))
        return DateTime.ParseExact(data, inputFormat, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None);
      else
        return data;

    }

    /// <summary>
    /// Only the field name is returned, so a field prints as its name.
    /// </summary>
    public override string ToString() {
      return name;
    }

  }

}
