/*
 * Reads and changes rows of the KHUYENMAI table through the GetData helper. load runs a join with
 * MATHANG and returns the resulting DataSet. insertKM, updateKM and deleteKM each build a
 * SqlParameter array from string inputs and run the stored procedure of the same name. No method
 * here catches parse or database exceptions, so callers must handle them.
 */
using System;
using System.Linq;
using QLLINHKIEN.DAL;
using System.Data;
using System.Data.SqlClient;

namespace QLLINHKIEN.BLL
{
    class KHUYENMAI_BLL
    {
        GetData getData = new GetData();
        Utility util = new Utility();
        /// <summary>
        /// Each load call replaces ds, so this field only holds the most recent result.
        /// </summary>
        DataSet ds = new DataSet();

        public DataSet load()
        {
            // Dates come back as text in SQL Server style 103 (dd/mm/yyyy). The inner join drops
            // any KHUYENMAI row whose MaMH has no matching MATHANG row.
            string strSQL = "select KHUYENMAI.MaMH as [Mã MH], TenMH as [Tên Mặt Hàng], convert(varchar,NgayBatDau,103) [Khuyến Mãi Từ], convert(varchar,NgayKetThuc,103) as [Khuyến Mãi Đến], GiamGia as [Giảm Giá], Tang as [Quà Tặng] from KHUYENMAI inner join MATHANG on MATHANG.MaMH = KHUYENMAI.MaMH";
            ds = getData.GetDataSet(strSQL);
            return ds;
        }

        public void insertKM(string mamh, string ngaybatdau, string ngayketthuc, string giamgia, string tang)
        {
            SqlParameter[] p = new SqlParameter[5];

            p[0] = new SqlParameter("@mamh", mamh);
            // DateTime.Parse and float.Parse use the current culture and throw FormatException on
            // unreadable text, before the database is reached.
            p[1] = new SqlParameter("@ngaybatdau", DateTime.Parse(ngaybatdau));
            p[2] = new SqlParameter("@ngayketthuc", DateTime.Parse(ngayketthuc));
            p[3] = new SqlParameter("@giamgia", float.Parse(giamgia));
            p[4] = new SqlParameter("@tang", tang);

            getData.MyExecuteNonQuery("insertKM", p);
        }

        public void updateKM(string mamh_prev, string ngaybatdau_prev, string ngayketthuc_prev, string mamh, string ngaybatdau, string ngayketthuc, string giamgia, string tang)
        {
            SqlParameter[] p = new SqlParameter[8];

            p[0] = new SqlParameter("@mamh", mamh);
            p[1] = new SqlParameter("@ngaybatdau", DateTime.Parse(ngaybatdau));
            p[2] = new SqlParameter("@ngayketthuc", DateTime.Parse(ngayketthuc));
            p[3] = new SqlParameter("@giamgia", float.Parse(giamgia));
            p[4] = new SqlParameter("@tang", tang);
            // The three previous-key values identify the row to change. They are passed on as the
            // raw strings given, unlike the new dates and discount, which are parsed above.
            p[5] = new SqlParameter("@mamh_prev", mamh_prev);
            p[6] = new SqlParameter("@ngaybatdau_prev", ngaybatdau_prev);
            p[7] = new SqlParameter("@ngayketthuc_prev", ngayketthuc_prev);

            getData.MyExecuteNonQuery("updateKM", p);
        }

        public void deleteKM(string mamh, string ngaybatdau, string ngayketthuc)
        {
            SqlParameter[] p = new SqlParameter[3];
            p[0] = new SqlParameter("@mamh", mamh);
            // Both dates are passed as strings without parsing, the same way as the previous-key
            // values in updateKM.
            p[1] = new SqlParameter("@ngaybatdau", ngaybatdau);
            p[2] = new SqlParameter("@ngayketthuc", ngayketthuc);
            getData.MyExecuteNonQuery("deleteKM", p);
        }
    }
}
