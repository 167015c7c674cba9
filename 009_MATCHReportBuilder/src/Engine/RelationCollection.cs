/*
 * Keeps a report's relations in insertion order and refuses duplicates on Add. It can also remove
 * one baseview's joins or all filters in bulk, and enumeration goes through the generic enumerator
 * of the underlying list.
 */
using System;
using System.Collections.Generic;

namespace MATCH.ReportBuilder.Engine
{
    // Collection Class for the Relation class
    public class RelationCollection : ICollection<Relation>
    {
        #region Fields...
        //these variables are used for private use
        private List<Relation> relations;
        /// <summary>
        /// The owning report; Relation reads parent.Parent through this to reach the report type
        /// and the application.
        /// </summary>
        private Report parent;
        #endregion

        #region Properties...
        public Report Parent
        {
            get { return parent; }
        }

        public Application Application
        {
            get { return parent.Application; }
        }
        #endregion

        internal RelationCollection(Report Parent)
        {
            parent = Parent;
            relations = new List<Relation>();
        }

        #region ICollection<Relation> Members
        /// <summary>
        /// Relations that Contains judges to be duplicates are ignored without error, so adding the
        /// same join twice keeps one copy.
        /// </summary>
        public void Add(Relation item)
        {
            if (!Contains(item))
                relations.Add(item);
        }

        public void Clear()
        {
            relations.Clear();
        }

        public bool Contains(Relation item)
        {
            for (int i = 0; i < relations.Count; i++)
            {
                // The sides are typed object, so == compares references. The same Column instances
                // in either order with the same type count as a duplicate, so A=B and B=A are one
                // join. Two string sides match only when they are the same string instance.
                if (relations[i].LeftColumn == item.LeftColumn && relations[i].RightColumn == item.RightColumn 
                    && relations[i].Type == item.Type)
                    return true;
                else if (relations[i].LeftColumn == item.RightColumn && relations[i].RightColumn == item.LeftColumn 
                    && relations[i].Type == item.Type)
                    return true;
            }
            return false;
        }

        public void CopyTo(Relation[] array, int arrayIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public int Count
        {
            get { return relations.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// List.Remove uses Equals, which Relation does not override, so only that exact instance
        /// is removed, unlike the side-by-side comparison used by Add.
        /// </summary>
        public bool Remove(Relation item)
        {
            return relations.Remove(item);
        }

        /// <summary>
        /// Removes inner joins that have a Column from the named baseview on either side. It also
        /// removes hidden connection-id joins, identified either by such a Column or by the text
        /// "&lt;BaseViewName&gt;.HON000_ConnectionID", and leaves filters alone. Inner-join sides
        /// are cast to Column, so those relations must hold Columns.
        /// </summary>
        public void RemoveBaseViewJoins(string BaseViewName)
        {
            for (int i = 0; i < relations.Count; i++)
            {
                i = (i < 0) ? 0 : i;
                if (relations[i].Type == RelationTypes.InnerJoinCondition)
                {
                    if (((Column)relations[i].LeftColumn).BaseViewName == BaseViewName
                        || ((Column)relations[i].RightColumn).BaseViewName == BaseViewName)
                    {
                        relations.RemoveAt(i);
                        // Stepping back after RemoveAt makes the loop check index i again, which
                        // now holds the next relation.
                        i--;
                    }
                }
                else if (relations[i].Type == RelationTypes.HiddenConnectionIdJoin)
                {
                    if ((relations[i].LeftColumn is Column && ((Column)relations[i].LeftColumn).BaseViewName == BaseViewName)
                            || (relations[i].RightColumn is Column && ((Column)relations[i].RightColumn).BaseViewName == BaseViewName))
                    {
                        relations.RemoveAt(i);
                        i--;
                    }
                    else if ((relations[i].LeftColumn is String && relations[i].LeftColumn.ToString() == BaseViewName + ".HON000_ConnectionID")
                        || (relations[i].RightColumn is String && relations[i].RightColumn.ToString() == BaseViewName + ".HON000_ConnectionID"))
                    {
                        relations.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Removes both WHERE and HAVING filter relations and keeps every join, using the same
        /// step-back loop.
        /// </summary>
        public void RemoveFilters()
        {
            for (int i = 0; i < relations.Count; i++)
            {
                i = (i < 0) ? 0 : i;
                if (relations[i].Type == RelationTypes.FilterCondition
                    || relations[i].Type == RelationTypes.HavingClauseFilterCondition)
                {
                    relations.RemoveAt(i);
                    i--;
                }
            }
        }
        #endregion

        #region IEnumerable<Relation> Members

        public IEnumerator<Relation> GetEnumerator()
        {
            return relations.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
