/*
 * Holds a user's id, code, name and type, with equality operators that compare only Id, and a
 * shared SA user with Id 0.
 */
using System;

namespace MATCH.ReportBuilder.Engine
{
  #region User Class

  public class User
    {
      #region Private Members

      private string code;
      private string name;
      private int id;
      private BaseProductUserTypes type;

      #endregion

      #region Public Properties

      public string Code
      {
        get
        {
          return this.code;
        }
      }

      public string Name
      {
        get
        {
          return this.name;
        }
      }

      public int Id
      {
        get
        {
          return this.id;
        }
      }

      public BaseProductUserTypes Type
      {
        get
        {
          return this.type;
        }
      }

      #endregion

      public User(int Id, string Code, string Name, BaseProductUserTypes userType)
      {
        this.id = Id;
        this.code = Code;
        this.name = Name;
        this.type = userType;
      }

      #region Equality Overriders

      /// <summary>
      /// A null on one side only gives false; two nulls compare equal, so null == null is true and null
      /// != null is false.
      /// </summary>
      public static bool operator ==(User a, User b)
      {
        // The casts to object stop these null checks from calling this operator again.
        if((object)a == null || (object)b == null)
          return (object)a == (object)b;

        // Users with the same id are equal even when their code, name or type differ.
        if (a.id == b.id)
          return true;

        return false;
      }

      public static bool operator !=(User a, User b)
      {
        return !(a == b);
      }

      #endregion

      /// <summary>
      /// Any User built with id 0 compares equal to this one under ==. Equals is not overridden, so
      /// collections still compare users by reference.
      /// </summary>
      public static User SAUser = new User(0, "SA", "System Administrator", BaseProductUserTypes.User);
    }

  #endregion
}
