/*
 * Runs one parameterized SQL text on its own short-lived connection and returns every result set
 * it yields, filled into a new DataSet.
 */
using System.Data;
using System.Data.SqlClient;

namespace sysBaseDAL.common
{
    public class sqlHelper
    {
        private string connectionstr;

        public sqlHelper(string connectionstr)
        {
            this.connectionstr = connectionstr;
        }

        //一条语句一个表
        public DataSet getTablesData(string sql, params SqlParameter[] parameters)
        {
            DataSet dtset = new DataSet();
            using (SqlConnection conn = new SqlConnection(connectionstr))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                // Fill opens the closed connection and closes it again afterwards, and the using
                // block then disposes it, so the returned DataSet is detached from any connection.
                new SqlDataAdapter(cmd).Fill(dtset);
            }
            return dtset;
        }
    }
}
