/*
 * Runs SQL through one shared connection: GetDataSet fills a DataSet from query text, and
 * MyExecuteNonQuery runs a named stored procedure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace QLLINHKIEN.DAL
{
    class GetData
    {
        // SQL Server on this machine, database QLLINHKIEN, with a SQL Server login.
        SqlConnection conn = new SqlConnection(@"Data Source=localhost;Initial Catalog=QLLINHKIEN;User ID=sa;Password=123456");

        public DataSet GetDataSet(string strSQL)
        {
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter(strSQL, conn);
            // Fill opens and closes the connection itself.
            da.Fill(ds);
            return ds;
        }

        public void MyExecuteNonQuery(string name, SqlParameter[] p)
        {
            SqlCommand cmd = new SqlCommand(name, conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddRange(p);
            try
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            finally
            {
                // Closing in finally leaves the shared connection closed after a failure, so the
                // next call can open it again.
                conn.Close();
            }
        }
    }
}
