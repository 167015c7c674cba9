/*
 * Reads the list of baseview categories for the current user and turns each returned row into an
 * immutable id and name pair. The constructor is private, so every category comes from
 * LoadBaseViewCategories and therefore from the database call.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using MATCH.ReportBuilder.Engine;

namespace MATCH.ReportBuilder.Engine
{
    public class BaseViewCategory
    {
        public const int UserBaseViewId = 68;

        private int id;
        private string name;

        public int Id
        {
            get { return id; }
        }
        public string Name
        {
            get { return name; }
        }

        private BaseViewCategory(int BaseViewCategoryId, string BaseViewCategoryName)
        {
            this.id = BaseViewCategoryId;
            this.name = BaseViewCategoryName;
        }

        internal static BaseViewCategory[] LoadBaseViewCategories(Application app)
        {
            SqlCommand cmd = new SqlCommand("sp_CRWorker");
            // Uses the connection's configured timeout, whereas the BaseView constructor sets 0,
            // which SqlCommand treats as no time limit.
            cmd.CommandTimeout = app.Connection.DbCommandTimeOut;
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Ps_Cmd", "GET_BASEVIEW_CATEGORIES");
            cmd.Parameters.AddWithValue("@Pn_CurrentUserNo", app.CurrentUser.Id);
            DataTable dt = app.Connection.GetDataTable(cmd);
            cmd.Dispose();
            cmd = null;

            // The array keeps the row order of the result, and an empty result gives an empty
            // array rather than null.
            BaseViewCategory[] cat = new BaseViewCategory[dt.Rows.Count];

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                cat[i] = new BaseViewCategory(Convert.ToInt32(dt.Rows[i]["n_CategoryId"]), dt.Rows[i]["s_CategoryName"].ToString());
            }

            return cat;
        }
    }
}
