/*
 * Looks up which right names one user code holds on one form, reading bscDataFormRight through
 * sqlHelper and returning the rows as a DataTable.
 */
using System.Data;
using System.Data.SqlClient;
using sysBaseDAL.common;

namespace sysBaseDAL
{
    public class User
    {
        private string connectionstr;

        public User(string connectionstr)
        {
            this.connectionstr = connectionstr;
        }

        //用户在表单上的权限
        public DataTable getUserFormRight(string iformid, string userid)
        {
            // The query is a single statement, so the DataSet holds exactly one table, which
            // Tables[0] returns.
            return new sqlHelper(connectionstr).getTablesData(
                "select sRightName from bscDataFormRight where iFormID=@iformid and scode=@userid",
                new SqlParameter("@iformid", iformid), new SqlParameter("@userid", userid)).Tables[0];
        }
    }
}
