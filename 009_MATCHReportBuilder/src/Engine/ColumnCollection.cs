/*
 * Keeps an ordered list of Column objects owned by either a BaseView or a Report. The owner's
 * type, held as object, decides the duplicate rules and whether an edit sets the report's
 * isModified flag. The constructors build columns from a DataTable of names or parse a
 * comma-separated columns clause in which each entry ends in a bracketed caption. Caption lookups
 * ignore case, except IndexOf and getColumnByBaseColumnCaption. The sort and group helpers give
 * captions in layout order, with grouped columns first and sorted ones after them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

namespace MATCH.ReportBuilder.Engine
{
  public class ColumnCollection : ICollection<Column>
  {
    private List<Column> columns;
    /// <summary>
    /// Owner is a BaseView or a Report; Application returns null for any other owner.
    /// </summary>
    private object parent;

    public object Parent
    {
      get { return this.parent; }
    }

    public Application Application
    {
      get
      {
        if (this.parent is BaseView)
          return ((BaseView)this.parent).Application;

        if (this.parent is Report)
          return ((Report)this.parent).Application;

        return null;
      }
    }

    /// <summary>
    /// Makes one column per row from the text of the row's first field; Add(string, string) strips
    /// any "prefix." part.
    /// </summary>
    internal ColumnCollection(DataTable dtColumns, BaseView Parent)
    {
      this.parent = Parent;
      this.columns = new List<Column>();
      foreach (DataRow dr in dtColumns.Rows)
      {
        this.Add(dr[0].ToString(), Parent.Name);
      }
    }

    /// <summary>
    /// Trace: "cast(a, b) [X], c [Y]" splits into "cast(a", " b) [X]" and " c [Y]". The loop
    /// gathers "cast(a,", the bracketed piece adds "b)", and the caption is "X", so the expression
    /// is "cast(a,b)". The next pass gives expression "c" and caption "Y".
    /// </summary>
    internal ColumnCollection(string ColumnsClause, XmlDocument ReportXMLDoc, Report Parent)
    {
      this.parent = Parent;
      this.columns = new List<Column>();

      string sclause;
      string[] strClauses;
      sclause = ColumnsClause;
      String Expression, Caption;
      strClauses = sclause.Split(',');
      for (int i = 0; i <= strClauses.GetUpperBound(0); i++)
      {
        Expression = "";

        strClauses[i] = strClauses[i].Trim();
        // A trailing piece without any bracket is taken whole as the expression.
        while (i < strClauses.GetUpperBound(0) && !strClauses[i].Contains("["))
        {
          Expression = Expression + strClauses[i++] + ",";
        }
        if (!strClauses[i].Contains("["))
        {
          Expression += strClauses[i];//Example cast (AmendmentStatus as varchar)
        }
        else
          Expression += strClauses[i].Substring(0, strClauses[i].LastIndexOf('[') - 1).Trim();
        Caption = strClauses[i].Substring(strClauses[i].LastIndexOf("[") + 1).Trim();
        Caption = Caption.TrimEnd(']');
        // Captions whose second character is 'U' are skipped; a caption of one character is kept.
        if (Caption.Length < 2 || Caption[1] != 'U')
        {
          Add(new Column(Expression, Caption, ReportXMLDoc, this));
        }
      }
    }

    /// <summary>
    /// Parses the clause the same way, but builds each column from its caption and the base view's
    /// name, and skips no caption.
    /// </summary>
    internal ColumnCollection(string ColumnsClause, XmlDocument ReportXMLDoc, BaseView Parent)
    {
      this.parent = Parent;
      this.columns = new List<Column>();

      string sclause;
      string[] strClauses;
      sclause = ColumnsClause;
      String Expression, Caption;
      strClauses = sclause.Split(',');
      for (int i = 0; i <= strClauses.GetUpperBound(0); i++)
      {
        Expression = "";

        strClauses[i] = strClauses[i].Trim();
        while (i < strClauses.GetUpperBound(0) && !strClauses[i].Contains("["))
        {
          Expression = Expression + strClauses[i++] + ",";
        }
        if (!strClauses[i].Contains("["))
        {
          Expression += strClauses[i];//Example cast (AmendmentStatus as varchar)
        }
        else
          Expression += strClauses[i].Substring(0, Math.Max(0, strClauses[i].LastIndexOf('[') - 1)).Trim();
        Caption = strClauses[i].Substring(strClauses[i].LastIndexOf("[") + 1).Trim();
        Caption = Caption.TrimEnd(']');
        Add(new Column(Caption, Parent.Name, this));
      }
    }

    internal ColumnCollection(Report Parent)
    {
      this.parent = Parent;
      this.columns = new List<Column>();
    }

    #region ICollection<Column> Members

    /// <summary>
    /// Returns the first column whose Caption matches, ignoring case; null when none matches.
    /// </summary>
    public Column this[string Caption]
    {
      get 
      {
        foreach (Column colSelect in this.columns)
        {
          if (String.Compare(colSelect.Caption, Caption, true) == 0)
            return colSelect;
        }

        return null; 
      }
    }

    /// <summary>
    /// A BaseView owner accepts duplicates. A Report owner rejects a column whose BaseColumnCaption
    /// matches one already held, ignoring case. Under any other owner the item is not added.
    /// </summary>
    public void Add(Column item)
    {
      //validation
      if (this.parent is BaseView)
        this.columns.Add(item);
      else if (this.parent is Report)
      {
        if (this.Contains(item))
          throw new ValidationException(String.Format("Column with caption '{0}' already exists", item.Caption), "Caption");

        this.columns.Add(item);
        ((Report)this.parent).isModified = true;
      }
    }

    public Column this[int Index]
    {
        get
        {
            return this.columns[Index];
        }
        set
        {
            this.columns[Index] = value;
        }
    }

    /// <summary>
    /// Value becomes the column's expression and the caption gets the "SONONF_" prefix. The column
    /// goes through Add, so the report's duplicate check applies.
    /// </summary>
    public Column AddFillerColum(string Caption, string Value)
    {
      Column newColumn = new Column(Value, "SONONF_" + Caption, (XmlDocument)null, this);

      if (this.parent is Report)
        ((Report)this.parent).isModified = true;

      this.Add(newColumn);
      return newColumn;
    }

    /// <summary>
    /// Checks for a duplicate by display caption on the report's Columns, then appends straight to
    /// the list and bypasses Add's BaseColumnCaption check.
    /// </summary>
    public Column AddCustomColumn(string Caption, string Expression, ColumnDataTypes DataType)
    {
      if(this.parent is Report && ((Report)parent).Columns.Contains(Caption))
        throw new ValidationException("A column with same caption already exists.", "Caption");

      Column newColumn = new Column(Caption, Expression, DataType, this);

      if (this.parent is Report)
        ((Report)this.parent).isModified = true;

      this.columns.Add(newColumn);
      return newColumn;
    }

    /// <summary>
    /// Only the text after the first dot is kept, so "bv.Amount" becomes "Amount". The flag is set
    /// before Add, so it stays set if Add throws on a duplicate.
    /// </summary>
    public Column Add(String ColumnName, String BaseViewName)
    {
      int dotPosition = ColumnName.IndexOf('.');
      if (dotPosition >= 0)
        ColumnName = ColumnName.Substring(dotPosition + 1);

      Column col = new Column(ColumnName, BaseViewName, this);

      if (this.Application.BaseViews.ContainsKey(BaseViewName) && this.Application.BaseViews[BaseViewName].IsUserBaseView)
      {
        col.IsFillerColumn = false;
        col.IsCustomColumn = false;
        col.SortType = SortTypes.None;
        col.GroupingType = GroupingTypes.None;
        col.SqlAggregateType = AggregateTypes.None;
        col.AggregateType = AggregateTypes.None;
      }

      if (this.parent is Report)
        ((Report)this.parent).isModified = true;

      this.Add(col);
      return col;
    }

    /// <summary>
    /// Position counts from after the removal: moving A to 2 in [A,B,C,D] gives [B,C,A,D]. A column
    /// that was not held is still inserted, and a Position past the end throws.
    /// </summary>
    public void Move(Column Col, int Position)
    {
      this.columns.Remove(Col);
      this.columns.Insert(Position, Col);
      if (this.parent is Report)
        ((Report)this.parent).isModified = true;
    }

    public void Clear()
    {
      this.columns.Clear();
      if (this.parent is Report)
        ((Report)this.parent).isModified = true;
    }

    /// <summary>
    /// Matches on BaseColumnCaption, not the display Caption, ignoring case.
    /// </summary>
    public bool Contains(Column item)
    {
      foreach (Column colSelect in this.columns)
      {
        if (String.Compare(colSelect.BaseColumnCaption, item.BaseColumnCaption, true) == 0)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Under a Report it compares Caption, under a BaseView it compares BaseColumnCaption, and
    /// under any other owner it returns false.
    /// </summary>
    public bool Contains(String Caption)
    {
      foreach (Column colSelect in this.columns)
      {
        if (this.parent is Report && String.Compare(colSelect.Caption, Caption, true) == 0)
          return true;
        else if (this.parent is BaseView && String.Compare(colSelect.BaseColumnCaption, Caption, true) == 0)
          return true;
      }
      return false;
    }
    public void CopyTo(Column[] array, int arrayIndex)
    {
      this.columns.CopyTo(array, arrayIndex);
    }

    public int Count
    {
      get { return this.columns.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    /// <summary>
    /// Sets the modified flag, then removes without the compulsory check.
    /// </summary>
    public bool Remove(Column item)
    {
      if (this.parent is Report)
        ((Report)this.parent).isModified = true;

      return this.Remove(item, false);
    }

    /// <summary>
    /// When checkCompulsary is true, a column with IsFilterCompulsary throws before anything is
    /// removed.
    /// </summary>
    internal bool Remove(Column item, bool checkCompulsary)
    {
      if (checkCompulsary && item.IsFilterCompulsary)
        throw new Exception("Compulsary column cannot be removed");

      return this.columns.Remove(item);
    }

    /// <summary>
    /// Goes through Remove(Column), so the modified flag is set; a bad index throws from the list.
    /// </summary>
    public bool RemoveAt(int Index)
    {
      return this.Remove(this.columns[Index]);
    }

    #endregion

    #region IEnumerable<Column> Members

    public IEnumerator<Column> GetEnumerator()
    {
      return this.columns.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.columns.GetEnumerator();
    }

    #endregion

    /// <summary>
    /// Exact, case-sensitive match, unlike the caption indexer; returns -1 when nothing matches.
    /// </summary>
    public int IndexOf(string Caption)
    {
      for (int i = 0; i < this.columns.Count; i++)
      {
        if (this.columns[i].Caption == Caption)
          return i;
      }
      return -1;
    }

    public int IndexOf(Column item)
    {
      return this.IndexOf(item.Caption);
    }

    /// <summary>
    /// Trace: grouped [G], plus visible ungrouped columns P (SortOrder 2) and Q (SortOrder 1), give
    /// [G, Q, P]. A SortOrder of 0 or less is left out, and two columns with the same SortOrder
    /// make SortedList.Add throw.
    /// </summary>
    public string[] GetSortedColumnCaption()
    {
      SortedList<int,string> SortedColumns = new SortedList<int,string>();

      string[] GroupedColumns = GetGroupedColumnCaption(); //Grouped columns get the first priority

      foreach (Column col in this.columns)
      {
        if (col.IsHidden || col.IsFilterOnly)
          continue;

        if (!(col.GroupingType == GroupingTypes.None || col.GroupingType == GroupingTypes.SqlGrouping))
          continue;

        if (col.SortOrder > 0)
          SortedColumns.Add(col.SortOrder, col.Caption);
      }

      string[] retVal = new string[GroupedColumns.Length + SortedColumns.Count];

      for (int i = 0; i < GroupedColumns.Length;i++)
      {
          retVal[i] = GroupedColumns[i];
      }

      for(int i = 0; i < SortedColumns.Count; i++)
      {
        retVal[i + GroupedColumns.Length] = SortedColumns.Values[i];
      }
      
      SortedColumns.Clear();
      SortedColumns = null;
      GroupedColumns = null;

      return retVal;
    }

    /// <summary>
    /// Resets exactly the columns that GetSortedColumnCaption would list after the grouped ones.
    /// </summary>
    public void ClearSorting()
    {
      foreach (Column col in this.columns)
      {
        if (col.IsHidden || col.IsFilterOnly)
          continue;

        if (!(col.GroupingType == GroupingTypes.None || col.GroupingType == GroupingTypes.SqlGrouping))
          continue;

        if (col.SortOrder > 0)
        {
          col.SortType = SortTypes.None;
          col.SortOrder = 0;
        }
      }
    }

    /// <summary>
    /// Takes visible columns grouped in the grid (GridGrouping or Both) with a positive
    /// GroupingOrder, ordered by it; a repeated order value throws.
    /// </summary>
    public string[] GetGroupedColumnCaption()
    {
      SortedList<int, string> GroupedColumns = new SortedList<int, string>();

      foreach (Column col in this.columns)
      {
        if (col.IsHidden || col.IsFilterOnly)
          continue;

        if (!(col.GroupingType == GroupingTypes.GridGrouping || col.GroupingType == GroupingTypes.Both))
          continue;

        if (col.GroupingOrder > 0)
          GroupedColumns.Add(col.GroupingOrder, col.Caption);
      }

      string[] retVal = new string[GroupedColumns.Count];

      for (int i = 0; i < GroupedColumns.Count; i++)
      {
        retVal[i] = GroupedColumns.Values[i];
      }
      return retVal;
    }

    /// <summary>
    /// Case-sensitive match that skips filler and custom columns; null when none matches.
    /// </summary>
    internal Column getColumnByBaseColumnCaption(String BaseColumnCaption)
    {
      foreach(Column c in this.columns)
      {
        if(!c.IsFillerColumn && !c.IsCustomColumn && c.BaseColumnCaption == BaseColumnCaption)
          return c; 
      }

      return null;
    }
  }
}
