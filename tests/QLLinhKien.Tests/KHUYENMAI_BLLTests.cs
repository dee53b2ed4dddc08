using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using QLLINHKIEN.BLL;
using Xunit;

namespace QLLinhKien.Tests
{
    public class KHUYENMAI_BLLTests
    {
        /// <summary>
        /// Lazy makes the server start once: port 1433 can be bound only once per process, so a
        /// second Start would throw.
        /// </summary>
        static readonly Lazy<SqlServerStub.Server> server = new Lazy<SqlServerStub.Server>(() =>
        {
            SqlServerStub.Server s = new SqlServerStub.Server(Path.Combine(AppContext.BaseDirectory, "QLLINHKIEN.sql"));
            s.Start();
            return s;
        });

        readonly KHUYENMAI_BLL bll = new KHUYENMAI_BLL();

        public KHUYENMAI_BLLTests()
        {
            // Touching Value starts the server before any call of the class tries to connect.
            _ = server.Value;
            // The program's users type dates as dd/MM/yyyy and discounts with a decimal comma.
            CultureInfo.CurrentCulture = new CultureInfo("vi-VN");
        }

        /// <summary>
        /// Cast is needed because DataRowCollection is not generic; rows are matched on the item
        /// code column of the first table.
        /// </summary>
        DataRow[] Rows(string mamh)
        {
            return bll.load().Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["Mã MH"] == mamh).ToArray();
        }

        [Fact]
        public void InsertKM_then_load_lists_both_promotions()
        {
            // Under vi-VN the discount text "10,5" is expected to come back as 10.5.
            bll.insertKM("LK01", "05/01/2026", "31/01/2026", "10,5", "Túi chống tĩnh điện");
            bll.insertKM("LK02", "01/02/2026", "28/02/2026", "5", "");

            DataRow first = Rows("LK01").Single();
            Assert.Equal("Điện trở 10kΩ", first["Tên Mặt Hàng"]);
            Assert.Equal("05/01/2026", first["Khuyến Mãi Từ"]);
            Assert.Equal("31/01/2026", first["Khuyến Mãi Đến"]);
            Assert.Equal(10.5, first["Giảm Giá"]);
            Assert.Equal("Túi chống tĩnh điện", first["Quà Tặng"]);
            Assert.Equal("Tụ điện 100µF", Rows("LK02").Single()["Tên Mặt Hàng"]);
        }

        [Fact]
        public void UpdateKM_with_the_values_load_shows_changes_that_row()
        {
            bll.insertKM("LK03", "01/03/2026", "15/03/2026", "7", "");
            DataRow old = Rows("LK03").Single();

            // The old code and dates, taken as load shows them, identify the row to change.
            bll.updateKM((string)old["Mã MH"], (string)old["Khuyến Mãi Từ"], (string)old["Khuyến Mãi Đến"],
                "LK03", "02/03/2026", "20/03/2026", "12,25", "Hộp linh kiện");

            DataRow now = Rows("LK03").Single();
            Assert.Equal("02/03/2026", now["Khuyến Mãi Từ"]);
            Assert.Equal("20/03/2026", now["Khuyến Mãi Đến"]);
            Assert.Equal(12.25, now["Giảm Giá"]);
            Assert.Equal("Hộp linh kiện", now["Quà Tặng"]);
        }

        [Fact]
        public void DeleteKM_with_the_values_load_shows_removes_only_that_row()
        {
            bll.insertKM("LK04", "01/04/2026", "10/04/2026", "3", "");
            bll.insertKM("LK04", "01/05/2026", "10/05/2026", "4", "");
            // The same item has two promotions, so the start date picks which one is removed.
            DataRow gone = Rows("LK04").Single(r => (string)r["Khuyến Mãi Từ"] == "01/04/2026");

            bll.deleteKM((string)gone["Mã MH"], (string)gone["Khuyến Mãi Từ"], (string)gone["Khuyến Mãi Đến"]);

            Assert.Equal("01/05/2026", Rows("LK04").Single()["Khuyến Mãi Từ"]);
        }

        [Fact]
        public void Bad_input_is_refused_and_the_next_call_still_works()
        {
            int before = bll.load().Tables[0].Rows.Count;
            // Day 32 and month 13 are not a valid date, so the call must throw before any row is
            // stored, as the unchanged count checks.
            Assert.Throws<FormatException>(() => bll.insertKM("LK05", "32/13/2026", "31/12/2026", "5", ""));
            Assert.Equal(before, bll.load().Tables[0].Rows.Count);

            // XX99 is not a known item, so the foreign key failure must surface as error number
            // 547.
            SqlException e = Assert.Throws<SqlException>(() => bll.insertKM("XX99", "01/06/2026", "30/06/2026", "5", ""));
            Assert.Equal(547, e.Number);

            // A valid insert after both failures shows the connection is still usable.
            bll.insertKM("LK05", "01/06/2026", "30/06/2026", "5", "");
            Assert.Equal("01/06/2026", Rows("LK05").Single()["Khuyến Mãi Từ"]);
        }
    }
}
