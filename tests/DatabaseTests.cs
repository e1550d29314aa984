/*
 * Runs the data layer against the database that the db collection's fixture builds: marker binding
 * on real rows, appending, saving by row state, single-row update, new ids, the pagers procedure
 * and T-SQL constructs. Each test uses its own ZBID values in the 9000s, so rows one test leaves
 * do not change another's counts.
 */
using System.Data;
using Xunit;

namespace altaTec.Tests
{
    /// <summary>
    /// The data layer on the test database through the SQL Server stand-in (rows of parent 9000-9999 are these tests' own).
    /// </summary>
    [Collection("db")]
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test runs its statements
        /// through its own DataManager.
        /// </summary>
        private readonly DataManager dm = new DataManager();

        private DataTable Details(int parent)
        {
            // Ordering by ID lets the tests reach the rows they inserted by position.
            return dm.ExecuteTable("select ID,ZBID,MXMC,SL from YW_TEST_MX where ZBID=? order by ID", parent.ToString());
        }

        [Fact]
        public void ProgramOfAMenuIsReadFromTheDatabase()
        {
            var instance = new InstanceManager(TestHost.Context(), new DataManager(), "100");
            Assert.Equal("YW_TEST", instance.Program.ListTableName.ToUpper());
            Assert.NotEqual(0, instance.Program.EditElements.Rows.Count);
        }

        [Fact]
        public void MarkersBindValuesAgainstRealRows()
        {
            // The value holds both a ? and a quote, and the checks below show it reaches the
            // column as given rather than being read as a marker.
            dm.ExecuteNonQuery("insert into YW_TEST_MX (ID,ZBID,MXMC,SL) values (?,?,?,?)", "9001", "9000", "a?'b", 3);
            // The quoted '?' is literal text, so only the two unquoted markers take the two
            // values.
            DataTable dt = dm.ExecuteTable("select MXMC from YW_TEST_MX where ZBID=? and MXMC<>'?' and SL=?", "9000", 3);
            Assert.Equal("a?'b", dt.Rows[0][0]);
            Assert.Equal(DataRowState.Unchanged, dt.Rows[0].RowState);
            // DmExecuteNonQuery returns the affected row count, 1 for the single inserted row;
            // afterwards ExecuteScalar yields null because no row matches.
            Assert.Equal(1, dm.DmExecuteNonQuery("delete YW_TEST_MX where ZBID=?", "9000"));
            Assert.Null(dm.ExecuteScalar("select ID from YW_TEST_MX where ZBID=?", "9000"));
        }

        [Fact]
        public void AppendInsertsLoadedRowsAsCopiesAndLeavesDefaultsToTheDatabase()
        {
            dm.ExecuteNonQuery("insert into YW_TEST_MX (ID,ZBID,MXMC,SL) values (9011,9010,'x',1)");
            DataTable dt = Details(9010);
            dt.Rows[0]["ID"] = 9012;
            dt.Rows[0]["ZBID"] = 9011;
            // The loaded row now has ID 9012 under parent 9011. Append inserts it as a new row,
            // and the source row under 9010 stays.
            dm.Operator.Append(dt, "YW_TEST_MX");
            Assert.Equal("x", Details(9011).Rows[0]["MXMC"]);
            Assert.Equal(1, Details(9010).Rows.Count);

            // The false condition returns the table's columns with no rows. Only HQID is set, yet
            // the check below expects an ID, which the database supplies.
            DataTable hq = dm.DmExecuteTable("select * from XT_LCSL_HQ where 1=2");
            DataRow row = hq.NewRow();
            row["HQID"] = 9013;
            hq.Rows.Add(row);
            dm.Append(hq, "XT_LCSL_HQ");
            Assert.NotNull(dm.ExecuteScalar("select ID from XT_LCSL_HQ where HQID=9013"));
        }

        [Fact]
        public void SaveAppliesInsertUpdateAndDeleteByRowState()
        {
            dm.ExecuteNonQuery("insert into YW_TEST_MX (ID,ZBID,MXMC,SL) values (9021,9020,'a',1)");
            dm.ExecuteNonQuery("insert into YW_TEST_MX (ID,ZBID,MXMC,SL) values (9022,9020,'b',2)");
            DataTable dt = Details(9020);
            dt.TableName = "YW_TEST_MX";
            dt.PrimaryKey = new[] { dt.Columns["ID"] };
            dt.Rows[0]["MXMC"] = "a2";
            dt.Rows[1].Delete();
            dt.Rows.Add(9023, 9020, "c", 3);
            // The table holds one Modified, one Deleted and one Added row: 9021 is renamed, 9022
            // removed and 9023 inserted, which leaves 2 rows.
            dm.Save(dt);
            DataTable after = Details(9020);
            Assert.Equal(2, after.Rows.Count);
            Assert.Equal("a2", after.Rows[0]["MXMC"]);
            Assert.Equal("c", after.Rows[1]["MXMC"]);

            DataTable one = dm.ExecuteTable("select SL,ID from YW_TEST_MX where ID=9023");
            one.Rows[0]["SL"] = 30;
            // Update writes this one row back, keyed on the ID column.
            dm.Update(one.Rows[0], "YW_TEST_MX", "ID");
            Assert.Equal("30", dm.ExecuteScalar("select SL from YW_TEST_MX where ID=9023").ToString());
        }

        [Fact]
        public void NewIdsAreDistinctAndPagersReturnsThePageInOrder()
        {
            Assert.NotEqual(dm.GetNewID(), new InstanceManager(TestHost.Context(), dm, "100").GetNewID());
            for (int i = 1; i <= 5; i++)
            {
                dm.ExecuteNonQuery("insert into YW_TEST_MX (ID,ZBID,MXMC,SL) values (?,9030,?,?)", 9030 + i, "m" + i, 10 - i);
            }
            // SL runs from 9 down to 5 for m1 to m5. Ordered by SL the rows are m5, m4, m3, m2,
            // m1, so the second page of two holds m3 then m2, with MXMC as the first column as
            // listed.
            DataTable page = dm.Operator.ExecuteProcedureTable("pagers", 2, 2, "ID", "MXMC,ID", "YW_TEST_MX", "ZBID=9030", "order by SL");
            Assert.Equal(2, page.Rows.Count);
            Assert.Equal("MXMC", page.Columns[0].ColumnName.ToUpper());
            Assert.Equal("m3", page.Rows[0][0]);
            Assert.Equal("m2", page.Rows[1][0]);
        }

        [Fact]
        public void TSqlConstructsRunThroughTheDataLayer()
        {
            var program = new ProgramManager(dm, "200", "100");
            // After CFGVAL is set to 0, a second CreateFileds run must leave exactly one
            // sysrowindex column and set CFGVAL back to 1.
            program.CreateFileds();
            program.Properties["CFGVAL"] = 0;
            program.CreateFileds();
            Assert.Equal(1, dm.ExecuteTable("select * from syscolumns where id=object_id('YW_TEST') and name='sysrowindex'").Rows.Count);
            Assert.Equal("1", dm.ExecuteScalar("select CFGVAL from COM_ASPSJGL_ZB where id=200").ToString());

            object first = dm.ExecuteScalar("select next value for seq_id");
            Assert.True(long.Parse(first.ToString()) < long.Parse(dm.ExecuteScalar("select next value for seq_id").ToString()));
        }
    }
}
