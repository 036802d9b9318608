using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

namespace jalneLor.Tests
{
    /// <summary>
    /// The program's SQL statements (MainWindow.xaml.cs, which needs WPF) run as the program runs
    /// them, through the SQL CE replacement on a database created from the shipped schema.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        // The value of the jalneLor_DBConnectionString setting.
        private const string ConnectionString = "Data Source=|DataDirectory|jalneLor_DB.sdf";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "jalneLor" + Guid.NewGuid().ToString("N"));

        public DatabaseTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jalneLor_DB.sql"), Path.Combine(dir, "jalneLor_DB.sql"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);
        }

        public void Dispose()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", null);
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private static int Execute(string sql, params object[] nameValue)
        {
            using (SqlCeConnection conn = new SqlCeConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand(sql, conn))
                {
                    for (int i = 0; i < nameValue.Length; i += 2)
                        command.Parameters.AddWithValue((string)nameValue[i], nameValue[i + 1]);
                    command.CommandType = System.Data.CommandType.Text;
                    return command.ExecuteNonQuery();
                }
            }
        }

        private static List<string> Rows(string sql, params object[] nameValue)
        {
            var rows = new List<string>();
            using (SqlCeConnection conn = new SqlCeConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand(sql, conn))
                {
                    for (int i = 0; i < nameValue.Length; i += 2)
                        command.Parameters.AddWithValue((string)nameValue[i], nameValue[i + 1]);
                    SqlCeDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        Assert.IsType<DateTime>(dr["Date"]);
                        rows.Add(dr["Data1"] + "|" + dr["Data2"] + "|" + dr["Data3"] + "|" + dr["Data4"] + "|" + dr["Data5"] + "|" + dr["Data6"]);
                    }
                    dr.Close();
                }
            }
            return rows;
        }

        private static int AddData(params string[] v)
        {
            return Execute("INSERT into Tbl_Data(Date, Data1, Data2, Data3, Data4, Data5, Data6) values (@Val0, @Val1, @Val2, @Val3, @Val4, @Val5, @Val6)",
                "@Val0", DateTime.Now, "@Val1", v[0], "@Val2", v[1], "@Val3", v[2], "@Val4", v[3], "@Val5", v[4], "@Val6", v[5]);
        }

        [Fact]
        public void ReadersAreAddedLoadedAndDeleted()
        {
            // B_AddReader_Click stores the port as the text typed in.
            Assert.Equal(1, Execute("INSERT into Tbl_Readers(IP, Port, MLName) values (@Val1, @Val2, @Val3)",
                "@Val1", "127.0.0.1", "@Val2", "10001", "@Val3", "Reader1"));
            Assert.True(File.Exists(Path.Combine(dir, "jalneLor_DB.sdf")));
            // Window_Loaded reads by ordinal.
            using (SqlCeConnection conn = new SqlCeConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCeCommand command = new SqlCeCommand("SELECT * FROM Tbl_Readers", conn))
                {
                    SqlCeDataReader dr = command.ExecuteReader();
                    Assert.True(dr.Read());
                    Assert.Equal("127.0.0.1", dr.GetString(1));
                    Assert.Equal(10001, dr.GetInt32(2));
                    Assert.Equal("Reader1", dr.GetString(3));
                    Assert.False(dr.Read());
                }
                conn.Close();
            }
            Assert.Equal(1, Execute("DELETE FROM Tbl_Readers WHERE MLName=@Name", "@Name", "Reader1"));
        }

        [Fact]
        public void DataCommandsRunTheirStatements()
        {
            Assert.Equal(1, AddData("TAG1", "a", "b", "c", "d", "e"));
            Assert.Equal(1, AddData("TAG2", "visitor", "", "", "", ""));
            // UpdateData: keyed on Data1, 0 rows when the tag is unknown.
            const string update = "UPDATE Tbl_Data SET Date=@Val0, Data2=@Val2, Data3=@Val3, Data4=@Val4, Data5=@Val5, Data6=@Val6 WHERE Data1=@Val1";
            Assert.Equal(1, Execute(update, "@Val0", DateTime.Now, "@Val1", "TAG1", "@Val2", "A", "@Val3", "B", "@Val4", "C", "@Val5", "D", "@Val6", "E"));
            Assert.Equal(0, Execute(update, "@Val0", DateTime.Now, "@Val1", "TAG9", "@Val2", "", "@Val3", "", "@Val4", "", "@Val5", "", "@Val6", ""));
            // UpdateDataField with "contains", then GetDataRows with "isNotEqual".
            Assert.Equal(1, Execute("UPDATE Tbl_Data SET Data6=@NewValue WHERE Data2 LIKE @Value", "@NewValue", "seen", "@Value", "%isit%"));
            Assert.Equal(new[] { "TAG2|visitor||||seen" }, Rows("SELECT * FROM Tbl_Data WHERE Data1!=@Value", "@Value", "TAG1"));
            // The reader thread's lookup of a tag.
            Assert.Equal(new[] { "TAG1|A|B|C|D|E" }, Rows("SELECT * FROM Tbl_Data WHERE Data1=@Tag", "@Tag", "TAG1"));
            // DeleteDataRow, then ClearDataTable.
            Assert.Equal(1, Execute("DELETE FROM Tbl_Data WHERE Data1=@Value", "@Value", "TAG1"));
            Assert.Equal(1, Execute("DELETE FROM Tbl_Data"));
            Assert.Empty(Rows("SELECT * FROM Tbl_Data"));
        }
    }
}
