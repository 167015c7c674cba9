/*
 * Holds the names of the base views a report draws on, and keeps the report's relations and
 * columns in step as names come and go. Adding a name checks it against the application's
 * BaseViews. It then joins each column of the new view to any column with the same caption in the
 * views already held, and only after that appends the name. Removing a name drops the report's
 * columns from that view and the joins of that view. Clear runs through Remove, so the same
 * cleanup happens for every name.
 */
using System;
using System.Collections.Generic;

namespace MATCH.ReportBuilder.Engine
{
  public class BaseViewCollection : ICollection<string>
    {
      private List<String> bvNames;
      private Report report;

      public Report Parent
      {
        get { return this.report; }
      }

      public Application Application
      {
        get { return this.report.Application; }
      }

      /// <summary>
      /// Splits the clause on commas and adds each trimmed name in order, so each view is joined to
      /// the views listed before it.
      /// </summary>
      public BaseViewCollection(String FromClause, Report Parent)
        {
            this.bvNames = new List<String>();
            this.report = Parent;
            String strClauses = FromClause;
            String[] bvname;
            bvname = strClauses.Split(',');
            foreach (String b in bvname)
            {

              this.Add(b.Trim());

            }
        }


        public BaseViewCollection(Report Parent)
        {
            this.bvNames = new List<String>();
            this.report = Parent;
        }

      /// <summary>
      /// Throws on a name already held or one unknown to the application; the join loop runs before
      /// the name is appended, so a view is never joined to itself.
      /// </summary>
      public void Add(String Name)
      {
        //validation
        if (this.bvNames.Contains(Name))
          throw new Exception("Base view already exists in report.");

        if (!this.Application.BaseViews.ContainsKey(Name))
          throw new Exception(String.Format("Base view '{0}' does not exsits", Name));

        BaseView newBaseview = this.Application.BaseViews[Name];
        
        // Example: a new view with columns A and B, and held views X (has A) and Y (has A and B),
        // gives three relations: A–X.A, A–Y.A and B–Y.B.
        foreach(Column col in newBaseview.Columns)
        {
          for (int i = 0; i < this.bvNames.Count; i++)
          {
            BaseView selectBaseview = this.Application.BaseViews[this.bvNames[i]];

            if (selectBaseview.Columns.Contains(col.Caption))
              this.report.Relations.Add(new Relation(col, selectBaseview.Columns[col.Caption], this.report.Relations));
          }
        }

        this.bvNames.Add(Name);

        // Adds a relation keyed by the view name alone, only for a view that is not a user view,
        // is dependent and has a "ConnectionID" column.
        if (!newBaseview.IsUserBaseView && newBaseview.IsDependent && this.Application.BaseViews[newBaseview.Name].Columns.Contains("ConnectionID"))
          this.report.Relations.Add(new Relation(newBaseview.Name, this.report.Relations));
      }


    public void Clear()
      {
        while (this.bvNames.Count > 0)
          this.Remove(this.bvNames[0]);
      }

      public bool Contains(string Name)
      {
        return this.bvNames.Contains(Name);
      }

      public void CopyTo(string[] array, int arrayIndex)
      {
        this.bvNames.CopyTo(array, arrayIndex);
      }

      public int Count
      {
        get { return this.bvNames.Count; }
      }

      public bool IsReadOnly
      {
        get { return false; }
      }

      /// <summary>
      /// The i-- after a removal keeps the index on the column that slid into the freed slot; false
      /// skips the compulsory check. The method returns true whether or not the name was held.
      /// </summary>
      public bool Remove(string Name)
      {
        for (int i = 0; i < this.report.Columns.Count; i++)
        {
          if (this.report.Columns[i].BaseViewName == Name)
            this.report.Columns.Remove(this.report.Columns[i--], false);
        }

        this.report.Relations.RemoveBaseViewJoins(Name);
        this.bvNames.Remove(Name);
        return true;
      }

      /// <summary>
      /// Counts the report columns taken from the named view; 0 when there are none.
      /// </summary>
      public int GetBaseViewColumnCount(string BaseViewName)
      {
          int instanceCount = 0;
          for (int i = 0; i < this.report.Columns.Count; i++)
          {
              if (this.report.Columns[i].BaseViewName == BaseViewName)
                  instanceCount++;
          }
          return instanceCount;
      }

      public string this[int i]
      {
        get { return this.bvNames[i]; }
      }

      public IEnumerator<string> GetEnumerator()
      {
        return this.bvNames.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return this.bvNames.GetEnumerator();
      }
    }
}
