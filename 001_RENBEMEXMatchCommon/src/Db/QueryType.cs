/*
 * Names the result a database work item asks for: data set, scalar or none.
 */
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

using RENBEMEX.Match.Common.Interfaces;
using RENBEMEX.Match.Common.Log;

namespace RENBEMEX.Match.Common.Db
{
    public enum QueryType
    {
        DataSet = 0,
        Scalar = 1,
        NonQuery = 2,
    }
}
